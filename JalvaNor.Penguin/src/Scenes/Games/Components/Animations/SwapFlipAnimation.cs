/*
 * Plays a 0.3-second flip: the target squashes to zero width, onSwap fires at that midpoint, and
 * the target scales back to its saved size before onComplete runs. The flip sound starts together
 * with the animation.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Animations
{
    public class SwapFlipAnimation : CMSwap.SwapAnimation
    {
        private const float duration = .3f;

        public override void Animate(Transform transform, System.Action onComplete, System.Action onSwap)
        {
            var s = DOTween.Sequence();
            var scale = transform.localScale;
            // Width goes to 0 while height and depth grow 10%; onSwap runs when this half ends,
            // while the object is edge-on.
            s.Join(transform.DOScale(Vector3.Scale(scale, new Vector3(0, 1.1f, 1.1f)), duration * .5f).SetEase(Ease.InOutSine)
                .OnComplete(() => onSwap?.Invoke()));
            s.Append(transform.DOScale(scale, duration * .5f).SetEase(Ease.InOutSine));
            s.OnComplete(() => onComplete?.Invoke());
            s.Play();

            AudioManager.Instance.PlayAudio(Sounds.Instance.FlipCard);
        }
    }
}
