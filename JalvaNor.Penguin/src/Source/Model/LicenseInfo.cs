/*
 * Carries a product, its activation, the license to activate and the related bundle together as
 * four plain settable properties with no logic.
 */
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Model.Wapiti;

namespace JalvaNor.Penguin.Source.Model
{
	public class LicenseInfo
	{
		public WapitiProduct Product
		{
			get;
			set;
		}

		public WapitiActivation Activation
		{
			get;
			set;
		}

		public WapitiLicense LicenseToActivate
		{
			get;
			set;
		}
		
		public Bundle Bundle
		{
			get;
			set;
		}
	}
}
