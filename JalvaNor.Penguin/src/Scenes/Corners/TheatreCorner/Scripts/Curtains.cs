/*
 * Wraps three UiItemBase animations for the theatre stage. The main curtain slides in and out, and
 * the side curtains show for the default opening and hide for the wide one. The big curtain lifts
 * and drops, with a slide sound.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;

using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts
{
	public class Curtains : MonoBehaviour 
	{
		[SerializeField] 
		private UiItemBase mainUiItem = null;

		[SerializeField]
		private UiItemBase lateralUiItem = null;

		[SerializeField]
		private UiItemBase bigCurtainUiItem = null;

		public UiItemBase MainAnimation
		{
			get { return mainUiItem; }
		}
		
		public UiItemBase SideAnimation
		{
			get { return lateralUiItem; }
		}
		
		public UiItemBase BigCurtainAnimation
		{
			get { return bigCurtainUiItem; }
		}

		/// <summary>
		/// The side curtains are left as they are.
		/// </summary>
		public void SetHidden()
		{
			mainUiItem.SetInstantVisibility(false);
			bigCurtainUiItem.SetInstantVisibility(false);
		}
		
		public void AnimateIn()
		{
			mainUiItem.SetVisibility(true);
		}

		public void AnimateOut()
		{
			mainUiItem.SetVisibility(false);
		}

		public void OpenDefault()
		{
			lateralUiItem.SetVisibility(true);
		}

		public void OpenWide()
		{
			lateralUiItem.SetVisibility(false);
		}

		public void LiftCurtain()
		{
			// The slide sound plays only when the curtain is visible before SetVisibility is
			// called, so lifting an already lifted curtain stays silent.
			if (bigCurtainUiItem.Visible)
				AudioManager.Instance.PlayAudio(Sounds.Instance.CurtainSlideOpen);
				
			bigCurtainUiItem.SetVisibility(false);
		}

		public void DropCurtain()
		{
			// Likewise, the close sound plays only when the curtain is currently hidden.
			if (!bigCurtainUiItem.Visible)
				AudioManager.Instance.PlayAudio(Sounds.Instance.CurtainSlideClose);
			
			bigCurtainUiItem.SetVisibility(true);
		}
	}
} // namespace
