/*
 * Holds the spot and shadow renderers of a shadow built by CreateShadow and builds DOTween
 * sequences that fade them in or out. Entry plays the pop sound, fades and grows the spot, then
 * fades the shadow back to its own alpha. Exit fades both to transparent within 0.2 seconds while
 * the spot shrinks to 90%.
 */
using JalvaNor.Penguin.Audio;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    public class ShadowObject
    {
        public const string ShadowObjectKey = "penguin.game.shadowobject";

        public static readonly Color SpotColor = new(1, 1, 1, 0.4f);
        public static readonly Color ShadowColor = new(0, 0, 0, 0.7f);

        private const float spotScale = 0.9f;
        private const float fadeInDuration = 0.3f;
        private const float fadeOutDuration = 0.2f;

        public SpriteRenderer SpotRenderer;
        public SpriteRenderer ShadowRenderer;

        public Tween AnimateInAnimation()
        {
            // The alpha is read before it is zeroed, so the fade-in restores the renderer's alpha,
            // for example 0.7 for ShadowColor.
            var originalAlpha = ShadowRenderer.color.a;
            var c = ShadowRenderer.color;
            c.a = 0;
            ShadowRenderer.color = c;

            var sequence = DOTween.Sequence();
            AnimationHelper.InsertAudio(sequence, Sounds.Instance.PopAnimation);

            // From() runs each tween from the given value back to the current one: the spot goes
            // from alpha 0, and from 90% of its x scale, to its present state.
            sequence.Insert(0, SpotRenderer.DOFade(0, fadeInDuration).From().SetEase(Ease.OutBack));
            sequence.Insert(0, SpotRenderer.transform.DOScale(SpotRenderer.transform.localScale.x * spotScale, 0.18f).From().SetEase(Ease.InSine));
            // Starts at 0.1 seconds and lasts 0.2, so the shadow finishes with the spot at 0.3
            // seconds.
            sequence.Insert(0.1f, ShadowRenderer.DOFade(originalAlpha, fadeInDuration - 0.1f).SetEase(Ease.InSine));

            return sequence;
        }

        public Tween AnimateOutAnimation()
        {
            var sequence = DOTween.Sequence();

            sequence.Insert(0, SpotRenderer.DOFade(0, fadeOutDuration).SetEase(Ease.InOutSine));
            // The spot shrinks to 90% of its x scale within 0.12 seconds (0.2 × 0.6).
            sequence.Insert(0, SpotRenderer.transform.DOScale(SpotRenderer.transform.localScale.x * spotScale, fadeOutDuration * 0.6f).SetEase(Ease.OutSine));
            sequence.Insert(0, ShadowRenderer.DOFade(0, fadeOutDuration).SetEase(Ease.InOutSine));

            return sequence;
        }
    }
}
