/*
 * Positions and scales a shadow sprite to suggest how high an object is raised. A height from 0 to
 * 1 blends the shadow's offset and scale between fixed pressed and lifted values. The SetHigh,
 * SetNormal and SetPressed presets change the height and reapply it, and so do enabling the
 * component and AddShadow.
 */
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using UnityEngine;

public class CMShadowBehaviour : CMComponent
{
  /// <summary>
  /// The shadow falls down and to the right, and the direction is normalized before use.
  /// </summary>
  private static readonly Vector3 LightDirection = new Vector3(1, -1);
  private const float standardShadowDistance = 0.002f;
  private const float liftedShadowDistance = 0.01f;
  private const float standardShadowSize = 1.02f;
  private const float liftedShadowSize = 0.95f;
  [SerializeField]
  private SpriteRenderer shadow;
  [SerializeField]
  private float height;

  protected override void RequireComponentCheck()
  {
  }

  protected override void OnEnable()
  {
    base.OnEnable();
    UpdateShadow();
  }

  public void UpdateShadow()
  {
    if (shadow == null)
      return;
    // The offset scales with screen height: height 0.2 gives Lerp(0.002, 0.01, 0.2) = 0.0036 of
    // the screen height along the light direction, and Lerp clamps height to the 0..1 range.
    shadow.transform.localPosition = LightDirection.normalized * LayoutHelper.GetScreenSize().y *
                                     Mathf.Lerp(CMShadowBehaviour.standardShadowDistance, CMShadowBehaviour.liftedShadowDistance, height);
    // A raised object gets a smaller shadow: height 1 gives a scale of 0.95 and height 0 gives
    // 1.02.
    shadow.transform.localScale = Vector3.one *
                                  Mathf.Lerp(standardShadowSize, liftedShadowSize, height);
  }

  public void SetHigh()
  {
    height = 1f;
    UpdateShadow();
  }

  public void SetNormal()
  {
    height = 0.2f;
    UpdateShadow();
  }

  public void SetPressed()
  {
    height = 0f;
    UpdateShadow();
  }

  public void AddShadow(SpriteRenderer shadowRenderer)
  {
    shadow = shadowRenderer;
    UpdateShadow();
  }
}
