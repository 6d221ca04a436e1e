/*
 * Binds a UI Toggle to one locale: turning the toggle on makes that locale current, and each
 * locale change turns the toggle on only when its locale matches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Platypus.Localisation
{
	[RequireComponent( typeof(Toggle) )]
	public class LocalisationToggle : MonoBehaviour
	{
		public string _locale = "";


		void OnEnable()
		{
			this.GetComponent<Toggle>().onValueChanged.AddListener( HandleOnToggleValueChanged );
			LanguageManager.OnChangedLocalisation += HandleOnChangedLocalisation;
			// Syncs at once, so the toggle shows any locale change made while it was disabled.
			HandleOnChangedLocalisation ();
		}

		void OnDisable()
		{
			this.GetComponent<Toggle>().onValueChanged.RemoveListener( HandleOnToggleValueChanged );
			LanguageManager.OnChangedLocalisation -= HandleOnChangedLocalisation;
		}

		void HandleOnToggleValueChanged (bool isOn)
		{
			if (isOn) {
				Debug.Log ( "Value did change, setting locale as '" + _locale + "'");
				LanguageManager.CurrentLocale = new Locale (_locale);
			}
		}

		/// <summary>
		/// The listener is removed while isOn is set, so syncing from a locale change does not call
		/// back and set the locale again.
		/// </summary>
		void HandleOnChangedLocalisation ()
		{
			this.GetComponent<Toggle>().onValueChanged.RemoveListener( HandleOnToggleValueChanged );

			this.GetComponent<Toggle>().isOn = LanguageManager.CurrentLocale.Equals( new Locale (_locale) );

			this.GetComponent<Toggle>().onValueChanged.AddListener( HandleOnToggleValueChanged );
		}
	}
}
