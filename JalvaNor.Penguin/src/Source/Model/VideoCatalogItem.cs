/*
 * Catalog entry for a video bundle: it reports the named type "watch", and two entries are equal
 * when both are video items whose bundle metadata has the same UpdateKey.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Model.Bundle;

namespace JalvaNor.Penguin.Source.Model
{
    public class VideoCatalogItem : ICatalogItem
    {
        public bool IsMatch(string filter)
        {
            return false;
        }

        public List<string> Keywords
        {
            get
            {
                return null;
            }
        }

        public Bundle Bundle { get; set; }

        public bool Equals(ICatalogItem other)
        {
            VideoCatalogItem y = other as VideoCatalogItem;
            return y != null && y.Bundle.Meta.UpdateKey.Equals(this.Bundle.Meta.UpdateKey);
        }

        string ICatalogItem.GetNamedType()
        {
            return "watch";
        }
    }
}
