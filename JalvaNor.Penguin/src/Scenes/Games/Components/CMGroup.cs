/*
 * Keeps an ordered, duplicate-free list of GameObjects, optionally making each member a child of
 * this transform. Add and Remove update the list, reparent, fire their event and then sort if
 * AutoSort is set. Sort hands the list to the assigned CMSort and fires OnObjectsSorted.
 * Enumeration walks the same list.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMGroup : CMComponent, IEnumerable<GameObject>
    {
        [Header("Events")]
        
        public CMGameObjectEvent OnObjectAdded = new CMGameObjectEvent();
        public CMGameObjectEvent OnObjectRemoved = new CMGameObjectEvent();
        public UnityEvent OnObjectsSorted = new UnityEvent();
        
        [Header("Variables")]
        [SerializeField] private bool autoSort;
        [SerializeField] private bool changeParent = true;

        public bool AutoSort
        {
            get => autoSort;
            set => autoSort = value;
        }

        public bool ChangeParent
        {
            get => changeParent;
            set => changeParent = value;
        }

        private readonly List<GameObject> items = new List<GameObject>();

        [Header("Sort")]
        [SerializeField] private CMSort sortBehaviour;

        public CMSort SortBehaviour
        {
            get => sortBehaviour;
            set
            {
                // Assigning a new sort behaviour re-sorts at once when AutoSort is on.
                sortBehaviour = value;
                if (autoSort)
                {
                    Sort();
                }
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it skip reparenting, events and sorting.
        /// </summary>
        public List<GameObject> Items
        {
            get { return items; }
        }

        protected override void RequireComponentCheck()
        {
        }

        public void Add(GameObject item)
        {
            // Duplicate adds are ignored, with no event and no sort.
            if (items.Contains(item))
            {
                return;
            }

            items.Add(item);

            if (changeParent)
            {
                item.transform.SetParent(transform);
            }
            
            OnObjectAdded.Invoke(item);

            if (AutoSort)
            {
                Sort();
            }
        }

        public void Remove(GameObject item)
        {
            if (!items.Contains(item))
            {
                return;
            }

            items.Remove(item);

            if (changeParent)
            {
                // Detaches the removed object to the scene root.
                item.transform.SetParent(null);
            }
            
            OnObjectRemoved.Invoke(item);

            if (AutoSort)
            {
                Sort();
            }
        }

        public void Clear()
        {
            // Only empties the list; members keep their parent and no removal events fire.
            items.Clear();
        }

        public void DestroyAndClear()
        {
            foreach (var item in items)
            {
                // Object.Destroy takes effect at the end of the frame; the list is then emptied by
                // Clear, without removal events or reparenting.
                Destroy(item);
            }

            Clear();
        }

        public void Sort()
        {
            // Without a sort behaviour nothing happens and OnObjectsSorted does not fire.
            if (SortBehaviour == null)
            {
                return;
            }

            SortBehaviour.Sort(items);
            OnObjectsSorted.Invoke();
        }

        /// <summary>
        /// Editor menu command that adds every current child through Add, firing events and sorting
        /// as configured.
        /// </summary>
        [ContextMenu("Add children")]
        private void AddChildren()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Add(transform.GetChild(i).gameObject);
            }
        }

        public IEnumerator<GameObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
