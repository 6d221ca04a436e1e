/*
 * Holds a set of keyword filters, each either required or inverted, and tests item keyword lists
 * against them. A list matches when every required key is present and no inverted key is. Key
 * comparison is case-insensitive, a null list never matches and "search.nope" makes every test
 * fail. Each key appears at most once, because adding a key first removes any filter with it.
 * Changes raise OnDataChanged so listeners can rerun the search.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class SearchData
    {
        public enum Conditions
        {
            Required,
            Inverted
        }

        /// <summary>
        /// The typed Equals and GetHashCode look only at Key, with case-sensitive equality. The
        /// condition is ignored.
        /// </summary>
        public struct Filter
        {
            public string Key;
            public Conditions Condition;

            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            public bool Equals(Filter other)
            {
                return string.Equals(this.Key, other.Key);
            }

            public override int GetHashCode()
            {
                return this.Key.GetHashCode();
            }
        }

        public const string FILTER_OLD = "search.old";
        public const string FILTER_YOUNG = "search.young";
        public const string FILTER_PB = "search.pb";
        public const string FILTER_AVI = "search.avi";
        public const string FILTER_NOPE = "search.nope"; // Will never match

        /// <summary>
        /// Raised after filters change. One add that replaces an existing key can raise it twice:
        /// once for the removal and once for the add.
        /// </summary>
        public Action OnDataChanged;

        public bool IsSearching { get; set; }

        public string VisualFilters
        {
            get
            {
                var visual = new List<string>(this.filters.Count);
                foreach (var filter in this.filters)
                {
                    // Don't consider inverted or 'home' filters (which are keys beginning with 'lang.')
                    if (filter.Condition != Conditions.Required || filter.Key.StartsWith("lang."))
                    {
                        continue;
                    }

                    visual.Add(filter.Key);
                }

                return string.Join(" ", visual);
            }
        }

        /// <summary>
        /// Lists every filter, with "!" before inverted keys. For example, required "search.pb" and
        /// inverted "search.old" give ["search.pb", "!search.old"].
        /// </summary>
        public List<string> DebugFilters
        {
            get
            {
                var debugFilter = new List<string>(this.filters.Count);
                foreach (var filter in this.filters)
                {
                    debugFilter.Add((filter.Condition == Conditions.Inverted ? "!" : "") + filter.Key);
                }
                return debugFilter;
            }
        }

        private readonly List<Filter> filters = new List<Filter>();

        /// <summary>
        /// With no filters, any non-null list matches. Example: filters "search.pb" (required) and
        /// "search.old" (inverted) against keys ["Search.PB", "search.old"]. The required key
        /// matches despite the case difference, but the inverted key also matches, so the result is
        /// false. Only "search.nope" stops the loop early.
        /// </summary>
        public bool IsMatch(List<string> keys)
        {
            bool match = true;

            if (keys == null)
            {
                match = false; // we can't scan something that doesn't have tags
            }
            else
            {
                foreach (var filter in this.filters)
                {
                    if (filter.Key.Equals(FILTER_NOPE)) // Always fails
                    {
                        match = false;
                        break;
                    }

                    if (filter.Condition == Conditions.Required)
                    {
                        if (!MatchKeys(keys, filter))
                            match = false;
                    }
                    else if (filter.Condition == Conditions.Inverted)
                    {
                        if (MatchKeys(keys, filter))
                            match = false;
                    }
                }
            }

            return match;
        }


        /// <summary>
        /// A null or empty key is ignored. Re-adding a key replaces its old condition and moves the
        /// filter to the end of the list.
        /// </summary>
        public void AddFilter(string key, Conditions condition = Conditions.Required)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            this.RemoveFilter(key);
            var filter = new Filter { Key = key, Condition = condition };
            this.filters.Add(filter);
            this.OnDataChanged?.Invoke();
        }

        /// <summary>
        /// Raises OnDataChanged once at the end, even when every key was skipped. The removals
        /// inside may raise it as well.
        /// </summary>
        public void AddFilters(IEnumerable<string> keys, Conditions condition = Conditions.Required)
        {
            foreach (var key in keys)
            {
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                this.RemoveFilter(key);
                var filter = new Filter { Key = key, Condition = condition };
                this.filters.Add(filter);
            }

            this.OnDataChanged?.Invoke();
        }

        /// <summary>
        /// Exact, case-sensitive key comparison, unlike the matching in MatchKeys.
        /// </summary>
        public void RemoveFilter(string key) => this.RemoveFilters(filter => string.Equals(key, filter.Key));

        /// <summary>
        /// Listeners are told only when at least one filter was removed.
        /// </summary>
        public void RemoveFilters(Predicate<Filter> predicate)
        {
            var numRemoved = this.filters.RemoveAll(predicate);

            if (numRemoved > 0)
            {
                this.OnDataChanged?.Invoke();
            }
        }

        public bool ContainsFilter(string key) => this.filters.Exists(filter => string.Equals(key, filter.Key));

        /// <summary>
        /// Always raises OnDataChanged, even when there were no filters.
        /// </summary>
        public void ClearFilters()
        {
            this.filters.Clear();
            this.OnDataChanged?.Invoke();
        }

        private static bool MatchKeys(IEnumerable<string> keys, Filter filter)
        {
            if (keys == null) return false;


            foreach (var key in keys)
            {
                // Lowercasing both sides makes "Search.PB" equal "search.pb".
                if (string.Equals(key.ToLowerInvariant(), filter.Key.ToLowerInvariant()))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
