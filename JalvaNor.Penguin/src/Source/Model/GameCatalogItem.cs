/*
 * A catalog item known only by its game type. It never matches a filter, has no keywords and
 * reports "game". It equals another game item whose GameType string is equal.
 */
using System;
using System.Collections.Generic;

namespace JalvaNor.Penguin.Source.Model
{
	public class GameCatalogItem : ICatalogItem
	{
		public string GameType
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
			if (!(other is GameCatalogItem otherGame))
				return false;

			return otherGame.GameType.Equals(GameType);
		}

		string ICatalogItem.GetNamedType()
		{
			return "game";
		}
	}
}
