/*
 * Base for book-view parts that react to page flips: Initialize subscribes the four abstract
 * handlers to the begin, tween, flip and cancel events of bookViewComponent.BookPro, so it must
 * run before flips can reach them. Load is a hook that by default just waits one frame.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Corners.ReadCorner
{
	[Serializable]
	public abstract class BookViewComponent : MonoBehaviour
	{
		[SerializeField]
		protected BookView bookViewComponent;

		protected const float WAIT_TIME_BEFORE_AND_AFTER_PAGE_FLIP = 1.5f;

		protected abstract void OnBeginFlip();

		protected abstract void OnTween(float progress);

		public abstract void OnFlipComplete();

		protected abstract void OnCancelFlip();

		public virtual void Initialize()
		{
			this.bookViewComponent.BookPro.OnBeginFlip.AddListener(new UnityAction(OnBeginFlip));
			this.bookViewComponent.BookPro.OnTween.AddListener(new UnityAction<float>(OnTween));
			this.bookViewComponent.BookPro.OnFlip.AddListener(new UnityAction(OnFlipComplete));
			this.bookViewComponent.BookPro.OnCancelFlip.AddListener(new UnityAction(OnCancelFlip));
		}

		public virtual IEnumerator Load(AssetBundle assetBundle, XmlDocument doc)
		{
			yield return null;
		}
	}
}
