using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Selmerex.Status
{
	/// <summary>
	/// One library in the status panel's overview: its name and the number of books the account
	/// may borrow there.
	/// </summary>
	public class LibraryListEntry : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI nameLabel;

		[SerializeField]
		private TextMeshProUGUI countLabel;

		public void SetText(string libraryName, int count)
		{
			nameLabel.text = libraryName;
			countLabel.text = count.ToString();
		}
	}
}
