/*
 * Plays a configured sound whenever the UiItemBase on the same object raises OnShow or OnHide. It
 * subscribes while enabled and unsubscribes when disabled.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	[RequireComponent(typeof(UiItemBase))]
	public class UiItemAudio : MonoBehaviour
	{
		[SerializeField, AudioString] private string animateInSound;
		[SerializeField, AudioString] private string animateOutSound;

		private bool subscribed;

		private void OnEnable()
		{
			// The subscribed flag stops a second OnEnable from adding the handlers twice. If no
			// UiItemBase is found, the flag stays false and OnDisable does nothing.
			if (this.subscribed)
			{
				return;
			}

			UiItemBase uiItemBase = this.GetComponent<UiItemBase>();
			if (uiItemBase != null)
			{
				uiItemBase.OnShow += this.OnShow;
				uiItemBase.OnHide += this.OnHide;
				this.subscribed = true;
			}
		}

		private void OnDisable()
		{
			if (!this.subscribed)
			{
				return;
			}

			UiItemBase uiItemBase = this.GetComponent<UiItemBase>();
			if (uiItemBase != null)
			{
				uiItemBase.OnShow -= this.OnShow;
				uiItemBase.OnHide -= this.OnHide;
				this.subscribed = false;
			}
		}

		private void OnShow()
		{
			// The name is resolved through Sounds and the result is passed to AudioManager.
			AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(this.animateInSound), 0f);
		}

		private void OnHide()
		{
			AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(this.animateOutSound), 0f);
		}
	}
}
