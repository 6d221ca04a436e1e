/*
 * One buy button on the store page. Callers set its product and labels, and while the button is
 * enabled it listens to IAPManager purchase events. A completed purchase of its own product
 * disables the button and shows "Bought". Failed and processed purchases are reported in localised
 * popups.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Services;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class PenguinIAPButton : MonoBehaviour
{

  [SerializeField]
  private TextMeshProUGUI title;

  [SerializeField]
  private TextMeshProUGUI description;

  [SerializeField]
  private TextMeshProUGUI price;

  private Product product;

  private void OnEnable()
  {
    // Subscribing in OnEnable and unsubscribing in OnDisable means a disabled or destroyed button
    // receives no events.
    IAPManager.Instance.OnPurchaseProductComplete += OnPurchaseProductComplete;
    IAPManager.Instance.OnPurchaseProductFailed += OnPurchaseProductFailed;
    IAPManager.Instance.OnPurchaseProcessed += OnPurchaseProcessed;
  }

  private void OnDisable()
  {
    IAPManager.Instance.OnPurchaseProductComplete -= OnPurchaseProductComplete;
    IAPManager.Instance.OnPurchaseProductFailed -= OnPurchaseProductFailed;
    IAPManager.Instance.OnPurchaseProcessed -= OnPurchaseProcessed;
  }

  public void SetTitle(string t)
  {
    title.text = t;
  }

  public void SetDescription(string d)
  {
    description.text = d;
  }

  public void SetPrice(string p)
  {
    price.text = p;
  }

  public void SetProduct(Product product)
  {
    this.product = product;
  }

  private void OnPurchaseProductComplete(Product product)
  {
    // Every button receives every completion event, so only the button holding the same product
    // reacts.
    if (this.product != null && this.product.Equals(product))
    {
      base.GetComponent<Button>().interactable = false;
      SetPrice("Bought");
    }
  }

  private void OnPurchaseProductFailed(Product product, PurchaseFailureReason reason)
  {
    // The failure reason's enum name is used as the localisation key for the popup body.
    PopupView.Show(LanguageManager.Instance.GetLocalisedString("Purchase failed"),
      LanguageManager.Instance.GetLocalisedString(reason.ToString()),
      LanguageManager.Instance.GetLocalisedString("Ok"));
  }

  private void OnPurchaseProcessed(Product product, ServiceException e)
  {
    // Errors are handled before the product check, so a processed purchase with an error shows a
    // popup whichever product it concerns.
    if (e != null)
    {
      // Three Apple errors share the FAILED title, the unavailable error gets its own title, and
      // any other error falls through to ERROR. Each title includes the error code, and each body
      // shows the product id and store-specific id.
      if (e.Error.Equals(ServiceError.APPLE_SERVICES_FAILED)
          || e.Error.Equals(ServiceError.APPLE_PURCHASE_FAILED)
          || e.Error.Equals(ServiceError.APPLE_PURCHASE_HACKED))
      {
        PopupView.Show(LanguageManager.Instance.GetLocalisedString("FAILED (" + e.Error.Code + ")"),
          LanguageManager.Instance.GetLocalisedString(product.definition.id + " - " +
                                                      product.definition.storeSpecificId),
          LanguageManager.Instance.GetLocalisedString("OK"));
      }
      else if (e.Error.Equals(ServiceError.APPLE_PURCHASE_UNAVAILABLE))
      {
        PopupView.Show(LanguageManager.Instance.GetLocalisedString("UNAVAILABLE (" + e.Error.Code + ")"),
          LanguageManager.Instance.GetLocalisedString(product.definition.id + " - " +
                                                      product.definition.storeSpecificId),
          LanguageManager.Instance.GetLocalisedString("OK"));
      }
      else
      {
        PopupView.Show(LanguageManager.Instance.GetLocalisedString("ERROR (" + e.Error.Code + ")"),
          LanguageManager.Instance.GetLocalisedString(product.definition.id + " - " +
                                                      product.definition.storeSpecificId),
          LanguageManager.Instance.GetLocalisedString("OK"));
      }
    }
    else if (this.product != null && this.product.Equals(product))
    {
      PopupView.Show(LanguageManager.Instance.GetLocalisedString("Activation successful"),
        LanguageManager.Instance.GetLocalisedString(product.definition.id + " - " +
                                                    product.definition.storeSpecificId),
        LanguageManager.Instance.GetLocalisedString("OK"));
    }
  }
}
