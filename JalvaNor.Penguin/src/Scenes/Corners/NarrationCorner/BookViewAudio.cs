/*
 * Plays a book's narration clip and ties its volume and pause state to page flips. Load first runs
 * the base load, then fetches the clip for the current language from the asset bundle into the
 * AudioSource. During a flip the volume falls as the tween advances. A completed flip pauses
 * playback and restores the volume a moment later. A cancelled flip, or Play while the volume is
 * below full, starts a coroutine that raises the volume again, and Pause stops that coroutine
 * through the shared fadeRoutine handle. The pause/play button's sprite, visibility and the global
 * BookViewSettings.IsPaused flag are kept in step from here.
 */
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using DG.Tweening;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
{
    [RequireComponent(typeof(BookView))]
    public class BookViewAudio : BookViewComponent
    {
        [Header("Controls")]
        [SerializeField] protected Button btnPausePlay;
        [SerializeField] private Image icoPausePlay;
        [SerializeField] private Sprite spritePlay;
        [SerializeField] private Sprite spritePause;

        [Header("Other")]
        [SerializeField] protected AudioSource audioSource;

        [SerializeField] private Coroutine fadeRoutine;
        private float maxVolume = 1f;

        public Button ButtonPausePlay => btnPausePlay;

        public AudioSource Source => audioSource;

        public override IEnumerator Load(AssetBundle assetBundle, XmlDocument doc)
        {
            yield return base.Load(assetBundle, doc);
            // The clip path comes from the language selected at the moment Load runs, so a later
            // language change has no effect until audio is loaded again.
            yield return LoadAudioFromPath(assetBundle, BookViewSettings.Read.CurrentLanguage.AudioPath);
        }

        public IEnumerator LoadAudioFromPath(AssetBundle assetBundle, string audioPath)
        {
            var audioClipRequest = assetBundle.LoadAssetAsync<AudioClip>(audioPath);
            yield return audioClipRequest;

            var audio = audioClipRequest.asset as AudioClip;

            // The `as` cast yields null when the asset is missing or is not an AudioClip; the
            // error is reported and the AudioSource keeps whatever clip it had before.
            if (audio == null)
            {
                bookViewComponent.CatchError("Failed to load audio '" + audioPath + "'.");
                yield break;
            }

            audioSource.clip = audio;
        }

        protected override void OnBeginFlip()
        {
        }

        protected override void OnTween(float progress)
        {
            // Volume falls linearly with flip progress: at 0.25 it is 0.75, and at 1 the source is
            // silent.
            audioSource.volume = 1f - progress;
        }

        public override void OnFlipComplete()
        {
            // The volume comes back only after 0.1 seconds, and the source is paused straight
            // away, so the next Play starts at full volume rather than fading in.
            Invoke(nameof(ResetVolume), 0.1f);
            SetPauseButton(true);
            Pause();
        }

        protected override void OnCancelFlip()
        {
            StartFadeRoutine();
        }

        private void StartFadeRoutine()
        {
            // Only the most recently started fade is held in fadeRoutine, so that is the one Pause
            // can stop.
            fadeRoutine = StartCoroutine(FadeAudioBackIn());
        }

        private void ResetVolume()
        {
            audioSource.volume = maxVolume;
        }

        public void Pause()
        {
            audioSource.Pause();

            // Stopping the fade leaves the volume wherever it had reached; the next Play sees it
            // below 1 and starts a new fade.
            if (fadeRoutine != null)
            {
                StopCoroutine(fadeRoutine);
            }
        }

        public void Play()
        {
            // A volume left low by a flip tween or an interrupted fade is brought back gradually
            // instead of jumping to full.
            if (audioSource.volume < 1f)
            {
                StartFadeRoutine();
            }

            audioSource.Play();
        }

        public void SetPauseButton(bool paused)
        {
            // The paused state is global, and NarrationCornerView reads it when opening settings
            // to remember whether to resume.
            BookViewSettings.IsPaused = paused;
            SetPlaySprite(paused);

            // Only unpausing forces the button visible; pausing leaves its visibility as it is.
            if (!paused)
            {
                SetPlayVisibility(true);
            }
        }

        public void SetPlaySprite(bool paused)
        {
            // The icon shows the action the button will take: while paused it shows the play
            // sprite.
            icoPausePlay.sprite = paused ? spritePlay : spritePause;
        }

        public void SetPlayVisibility(bool state)
        {
            var parentComposite = ButtonPausePlay.GetComponentInParent<UiItemComposite>();

            // While the enclosing composite is hidden, the button is left untouched so it does not
            // appear inside a hidden group.
            if (parentComposite != null && parentComposite.Visible == false)
            {
                return;
            }

            var buttonUiItem = ButtonPausePlay.GetComponent<UiItem>();
            // Running tweens on the button's UiItem are killed first so an earlier show or hide
            // animation cannot override the new state.
            DOTween.Kill(buttonUiItem);
            buttonUiItem.SetVisibility(state);
            ButtonPausePlay.interactable = state;
        }

        private IEnumerator FadeAudioBackIn()
        {
            while (audioSource.volume < maxVolume)
            {
                // Volume rises by the frame time each frame, so a fade from 0 to 1 takes about one
                // second.
                audioSource.volume += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // This snaps any overshoot back to maxVolume, for example 0.98 + 0.033 = 1.013 becomes
            // 1.
            ResetVolume();
        }
    }
}
