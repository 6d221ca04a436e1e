using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// Items is a serialized asset list, so entries left in edit mode can stay in the asset.
	/// </summary>
	public class RuntimeSet<T> : ScriptableObject {
		public List<T> Items = new List<T>();
		public bool AllowDuplicates;

		public RuntimeSetEvent<T> OnAdd = new RuntimeSetEvent<T>();
		public RuntimeSetEvent<T> OnRemove = new RuntimeSetEvent<T>();
        public UnityEvent OnClear = new UnityEvent();

        protected virtual void Awake()
        {

        }

        /**
			* Add item to runtime list
			* @param t New item
			*/
		public void Add(T t) {
			Add(t, Items.Count);
		}

		/**
			* Add item to runtime list
			* @param t New item
			* @param index Index in the list
			*/
		public void Add(T t, int index) {
			// Duplicates are skipped silently with no event raised; an out-of-range index throws
			// from Insert.
			if (AllowDuplicates || !Items.Contains(t)) {
				Items.Insert(index, t);
				OnAdd.Invoke(t, index);
			}
		}

		/**
			* Remove item from runtime list
			* @param t Remove item
			*/
		public void Remove(T t) {
			if (Items.Contains(t)) {
				// Only the first matching item is removed.
				Remove(Items.IndexOf(t));
			}
		}

        /**
			* Remove first item from runtime list
			*/
        public void RemoveFirst()
        {
            // On an empty list this does nothing, since the count check in Remove(int) fails.
            Remove(0);
        }

        /**
			* Remove last item from runtime list
			*/
        public void RemoveLast()
        {
            // On an empty list this passes -1, which passes the count check and makes RemoveAt
            // throw.
            Remove(Items.Count - 1);
        }

		/**
			* Remove item at certain index in runtime list
			* @param index Index in the list
			*/
		public void Remove(int index) {
			// Only the upper bound is checked; a negative index reaches the list.
			if(Items.Count > index) {
				T obj = Items[index];
				Items.RemoveAt(index);
				// The event carries the removed item and the index it had before removal.
				OnRemove.Invoke(obj, index);
			}
		}

		/**
			* Clear whole runtime list
			*/
		public void Clear() {
			Items.Clear();
			// OnClear fires even when the list was already empty; no per-item OnRemove is raised.
			OnClear.Invoke();
		}

		protected virtual void OnEnable()
		{
			
		}

		protected virtual void OnDisable()
		{
			
		}

		protected virtual void OnDestroy()
        {
			
		}
	}

	/// <summary>
	/// Listeners get the item and its index.
	/// </summary>
	[System.Serializable]
	public class RuntimeSetEvent<T> : UnityEvent<T, int> { }
}
