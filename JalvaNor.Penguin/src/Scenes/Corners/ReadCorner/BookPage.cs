/*
 * Wraps a page's Image so the book can tint it and tell whether a sprite was already loaded into
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.ReadCorner
{
	public class BookPage : MonoBehaviour
	{
		[SerializeField]
		private Image img;

		public Image Image
		{
			get
			{
				return this.img;
			}
		}

		public bool HasSprite
		{
			get
			{
				return this.img.sprite != null;
			}
		}

		public void SetSprite(Sprite sprite)
		{
			this.img.sprite = sprite;
		}
	}
}
