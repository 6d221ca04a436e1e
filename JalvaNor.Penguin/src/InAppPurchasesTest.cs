/*
 * Builds a test store page. Once the catalog is loaded, each item in the picture product group
 * becomes a non-consumable IAP product with a platform-specific store ID, and the list is passed
 * to IAPManager.Init. When the store reports that it has initialized, one buy button per product
 * is instantiated under the container and the restore button is enabled. The field d holds the
 * time the catalog finished loading, and the debug logs print the milliseconds elapsed since then.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.UI.Log;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class InAppPurchasesTest : MonoBehaviour
{
  [SerializeField]
  private Transform     container;
  [SerializeField]
  private PenguinIAPButton buyButtonPrefab;
  [SerializeField]
  private Button    restoreButton;

  private DateTime d;

  private void Awake()
  {
    // The restore button stays disabled until the store has initialized.
    restoreButton.interactable = false;
  }

  private void Start()
  {
    PenguinLogger.Init();
    // The handler is subscribed before either path below reaches IAPManager.Init.
    IAPManager.Instance.OnInitialized += OnInitializedStore;

    if (CatalogManager.Instance.CatalogLoaded)
    {
      // When the catalog is already loaded, the completion handler runs directly with no error.
      LoadCatalogComplete(null);
    }
    else
    {
      CatalogManager.Instance.LoadCatalog(LoadCatalogComplete);
    }
  }

  private void Update()
  {
    
  }

  private void LoadCatalogComplete(ServiceException obj)
  {
    // Elapsed times in the later logs are measured from here, so the first log reads close to
    // zero.
    d = DateTime.Now;
    PLog.Debug(string.Format("Load catalog complete [1] {0:N}", (DateTime.Now - d).TotalMilliseconds));

    WapitiProductGroup productGroup = CatalogManager.Instance.GetPictureProductGroup();

    List<JalvaNor.Penguin.Source.Model.WapitiCatalogItem> catalogItems =
      CatalogManager.Instance.GetCatalogItemsForGroup(productGroup.Key);

    List<IAPProduct> productList = new List<IAPProduct>();

    for (int i = 0; i < catalogItems.Count; i++)
    {
      JalvaNor.Penguin.Source.Model.WapitiCatalogItem item = catalogItems[i];

      IAPProduct product = new IAPProduct();
      product.ID = item.ProductKey;

      // On any other platform StoreSpecificProductID is left unset.
      switch (Application.platform)
      {
        case RuntimePlatform.IPhonePlayer:
        case RuntimePlatform.OSXEditor:
          // iOS and the macOS editor both read the iOS product key from the item's meta
          // properties.
          product.StoreSpecificProductID = item.Product.GetMetaProperty("ios_product");
          break;
        case RuntimePlatform.Android:
          product.StoreSpecificProductID = item.Product.GetMetaProperty("google_product");
          break;

      }

      // Every catalog item is registered as non-consumable.
      product.ProductType = ProductType.NonConsumable;
      productList.Add(product);
    }

    IAPManager.Instance.Init(productList.ToArray());

    PLog.Debug(string.Format("Load catalog complete [2] {0:N}", (DateTime.Now - d).TotalMilliseconds));
  }

  private void OnInitializedStore(Product[] products)
  {
    PLog.Debug(string.Format("On initialized store [1] {0:N}", (DateTime.Now - d).TotalMilliseconds));
    restoreButton.interactable = true;

    foreach (Product product in products)
    {
      LoadProduct(product);
    }

    PLog.Debug(string.Format("On initialized store [2] {0:N}", (DateTime.Now - d).TotalMilliseconds));
  }

  private void LoadProduct(Product product)
  {
    if (product == null)
    {
      PLog.Error("[IAP Test] Couldn't load product, product is null.");
      return;
    }

    PenguinIAPButton instantiatedButton = Instantiate(buyButtonPrefab);
    instantiatedButton.transform.SetParent(container);
    instantiatedButton.transform.ResetTransform();
    instantiatedButton.SetProduct(product);
    instantiatedButton.SetTitle(product.metadata.localizedTitle);
    instantiatedButton.SetDescription(product.metadata.localizedDescription);
    // A product that already has a receipt shows "Bought" and its button is disabled.
    instantiatedButton.SetPrice(product.hasReceipt ? "Bought" : product.metadata.localizedPriceString);
    instantiatedButton.GetComponent<Button>().interactable = !product.hasReceipt;
    // The lambda captures this product, so each button buys its own product by its definition id.
    instantiatedButton.GetComponent<Button>().onClick.AddListener(
      () =>
      {
        PLog.Info("[IAP Test] Trying to buy product '" + product.definition.id + "'");
        IAPManager.Instance.BuyProduct(product.definition.id);
      });
  }

  public void Restore()
  {
    IAPManager.Instance.RestorePurchases();
  }
}
