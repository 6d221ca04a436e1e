/*
 * Keeps a TextMeshProUGUI showing the localised string for the inherited key, rewritten on each
 * localisation change.
 */
using UnityEngine;
using TMPro;

namespace JalvaNor.Platypus.Localisation
{
	[RequireComponent (typeof(TextMeshProUGUI))]
	public class LocalisableTextMeshProUGUI : BaseLocalisable
	{
		// Methods exposed in scripting API

		public override void OnLocalisationChange ()
		{
			this.GetComponent<TextMeshProUGUI>().text = LanguageManager.Instance.GetLocalisedString (key);

		}
	}
}
