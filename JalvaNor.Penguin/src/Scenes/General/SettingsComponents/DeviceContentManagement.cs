/*
 * Lists content stored on the device in six categories chosen by each item's license and product,
 * and lets the user delete it, export it to zip files or import zip bundles. LoadContent pulls the
 * device list from CatalogManager, and InstantiateItemView routes each item into a category. The
 * selection is gathered across categories in the order LoadBehaviours added them. Delete and
 * import change storage, then reload local bundles, refresh catalog items and rebuild the whole
 * list. Export and import do their zip work on background tasks, one file at a time, behind a
 * popup whose text and cancel button are driven through updater fields shared with the cancel
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using Crosstales.FB;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    /// <summary>
    /// Fills the shared categories list and overrides selection, clearing and size refresh for
    /// content held on this device.
    /// </summary>
    public class DeviceContentManagement : ContentManagement
    {
        private const string TAG = nameof(DeviceContentManagement);

        [Header("Buttons")]
        [SerializeField] private Button deleteSelectionButton;
        [SerializeField] private Button exportSelectionButton;
        [SerializeField] private Button importButton;

        /// <summary>
        /// The six categories that InstantiateItemView can route an item into, with other as the
        /// fallback for anything not matched elsewhere.
        /// </summary>
        [Header("Content categories")]
        [SerializeField] private ContentManagementCategory purchased;
        [SerializeField] private ContentManagementCategory borrowed;
        [SerializeField] private ContentManagementCategory demo;
        /// <summary>
        /// pb and avi hold subscribed items whose book type is Picture or Avi respectively.
        /// </summary>
        [SerializeField] private ContentManagementCategory pb;
        [SerializeField] private ContentManagementCategory avi;
        [SerializeField] private ContentManagementCategory other;
        
        [Header("Import")]
        [SerializeField] private GameObject importProgressOverlay;
        [SerializeField] private TextMeshProUGUI importProgressText;
        /// <summary>
        /// Its button is wired to CancelImport in OnEnable, next to the popup's own cancel button.
        /// </summary>
        [SerializeField] private PenguinTextButton importProgressCancel;
        /// <summary>
        /// Popup handles for a running import: the description updater shows per-file progress, the
        /// dismiss updater lets CancelImport relabel and disable the cancel button, and ManualClose
        /// closes the popup once the reload finishes.
        /// </summary>
        private PopupView.PopupUpdater importDescriptionUpdater;
        private PopupView.PopupUpdater importDismissUpdater;
        private PopupView.ManualClose importManualClose;
        /// <summary>
        /// Set only while an import loop runs and nulled in finally, which is why CancelImport uses
        /// a null-conditional Cancel.
        /// </summary>
        private CancellationTokenSource importCancellationTokenSource;
        
        /// <summary>
        /// Export counterparts of the import handles; here the popup is closed in ExportSelection's
        /// finally rather than after a reload.
        /// </summary>
        private PopupView.PopupUpdater exportDescriptionUpdater;
        private PopupView.PopupUpdater exportDismissUpdater;
        private PopupView.ManualClose exportManualClose;
        private CancellationTokenSource exportCancellationTokenSource;

        protected override void Start()
        {
            base.Start();
            
            // All three buttons start hidden; the default behaviour's Setup then shows delete on
            // every platform and export and import only on desktop platforms.
            deleteSelectionButton.gameObject.SetActive(false);
            exportSelectionButton.gameObject.SetActive(false);
            importButton.gameObject.SetActive(false);

            SetBehaviour(new DeviceContentManagementDefaultBehaviour(this));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Each listener added here is removed in OnDisable, so re-enabling the panel does not
            // register a second copy.
            deleteSelectionButton.onClick.AddListener(RequestDeleteSelection);
            exportSelectionButton.onClick.AddListener(ExportSelection);
            importButton.onClick.AddListener(Import);
            importProgressCancel.Button.onClick.AddListener(CancelImport);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            deleteSelectionButton.onClick.RemoveListener(RequestDeleteSelection);
            exportSelectionButton.onClick.RemoveListener(ExportSelection);
            importButton.onClick.RemoveListener(Import);
            importProgressCancel.Button.onClick.RemoveListener(CancelImport);
        }
        
        protected override void LoadBehaviours()
        {
            // This order is the order that Selection, ClearAllContent and CheckAllSizes walk the
            // categories, so it also sets the order in which items are deleted or exported.
            categories.Add(purchased);
            categories.Add(borrowed);
            categories.Add(demo);
            categories.Add(pb);
            categories.Add(avi);
            categories.Add(other);
        }

        protected override void LoadContent()
        {
            List<WapitiCatalogItem> catalogItems = CatalogManager.Instance.GetSettingsContentDeviceList();
            foreach (WapitiCatalogItem item in catalogItems)
            {
                InstantiateItemView(item);
            }
            
            // Runs the same handler each row toggle fires, passing false, once the rows have been
            // rebuilt.
            AnyValueChangedEvent(false);
        }

        /// <summary>
        /// Examples: a borrowed item goes to borrowed, and a subscribed item with book type Picture
        /// goes to pb. A purchased non-Book product, a subscribed item with book type NotApplicable
        /// or Unknown, an item with no license, and any unrecognised license or book type (logged
        /// as a warning) all fall through to other.
        /// </summary>
        protected override void InstantiateItemView(WapitiCatalogItem item)
        {
            SettingsContentItemView categoryView = null;
            // The activated license wins; LicenseToActivate is used only when there is no
            // activation or its license is null.
            var license = item.Activation?.License ?? item.LicenseToActivate;
            var productType = item.Product;
            if (license != null)
            {
                switch (license.Type)
                {
                    // A purchased item gets a view only when its product is a Book; any other
                    // purchased product ends up in "other".
                    case Model.Wapiti.WapitiLicense.WapitiLicenseType.Purchased:
                        if (productType.ProductType == Model.Wapiti.WapitiProduct.WapitiProductType.Book)
                        {
                            categoryView = purchased.Create();
                        }
                        break;
                    case Model.Wapiti.WapitiLicense.WapitiLicenseType.Borrowed:
                        categoryView = borrowed.Create();
                        break;
                    case Model.Wapiti.WapitiLicense.WapitiLicenseType.Demo:
                        categoryView = demo.Create();
                        break;
                    case Model.Wapiti.WapitiLicense.WapitiLicenseType.Subscribed:
                        switch (productType.BookType)
                        {
                            case Model.Wapiti.WapitiProduct.WapitiProductBookType.NotApplicable:
                            case Model.Wapiti.WapitiProduct.WapitiProductBookType.Unknown:
                                // do nothing
                                break;
                            case Model.Wapiti.WapitiProduct.WapitiProductBookType.Picture:
                                categoryView = pb.Create();
                                break;
                            case Model.Wapiti.WapitiProduct.WapitiProductBookType.Avi:
                                categoryView = avi.Create();
                                break;
                            default:
                                PLog.Warning(TAG, $"Unknown book type '{productType.BookType}'");
                                break;
                        }
                        break;
                    case Model.Wapiti.WapitiLicense.WapitiLicenseType.Unknown:
                    default:
                        PLog.Warning(TAG, $"Unknown license type '{license.Type}'");
                        break;
                }
            }
            
            if (categoryView == null)
            {
                categoryView = other.Create();
            }

            // Reached only if the other category's Create itself returns null, in which case the
            // item gets no row.
            if (categoryView == null)
            {
                return;
            }
            
            categoryView.SetData(item);
            categoryView.RefreshData();
            // Each row's toggle feeds AnyValueChangedEvent, so selection changes reach the base
            // class.
            categoryView.Toggle.onValueChanged.AddListener(AnyValueChangedEvent);
        }

        /// <summary>
        /// Delete and export need a selection, while import is enabled only when nothing is
        /// selected, so these buttons are never enabled together.
        /// </summary>
        protected override void AnySelected(bool anySelected)
        {
            deleteSelectionButton.GetComponent<ContentManagementInteractable>().SetInteractable(anySelected);
            exportSelectionButton.GetComponent<ContentManagementInteractable>().SetInteractable(anySelected);
            importButton.GetComponent<ContentManagementInteractable>().SetInteractable(!anySelected);
        }

        /// <summary>
        /// Asks for confirmation first; DeleteSelection runs only from the popup's delete button,
        /// and cancel does nothing.
        /// </summary>
        private void RequestDeleteSelection()
        {
            PopupView.Show(LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.delete.title"),
                LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.delete.desc"), 
                LanguageManager.Instance.GetLocalisedString("popup.cancel"), null, 
                LanguageManager.Instance.GetLocalisedString("popup.delete"), DeleteSelection);
        }
        
        private void DeleteSelection()
        {
            List<SettingsContentItemView> selection = Selection();
            if (selection.Count > 0)
            {
                var failCount = 0;
                foreach (SettingsContentItemView itemView in selection)
                {
                    try
                    {
                        // Rows with neither a bundle nor a product are logged and skipped without
                        // counting as failures.
                        if (itemView.Product == null && itemView.Bundle == null)
                        {
                            PLog.Error(TAG, "No bundle and no product, don't know what to delete...");
                            continue;
                        }

                        string updateDirectory = null;
                        // Bundle takes precedence. Its own Location is deleted, and the update
                        // folder is named by the bundle meta's UpdateKey. Otherwise the product
                        // key gives the bundle directory and the product's UpdateKey gives the
                        // update folder. Both update folders live under UserContentDirectory.
                        if (itemView.Bundle != null)
                        {
                            StorageManager.DeleteDirectory(itemView.Bundle.Location);
                            updateDirectory = Path.Combine(StorageManager.Instance.UserContentDirectory, itemView.Bundle.Meta.UpdateKey);
                        }
                        else if (itemView.Product != null)
                        {
                            StorageManager.DeleteDirectory(StorageManager.Instance.GetBundleDirectory(itemView.Product.Key));
                            updateDirectory = Path.Combine(StorageManager.Instance.UserContentDirectory, itemView.Product.UpdateKey);
                        }
                        if (updateDirectory != null)
                        {
                            StorageManager.DeleteDirectory(updateDirectory);
                        }
                        // The row is removed only if every deletion above succeeded; an exception
                        // skips this line and is counted instead.
                        itemView.Category.Remove(itemView);
                    }
                    catch (Exception e)
                    {
                        ++failCount;
                        PLog.Exception(TAG, "Delete bundle failed", e);
                    }
                }
                
                // One popup reports all failures together, however many rows failed.
                if (failCount > 0)
                {
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("settings.content.failed.delete.title"),
                        LanguageManager.Instance.GetLocalisedString("settings.content.failed.delete.desc"),
                        LanguageManager.Instance.GetLocalisedString("popup.continue"));
                }

                // Now reload new catalog with IAP
                CatalogManager.Instance.ReloadLocalBundles(()=>
                {
                    // Runs after local bundles are reloaded, even when some deletes failed: the
                    // catalog is refreshed, all rows are dropped and rebuilt from the new device
                    // list, and sizes are recomputed.
                    CatalogManager.Instance.UpdateCatalogItems();
                    ClearAllContent();
                    LoadContent();
                    CheckAllSizes();
                });
            }
        }
        
        /// <summary>
        /// async void: exceptions are caught and logged inside, and the popup is always closed in finally.
        /// </summary>
        private async void ExportSelection()
        {
            List<SettingsContentItemView> selection = Selection();
            if (selection.Count > 0)
            {
                // A null or empty result is treated as no folder chosen, and the export stops
                // before any popup appears.
                var saveFolder = FileBrowser.OpenSingleFolder(
                    LanguageManager.Instance.GetLocalisedString("settings.content.export.filebrowser.title"), "");
                if (!string.IsNullOrEmpty(saveFolder))
                {
                    // Init popup UI
                    exportDescriptionUpdater = new PopupView.PopupUpdater();
                    exportDismissUpdater = new PopupView.PopupUpdater();
                    exportManualClose = new PopupView.ManualClose();
                    // The popup opens with the description formatted with 1 and the selection
                    // count; its cancel button calls CancelExport.
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("settings.content.import.zipping.title"),
                        string.Format(LanguageManager.Instance.GetLocalisedString("settings.content.import.zipping.desc"), 1, selection.Count), 
                        LanguageManager.Instance.GetLocalisedString("popup.cancel"),
                        exportDescriptionUpdater, 
                        exportDismissUpdater,
                        exportManualClose,
                        CancelExport);
                    
                    try
                    {
                        // Created inside try, so it exists before the first task starts; finally
                        // disposes it and clears the field.
                        exportCancellationTokenSource = new CancellationTokenSource();
                        for (var i = 0; i < selection.Count; i++)
                        {
                            // Progress uses a 1-based index, so with three items the second pass
                            // formats 2 and 3.
                            exportDescriptionUpdater.UpdateText($"{string.Format(LanguageManager.Instance.GetLocalisedString("settings.content.import.zipping.desc"), i + 1, selection.Count)}");
                            SettingsContentItemView itemView = selection[i];
                            // Rows backed only by a Bundle with no Product use the bundle's own
                            // location and folder name.
                            var bundlePath = itemView.Product != null
                                ? StorageManager.Instance.GetBundleDirectory(itemView.Product.Key)
                                : itemView.Bundle.Location;
                            // Example: product key abc gives abc.zip, while a bundle-only row at
                            // .../bundles/foo/ has its trailing separator trimmed so GetFileName
                            // returns foo, giving foo.zip.
                            var zipPath = Path.Combine(saveFolder, $"{itemView.Product?.Key ?? Path.GetFileName(bundlePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))}.zip");
                            PLog.Info(TAG, $"Compressing bundle '{bundlePath}' to '{zipPath}'");
                            // Task.Run checks the token only before the work starts. Cancelling
                            // therefore lets the current compression finish, and the next Task.Run
                            // then throws OperationCanceledException, which ends the loop quietly.
                            await Task.Run(async () =>
                            {
                                lzip.compressDir(bundlePath, 0, zipPath);
                            }, exportCancellationTokenSource.Token);
                        }
                        
                    }
                    catch (OperationCanceledException)
                    {
                        // do nothing
                    }
                    catch (Exception e)
                    {
                        PLog.Exception(TAG, e);
                    }
                    finally
                    {
                        // Runs whether the loop finished, was cancelled or threw, so the export
                        // popup is closed in every case.
                        exportCancellationTokenSource.Dispose();
                        exportCancellationTokenSource = null;
                        exportManualClose.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Bound to the export popup's cancel button. Relabels and disables that button so it
        /// cannot be pressed again, then signals the token if an export is running.
        /// </summary>
        private void CancelExport()
        {
            exportDismissUpdater.UpdateText(LanguageManager.Instance.GetLocalisedString("popup.cancelling"));
            exportDismissUpdater.SetEnabled(false);
            exportCancellationTokenSource?.Cancel();
        }
        
        /// <summary>
        /// Unlike export, the popup stays open until the reload callback closes it, and the reload
        /// runs even after a cancel or an error.
        /// </summary>
        private async void Import()
        {
            string[] files = FileBrowser.OpenFiles(
                LanguageManager.Instance.GetLocalisedString("settings.content.import.filebrowser.title"),
                "", "zip", true);
            // A null or empty result means the dialog chose nothing, so no popup is shown.
            if (files == null || files.Length == 0)
            {
                return;
            }

            // Init popup UI
            importDescriptionUpdater = new PopupView.PopupUpdater();
            importDismissUpdater = new PopupView.PopupUpdater();
            importManualClose = new PopupView.ManualClose();
            PopupView.Show(
                LanguageManager.Instance.GetLocalisedString("settings.content.import.unzipping.title"),
                string.Format(LanguageManager.Instance.GetLocalisedString("settings.content.import.unzipping.desc"), 1, files.Length), 
                LanguageManager.Instance.GetLocalisedString("popup.cancel"),
                importDescriptionUpdater, 
                importDismissUpdater,
                importManualClose,
                CancelImport);

            try
            {
                importCancellationTokenSource = new CancellationTokenSource();
                for (var i = 0; i < files.Length; i++)
                {
                    importDescriptionUpdater.UpdateText($"{string.Format(LanguageManager.Instance.GetLocalisedString("settings.content.import.unzipping.desc"), i + 1, files.Length)}");
                    var file = files[i];
                    // Empty paths are skipped but still count towards the progress total.
                    if (!string.IsNullOrEmpty(file))
                    {
                        // Per-file errors are caught inside the task and logged, so one bad
                        // archive does not stop the rest. Cancellation surfaces when a later
                        // Task.Run sees the cancelled token, and the outer catch logs it like any
                        // other exception.
                        await Task.Run(async () =>
                        {
                            try
                            {
                                // Each archive extracts into a folder under BundlesDirectory named
                                // after the zip without its extension, so abc.zip goes to
                                // BundlesDirectory/abc. An existing folder of that name is deleted
                                // first, so the import replaces it.
                                var extractPath = Path.Combine(StorageManager.Instance.BundlesDirectory, Path.GetFileNameWithoutExtension(file));
                                PLog.Info(TAG, $"importing file '{file}' to '{extractPath}'");
                                if (Directory.Exists(extractPath))
                                {
                                    Directory.Delete(extractPath, true);
                                }
                                lzip.decompress_File(file, extractPath);
                            }
                            catch (Exception e)
                            {
                                PLog.Exception(TAG, $"Failed to import file '{file}'", e);
                            }
                        }, importCancellationTokenSource.Token);
                    }
                }
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, e);
            }
            finally
            {
                // Cleared so that a later CancelImport has no token to signal.
                importCancellationTokenSource.Dispose();
                importCancellationTokenSource = null;
            }
            
            // Now reload new catalog with IAP
            CatalogManager.Instance.ReloadLocalBundles(()=>
            {
                CatalogManager.Instance.UpdateCatalogItems();
                ClearAllContent();
                LoadContent();
                CheckAllSizes();
                // The import popup closes only here, after the rebuilt list has loaded.
                importManualClose.Close();
            });
        }

        /// <summary>
        /// Reached from the popup's cancel button and from importProgressCancel; relabels and
        /// disables the dismiss button, then signals the token only if an import is running.
        /// </summary>
        private void CancelImport()
        {
            importDismissUpdater.UpdateText(LanguageManager.Instance.GetLocalisedString("popup.cancelling"));
            importDismissUpdater.SetEnabled(false);
            importCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Concatenates each category's selected rows in category order; an empty list means
        /// nothing is selected.
        /// </summary>
        protected override List<SettingsContentItemView> Selection()
        {
            var selection = new List<SettingsContentItemView>();
            foreach (ContentManagementCategory category in categories)
            {
                selection.AddRange(category.Selection);
            }
            return selection;
        }

        protected override void ClearAllContent()
        {
            foreach (ContentManagementCategory category in categories)
            {
                category.Clear();
            }
            // Also turns off the select-all toggle so it does not stay on over the emptied list.
            selectAllToggle.SetAllTogglesValues(false);
        }

        protected override void CheckAllSizes()
        {
            foreach (ContentManagementCategory category in categories)
            {
                category.UpdateFileSizeLabel();
            }
        }

        /// <summary>
        /// Installed in Start. Setup shows the delete button on every platform and shows export and
        /// import only in Windows and macOS players and editors; Cleanup hides all three.
        /// </summary>
        private class DeviceContentManagementDefaultBehaviour : ContentManagementBehaviour
        {
            private DeviceContentManagement View { get; }

            public DeviceContentManagementDefaultBehaviour(DeviceContentManagement view)
            {
                View = view;
            }

            public override void Setup()
            {
                View.deleteSelectionButton.gameObject.SetActive(true);
                if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                {
                    View.exportSelectionButton.gameObject.SetActive(true);
                    View.importButton.gameObject.SetActive(true);
                    return;
                }
                View.exportSelectionButton.gameObject.SetActive(false);
                View.importButton.gameObject.SetActive(false);
            }

            public override void Cleanup()
            {
                View.deleteSelectionButton.gameObject.SetActive(false);
                View.exportSelectionButton.gameObject.SetActive(false);
                View.importButton.gameObject.SetActive(false);
            }
        }
    }
}
