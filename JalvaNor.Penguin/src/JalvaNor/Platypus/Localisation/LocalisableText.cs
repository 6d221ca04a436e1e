/*
 * Keeps a UI Text showing the localised string for the inherited key, rewritten on each
 * localisation change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Platypus.Localisation
{
	[RequireComponent (typeof(Text))]
	public class LocalisableText : BaseLocalisable
	{
		// Methods exposed in scripting API

		public override void OnLocalisationChange ()
		{
			this.GetComponent<Text>().text = LanguageManager.Instance.GetLocalisedString (key);

		}
	}
}
