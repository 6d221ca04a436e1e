/*
 * Shows or hides a UI element by changing the min and preferred sizes on its LayoutElement, so a
 * surrounding layout can grow it or collapse it. SetVisible and SetHidden apply those sizes at
 * once. AnimateToVisible and AnimateToHidden tween the same sizes with DOTween, using the timing
 * from the show or hide definition. KillAnimation stops tweens bound to that LayoutElement, which
 * is the component every tween here is created on.
 */
using System;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Animation
{
  [CreateAssetMenu(menuName = "UiAnimation/LayoutElement")]
  public class UiLayoutAnimation : UiAnimation
  {
    [Header("Visible")]
    [SerializeField]
    private Vector2 visiblePreferredSize = Vector2.one;

    [SerializeField]
    private Vector2 visibleMinimumSize = Vector2.one;

    [Header("Hidden")]
    [SerializeField]
    private Vector2 hiddenPreferredSize = Vector2.zero;

    [SerializeField]
    private Vector2 hiddenMinimumSize = Vector2.zero;

    /// <summary>
    /// Duration, Delay and Ease for each direction are read from these two definitions.
    /// </summary>
    [SerializeField]
    private UiAnimationDefinition showConfiguration;

    [SerializeField]
    private UiAnimationDefinition hideConfiguration;

    public override void SetVisible(RectTransform target)
    {
      // Min and preferred sizes are both set, so the layout treats the element as having that size
      // whether it reads minimums or preferences.
      LayoutElement layoutElement = target.gameObject.GetComponent<LayoutElement>(true);
      layoutElement.minWidth = this.visibleMinimumSize.x;
      layoutElement.minHeight = this.visibleMinimumSize.y;
      layoutElement.preferredWidth = this.visiblePreferredSize.x;
      layoutElement.preferredHeight = this.visiblePreferredSize.y;
    }

    public override void SetHidden(RectTransform target)
    {
      LayoutElement layoutElement = target.gameObject.GetComponent<LayoutElement>(true);
      layoutElement.minWidth = this.hiddenMinimumSize.x;
      layoutElement.minHeight = this.hiddenMinimumSize.y;
      layoutElement.preferredWidth = this.hiddenPreferredSize.x;
      layoutElement.preferredHeight = this.hiddenPreferredSize.y;
    }

    public override void AnimateToVisible(RectTransform target, Action onComplete)
    {
      LayoutElement component = target.gameObject.GetComponent<LayoutElement>(true);
      // Both tweens are joined into one sequence, so they start together with the same delay and
      // ease, and onComplete fires once, after both have ended.
      DOTween.Sequence().Join(component.DOMinSize(this.visibleMinimumSize, this.showConfiguration.Duration).SetDelay(this.showConfiguration.Delay).SetEase(this.showConfiguration.Ease)).Join(component.DOPreferredSize(this.visiblePreferredSize, this.showConfiguration.Duration).SetDelay(this.showConfiguration.Delay).SetEase(this.showConfiguration.Ease)).OnComplete(() =>
      {
        onComplete?.Invoke();
      });
    }

    public override void AnimateToHidden(RectTransform target, Action onComplete)
    {
      LayoutElement component = target.gameObject.GetComponent<LayoutElement>(true);
      // Mirrors AnimateToVisible with the hidden sizes and hide timing; without a LayoutGroup
      // parent these size changes have no visible effect.
      DOTween.Sequence().Join(component.DOMinSize(this.hiddenMinimumSize, this.hideConfiguration.Duration).SetDelay(this.hideConfiguration.Delay).SetEase(this.hideConfiguration.Ease)).Join(component.DOPreferredSize(this.hiddenPreferredSize, this.hideConfiguration.Duration).SetDelay(this.hideConfiguration.Delay).SetEase(this.hideConfiguration.Ease)).OnComplete(() =>
      {
        onComplete?.Invoke();
      });
    }

    public override void KillAnimation(RectTransform target)
    {
      // Kill targets the LayoutElement rather than the RectTransform, matching the object the
      // DOMinSize and DOPreferredSize tweens belong to.
      DOTween.Kill(target.gameObject.GetComponent<LayoutElement>(true));
    }
  }
}
