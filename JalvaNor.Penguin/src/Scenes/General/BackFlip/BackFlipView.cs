/*
 * Shows the detail screen for one catalogue item and drives it through borrowing, buying,
 * activating, downloading and opening its corners. Load reads the item and any QR or RFID license
 * from the view metadata and falls back to a static cache when no item is given. It then fills the
 * header and calls UpdateBehaviour, which picks one of the nested behaviour classes from the
 * item's activation, bundle and license state. Each behaviour's Setup rebuilds the shared button
 * list and panel visibility. Borrow, activation, purchase and download callbacks all lead back
 * into Download, SetBehaviour or AlertView, ending in ReadyToStartBehaviour once a local bundle
 * exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.Selmerex.SelmerexCatalogLogin;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.GameCorner;
using JalvaNor.Penguin.Scenes.Corners.MovieCorner;
using JalvaNor.Penguin.Scenes.Corners.NarrationCorner;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Scenes.Corners.Shared;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using JalvaNor.Penguin.Scenes.General.BackFlip.Seasons;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Zizo;
using JalvaNor.Penguin.Scenes.General.MoviePlayer;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Download;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

// ReSharper disable Unity.NoNullPropagation
namespace JalvaNor.Penguin.Scenes.General.BackFlip
{
    public class BackFlipView : SimpleView
    {
        /// <summary>
        /// Log tag for this view's PLog messages; the behaviours' warnings build their own
        /// bracketed prefix instead.
        /// </summary>
        private const string TAG = "BackFlipView";

        /// <summary>
        /// Metadata key read by Load; its value must be a WapitiCatalogItem, and a missing value or
        /// one of another type makes Load fall back to the cached item.
        /// </summary>
        public const string ARG_CATALOG_ITEM = "backflip.catalog_item";

        public const string ARG_QR_CODE = "backflip.qr_code";

        /// <summary>
        /// Read by Load as a WapitiLicense; the organisation_type on its token steers
        /// UpdateBehaviour, BorrowViaQR and the offered-by text of BorrowViaQRBehaviour.
        /// </summary>
        public const string ARG_QR_LICENSE = "backflip.qr_license";

        /// <summary>
        /// Read by Load as a WapitiLicense; when set, UpdateBehaviour and Download can use the
        /// valid RFID activation that ActivationsManager holds for the product key.
        /// </summary>
        public const string ARG_RFID_LICENSE = "backflip.rfid_license";

        [Header("Header")]
        [SerializeField]
        private TextMeshProUGUI lblTitle;

        [SerializeField]
        private TextMeshProUGUI lblCreators;

        [SerializeField]
        private TextMeshProUGUI lblVersion;

        [SerializeField]
        private Image imgCover;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnTrailerAnchor;

        [SerializeField]
        private GameObject iconPb;

        [SerializeField]
        private GameObject iconAvi;

        [SerializeField]
        private Image zizoIcon;

        [SerializeField]
        private Image zizoBackground;

        [SerializeField]
        private TextMeshProUGUI ageLabel;

        [SerializeField]
        private UIAnchor bgAnchor;

        [Header("Summary")]
        [SerializeField]
        private TextMeshProUGUI lblSummary;

        [Header("Corners")]
        [SerializeField]
        private Button btnWatch;

        [SerializeField]
        private RectTransform btnWatchIcon;

        [SerializeField]
        private Button btnRead;

        [SerializeField]
        private RectTransform btnReadIcon;

        [SerializeField]
        private Button btnDraw;

        [SerializeField]
        private RectTransform btnDrawIcon;

        [SerializeField]
        private Button btnGame;

        [SerializeField]
        private RectTransform btnGameIcon;

        [SerializeField]
        private Button btnTheater;

        [SerializeField]
        private RectTransform btnTheaterIcon;

        [SerializeField]
        private Button btnNarration;

        [SerializeField]
        private RectTransform btnNarrationIcon;

        [SerializeField]
        private Button btnReadComprehensive;

        [SerializeField]
        private RectTransform btnReadComprehensiveIcon;

        [SerializeField]
        private Button btnReadTechnical;

        [SerializeField]
        private RectTransform btnReadTechnicalIcon;

        [Header("Buttons")]
        [SerializeField]
        private UIPenguinTextButtonAnchor btnBorrowAnchor;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnBorrowScanAnchor;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnBuyAnchor;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnDownloadAnchor;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnBorrowedBuyUpdateAnchor;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnStartDemo;

        [SerializeField]
        private RectTransform offeredByPanel;

        [SerializeField]
        private TextMeshProUGUI lblOfferedBy;

        [Header("Download")]
        [SerializeField]
        private RectTransform progressBar;

        [SerializeField]
        private Button cancelButton;

        [Header("Status")]
        [SerializeField]
        private BackflipLicenseStatusAnchor licenseStatusAnchor;

        [Header("Panels")]
        [SerializeField]
        private UiItemBase headerPanel;

        [SerializeField]
        private UiItemBase summaryPanel;

        [SerializeField]
        private UiItemBase cornerPanel;

        [SerializeField]
        private UiItemBase aviCornerPanel;

        [SerializeField]
        private UiItemBase downloadPanel;

        [SerializeField]
        private UiItemBase demoPanel;

        [SerializeField]
        private UiItemBase demoCoverIndicator;

        [SerializeField]
        private RectTransform panelDownloadAndBuy;

        [SerializeField]
        private UiItemBase languagesPanel;

        [Header("Other")]
        [SerializeField]
        private Button btnClose;

        [SerializeField]
        private ZizoCollection zizoCollection;

        [SerializeField]
        private HolidayCollection holidayCollection;

        /// <summary>
        /// Buttons owned by the current behaviour. HideAllButtons and ShowAllButtons touch only the
        /// items in this list, so each Setup hides the old set, clears it and adds its own buttons
        /// before showing them.
        /// </summary>
        private readonly List<UiItemBase> buttonList = new List<UiItemBase>();

        [SerializeField]
        private InlineLoader inlineLoader;

        [SerializeField]
        private LanguageIcon languageIconPrefab;

        /// <summary>
        /// Raised by every SetBehaviour call and once more at the end of a Load that found an item,
        /// so listeners can re-read the view's state.
        /// </summary>
        public UnityEvent OnStateChanged;

        /// <summary>
        /// The active state object, null until the first SetBehaviour. OnBackPressed checks its
        /// runtime type to refuse closing while a purchase is awaited.
        /// </summary>
        private BackFlipBehaviourBase currentBehaviour;

        /// <summary>
        /// Static so that the nested behaviours and the static InternalOpenCorner can read it; it
        /// is shared by every BackFlipView instance, and the item from the most recent Load wins.
        /// </summary>
        private static WapitiCatalogItem wapitiCatalogItem;

        /// <summary>
        /// The download this view listens to. UpdateBehaviour sets it when one is already running
        /// for the product key, and Download sets it when starting one. The complete and cancel
        /// handlers clear it.
        /// </summary>
        private IProductDownload productDownload;

        private WapitiLicense qrCodeLicense;

        private WapitiLicense rfidLicense;

        /// <summary>
        /// Last item that came in through metadata; Load reuses it when a later load carries no
        /// item.
        /// </summary>
        private static WapitiCatalogItem cachedWapitiCatalogItem;

        /// <summary>
        /// True between ListenToIAPManager(true) and ListenToIAPManager(false). While it is set,
        /// UpdateBehaviour chooses InProgressBehaviour unless a download is already running.
        /// </summary>
        private bool waitingForPurchaseToComplete;

        /// <summary>
        /// Set just before a borrow confirmation popup is shown. The next Reactivate call then
        /// skips both its base call and the behaviour refresh, and clears the flag.
        /// </summary>
        private bool ignoreNextReactivate;

        /// <summary>
        /// Icon prefabs for the borrow button: BibIcon for users without a Selmerex account,
        /// BibIconActivations for account holders who do not get a holiday style.
        /// </summary>
        public RectTransform BibIcon;
        public RectTransform BibIconActivations;

        /// <summary>
        /// Wires every button once and forces all panels and action buttons to hidden with no
        /// animation, so the first show starts from a known state. The anchors' GameObjects are
        /// switched on so that their UiItems can animate in when a behaviour adds and shows them.
        /// Only offeredByPanel starts inactive; BorrowViaQRBehaviour turns it on when needed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            btnClose.onClick.AddListener(OnBackPressed);
            // Each corner button passes its icon RectTransform, which InternalOpenCorner turns
            // into cornerloader.data for the opened corner.
            btnWatch.onClick.AddListener(() => OpenCorner(CornerType.Watch, btnWatchIcon));
            btnRead.onClick.AddListener(() => OpenCorner(CornerType.Read, btnReadIcon));
            btnDraw.onClick.AddListener(() => OpenCorner(CornerType.Draw, btnDrawIcon));
            btnGame.onClick.AddListener(() => OpenCorner(CornerType.Game, btnGameIcon));
            btnTheater.onClick.AddListener(() => OpenCorner(CornerType.Theater, btnTheaterIcon));
            btnNarration.onClick.AddListener(() => OpenCorner(CornerType.Narration, btnNarrationIcon));
            
            // Connectivity is checked again at click time, because the button may have been shown
            // while the app was online. IgnoreNextAppUnpause is set before the movie player takes
            // over. The analytics event name records whether this item is the one most recently
            // scanned.
            btnTrailerAnchor.GetPrefabObject().SetOnClick(delegate
            {
                if (!AppController.Instance.OfflineModus && ConnectionController.HasInternet())
                {
                    AppController.Instance.IgnoreNextAppUnpause = true;
                    var trailer = wapitiCatalogItem.Product.GetMetaProperty("trailer");
                    // An item without a trailer property plays nothing; IgnoreNextAppUnpause is
                    // already set by this point.
                    if (string.IsNullOrEmpty(trailer)) return;
                    MoviePlayerView.Play(trailer);
                    PenguinAnalytics.Custom(wapitiCatalogItem.ProductKey.Equals(ScanView.LastScannedKey) ? "play_trailer_after_scan" : "play_trailer", PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem));
                }
                else
                {
                    // When offline or without internet, the popup explains why and the trailer
                    // button is hidden so it is not tapped again.
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("popup.title"),
                        LanguageManager.Instance.GetLocalisedString("backflip.trailer.internet.required"),
                        LanguageManager.Instance.GetLocalisedString("popup.ok"));
                    btnTrailerAnchor.UiItem.SetInstantVisibility(false);
                }
            });
            // Panels start hidden here; VisualShow and PopulateFromCatalogItem reveal header and
            // summary, and the behaviours decide the corner, download and demo areas.
            headerPanel.SetInstantVisibility(false);
            summaryPanel.SetInstantVisibility(false);
            cornerPanel.SetInstantVisibility(false);
            aviCornerPanel.SetInstantVisibility(false);
            downloadPanel.SetInstantVisibility(false);
            demoPanel.SetInstantVisibility(false);
            demoCoverIndicator.SetInstantVisibility(false);
            panelDownloadAndBuy.gameObject.SetActive(true);
            btnBorrowAnchor.gameObject.SetActive(true);
            btnBorrowAnchor.UiItem.SetInstantVisibility(false);
            btnBorrowScanAnchor.gameObject.SetActive(true);
            btnBorrowScanAnchor.UiItem.SetInstantVisibility(false);
            btnBuyAnchor.gameObject.SetActive(true);
            btnBuyAnchor.UiItem.SetInstantVisibility(false);
            btnDownloadAnchor.gameObject.SetActive(true);
            btnDownloadAnchor.UiItem.SetInstantVisibility(false);
            btnBorrowedBuyUpdateAnchor.gameObject.SetActive(true);
            btnBorrowedBuyUpdateAnchor.UiItem.SetInstantVisibility(false);
            offeredByPanel.gameObject.SetActive(false);
            licenseStatusAnchor.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only forgets the list; callers hide the buttons first so that no button stays visible
        /// without an owner.
        /// </summary>
        private void ClearButtons()
        {
            buttonList.Clear();
        }

        private void AddButton(UiItemBase button)
        {
            buttonList.Add(button);
        }

        /// <summary>
        /// instant skips the visibility animation; by default the buttons fade through
        /// SetVisibility.
        /// </summary>
        private void HideAllButtons(bool instant = false)
        {
            foreach (UiItemBase b in buttonList)
            {
                if (instant)
                    b.SetInstantVisibility(false);
                else
                    b.SetVisibility(false);
            }
        }

        private void ShowAllButtons(bool instant = false)
        {
            foreach (UiItemBase b in buttonList)
            {
                if (instant)
                    b.SetInstantVisibility(true);
                else
                    b.SetVisibility(true);
            }
        }

        /// <summary>
        /// Releases the cover texture through the sprite currently on imgCover, then clears the
        /// cloud background.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(imgCover.sprite.texture);
            bgAnchor.GetPrefabObject<PenguinCloudBackground>().ClearBackground();
        }

        /// <summary>
        /// Back is ignored during a view transition and while InProgressBehaviour is active; that
        /// state also disables the close button until it is cleaned up.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!InTransition)
            {
                if (currentBehaviour == null || currentBehaviour.GetType() != typeof(InProgressBehaviour))
                    base.OnBackPressed();
            }
        }

        /// <summary>
        /// Only the header and summary are shown here; the corner, download and button areas are
        /// left to the current behaviour.
        /// </summary>
        public override void VisualShow()
        {
            headerPanel.SetVisibility(true);
            summaryPanel.SetVisibility(true);
            base.VisualShow();
        }

        /// <summary>
        /// Hides every area, including the current behaviour's buttons, before the base hide runs.
        /// </summary>
        public override void VisualHide()
        {
            headerPanel.SetVisibility(false);
            summaryPanel.SetVisibility(false);
            cornerPanel.SetVisibility(false);
            aviCornerPanel.SetVisibility(false);
            downloadPanel.SetVisibility(false);
            HideAllButtons();
            base.VisualHide();
        }

        /// <summary>
        /// Once hidden, the behaviour is cleaned up, which restores the sleep timeout or the close
        /// button where that behaviour changed them, and the download events are detached. The
        /// download itself is not aborted here; UpdateBehaviour finds it again by product key and
        /// subscribes to it anew.
        /// </summary>
        protected override void HideComplete()
        {
            if (currentBehaviour != null) currentBehaviour.Cleanup();
            if (productDownload != null) UnsubscribeDownload(productDownload);
            base.HideComplete();
        }

        /// <summary>
        /// Coroutine run when the view loads. UpdateBehaviour needs wapitiCatalogItem to be set
        /// first. PopulateFromCatalogItem yields while cover images load, so the behaviour's
        /// buttons can already be shown before the header fades in.
        /// </summary>
        protected override IEnumerator Load()
        {
            yield return base.Load();

            // With ViewData null, all three reads give null.
            wapitiCatalogItem = ViewData?.Metadata[ARG_CATALOG_ITEM] as WapitiCatalogItem;
            qrCodeLicense = ViewData?.Metadata[ARG_QR_LICENSE] as WapitiLicense;
            rfidLicense = ViewData?.Metadata[ARG_RFID_LICENSE] as WapitiLicense;

            // A missing item reuses the cache; an item that is present refreshes it.
            if (wapitiCatalogItem == null)
                wapitiCatalogItem = cachedWapitiCatalogItem;
            else
                cachedWapitiCatalogItem = wapitiCatalogItem;

            UpdateBehaviour();

            // Without any item the coroutine logs and stops before OnStateChanged is raised.
            if (wapitiCatalogItem != null) yield return PopulateFromCatalogItem();
            else
            {
                PLog.Error(TAG, "No catalog item!");
                yield break;
            }

            // Records that the backflip was opened from an active catalogue search.
            if (CatalogSearch.SearchActive) PenguinAnalytics.Custom("catalogue_search", new Dictionary<string, object> { { "state", "open_backflip" } });

            yield return null;
            OnStateChanged.Invoke();
        }

        /// <summary>
        /// Refreshes the behaviour when the view becomes active again, unless a borrow popup asked
        /// for exactly one skip.
        /// </summary>
        public override void Reactivate(ViewData vd)
        {
            if (!ignoreNextReactivate)
            {
                base.Reactivate(vd);
                UpdateBehaviour();
            }

            ignoreNextReactivate = false;
        }

        /// <summary>
        /// Picks the behaviour from the item's state, and the first match wins. The order is: a
        /// running download for the product key, a pending purchase, an existing activation, then a
        /// valid RFID activation. Next come activation by subscription, by a pending license or by
        /// an RFID license, then a QR license, and finally NotActivated. The license status panel
        /// is refreshed from the current activation first.
        /// </summary>
        private void UpdateBehaviour()
        {
            licenseStatusAnchor.GetPrefabObject().SetActivation(wapitiCatalogItem.Activation);
            // A download started earlier, possibly from another opening of this view, is found by
            // product key so that its progress continues to show here.
            productDownload = ProductDownloadController.GetProductDownload(wapitiCatalogItem.ProductKey);
            if (productDownload != null)
            {
                PLog.Info(TAG, "Resuming download", Color.red);
                SubscribeToDownload(productDownload);
                SetBehaviour(new DownloadingBehaviour(this));
            }
            else if (waitingForPurchaseToComplete)
                SetBehaviour(new InProgressBehaviour(this));
            else if (wapitiCatalogItem.Activation != null)
            {
                // A set Bundle means the content is on the device, so ReadyToStart can open
                // corners without downloading.
                if (wapitiCatalogItem.Bundle != null)
                    SetBehaviour(new ReadyToStartBehaviour(this));
                else
                    SetBehaviour(new ActivatedBehaviour(this));
            }
            else if (rfidLicense != null && ActivationsManager.Instance.GetValidRfidActivation(wapitiCatalogItem.ProductKey) != null)
            {
                // An RFID license counts as activated only when ActivationsManager holds a valid
                // RFID activation for this key. Otherwise the RFID license leads to
                // ActivateAndDownloadBehaviour further down.
                if (wapitiCatalogItem.Bundle != null)
                    SetBehaviour(new ReadyToStartBehaviour(this));
                else
                    SetBehaviour(new ActivatedBehaviour(this));
            }
            else if (wapitiCatalogItem.CanActivateWithSubscription)
                SetBehaviour(new ActivateAndDownloadBehaviour(this));
            else if (wapitiCatalogItem.LicenseToActivate != null || rfidLicense != null)
                SetBehaviour(new ActivateAndDownloadBehaviour(this));

            else if(qrCodeLicense != null)
            {
                // A library QR code, for a user who already has a Selmerex account, shows the
                // regular buy and borrow-with-credits screen. Any other QR code gets the
                // scan-to-borrow button: a school code, a code with no organisation type, or a
                // library code for a user without an account. A null Token gives null here and
                // takes that path.
                string organisationtype = qrCodeLicense.Token?.GetMetaProperty("organisation_type");
                if ("library".Equals(organisationtype) && UserManager.Instance.HasSelmerexAccount())
                {
                    SetBehaviour(new NotActivatedBehaviour(this));
                }
                else
                {
                    SetBehaviour(new BorrowViaQRBehaviour(this));

                }

            }
            else
            {
                SetBehaviour(new NotActivatedBehaviour(this));
            }
        }

        /// <summary>
        /// Fills the header from the item, then loads cover art from remote URLs when a product is
        /// present, or from the local asset bundle otherwise. Header and summary are faded in only
        /// after that. The coroutine yields while images load.
        /// </summary>
        private IEnumerator PopulateFromCatalogItem()
        {
            lblTitle.text = wapitiCatalogItem.Title;
            lblSummary.text = wapitiCatalogItem.Summary;

            // Set alignment depending on the text height
            lblSummary.ForceMeshUpdate();
            // More than two rendered lines are left-aligned, and two or fewer are centred;
            // ForceMeshUpdate above makes lineCount reflect the new text in this same frame.
            lblSummary.alignment = lblSummary.textInfo.lineCount > 2 ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;
            PLog.Info(TAG, string.Format("setting to {0}", lblSummary.alignment), "PopulateFromCatalogItem");

            // The localised format receives the version and FileSize divided by 1024 twice, so
            // 5,242,880 gives 5. The locale's presentable name follows after a dash.
            lblVersion.text = string.Format(LanguageManager.Instance.GetLocalisedString("backflip.version"), wapitiCatalogItem.Version, wapitiCatalogItem.FileSize / 1024 / 1024) +
                              " - " + wapitiCatalogItem.Locale.ToPresentableString();

            // Icons from a previous item are removed before the new ones are added; language codes
            // that PenguinLocale.Parse cannot read are skipped.
            languagesPanel.transform.DestroyAllChildren();
            if (wapitiCatalogItem.Languages != null)
            {
                foreach (string language in wapitiCatalogItem.Languages)
                {
                    PenguinLocale locale = PenguinLocale.Parse(language);
                    if (locale != null)
                    {
                        LanguageIcon icon = Instantiate(languageIconPrefab, languagesPanel.transform, false);
                        icon.Label = locale.Language;
                    }
                }
            }

            // An item whose Zizo value has no data in the collection hides the coloured badge.
            ZizoData zizo = zizoCollection.GetZizoData(wapitiCatalogItem.ZIZO);
            if (zizo != null)
            {
                zizoBackground.gameObject.SetActive(true);
                zizoBackground.color = zizo.Color;
                zizoIcon.sprite = zizo.Icon;
            }
            else
            {
                zizoBackground.gameObject.SetActive(false);
            }
// Trailer visibility depends on connectivity and on the product's trailer property; see
// ShowTrailerButton.
ShowTrailerButton(true);
            // The picture and Avi icons exclude each other, and other book types show neither.
            iconPb.SetActive(wapitiCatalogItem.BookType == WapitiProduct.WapitiProductBookType.Picture);
            iconAvi.SetActive(wapitiCatalogItem.BookType == WapitiProduct.WapitiProductBookType.Avi);

            //leeftijd aanpassen
            switch (wapitiCatalogItem.BookType)
            {
                case WapitiProduct.WapitiProductBookType.Picture:
                    ageLabel.text = wapitiCatalogItem.Age;
                    break;
                case WapitiProduct.WapitiProductBookType.Avi:
                    // Avi items show the level, with the old level in parentheses only when both
                    // are non-empty. Level A with old level B gives "A (B)"; a missing old level
                    // gives just "A".
                    string avilevel = wapitiCatalogItem.Product?.AviLevel;
                    string oldAviLevel = wapitiCatalogItem.Product?.GetMetaProperty("avi_level_old");

                    if (!string.IsNullOrEmpty(avilevel) && !string.IsNullOrEmpty(oldAviLevel))
                    {
                        ageLabel.text = avilevel + " (" + oldAviLevel + ")";
                    }
                    else
                    {
                        ageLabel.text = avilevel;
                    }
                    // The label's parent badge is resized to the width of the rendered text,
                    // keeping its height; ForceMeshUpdate makes textBounds current first.
                    ageLabel.ForceMeshUpdate();
                    if (ageLabel.transform.parent is RectTransform aviAgeTransform)
                    {
                        aviAgeTransform.sizeDelta = new Vector2(ageLabel.textBounds.size.x, aviAgeTransform.sizeDelta.y);
                    }
                    break;
                // Any other book type hides the whole age badge, which is the label's parent.
                default:
                    //hide the glasses icon
                    ageLabel.transform.parent.gameObject.SetActive(false);
                    break;
            }

            // Authors and then illustrators are joined into one line: ", " follows every name
            // except the last two, " & " sits between the last two, and nothing follows the last.
            // One name gives "A", two give "A & B", three give "A, B & C", and none leaves the
            // line empty.
            StringBuilder creatorsBuilder = new StringBuilder();
            List<string> auths = new List<string>();
            if (wapitiCatalogItem.Authors != null)
            {
                auths.AddRange(wapitiCatalogItem.Authors);
            }
            if (wapitiCatalogItem.Illustrators != null)
            {
                auths.AddRange(wapitiCatalogItem.Illustrators);
            }

            for (int count = 0; count < auths.Count; count++)
            {
                creatorsBuilder.Append(auths[count]);
                if (count == auths.Count - 2)
                {
                    creatorsBuilder.Append(" & ");
                }
                else if (count < auths.Count - 2)
                {
                    creatorsBuilder.Append(", ");
                }
            }

            
            // The publisher always goes on its own second line, even when no creators are listed.
            creatorsBuilder.AppendLine();
            creatorsBuilder.Append(wapitiCatalogItem.Publisher);
            lblCreators.text = creatorsBuilder.ToString();

            // The buy button's localised text is a format string that takes the purchase price.
            btnBuyAnchor.GetPrefabObject().Text = string.Format(LanguageManager.Instance.GetLocalisedString(btnBuyAnchor.Key), wapitiCatalogItem.PurchasePrice);

            // Borrow button styling. An account holder in a special period with credits left gets
            // the holiday style and icon, enabled only when the borrow setting allows it and
            // credits remain. Other account holders get BibIconActivations, and users without an
            // account get BibIcon.
            if (UserManager.Instance.HasSelmerexAccount())
            {
                HolidayData holidayData = null;
                // The extra true argument is passed only for this holiday check; the enablement
                // below queries the credits again without it.
                int credits = SelmerexManager.Instance.GetRemainingCredits(wapitiCatalogItem.BookType, true);
                if (SelmerexManager.Instance.IsSpecialPeriod && credits > 0)
                {
                    holidayData = holidayCollection.GetHolidayData(HolidayCollection.GetHolidayFromPeriod(SelmerexManager.Instance.Period));
                }
                if (holidayData != null)
                {
                    btnBorrowAnchor.Style = holidayData.Style;
                    btnBorrowAnchor.Icon = holidayData.IconPrefab;
                    btnBorrowAnchor.UpdatePrefab();
                    int remCredits = SelmerexManager.Instance.GetRemainingCredits(wapitiCatalogItem.BookType);
                    btnBorrowAnchor.GetPrefabObject().IsEnabled = true;
                    btnBorrowAnchor.GetPrefabObject().IsEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_borrow") && remCredits > 0;
                }
                else
                {
                    btnBorrowAnchor.Icon = BibIconActivations;
                }
            }
            else 
            {
            btnBorrowAnchor.Icon = BibIcon;
                      

            }

            // Any count label inside the borrow icon prefab is blanked, whichever icon was chosen
            // above.
            PenguinTextButton button = btnBorrowAnchor.GetPrefabObject();
            if (button.Icon != null)
            {
                TextMeshProUGUI countLabel = button.Icon.GetComponentInChildren<TextMeshProUGUI>();
                if (countLabel != null)
                {
                    countLabel.text = "";
                }
            }

            if (wapitiCatalogItem.Product != null)
            {
                // Load cover
                AssetLoader coverLoader = AssetManager.LoadCover(wapitiCatalogItem.CoverUrl);
                // Cover and background load one after the other; a failed or empty result leaves
                // the sprite that was already there.
                yield return coverLoader.LoadAsset();
                if (coverLoader.Result.Exception == null && coverLoader.Result.Result != null)
                {
                    imgCover.sprite = (Sprite) coverLoader.Result.Result;
                }

                // Load background
                AssetLoader backgroundLoader = AssetManager.LoadCover(wapitiCatalogItem.BackflipBackgroundUrl);
                yield return backgroundLoader.LoadAsset();
                if (backgroundLoader.Result.Exception == null && backgroundLoader.Result.Result != null)
                {
                    bgAnchor.GetPrefabObject<PenguinCloudBackground>().SetBackgroundImage((Sprite) backgroundLoader.Result.Result);
                }
            }
            else if (wapitiCatalogItem.Bundle != null)
            {
                // A bundle-only item reads its cover sprite, named in the bundle metadata, from
                // the local asset bundle. Unload(false) releases the AssetBundle but keeps the
                // loaded sprite for imgCover.
                var bundlePath = wapitiCatalogItem.Bundle.GetMetaAssetBundlePath();
                AssetLoader backgroundLoader = AssetManager.LoadAssetBundle(bundlePath);
                yield return backgroundLoader.LoadAsset();
                var bundle = backgroundLoader.Result.Result as AssetBundle;
                var imageLoader = bundle.LoadAssetAsync<Sprite>(wapitiCatalogItem.Bundle.Meta.Cover);
                yield return imageLoader;
                imgCover.sprite = imageLoader.asset as Sprite;
                bundle.Unload(false);
            }
            else
            {
                // With no source the header still becomes visible, showing whatever cover was
                // already set.
                PLog.Error(TAG, "No wapiti product and no bundle for catalog item");
            }

            headerPanel.SetVisibility(true);
            summaryPanel.SetVisibility(true);
        }

        /// <summary>
        /// progress is a fraction from 0 to 1 written to the bar's right anchor, so 0.4 puts the
        /// right edge at 40% of the parent's width. DownloadingBehaviour resets it to 0.
        /// </summary>
        private void SetProgress(float progress)
        {
            if (progressBar != null)
            {
                progressBar.anchorMax = new Vector2(progress, 1);
            }
        }

        /// <summary>
        /// Shows the trailer button only when the app is online, visible is true, a product exists
        /// and its trailer property is non-empty. A hidden button is also marked IgnoreInSequence
        /// so that sequences skip it.
        /// </summary>
        private void ShowTrailerButton(bool visible)
        {
            bool show = false;
            if (!AppController.Instance.OfflineModus && ConnectionController.HasInternet() && visible && wapitiCatalogItem.Product != null)
            {
                show = !string.IsNullOrEmpty(wapitiCatalogItem.Product.GetMetaProperty("trailer"));
            }
            btnTrailerAnchor.UiItem.SetInstantVisibility(show);
            btnTrailerAnchor.UiItem.IgnoreInSequence = !show;
        }

        /// <summary>
        /// The single place where the state changes. It logs and ignores null, and cleans up the
        /// old behaviour before the new Setup so listeners such as the cancel button are not wired
        /// twice. It then stores the new behaviour and notifies listeners. Callers create a fresh
        /// behaviour instance each time.
        /// </summary>
        private void SetBehaviour(BackFlipBehaviourBase newBehaviour)
        {
            PLog.Info(TAG, string.Format("Setting behaviour to '{0}'", newBehaviour), "SetBehaviour");
            if (newBehaviour == null) return;
            if (currentBehaviour != null) currentBehaviour.Cleanup();
            newBehaviour.Setup();
            currentBehaviour = newBehaviour;
            OnStateChanged.Invoke();
        }

        /// <summary>
        /// Offline choice offered by AlertView.ShowServiceError: switches the app to offline mode
        /// and re-picks the behaviour, whose Setup then disables the network-only buttons.
        /// </summary>
        private void GoToOfflineMode()
        {
            AppController.Instance.OfflineModus = true;
            UpdateBehaviour();
        }

        /// <summary>
        /// Lets the button listeners start the static coroutine on this MonoBehaviour.
        /// </summary>
        private void OpenCorner(CornerType cornerType, RectTransform iconTransform = null)
        {
            StartCoroutine(InternalOpenCorner(cornerType, iconTransform));
        }

        /// <summary>
        /// Builds the ViewData for the chosen corner. It carries the clicked icon's data for the
        /// corner loader, the bundle's asset bundle path for that corner, and
        /// UnloadAssetBundleWhenClosed. The bundle also becomes AppController's current bundle.
        /// Without a local bundle, nothing opens.
        /// </summary>
        private static IEnumerator InternalOpenCorner(CornerType cornerType, RectTransform iconTransform)
        {
            ViewData vd = new ViewData { UnloadAssetBundleWhenClosed = true };
            if (iconTransform != null) vd.Metadata.Add("cornerloader.data", CornerLoader.GetDataForIcon(iconTransform));
            if (wapitiCatalogItem?.Bundle != null)
            {
                AppController.Instance.CurrentBundle = wapitiCatalogItem.Bundle;
                vd.AssetBundleUri = wapitiCatalogItem.Bundle.GetCornerAssetBundlePath(cornerType);
            }
            else
            {
                PLog.Error(TAG, "No bundle for catalogitem!");
                yield break;
            }
            
            PenguinAnalytics.Custom("corner_open", new Dictionary<string, object>
            {
                { "type" , cornerType.ToString() },
                { "mode" , "backflip" },
                { "title" , wapitiCatalogItem.Bundle?.Meta?.Title },
                { "update_key" , wapitiCatalogItem.Bundle?.Meta?.UpdateKey },
                { "abstract_key" , wapitiCatalogItem.Bundle?.Meta?.AbstractKey },
                { "product_key" , wapitiCatalogItem.Bundle?.Meta?.Key },
                { "version" , wapitiCatalogItem.Bundle?.Meta?.Version?.ToString() }
            });
            // Each CornerType maps to its own view; a type with no branch here opens nothing.
            if (cornerType == CornerType.Watch) ViewController.Instance.OpenView<MovieCornerView>(vd);
            else if (cornerType == CornerType.Read) ViewController.Instance.OpenView<ReadCornerView>(vd);
            else if (cornerType == CornerType.Draw) ViewController.Instance.OpenView<DrawCornerView>(vd);
            else if (cornerType == CornerType.Game) ViewController.Instance.OpenView<GameCornerView>(vd);
            else if (cornerType == CornerType.Theater) ViewController.Instance.OpenView<TheatreCornerView>(vd);
            else if (cornerType == CornerType.Narration) ViewController.Instance.OpenView<NarrationCornerView>(vd);
        }

        /// <summary>
        /// Borrows with Selmerex credits. It stops when the app needs an update and refuses when no
        /// credits remain for the product's book type. Otherwise it asks for confirmation and
        /// borrows on accept, after setting ignoreNextReactivate so the next Reactivate call leaves
        /// the behaviour as it is.
        /// </summary>
        private void BorrowWithCredits()
        {
            if (wapitiCatalogItem.Product != null && wapitiCatalogItem.Product.AppUpdateRequired)
            {
                AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te lenen zal je de app moeten updaten.");
                return;
            }
            if (SelmerexManager.Instance.GetRemainingCredits(wapitiCatalogItem.Product.BookType) == 0)
            {
                PopupView.Show(null, LanguageManager.Instance.GetLocalisedString("backflip.borrow.fail.max"));
            }
            else
            {
                ignoreNextReactivate = true;
                PopupView.Show(
                    LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.title"),
                    LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.message"),
                    LanguageManager.Instance.GetLocalisedString("backflip.button.borrow"),
                    () => ActuallyBorrowWithCredits(),
                    LanguageManager.Instance.GetLocalisedString("popup.cancel")
                );
            }
        }

        /// <summary>
        /// Locks the screen while the request runs: the loader starts, and the borrow, buy, trailer
        /// and close buttons are disabled. OnBorrowWithCreditsComplete undoes each of these on
        /// success and on failure alike.
        /// </summary>
        private void ActuallyBorrowWithCredits()
        {
            inlineLoader.StartLoad();
            btnBorrowAnchor.GetPrefabObject().IsEnabled = false;
            btnBuyAnchor.GetPrefabObject().IsEnabled = false;
            btnTrailerAnchor.GetPrefabObject().IsEnabled = false;
            btnClose.interactable = false;
            
#pragma warning disable 618
            UnityThread.ExecuteCoroutine(WapitiController.BorrowProductWithCredits(wapitiCatalogItem.ProductKey, wapitiCatalogItem.Product.BookType, OnBorrowWithCreditsComplete));
#pragma warning restore 618
        }

        /// <summary>
        /// An AlertView error brings up an alert offering offline mode or a retry through
        /// ActuallyBorrowWithCredits; any other error gets a plain dialog.
        /// </summary>
        private void OnBorrowWithCreditsComplete(ServiceException serviceException)
        {
            inlineLoader.CompleteLoad();
            btnBorrowAnchor.GetPrefabObject().IsEnabled = true;
            btnBuyAnchor.GetPrefabObject().IsEnabled = true;
            btnTrailerAnchor.GetPrefabObject().IsEnabled = true;
            btnClose.interactable = true;
            if (serviceException != null)
            {
                if (AlertView.IsAlertViewError(serviceException.Error))
                {
                    AlertView.ShowServiceError(serviceException.Error, GoToOfflineMode, ActuallyBorrowWithCredits);
                }
                else
                {
                    PopupView.ShowExceptionDialog(serviceException);
                }
            }
            else
            {
                // Reload activation
                wapitiCatalogItem.Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(wapitiCatalogItem.ProductKey);
                // The activation was reloaded from ActivationsManager just above. Clearing the
                // pending license stops a later UpdateBehaviour from offering activation again.
                wapitiCatalogItem.LicenseToActivate = null;
                OnBorrowComplete();
                Dictionary<string, object> analyticsData = PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem);
                analyticsData.Add("mode", "borrow_with_credits");
                PenguinAnalytics.Custom("product_activate", analyticsData);
            }
        }


        /// <summary>
        /// Scan-to-borrow entry point. A library QR code goes through Selmerex credits for account
        /// holders, or through up to three free borrows for everyone else. A code of any other
        /// organisation type borrows at once and continues with OnBorrowComplete.
        /// </summary>
        private void BorrowViaQR()
        {
            if (qrCodeLicense != null)
            {
                if (wapitiCatalogItem.Product != null && wapitiCatalogItem.Product.AppUpdateRequired)
                {
                    AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te lenen zal je de app moeten updaten.");
                    return;
                }
                if (qrCodeLicense.Token.GetMetaProperty("organisation_type") == "library")
                {
                    if (UserManager.Instance.HasSelmerexAccount())
                    {
                        BorrowWithCredits();
                        
                    }
                    else
                    {
                        // Free borrows: below three, the popup offers borrow-and-scan, which
                        // closes this view afterwards, and borrow-and-download. The message count
                        // is 3 - (fbCount + 1), the free borrows left after this one, so fbCount 0
                        // shows 2 and 1 shows 1. At fbCount 2 a fixed message offers only
                        // download. At three or more the login screen opens instead.
                        int fbCount = ActivationsManager.Instance.GetFreeBorrowedCount();
                        if(fbCount < 3){
                            string title = LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.title");
                            string message = string.Format(LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.message.free"), 3 - (fbCount + 1));
                            string button_cancel = LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.button.cancel");
                            string button_borrowandscan = LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.button.borrow_and_scan");
                            System.Action action_borrowandscan = new System.Action(() => ActuallyBorrowWithQRCode(new System.Action(Close)));
                            string button_borrowanddownload = LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.button.borrow_and_download");
                            System.Action action_borrowanddownload = new System.Action(() => ActuallyBorrowWithQRCode(new System.Action(OnBorrowComplete)));
                            string button_borrowandcollection = LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.button.borrow_and_collection");
                            ignoreNextReactivate = true;
 
                            if ((fbCount + 1) == 3){
                                message = LanguageManager.Instance.GetLocalisedString("backflip.borrow.popup.message.free.last");
                                PopupView.Show(title, message, button_cancel, null, button_borrowanddownload, action_borrowanddownload);
                            }
                            else{
                                PopupView.Show(title, message, button_cancel, null, button_borrowandscan, action_borrowandscan, button_borrowanddownload, action_borrowanddownload);
                            }
                        }
                        else
                        {
                            ViewController.Instance.OpenView<SelmerexCatalogLoginView>();
                        }
                    }
                }
                else
                {
                    ActuallyBorrowWithQRCode(OnBorrowComplete);
                }
            }
            else
            {
                PLog.Error(TAG, "There is no qr code license set");
                PopupView.ShowExceptionDialog(new ServiceException("No QR license was found.", ServiceError.UNEXPECTED_ERROR));
            }
        }

        /// <summary>
        /// Borrows for free with the QR license. The retry closure passes onComplete on, so a
        /// retried request ends the same way. On success the activation is reloaded, onComplete
        /// runs, and then analytics are sent with the organisation type when it is library or
        /// school.
        /// </summary>
        private void ActuallyBorrowWithQRCode(System.Action onComplete)
        {
#pragma warning disable 618
            UnityThread.ExecuteCoroutine(WapitiController.BorrowProductFree(qrCodeLicense, exception =>
            {
                if (exception != null)
                {
                    if (AlertView.IsAlertViewError(exception.Error))
                    {
                        AlertView.ShowServiceError(exception.Error, GoToOfflineMode, () => ActuallyBorrowWithQRCode(onComplete));
                    }
                    else
                    {
                        PopupView.ShowExceptionDialog(exception);
                    }
                }
                else
                {
                    // Reload activation
                    wapitiCatalogItem.Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(wapitiCatalogItem.ProductKey);
                    wapitiCatalogItem.LicenseToActivate = null;
                    onComplete?.Invoke();
                    var organisationType = qrCodeLicense.Token.GetMetaProperty("organisation_type");
                    Dictionary<string, object> analyticsData = PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem);
                    analyticsData.Add("mode", "borrow_with_qr");
                    if (organisationType == "library") analyticsData.Add("organisation_type", "library");
                    if (organisationType == "school") analyticsData.Add("organisation_type", "school");
                    PenguinAnalytics.Custom("product_activate", analyticsData);


                    // Counts consecutive library QR borrows. A gap of more than 30 minutes since
                    // the previous one resets the counter before 1 is added, so a borrow 45
                    // minutes later reports 1, and one 10 minutes later reports the previous count
                    // plus 1.
                    if (object.Equals(organisationType, "library"))
                    {
                        if (DateTime.Now.Subtract(PenguinAnalytics.LastQRLibraryScan).TotalMinutes > 30)
                        {
                            PenguinAnalytics.ConsecutiveQRLibraryScans = 0;
                        }
                        PenguinAnalytics.LastQRLibraryScan = DateTime.Now;
                        PenguinAnalytics.ConsecutiveQRLibraryScans += 1;                                                
                        PenguinAnalytics.Custom("scan_qr_library_multiple", new Dictionary<string, object>{ { "value", PenguinAnalytics.ConsecutiveQRLibraryScans }
                        });
                    }

                }
            }));
#pragma warning restore 618
        }

        /// <summary>
        /// Runs after any successful borrow: plays the confirmation sound, then downloads when
        /// there is no local bundle, or goes straight to ReadyToStart.
        /// </summary>
        private void OnBorrowComplete()
        {            
            AudioManager.Instance.PlayAudio(Sounds.Instance.BorrowOk);
            if (wapitiCatalogItem.Bundle == null)
                Download();
            else
                SetBehaviour(new ReadyToStartBehaviour(this));
        }

        /// <summary>
        /// Activates from the first available source: subscription, then the pending license, then
        /// the RFID license. The download button stays disabled until OnActivateComplete re-enables
        /// it, and each callback names this method as the retry action. With no source at all, the
        /// error is shown and the button is re-enabled here.
        /// </summary>
        private void ActivateAndDownload()
        {
            if (wapitiCatalogItem.Product != null && wapitiCatalogItem.Product.AppUpdateRequired)
            {
                AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te openen zal je de app moeten updaten.");
                return;
            }
            PenguinTextButton button = btnDownloadAnchor.GetPrefabObject();
            if (button != null) button.IsEnabled = false;
#pragma warning disable 612
            if (wapitiCatalogItem.CanActivateWithSubscription)
                wapitiCatalogItem.ActivateWithSubscription(exception => OnActivateComplete(exception, ActivateAndDownload));
            else if (wapitiCatalogItem.LicenseToActivate != null)
                wapitiCatalogItem.ActivateWithSpecificLicense(wapitiCatalogItem.LicenseToActivate, exception => OnActivateComplete(exception, ActivateAndDownload));
            else if (rfidLicense != null)
                wapitiCatalogItem.ActivateWithSpecificLicense(rfidLicense, exception => OnActivateComplete(exception, ActivateAndDownload));
            else
            {
                PLog.Error(TAG, "There is no license to activate!");
                AppController.Instance.ShowExceptionDialog(new ServiceException("No license to activate.", ServiceError.UNEXPECTED_ERROR));
                if (button != null) button.IsEnabled = true;
            }
#pragma warning restore 612
        }

        /// <summary>
        /// Shared completion for activation. It always re-enables the download button and sends
        /// errors to AlertView, with offline mode or retryAction, or to a plain dialog. On success
        /// it downloads, or goes to ReadyToStart when a bundle is already local.
        /// </summary>
        private void OnActivateComplete(ServiceException exception, UnityAction retryAction)
        {
            PenguinTextButton button = btnDownloadAnchor.GetPrefabObject();
            if (button != null) button.IsEnabled = true;

            if (exception != null)
            {
                if (AlertView.IsAlertViewError(exception.Error))
                {
                    AlertView.ShowServiceError(exception.Error, GoToOfflineMode, retryAction);
                }
                else
                {
                    AppController.Instance.ShowExceptionDialog(exception);
                }
            }
            else
            {
                if (wapitiCatalogItem.Bundle == null)
                    Download();
                else
                    SetBehaviour(new ReadyToStartBehaviour(this));
            }
        }

        /// <summary>
        /// Re-activates with the pending license first, then with the subscription. Inside the
        /// callback the local bundle is deleted by UpdateKey and Bundle is cleared before
        /// OnActivateComplete runs. Its success branch therefore finds no bundle and downloads the
        /// new version. UpdateBundle is its own retry action.
        /// </summary>
        private void UpdateBundle()
        {
            if (wapitiCatalogItem.Product != null && wapitiCatalogItem.Product.AppUpdateRequired)
            {
                AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te updaten zal je eerst de app moeten updaten.");
                return;
            }
            if (wapitiCatalogItem.LicenseToActivate != null)
                wapitiCatalogItem.ActivateWithSpecificLicense(wapitiCatalogItem.LicenseToActivate, exception =>
                {
                    if (wapitiCatalogItem.Bundle != null)
                    {
                        CatalogManager.Instance.DeleteBundle(wapitiCatalogItem.UpdateKey);
                        wapitiCatalogItem.Bundle = null;
                    }

                    OnActivateComplete(exception, UpdateBundle);
                });
            else if (wapitiCatalogItem.CanActivateWithSubscription)
                wapitiCatalogItem.ActivateWithSubscription(exception =>
                {
                    if (wapitiCatalogItem.Bundle != null)
                    {
                        CatalogManager.Instance.DeleteBundle(wapitiCatalogItem.UpdateKey);
                        wapitiCatalogItem.Bundle = null;
                    }

                    OnActivateComplete(exception, UpdateBundle);
                });
            else
            {
                PLog.Error(TAG, "There is no license to activate!");
                PopupView.ShowExceptionDialog(new ServiceException("No update license to activate.", ServiceError.UNEXPECTED_ERROR));
            }
        }

        /// <summary>
        /// Starts a download for the item's activation, falling back to a valid RFID activation
        /// when an RFID license is present. With neither, it shows an error and returns. It
        /// subscribes to the new download before switching to DownloadingBehaviour.
        /// </summary>
        private void Download()
        {
            if (wapitiCatalogItem.Product != null && wapitiCatalogItem.Product.AppUpdateRequired)
            {
                AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te openen zal je de app moeten updaten.");
                return;
            }
            PenguinTextButton button = btnDownloadAnchor.GetPrefabObject();
            if (button != null) button.IsEnabled = false;

            WapitiActivation activation = wapitiCatalogItem.Activation;
            if(activation == null)
            {
                if (rfidLicense != null)
                {
                    activation = ActivationsManager.Instance.GetValidRfidActivation(wapitiCatalogItem.ProductKey);
                }
                if (activation == null)
                {
                    PLog.Error(TAG, "No activation found for product key '" + wapitiCatalogItem.ProductKey + "'");
                    AppController.Instance.ShowExceptionDialog(new ServiceException("No activation found.", ServiceError.UNEXPECTED_ERROR));
                    return;
                }
            }

            productDownload = ProductDownloadController.DownloadProduct(activation);
            SubscribeToDownload(productDownload);

            if (CatalogSearch.SearchActive) PenguinAnalytics.Custom("catalogue_search", new Dictionary<string, object> { { "state", "request_download" } });

            SetBehaviour(new DownloadingBehaviour(this));
        }

        /// <summary>
        /// The download handlers do their work through UnityThread.ExecuteInUpdate. A cancel
        /// detaches the handlers, forgets the download and returns to ActivatedBehaviour, which
        /// offers Download again.
        /// </summary>
        private void ProductDownloadOnCancelled(IProductDownload sender)
        {
            UnityThread.ExecuteInUpdate(() =>
            {
                UnsubscribeDownload(sender);
                productDownload = null;
                SetBehaviour(new ActivatedBehaviour(this));
            });
        }

        /// <summary>
        /// Only moves the bar; state changes come from the Complete and Cancelled events.
        /// </summary>
        private void ProductDownloadOnProgress(IProductDownload sender, float progress)
        {
            UnityThread.ExecuteInUpdate(() =>
            {
                SetProgress(progress);
            });
        }

        /// <summary>
        /// An error returns to ActivatedBehaviour and offers offline mode or a retry that calls
        /// Download again. On success the local bundles are reloaded first. Only in that callback
        /// is the new bundle read by UpdateKey and ReadyToStart set, because the corners need
        /// Bundle.
        /// </summary>
        private void ProductDownloadOnComplete(IProductDownload sender, ServiceException ex)
        {
            PLog.Info(TAG, "Product download complete", "ProductDownloadOnComplete");

            UnityThread.ExecuteInUpdate(() =>
            {
                UnsubscribeDownload(sender);
                productDownload = null;
                if (ex != null)
                {
                    SetBehaviour(new ActivatedBehaviour(this));
                    if (AlertView.IsAlertViewError(ex.Error))
                    {
                        AlertView.ShowServiceError(ex.Error, GoToOfflineMode, Download);
                    }
                    else
                    {
                        AppController.Instance.ShowExceptionDialog(ex);
                    }
                }
                else
                {
                    PenguinAnalytics.Custom("product_download", PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem));

                    // Reload local bundles. After this the wapitiCatalogItem should have the downloaded bundle
                    CatalogManager.Instance.ReloadLocalBundles(() =>
                    {
                        PLog.Info(TAG, "Finished reloading local bundles", "ProductDownloadOnComplete");
                        wapitiCatalogItem.Bundle = CatalogManager.Instance.GetBundle(wapitiCatalogItem.UpdateKey);
                        SetBehaviour(new ReadyToStartBehaviour(this));
                    });
                }
            });
        }

        /// <summary>
        /// Purchase entry point. Where IAP is supported, it refuses with ProductUnavailable unless
        /// IAPManager is initialized and knows the product key. Otherwise the item's purchase link
        /// is opened outside the app, or a fixed shop address with a locale placeholder when the
        /// item has no link, after PathUtil.ProcessSitePath processes it.
        /// </summary>
        private void Buy()
        {
            if (wapitiCatalogItem.Product != null && wapitiCatalogItem.Product.AppUpdateRequired)
            {
                AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te kopen zal je de app moeten updaten.");
                return;
            }
            if (IAPManager.IAPSupported)
            {
                if (!IAPManager.Instance.IsInitialized || IAPManager.Instance.GetProduct(wapitiCatalogItem.ProductKey) == null)
                {
                    PopupView.ShowPurchaseFailureReason(PurchaseFailureReason.ProductUnavailable);
                    return;
                }
            }

            // Buy externally
            {
                string productUrl = wapitiCatalogItem.PurchaseLink ?? "https://shop.example/{$locale}/buy";
                Application.OpenURL(PathUtil.ProcessSitePath(productUrl));
                PenguinAnalytics.Custom("purchase_initiated", PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem));
            }
        }

        /// <summary>
        /// IAP events arrive for every product, so this handler and the other two IAP handlers
        /// first drop events whose product id differs from this item's product key.
        /// </summary>
        private void OnPurchaseProductComplete(Product product)
        {
            if (product?.definition.id != wapitiCatalogItem.ProductKey) return;

            PLog.Info(TAG, "Purchase product complete", "OnPurchaseProductComplete");
            PenguinAnalytics.Custom("purchase_completed", PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem));
        }

        /// <summary>
        /// A failure stops listening, which also clears waitingForPurchaseToComplete, then shows
        /// the reason and returns to NotActivatedBehaviour.
        /// </summary>
        private void OnPurchaseProductFailed(Product product, PurchaseFailureReason failureReason)
        {
            if (product?.definition.id != wapitiCatalogItem.ProductKey) return;

            PLog.Error(TAG, "Purchase product failed: " + failureReason, "OnPurchaseProductFailed");

            ListenToIAPManager(false);

            PopupView.ShowPurchaseFailureReason(failureReason);
            SetBehaviour(new NotActivatedBehaviour(this));
            Dictionary<string, object> analyticsData = PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem);
            analyticsData.Add("iap_failure_reason", failureReason.ToString());
            PenguinAnalytics.Custom("purchase_failed", analyticsData);
        }

        /// <summary>
        /// Success plays the payment sound, then downloads or goes to ReadyToStart, as the other
        /// success paths do.
        /// </summary>
        private void OnActivateInAppPurchaseComplete(ServiceException ex)
        {
            if (ex != null)
            {
                AppController.Instance.ShowExceptionDialog(ex);
            }
            else
            {
                AudioManager.Instance.PlayAudio(Sounds.Instance.PaymentOk);
                if (wapitiCatalogItem.Bundle == null)
                    Download();
                else
                    SetBehaviour(new ReadyToStartBehaviour(this));
            }
        }

        /// <summary>
        /// Attaches or detaches the three IAP handlers and keeps waitingForPurchaseToComplete in
        /// step with them; UpdateBehaviour reads that flag to choose InProgressBehaviour. Calls
        /// must alternate, since attaching twice would deliver each event twice.
        /// </summary>
        private void ListenToIAPManager(bool listen)
        {
            if (listen)
            {
                waitingForPurchaseToComplete = true;
                IAPManager.Instance.OnPurchaseProductComplete += OnPurchaseProductComplete;
                IAPManager.Instance.OnPurchaseProductFailed += OnPurchaseProductFailed;
                IAPManager.Instance.OnPurchaseProcessed += OnPurchaseProcessed;
            }
            else
            {
                waitingForPurchaseToComplete = false;
                IAPManager.Instance.OnPurchaseProductComplete -= OnPurchaseProductComplete;
                IAPManager.Instance.OnPurchaseProductFailed -= OnPurchaseProductFailed;
                IAPManager.Instance.OnPurchaseProcessed -= OnPurchaseProcessed;
            }
        }

        /// <summary>
        /// A processing error stops listening, shows the error and returns to NotActivated. Success
        /// plays the payment sound, downloads or goes to ReadyToStart, and sends
        /// purchase_activated.
        /// </summary>
        private void OnPurchaseProcessed(Product product, ServiceException e)
        {
            if (product?.definition.id != wapitiCatalogItem.ProductKey) return;
            if (e != null)
            {
                PLog.Exception(TAG, "Generate product token failed", e, "OnPurchaseProcessed");
                ListenToIAPManager(false);
                AppController.Instance.ShowExceptionDialog(e);
                SetBehaviour(new NotActivatedBehaviour(this));
            }
            else
            {
                AudioManager.Instance.PlayAudio(Sounds.Instance.PaymentOk);
                if (wapitiCatalogItem.Bundle == null)
                    Download();
                else
                    SetBehaviour(new ReadyToStartBehaviour(this));
                PenguinAnalytics.Custom("purchase_activated", PenguinAnalytics.GetCatalogItemAnalyticsData(wapitiCatalogItem));
            }
        }

        /// <summary>
        /// Subscribe and unsubscribe in pairs on the same download object; both use this view's
        /// handler methods, so removal matches what was added.
        /// </summary>
        private void SubscribeToDownload(IProductDownload download)
        {
            download.Complete += ProductDownloadOnComplete;
            download.Cancelled += ProductDownloadOnCancelled;
            download.Progress += ProductDownloadOnProgress;
        }

        private void UnsubscribeDownload(IProductDownload download)
        {
            PLog.Info(TAG, "Unsubscribing from product download", "UnsubscribeDownload");
            download.Complete -= ProductDownloadOnComplete;
            download.Cancelled -= ProductDownloadOnCancelled;
            download.Progress -= ProductDownloadOnProgress;
        }

        /// <summary>
        /// State for an item that can be activated but has no activation yet: a single download
        /// button that activates and then downloads. It is disabled when offline or when the
        /// download setting is off.
        /// </summary>
        private class ActivateAndDownloadBehaviour : BackFlipBehaviourBase
        {
            public ActivateAndDownloadBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.HideAllButtons();
                View.ClearButtons();
                View.AddButton(View.btnDownloadAnchor.UiItem);
                View.ShowAllButtons();
                View.cornerPanel.SetVisibility(false);
                View.aviCornerPanel.SetVisibility(false);
                View.downloadPanel.SetVisibility(false);
                View.offeredByPanel.gameObject.SetActive(false);

                if (!AppController.Instance.OfflineModus)
                {
                    View.btnDownloadAnchor.GetPrefabObject().SetOnClick(() => View.ActivateAndDownload());
                    View.btnDownloadAnchor.GetPrefabObject().IsEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_download");
                }
                else
                {
                    View.btnDownloadAnchor.GetPrefabObject().IsEnabled = false;
                }

                View.ShowTrailerButton(true);
            }

            public override void Cleanup()
            {
            }
        }

        /// <summary>
        /// State for an activated item without a local bundle: a download button, plus a buy button
        /// when the license is borrowed. The buttons are shown only at the end, after the optional
        /// buy button has joined the list.
        /// </summary>
        private class ActivatedBehaviour : BackFlipBehaviourBase
        {
            public ActivatedBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.HideAllButtons();
                View.ClearButtons();
                View.AddButton(View.btnDownloadAnchor.UiItem);
                View.cornerPanel.SetVisibility(false);
                View.aviCornerPanel.SetVisibility(false);
                View.downloadPanel.SetVisibility(false);
                View.offeredByPanel.gameObject.SetActive(false);
                if (!AppController.Instance.OfflineModus)
                {
                    // A borrowed license gets the buy option. The purchase setting enables it, and
                    // it is disabled again when IAP is supported but the product is missing or
                    // cannot be bought.
                    if (BackFlipView.wapitiCatalogItem.Activation != null && BackFlipView.wapitiCatalogItem.Activation.License.Type == WapitiLicense.WapitiLicenseType.Borrowed)
                    {
                        View.AddButton(View.btnBorrowedBuyUpdateAnchor.UiItem); 
                        View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().IsEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_purchase");
                        View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().SetOnClick(() => View.Buy());
                        View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().Text = string.Format(LanguageManager.Instance.GetLocalisedString("backflip.button.buy"), BackFlipView.wapitiCatalogItem.PurchasePrice);

                        // Disable buy button if IAP is supported but not available
                        if (IAPManager.IAPSupported)
                        {
                            Product p = null;
                            if (IAPManager.Instance.IsInitialized)
                            {
                                p = IAPManager.Instance.GetProduct(BackFlipView.wapitiCatalogItem.ProductKey);
                            }
                            if (p == null || !p.availableToPurchase)
                            {
                                PLog.Warning("[BackFlipView:ActivatedBehaviour] IAP supported but no IAP product found for product key '" + BackFlipView.wapitiCatalogItem.ProductKey + "', disabling buy button.");
                                View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().IsEnabled = false;
                            }
                        }
                    }
                    // The download button is wired only when online; offline it keeps whichever
                    // handler an earlier state set, but stays disabled.
                    View.btnDownloadAnchor.GetPrefabObject().SetOnClick(() => View.Download());
                    View.btnDownloadAnchor.GetPrefabObject().IsEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_download");

                }
                else
                {
                    View.btnDownloadAnchor.GetPrefabObject().IsEnabled = false;
                }

                View.ShowTrailerButton(true);

                View.ShowAllButtons();
            }

            public override void Cleanup()
            {
            }
        }

        /// <summary>
        /// State after scanning a QR code: one scan-to-borrow button, enabled only when online. A
        /// known organisation type other than library adds an offered-by line naming the school's
        /// library when it can be found, or a generic text otherwise.
        /// </summary>
        private class BorrowViaQRBehaviour : BackFlipBehaviourBase
        {
            public BorrowViaQRBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.HideAllButtons();
                View.ClearButtons();
                View.AddButton(View.btnBorrowScanAnchor.UiItem);
                View.ShowAllButtons();
                View.cornerPanel.SetVisibility(false);
                View.aviCornerPanel.SetVisibility(false);
                View.downloadPanel.SetVisibility(false);
                View.offeredByPanel.gameObject.SetActive(false);

                if (!AppController.Instance.OfflineModus)
                {
                    View.btnBorrowScanAnchor.GetPrefabObject().IsEnabled = true;
                    View.btnBorrowScanAnchor.GetPrefabObject().SetOnClick(() => View.BorrowViaQR());

                    // The QR token is read directly; UpdateBehaviour chooses this state only when
                    // qrCodeLicense is set.
                    string organisationType = View.qrCodeLicense.Token.GetMetaProperty("organisation_type");
                    if (organisationType != null && organisationType != "library")
                    {
                        string libraryName = null;
                        string organisationId = View.qrCodeLicense.Token.GetMetaProperty("organisation_id");
                        if (organisationType == "school" && organisationId != null)
                        {
                            // Library data is loaded only for this lookup and unloaded right
                            // after.
                            LibraryDataManager.Instance.Load();
                            string bios = LibraryDataManager.Instance.GetBiosForSchool(organisationId);
                            if (bios != null)
                            {
                                libraryName = LibraryDataManager.Instance.GetLibraryName(bios);
                            }
                            LibraryDataManager.Instance.Unload();
                        }

                        if (libraryName != null)
                            View.lblOfferedBy.text = string.Format(LanguageManager.Instance.GetLocalisedString("backflip.borrow.offered_by"), libraryName);
                        else
                            View.lblOfferedBy.text = LanguageManager.Instance.GetLocalisedString("backflip.borrow.offered_by_unknown");
                        View.offeredByPanel.gameObject.SetActive(true);
                    }
                }
                else
                {
                    View.btnBorrowScanAnchor.GetPrefabObject().IsEnabled = false;
                }

                View.ShowTrailerButton(true);
            }

            public override void Cleanup()
            {
            }
        }

        /// <summary>
        /// State while a download runs: buttons hidden, the progress panel shown and reset to 0,
        /// the trailer disabled, cancel wired and screen sleep disabled. Cleanup restores the
        /// system sleep setting, re-enables the trailer and removes the cancel listener;
        /// SetBehaviour and HideComplete call it.
        /// </summary>
        private class DownloadingBehaviour : BackFlipBehaviourBase
        {
            public DownloadingBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.cornerPanel.SetVisibility(false);
                View.aviCornerPanel.SetVisibility(false);
                View.downloadPanel.SetVisibility(true);
                View.HideAllButtons();
                View.ClearButtons();
                View.SetProgress(0.0f);
                View.btnTrailerAnchor.GetPrefabObject().IsEnabled = false;

                // Cancel is an instance method, so the matching RemoveListener in Cleanup takes
                // off exactly this listener.
                View.cancelButton.onClick.AddListener(Cancel);

                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }

            public override void Cleanup()
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                View.btnTrailerAnchor.GetPrefabObject().IsEnabled = true;
                View.cancelButton.onClick.RemoveListener(Cancel);
            }

            /// <summary>
            /// Aborts the running download; the Cancelled event then brings the view back to
            /// ActivatedBehaviour.
            /// </summary>
            private void Cancel()
            {
                View.productDownload?.Abort();
            }
        }

        /// <summary>
        /// State while a purchase is awaited: no buttons, the loader running, and trailer and close
        /// disabled, while OnBackPressed refuses back as well. Cleanup reverses the loader, trailer
        /// and close button.
        /// </summary>
        private class InProgressBehaviour : BackFlipBehaviourBase
        {
            public InProgressBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.HideAllButtons();
                View.ClearButtons();
                View.cornerPanel.SetVisibility(false);
                View.aviCornerPanel.SetVisibility(false);
                View.downloadPanel.SetVisibility(false);
                View.inlineLoader.StartLoad();
                View.btnTrailerAnchor.GetPrefabObject().IsEnabled = false;
                View.btnClose.interactable = false;
            }

            public override void Cleanup()
            {
                View.btnTrailerAnchor.GetPrefabObject().IsEnabled = true;
                View.inlineLoader.CompleteLoad();
                View.btnClose.interactable = true;
            }
        }

        /// <summary>
        /// State for an item the user cannot open yet: buy and borrow buttons. Buy depends on the
        /// purchase setting and IAP availability. Borrow is settled in order: offline disables
        /// both, a disabled borrow setting disables borrow, account holders borrow with credits
        /// when any remain for the book type, and everyone else goes to the Selmerex login.
        /// </summary>
        private class NotActivatedBehaviour : BackFlipBehaviourBase
        {
            public NotActivatedBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.HideAllButtons();
                View.ClearButtons();
                View.AddButton(View.btnBuyAnchor.UiItem);
                View.AddButton(View.btnBorrowAnchor.UiItem);
                View.ShowAllButtons();
                View.cornerPanel.SetVisibility(false);
                View.aviCornerPanel.SetVisibility(false);
                View.downloadPanel.SetVisibility(false);
                View.offeredByPanel.gameObject.SetActive(false);

                View.btnBuyAnchor.GetPrefabObject().SetOnClick(() => View.Buy());
                View.btnBuyAnchor.GetPrefabObject().IsEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_purchase");

                if (AppController.Instance.OfflineModus)
                {
                    View.btnBuyAnchor.GetPrefabObject().IsEnabled = false;
                    View.btnBorrowAnchor.GetPrefabObject().IsEnabled = false;
                }
                else if (!SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_borrow"))
                {
                    View.btnBorrowAnchor.GetPrefabObject().IsEnabled = false;
                }
                else if (UserManager.Instance.HasSelmerexAccount())
                {
                    int credits = SelmerexManager.Instance.GetRemainingCredits(BackFlipView.wapitiCatalogItem.BookType);
                    View.btnBorrowAnchor.GetPrefabObject().SetOnClick(() => View.BorrowWithCredits());
                    View.btnBorrowAnchor.GetPrefabObject().IsEnabled = credits > 0;
                }
                else
                {
                    View.btnBorrowAnchor.GetPrefabObject().IsEnabled = true;
                    View.btnBorrowAnchor.GetPrefabObject().SetOnClick(() => ViewController.Instance.OpenView<SelmerexCatalogLoginView>());
                }

                // Disable buy button if IAP is supported but not available
                if (IAPManager.IAPSupported)
                {
                    Product p = null;
                    if (IAPManager.Instance.IsInitialized)
                    {
                        p = IAPManager.Instance.GetProduct(BackFlipView.wapitiCatalogItem.ProductKey);
                    }
                    if (p == null || !p.availableToPurchase)
                    {
                        PLog.Warning("[BackFlipView:NotActivatedBehaviour] IAP supported but no IAP product found for product key '" + BackFlipView.wapitiCatalogItem.ProductKey + "', disabling buy button.");
                        View.btnBuyAnchor.GetPrefabObject().IsEnabled = false;
                    }
                }
                View.ShowTrailerButton(true);

            }

            public override void Cleanup()
            {
            }
        }

        /// <summary>
        /// State for an item with a local bundle. It shows the corner panel that matches the book
        /// type, and one extra button: update when a newer version exists, otherwise buy for a
        /// borrowed item. The license status is refreshed from the current activation.
        /// </summary>
        private class ReadyToStartBehaviour : BackFlipBehaviourBase
        {
            public ReadyToStartBehaviour(BackFlipView view) : base(view)
            {
            }

            public override void Setup()
            {
                View.HideAllButtons();
                View.ClearButtons();
                View.downloadPanel.SetVisibility(false);
                View.offeredByPanel.gameObject.SetActive(false);
                // The update button takes precedence; a borrowed item with an update available
                // shows update and not buy.
                if (BackFlipView.wapitiCatalogItem.UpdateAvailable)
                {
                    View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().SetOnClick(() => View.UpdateBundle());
                    View.AddButton(View.btnBorrowedBuyUpdateAnchor.UiItem);
                    View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().Text = LanguageManager.Instance.GetLocalisedString("backflip.button.update");
                }
                else
                {
                    if (BackFlipView.wapitiCatalogItem.IsBorrowed)
                    {
                        View.AddButton(View.btnBorrowedBuyUpdateAnchor.UiItem);
                        View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().IsEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_purchase");
                        View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().SetOnClick(() => View.Buy());
                        View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().Text = string.Format(LanguageManager.Instance.GetLocalisedString("backflip.button.buy"), BackFlipView.wapitiCatalogItem.PurchasePrice);

                        // Disable buy button if IAP is supported but not available
                        if (IAPManager.IAPSupported)
                        {
                            Product p = null;
                            if (IAPManager.Instance.IsInitialized)
                            {
                                p = IAPManager.Instance.GetProduct(BackFlipView.wapitiCatalogItem.ProductKey);
                            }
                            if (p == null || !p.availableToPurchase)
                            {
                                PLog.Warning("[BackFlipView:ReadyToStartBehaviour] IAP supported but no IAP product found for product key '" + BackFlipView.wapitiCatalogItem.ProductKey + "', disabling buy button.");
                                View.btnBorrowedBuyUpdateAnchor.GetPrefabObject().IsEnabled = false;
                            }
                        }
                    }
                }

                View.licenseStatusAnchor.GetPrefabObject().SetActivation(BackFlipView.wapitiCatalogItem.Activation);
                // The picture and Avi corner panels exclude each other; any other book type shows
                // neither panel.
                View.cornerPanel.SetVisibility(BackFlipView.wapitiCatalogItem.BookType == WapitiProduct.WapitiProductBookType.Picture);
                View.aviCornerPanel.SetVisibility(BackFlipView.wapitiCatalogItem.BookType == WapitiProduct.WapitiProductBookType.Avi);
                View.ShowTrailerButton(true);
                View.ShowAllButtons();
            }

            public override void Cleanup()
            {
            }
        }
    }
}
