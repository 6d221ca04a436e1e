/*
 * Shows and hides a notification panel with a title and body text. ShowNotification picks one of
 * three icons and a title colour according to the Ok, Warning or Error type.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Colors;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;

public class NotificationContainer : MonoBehaviour
{
  public enum Type
  {
    Ok       = 0,
    Warning  = 1,
    Error    = 2,
  };

  [SerializeField]
  private UiItemBase      containerView;
  [SerializeField]
  private UiItemBase      notificationIconOk;
  [SerializeField]
  private UiItemBase      notificationIconWarning;
  [SerializeField]
  private UiItemBase      notificationIconError;
  [SerializeField]
  private TextMeshProUGUI notificationTitle;
  [SerializeField]
  private TextMeshProUGUI notificationText;
  [SerializeField]
  private ColorReference  okColor;
  [SerializeField]
  private ColorReference  warningColor;
  [SerializeField]
  private ColorReference  errorColor;

  public void ShowNotification(Type type, string title, string text)
  {
    // All icons are first hidden instantly, so only the one for the current type then animates in
    // through SetVisibility. A value outside the enum leaves every icon hidden and the title
    // colour unchanged.
    containerView.SetVisibility(true);
    notificationIconOk.SetInstantVisibility(false);
    notificationIconWarning.SetInstantVisibility(false);
    notificationIconError.SetInstantVisibility(false);

    if (type == Type.Ok)
    {
      notificationIconOk.SetVisibility(true);
      // The colour is applied through a PenguinColorSetter component expected on the title object,
      // using the ColorReference that matches the type.
      notificationTitle.GetComponent<PenguinColorSetter>().SetColorReference(okColor);
    }
    else if (type == Type.Warning)
    {
      notificationIconWarning.SetVisibility(true);
      notificationTitle.GetComponent<PenguinColorSetter>().SetColorReference(warningColor);
    }
    else if (type == Type.Error)
    {
      notificationIconError.SetVisibility(true);
      notificationTitle.GetComponent<PenguinColorSetter>().SetColorReference(errorColor);
    }

    notificationTitle.text = title;
    notificationText.text = text;
  }

  public void HideNotification()
  {
    // Only the container is hidden; the icons and text keep their state until the next
    // ShowNotification call.
    containerView.SetVisibility(false);
  }
}
