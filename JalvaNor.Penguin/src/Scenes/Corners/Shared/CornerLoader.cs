/*
 * Shows and hides a loading indicator. SetVisibility starts the Show or Hide coroutine only when
 * the requested state differs from Visible, and SetInstantVisibility switches state at once with
 * no animation. Show starts a looping loading sound, pops the loader in and then sets the
 * animator's loading flag. Hide reverses these steps. Animating stays true while either coroutine
 * runs, and each path that drops the looping sound stops it and hands it back to AudioManager.
 */
using System.Collections;
using UnityEngine;

using DG.Tweening;

using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Audio;

namespace JalvaNor.Penguin.Scenes.Corners.Shared
{
	public class CornerLoader : MonoBehaviour 
	{
		[SerializeField] 
		private float minAnimationTime = 0.5F;
		[SerializeField]
		private UiItemBase mainVisual = null;

		[SerializeField]
		private RectTransform loaderVisual = null;

		[SerializeField]
		private Animator loaderAnimator = null;

		[SerializeField, AudioString]
		private string loadingSound;

		/// <summary>
		/// Hashed once, so the animator flag is set by id instead of by string on every call.
		/// </summary>
		private static readonly int AbLoading = Animator.StringToHash("loading");

		/// <summary>
		/// Starts as Data.Invalid until Setup overwrites it.
		/// </summary>
		private Data iconOrigin = Data.Invalid;

		private AudioSource loopingAudio;

		public const string LOADER_DATA_KEY = "cornerloader.data";

		public UiItemBase Visual
		{
			get{ return mainVisual; }
		}

		// Runtime State Properties
		public bool Animating{ get; private set; }
		public bool Visible{ get; private set; }


		// Initialization
		private void Awake()
		{
			if (mainVisual == null)
				mainVisual = GetComponent<UiItemBase>();
		}

		private void OnDisable()
		{
			StopAudio();
		}

		public void Setup(Data iconOriginData)
		{
			this.iconOrigin = iconOriginData;
		}
		
		public void SetInstantVisibility(bool visible)
		{
			gameObject.SetActive(visible);
			mainVisual.SetInstantVisibility(visible);

			// Stops a looping sound left by an interrupted Show, so an instant change does not
			// leave it playing.
			if (loopingAudio != null)
			{
				loopingAudio.Stop();
				AudioManager.Instance.ReleaseAudioSource(loopingAudio);
				loopingAudio = null;
			}

			Visible = visible;
		}

		public void SetVisibility(bool visible)
		{
			if (visible)
			{
				if (Visible)
					return;

				gameObject.SetActive(true);
				// StartCoroutine runs Show up to its first yield straight away, so Visible is
				// already true when this returns and a repeated call is ignored.
				StartCoroutine(Show());
			}
			else
			{
				if (!Visible)
					return;

				StartCoroutine(Hide());
			}
		}

		private IEnumerator Show()
		{
			AudioManager.Instance.PlayAudio(Sounds.Instance.PopIn);
			loopingAudio = AudioManager.Instance.PlayPrivateAudio(Sounds.Instance.GetAudio(loadingSound));
			loopingAudio.loop = true;
			AudioManager.Instance.FadeInAudio(loopingAudio, 0.5f);


			gameObject.SetActive(true);
			Animating = true;
			Visible = true;

			loaderVisual.localScale = Vector3.one;
			// Scale is set to one first, so From() tweens up from zero to full size; the loading
			// animation starts only once that pop-in ends.
			loaderVisual
				.DOScale(0F, 0.5F)
				.From()
				.SetEase(Ease.OutBack)
				.OnComplete(() => { loaderAnimator.SetBool(AbLoading, true); });

			mainVisual.SetVisibility(true);
			yield return new UiItemBase.WaitForAnimationToComplete(mainVisual);
			// Keeps Animating true for at least minAnimationTime (0.5 s by default) after the
			// visual appears.
			yield return new WaitForSeconds(minAnimationTime);
			Animating = false;
		}

		public IEnumerator Hide()
		{
			Animating = true;
			Visible = false;
			AudioManager.Instance.PlayAudio(Sounds.Instance.PopOut);
			if (loopingAudio != null) AudioManager.Instance.FadeOutAudio(loopingAudio, 0.5f);

			loaderAnimator.SetBool(AbLoading, false);
			// Kills a scale tween still running from Show, so its completion callback cannot turn
			// the loading flag back on after it was cleared above.
			loaderVisual.DOKill();
			loaderVisual
				.DOScale(0F, 0.5F)
				.SetEase(Ease.InBack);
			
			mainVisual.SetVisibility(false);
			yield return new UiItemBase.WaitForAnimationToComplete(mainVisual);
			Animating = false;
			
			// The sound was only faded out above; it is stopped and released once the hide
			// animation is done.
			if (loopingAudio != null)
			{
				loopingAudio.Stop();
				AudioManager.Instance.ReleaseAudioSource(loopingAudio);
				loopingAudio = null;
			}
		}

		/// <summary>
		/// Copies an icon's world position, pivot, local rotation and size delta into a valid Data
		/// value, along with the transform reference itself.
		/// </summary>
		public static Data GetDataForIcon(RectTransform iconTransform)
		{
			return new Data
			{
				Valid = true,
				TransformReference = iconTransform,
				Position = iconTransform.position,
				Pivot = iconTransform.pivot,
				Rotation = iconTransform.localEulerAngles,
				SizeDelta = iconTransform.sizeDelta
			};
		}

		public struct Data
		{
			public bool Valid;
			public RectTransform TransformReference;
			public Vector3 Position;
			public Vector2 Pivot;
			public Vector3 Rotation;
			public Vector2	SizeDelta;

			public static Data Invalid
			{
				// Only Valid is set; every other field keeps its default value.
				get { return new Data {Valid = false}; }
			}
		}

		private void StopAudio(){
			if (loopingAudio != null)
			{
				loopingAudio.Stop();
				AudioManager.Instance.ReleaseAudioSource(loopingAudio);
				loopingAudio = null;
			}
		}
		

	}

} // namespace
