/*
 * A catalog item backed by a bundle. It never matches a filter, has no keywords and reports its
 * type as "draw". It equals another such item only when both have bundles whose meta update keys
 * are equal.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Model.Bundle;

namespace JalvaNor.Penguin.Source.Model
{
	public class ColorPlateCatalogItem : ICatalogItem
	{
		public Bundle Bundle
		{
			get;
			set;
		}

		public bool IsMatch(string filter)
		{
			return false;
		}

		public List<string> Keywords
	    {
	        get { return null; }
	    }

		public bool Equals(ICatalogItem other)
		{
			if (!(other is ColorPlateCatalogItem otherColorPlate))
				return false;
				
			return Bundle != null && otherColorPlate.Bundle != null && otherColorPlate.Bundle.Meta.UpdateKey.Equals(Bundle.Meta.UpdateKey);
		}

		string ICatalogItem.GetNamedType()
		{
			return "draw";
		}
	}
}
