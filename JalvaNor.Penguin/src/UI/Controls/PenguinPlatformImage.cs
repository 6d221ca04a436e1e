/*
 * Chooses this Image's sprite by runtime platform, falling back to DefaultSprite, and then sizes
 * the image either through an AspectRatioFitter or to the sprite's own size. It runs in Awake and
 * from OnValidate, so the editor shows the result too.
 */
using JalvaNor.Platypus.Util;

using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
	[RequireComponent(typeof(Image))]
	public class PenguinPlatformImage : MonoBehaviour
	{
		[Header("Default")]
		[SerializeField] private Sprite DefaultSprite;

		[Header("Specific")]
		[SerializeField] private Sprite IOSSprite;

		[SerializeField] private Sprite AndroidSprite;
		[SerializeField] private Sprite WindowsSprite;
		[SerializeField] private Sprite MacOSXSprite;
		[SerializeField] private Sprite WebGLSprite;

		private void OnValidate()
		{
			UpdateImage();
		}

		private void Awake()
		{
			UpdateImage();
		}

		[ContextMenu("Update image")]
		private void UpdateImage()
		{
			// Editor platforms are not listed and fall to the default case, so the editor always
			// shows DefaultSprite.
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					UpdateSprite(IOSSprite);
					break;

				case RuntimePlatform.Android:
					UpdateSprite(AndroidSprite);
					break;

				case RuntimePlatform.WindowsPlayer:
					UpdateSprite(WindowsSprite);
					break;

				case RuntimePlatform.OSXPlayer:
					UpdateSprite(MacOSXSprite);
					break;

				case RuntimePlatform.WebGLPlayer:
					UpdateSprite(WebGLSprite);
					break;

				default:
					UpdateSprite(DefaultSprite);
					break;
			}
		}

		private void UpdateSprite(Sprite sprite)
		{
			// A platform with no sprite assigned falls back to DefaultSprite.
			if(sprite == null)
			{
				GetComponent<Image>().sprite = DefaultSprite;
			}
			else
			{
				GetComponent<Image>().sprite = sprite;
			}
			// With an AspectRatioFitter present, only its ratio is set, leaving the fitter to size
			// the rect.
			if(GetComponent<AspectRatioFitter>() != null)
			{
				GetComponent<AspectRatioFitter>().aspectRatio = GetComponent<Image>().sprite.AspectRatio();
			}
			else
			{
				// Without a fitter, a 128x64 sprite gives a 128x64 sizeDelta. If DefaultSprite is
				// also null, this line throws.
				GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<Image>().sprite.rect.size.x, GetComponent<Image>().sprite.rect.size.y);
			}
			
		}
	}
}
