/*
 * Shows a panel at anchored position zero and hides it by moving it off by one full width or
 * height in a chosen direction, either instantly or with a DOTween tween on anchoredPosition. Show
 * and hide each have their own timing and direction, so a panel can enter from one side and leave
 * by another.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalvaNor.Penguin.UI.Animation
{
  [CreateAssetMenu(menuName = "UiAnimation/Slide InOut")]
  public class UiSlideInOut : UiAnimation
  {
    public enum SlideDirection
    {
      Left,
      Right,
      Up,
      Down
    }

    [Header("Show")]
    [SerializeField]
    private UiAnimationDefinition showConfiguration;

    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the field name slideDirection.
    /// </summary>
    [FormerlySerializedAs("slideDirection")]
    [SerializeField]
    private UiSlideInOut.SlideDirection slideInDirection;

    [Header("Hide")]
    [SerializeField]
    private UiAnimationDefinition hideConfiguration;

    [SerializeField]
    private UiSlideInOut.SlideDirection slideOutDirection;

    public override void SetVisible(RectTransform target)
    {
      // Vector3.zero converts implicitly to a Vector2 zero.
      target.anchoredPosition = Vector3.zero;
    }

    public override void SetHidden(RectTransform target)
    {
      // Hiding uses the in direction, so the next AnimateToVisible slides in from that side.
      target.anchoredPosition = this.GetHiddenPosition(target, this.slideInDirection);
    }

    public override void AnimateToVisible(RectTransform target, Action onComplete)
    {
      target.DOAnchorPos(Vector3.zero, this.showConfiguration.Duration).SetDelay(this.showConfiguration.Delay).SetEase(this.showConfiguration.Ease).OnComplete(() =>
      {
        onComplete?.Invoke();
      });
    }

    public override void AnimateToHidden(RectTransform target, Action onComplete)
    {
      target.DOAnchorPos(this.GetHiddenPosition(target, this.slideOutDirection), this.hideConfiguration.Duration).SetDelay(this.hideConfiguration.Delay).SetEase(this.hideConfiguration.Ease).OnComplete(() =>
      {
        onComplete?.Invoke();
      });
    }

    /// <summary>
    /// Example: for a rect 400 wide, Right gives (400,0,0); for one 300 high, Up gives (0,300,0).
    /// Unknown values fall back to Left.
    /// </summary>
    private Vector3 GetHiddenPosition(RectTransform target, UiSlideInOut.SlideDirection direction)
    {
      switch (direction)
      {
        case UiSlideInOut.SlideDirection.Left:
        default:
          return Vector3.left * target.rect.width;
        case UiSlideInOut.SlideDirection.Right:
          return Vector3.right * target.rect.width;
        case UiSlideInOut.SlideDirection.Up:
          return Vector3.up * target.rect.height;
        case UiSlideInOut.SlideDirection.Down:
          return Vector3.down * target.rect.height;
      }
    }

    public override void KillAnimation(RectTransform target)
    {
      // DOKill stops the DOAnchorPos tweens, which use the RectTransform as their target.
      target.DOKill();
    }
  }
}
