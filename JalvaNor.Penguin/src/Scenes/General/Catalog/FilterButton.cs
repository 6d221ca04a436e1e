/*
 * Drives one category button of a filter bar. Tapping an inactive button publishes its filter
 * string through OnSelected. The owner calls FilterChanged on each button, and the button whose
 * filter matches the new filter shows as selected. Selection swaps the visual's color and square
 * size. When the search filter is chosen, every button that receives FilterChanged hides itself.
 */
using JalvaNor.Platypus.Util;
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class FilterButton : MonoBehaviour
    {
		public const string FILTER_SEARCH = "search";
        
		[SerializeField]
		private float selectedScale=1.1f;
		[SerializeField]
		private float defaultScale = 1f;
	
        [SerializeField]
		private string filter;
		public string Filter { get => filter; }

		public UnityEventString OnSelected = new UnityEventString();

		[SerializeField]
		private Button button;
		[SerializeField]
		private Graphic visual;

		[Header("Selected")]
		[SerializeField]
		private ColorReference selectedColor;

		[Header("Default")]
		[SerializeField]
		private ColorReference defaultColor;
		
		private bool active;
		public bool Active
		{
			get { return active; }
			set
			{
				if (value)
				{
					visual.color = selectedColor.Value;
					// sizeDelta becomes a square of the scale value, for example (1.1, 1.1) with
					// the default selected scale.
					visual.transform.As<RectTransform>().sizeDelta=Vector2.one*selectedScale;
				}
				else
				{
					visual.color = defaultColor.Value;
					visual.transform.As<RectTransform>().sizeDelta=Vector2.one*defaultScale;
				}
				
				active = value;
			}
		}

		private void OnEnable()
		{
			button.onClick.AddListener(Tapped);
		}

		private void OnDisable()
		{
			button.onClick.RemoveListener(Tapped);
		}

		private void Tapped()
		{
			// Tapping the filter that is already selected raises no event and logs no analytics.
			if (active)
			{
				return;
			}

			OnSelected?.Invoke(filter);

            PenguinAnalytics.Custom("catalogue_select_collection_category", new Dictionary<string, object>
            {
                {"filter", filter}
            });
		}

		public void FilterChanged(string newFilter)
		{
			Active = filter.Equals(newFilter);
			this.gameObject.SetActive(!newFilter.Equals(FILTER_SEARCH));
		}
    }
}
