/*
 * Shows a language label in upper case, passing null through instead of throwing.
 */
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.BackFlip
{
	public class LanguageIcon : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI lblLanguage;

		public string Label
		{
			get { return this.lblLanguage.text; }
			set { this.lblLanguage.text = value?.ToUpper(); }
		}
	}
}
