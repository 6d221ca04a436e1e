using System;
using JalvaNor.Penguin.UI.Animation;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Animations
{
    /// <summary>
    /// Shows a button by popping its background in then widening it from a hidden size, and hides
    /// by reversing this.
    /// </summary>
    [CreateAssetMenu(menuName = "UiAnimation/Penguin Button")]
    public class PenguinButtonAnimation : UiAnimation
    {
        [Header("Show")] [SerializeField] private AnimationCurve showPanelCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField] private AnimationCurve showVisualCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField] private float popInDuration = .2f;

        [SerializeField] private float scaleInDelay = .1f;
        [SerializeField] private float scaleInDuration = .4f;
        /// <summary>
        /// scaleInOverlap scales when widening begins: with defaults (0.1 + 0.2) * 0.5 = 0.15 s,
        /// partway through the pop.
        /// </summary>
        [SerializeField] private float scaleInOverlap = .5f;

        [Header("Hide")] [SerializeField] private AnimationCurve hidePanelCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField] private AnimationCurve hideVisualCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Size the background shrinks to while centred on its anchors before popping in or out.
        /// </summary>
        [SerializeField] private Vector2 hiddenSizeDelta = new Vector2(108f, 108f);

        [SerializeField] private float scaleOutDuration = .5f;
        [SerializeField] private float popOutDelay = .1f;
        [SerializeField] private float popOutDuration = .2f;
        [SerializeField] private float popOutOverlap = .5f;


        public override void SetVisible(RectTransform target)
        {
            // SetVisible and SetHidden jump straight to the end state; they need a
            // PenguinTextButton on the target.
            target.gameObject.SetActive(true);

            PenguinTextButton button = GetButton(target);
            if (button.Icon != null)
            {
                button.Icon.localScale = Vector3.one;
            }
        }

        public override void SetHidden(RectTransform target)
        {
            target.gameObject.SetActive(false);

            PenguinTextButton button = GetButton(target);
            if (button.Icon != null)
            {
                button.Icon.localScale = Vector3.zero;
            }
        }
        
        public override void AnimateToVisible(RectTransform target, Action onComplete)
        {
            PenguinTextButton btn = GetButton(target);

            // Read before the background is reset, so the widen tween returns to the current
            // laid-out size.
            Vector2 startSizeDelta = btn.Background.sizeDelta;

            btn.Background.localScale = Vector3.zero;
            btn.Background.sizeDelta = hiddenSizeDelta;
            // Both anchors at the centre, so sizeDelta alone gives the background's size while it
            // pops.
            btn.Background.anchorMin = Vector2.one * .5f;
            btn.Background.anchorMax = Vector2.one * .5f;

            target.gameObject.SetActive(true);

            // Example with defaults given under scaleInOverlap.
            float scaleInStart = (scaleInDelay + popInDuration) * scaleInOverlap;

            //Build sequence
            var seq = DOTween.Sequence()
                .SetId(target.GetInstanceID())
                .Append(btn.Background.DOScale(1f, popInDuration).SetEase(Ease.OutBack))
                .AppendInterval(scaleInDelay)
                .Insert(scaleInStart, btn.Background
                    .DOSizeDelta(startSizeDelta, scaleInDuration).SetEase(showPanelCurve))
                .Insert(scaleInStart, btn.Background
                    .DOAnchorMin(Vector2.zero, scaleInDuration).SetEase(showPanelCurve))
                .Insert(scaleInStart, btn.Background
                    .DOAnchorMax(Vector2.one, scaleInDuration).SetEase(showPanelCurve))
                .Insert(scaleInStart,
                    btn.Visual.DOScale(1f, scaleInDuration * .8f).SetEase(showVisualCurve)
                        .SetDelay(scaleInDuration * .2f))
                .OnComplete(() =>
                {
                    // Only reactivates when something turned the object off during the tween.
                    if (!target.gameObject.activeSelf)
                    {
                        SetVisible(target);
                    }

                    onComplete?.Invoke();
                });


            if (btn.Icon != null)
            {
                // The icon grows after the rest, adding 0.1 s to the end.
                seq.Append(btn.Icon.DOScale(Vector3.one, .1f).SetEase(Ease.OutBack));
            }
        }

        public override void AnimateToHidden(RectTransform target, Action onComplete)
        {
            PenguinTextButton btn = GetButton(target);

            // Saved so the hidden state can be undone once the tween is over.
            Vector2 startSizeDelta = btn.Background.sizeDelta;

            var seq = DOTween.Sequence()
                .SetId(target.GetInstanceID())
                .Join(btn.Background
                    .DOAnchorMin(Vector2.one * .5f, scaleOutDuration).SetEase(hidePanelCurve))
                .Join(btn.Background
                    .DOAnchorMax(Vector2.one * .5f, scaleOutDuration).SetEase(hidePanelCurve))
                .Join(btn.Background
                    .DOSizeDelta(hiddenSizeDelta, scaleOutDuration).SetEase(hidePanelCurve))
                .Join(btn.Visual.DOScale(0f, scaleOutDuration * .8f).SetDelay(scaleOutDuration * .2f)
                    .SetEase(hideVisualCurve))
                .AppendInterval(popOutDelay)
                .Insert((scaleOutDuration + popOutDelay) * popOutOverlap,
                    btn.Background.DOScale(0f, popOutDuration).SetEase(Ease.InBack))
                .OnComplete(() =>
                {
                    target.gameObject.SetActive(false);

                    // Puts the layout back to fully stretched so a later show reads the right
                    // start size.
                    btn.Background.sizeDelta = startSizeDelta;
                    btn.Background.anchorMin = Vector2.zero;
                    btn.Background.anchorMax = Vector2.one;
                    btn.Background.localScale = Vector3.one;

                    onComplete?.Invoke();
                });

            if (btn.Icon != null)
            {
                // Inserted at 0 so the icon is gone at the start of the hide.
                seq.Insert(0f, btn.Icon.DOScale(Vector3.zero, .1f).SetEase(Ease.InBack));
            }
        }
        
        /// <summary>
        /// The sequences are tagged with the target's instance ID, so this stops both; true jumps
        /// them to their end and runs OnComplete.
        /// </summary>
        public override void KillAnimation(RectTransform target)
        {
            DOTween.Kill(target.GetInstanceID(), true);
        }


        private PenguinTextButton GetButton(Component target)
        {
            return target.gameObject.GetComponent<PenguinTextButton>();
        }
    }
}
