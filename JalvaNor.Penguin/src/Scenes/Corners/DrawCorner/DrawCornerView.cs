/*
 * Loads a drawing activity from an asset bundle and wires its painting UI to a PaintCraft canvas.
 * Load reads index.xml, builds one Colorplate per entry with overlay, regions and thumbnail
 * textures, and appends a blank plate. It then creates the background and paint prefabs, thumbnail
 * toggles and brush toggles, and ShowRoutine reveals the content. Brush and colour selection share
 * currentBrush, currentColors and allowColorChange. Choosing a brush with a different swatch
 * rebuilds the colour toggles, and choosing a colour writes it into every brush of that swatch.
 * Button handlers are attached in ShowComplete and removed in HideComplete.
 */
#pragma warning disable CS0618
namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    #region [ Imports ]

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using Audio;
    using App;
    using Crosstales.FB;
    using DG.Tweening;
    using Platypus.Localisation;
    using Platypus.Util;
    using Scripts;
    using General.Popup;
    using PaintCraft.Canvas.Configs;
    using PaintCraft.Controllers;
    using PaintCraft.Tools;
    using Source.Managers;
    using UI.Animation;
    using UI.Scripts;
    using UI.Views;
    using UnityEngine;
    using UnityEngine.UI;
    using Util;
    using VoxelBusters.EssentialKit;
    using VoxelBusters.CoreLibrary;
    using Shared;
    using Source.Util;

    #endregion

    /// <summary>
    /// Awake and Start dereference loader, content, sizeSelect, btnPrint, btnShare and colorScroll
    /// without a null check, so those serialized references must be assigned on the prefab.
    /// </summary>
    public class DrawCornerView : AssetBundleView
    {
        #region [ Fields ]

        [SerializeField]
        private GameObject backgroundPrefab;

        [SerializeField]
        private GameObject paintCraftPrefab;

        [SerializeField]
        private RectToCanvasPosition paintCanvas;

        [SerializeField]
        private UiItemBase paintCanvasUiItem;

        [Header("Views")]
        [SerializeField]
        private CornerLoader loader;

        [SerializeField]
        private UiItemBase content;
        [SerializeField]
        private SizeSelect sizeSelect;

        [Header("colors")]
        [SerializeField]
        private ScrollRect colorScroll;

        [SerializeField]
        private RectTransform colorToggleContainer;

        [SerializeField]
        private ToggleGroup colorToggleGroup;

        [SerializeField]
        private BrushColorToggle colorTogglePrefab;

        [SerializeField]
        private UIItemColorSwatches colorUIItem;

        private List<BrushColorToggle> colorToggleList = new List<BrushColorToggle>();

        [Header("color plates")]
        [SerializeField]
        private RectTransform colorplateThumbnailContainer;

        [SerializeField]
        private ColorplateThumbnailToggle colorplateThumbnailTogglePrefab;

        /// <summary>
        /// Holds one thumbnail toggle per entry of colorplates, in the same order.
        /// PrepareThumbnails destroys and rebuilds it.
        /// </summary>
        private readonly List<ColorplateThumbnailToggle> thumbnailList = new List<ColorplateThumbnailToggle>();

        [SerializeField]
        private ToggleGroup colorplateThumbnailGroup;

        /// <summary>
        /// Filled by LoadColorplates. Entry 0 is the page made active at load, and a successful
        /// load ends with the generated empty plate. The page configs and textures held here are
        /// destroyed in OnDestroy.
        /// </summary>
        private readonly List<Colorplate> colorplates = new List<Colorplate>();

        [Header("Painting")]

        [SerializeField]
        private RawImage paintingOverlay;

        [SerializeField]
        private RawImage paintingRegions;

        [Header("Brushes")]
        [SerializeField]
        private List<BrushToggle> brushes;

        [SerializeField]
        private ToggleGroup brushToggleGroup;

        [Header("Controls")]
        [SerializeField]
        private Button btnUndo;

        [SerializeField]
        private Button btnClear;

        [SerializeField]
        private Button btnPrint;

        [SerializeField]
        private Button btnShare;

        /// <summary>
        /// Instantiated under the main camera in Load and destroyed in OnDestroy, as is paintCraft.
        /// </summary>
        private GameObject background;

        private GameObject paintCraft;

        /// <summary>
        /// Found inside the paintCraft instance. Brush toggles write their settings into it through
        /// UpdateLineConfig.
        /// </summary>
        private LineConfig paintingLineConfig;

        private CanvasController paintingController;

        /// <summary>
        /// Stays null until PrepareBrushes selects the brush toggle that starts on. ColorSelected
        /// and the size-change handler dereference it, so both rely on that having happened.
        /// </summary>
        private BrushToggle currentBrush;
        /// <summary>
        /// Set inside ShowColors. With visual false that runs synchronously, which is why
        /// PrepareBrushes can read it right after SelectBrush.
        /// </summary>
        private BrushColorCollection currentColors;
        /// <summary>
        /// While false, ColorSelected only syncs toggle states and leaves brush colours alone.
        /// SelectBrush clears it while it flips colour toggles.
        /// </summary>
        private bool allowColorChange = true;

        #endregion

        #region [ Lifecycle ]

        protected override void Awake()
        {
            base.Awake();
            this.content.SetInstantVisibility(false);

            // SetEnabled deactivates the object and marks it IgnoreInSequence, so the print button
            // is hidden on every platform.
            SetEnabled(this.btnPrint, false);
            // Desktop players and editors show the share button when the draw-save setting is on,
            // and phones when the mobile-share setting is on. Any other platform hides it.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    SetEnabled(this.btnShare, SettingsManager.Instance.GetBooleanSetting("settings_settings_draw_save"));
                    break;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    SetEnabled(this.btnShare, SettingsManager.Instance.GetBooleanSetting("settings_settings_draw_share_mobile"));
                    break;
                default:
                    SetEnabled(this.btnShare, false);
                    break;
            }

            // The loader and content start hidden so that Load can animate the loader in.
            this.loader.SetInstantVisibility(false);
            this.content.SetInstantVisibility(false);
            this.sizeSelect.HideInstant();

            // Hooks colour-toggle creation now but leaves the scroll inactive until the content
            // has finished showing.
            this.InitColors();
        }

        protected override void Start()
        {
            base.Start();

            // The paint camera is active only while the canvas item is shown.
            paintCanvasUiItem.OnShow += () => { this.paintCanvas.SetCameraActive(true); };
            paintCanvasUiItem.OnHideComplete += () => { this.paintCanvas.SetCameraActive(false); };

            if (this.sizeSelect != null)
            {
                // A size change re-applies the current brush to the line config. The size select
                // is only opened after PrepareBrushes has set currentBrush.
                this.sizeSelect.OnSizeChanged += () =>
                {
                    this.currentBrush.UpdateLineConfig(this.paintingLineConfig);
                };

                this.sizeSelect.Hide();
            }
            
            // Adds only the analytics call. The clear itself is attached in ShowComplete.
            this.btnClear.onClick.AddListener(() => 
            {
                PenguinAnalytics.Custom("draw_refresh");
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Destroys the instantiated prefabs and, per plate, the loaded textures and the
            // runtime-created page config.
            Destroy(this.background);
            Destroy(paintCraft);

            foreach (var colorplate in this.colorplates)
            {
                Destroy(colorplate.Overlay);
                Destroy(colorplate.Regions);
                Destroy(colorplate.PageConfig);
            }

            // Releases assets left with no references once the objects above are gone.
            Resources.UnloadUnusedAssets();
        }

        protected override void ShowComplete()
        {
            base.ShowComplete();

            // ShowComplete adds these method groups and HideComplete removes the same ones, so one
            // show and hide pair leaves no handler behind.
            if (this.btnUndo != null)
            {
                this.btnUndo.onClick.AddListener(this.Undo);
            }

            if (this.btnClear != null)
            {
                this.btnClear.onClick.AddListener(this.ClearCanvas);
            }

            if (this.btnPrint != null)
            {
                this.btnPrint.onClick.AddListener(this.Print);
            }

            if (this.btnShare != null)
            {
                this.btnShare.onClick.AddListener(this.Share);
            }
        }

        protected override void HideComplete()
        {
            base.HideComplete();
            if (this.btnUndo != null)
            {
                this.btnUndo.onClick.RemoveListener(this.Undo);
            }

            if (this.btnClear != null)
            {
                this.btnClear.onClick.RemoveListener(this.ClearCanvas);
            }

            if (this.btnPrint != null)
            {
                this.btnPrint.onClick.RemoveListener(this.Print);
            }

            if (this.btnShare != null)
            {
                this.btnShare.onClick.RemoveListener(this.Share);
            }
        }

        public override void OnBackPressed()
        {
            // Back is ignored while the loader is visible or animating, so the view cannot be left
            // mid-load.
            if (this.loader.Visible || this.loader.Animating)
            {
                return;
            }

            base.OnBackPressed();
        }

        #endregion

        #region [ Load ]

        protected override IEnumerator Load()
        {
            // Falls back to CornerLoader.Data.Invalid when the view data has no
            // "cornerloader.data" entry.
            this.loader.Setup(ViewData.GetMeta<CornerLoader.Data>("cornerloader.data", CornerLoader.Data.Invalid));

            this.ShowLoadingState(true);

            // Lets the loader's show animation finish before loading starts.
            yield return new WaitWhile(() => this.loader.Animating);

            yield return base.Load();

            // The index is read from this.assetBundle only after base.Load() has run. A missing
            // index hides the loader, shows the exception dialog and ends the coroutine.
            var indexRequest = this.assetBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return indexRequest;

            var indexXml = indexRequest.asset as TextAsset;

            if (indexXml == null)
            {
                PLog.Error("The assetBundle did not contain an index.xml");
                this.ShowLoadingState(false);
                AppController.Instance.ShowExceptionDialog();
                yield break;
            }

            var indexDoc = new XmlDocument();
            indexDoc.LoadXml(indexXml.text);

            // Runs as a nested coroutine, and Load resumes once it ends.
            yield return this.LoadColorplates(indexDoc);

            // Parented with world position kept, then reset to local zero, identity rotation and
            // unit scale, so it sits exactly at the camera.
            this.background = Instantiate(this.backgroundPrefab, Camera.main.transform, true);
            this.background.transform.localPosition = Vector3.zero;
            this.background.transform.localScale = Vector3.one;
            this.background.transform.localRotation = Quaternion.identity;
            this.paintCraft = Instantiate(this.paintCraftPrefab);
            this.paintCraft.transform.position = Vector3.left * 2048;
            // includeInactive is true, so these components are found even when their objects start
            // inactive.
            this.paintingLineConfig = this.paintCraft.GetComponentInChildren<LineConfig>(true);
            this.paintingController = this.paintCraft.GetComponentInChildren<CanvasController>(true);
            // The paint camera controller is handed to the canvas and then switched off until the
            // canvas item shows.
            this.paintCanvas.ScreenCameraController = this.paintCraft.GetComponentInChildren<PaintCraft.Controllers.ScreenCameraController>(true);
            this.paintCanvas.SetCameraActive(false);
            // Order matters. Thumbnails need colorplates, brushes need paintingLineConfig, and
            // plate 0 matches the only thumbnail PrepareThumbnails turns on.
            this.PrepareThumbnails();
            this.PrepareBrushes();
            this.paintingController.SetActivePageConfig(this.colorplates[0].PageConfig);

            // Waits one frame. ShowRoutine is started separately, so Load finishes without waiting
            // for the reveal.
            yield return null;

            this.StartCoroutine(this.ShowRoutine());
        }

        /// <summary>
        /// Keeps the loader up for one more second, hides it, waits for its exit animation, then
        /// plays the start sound and animates the content in. The colour scroll is enabled only
        /// when that show completes.
        /// </summary>
        private IEnumerator ShowRoutine()
        {
            this.content.SetInstantVisibility(false);
            this.paintCanvas.SetCameraActive(false);

            yield return new WaitForSeconds(1f);

            this.ShowLoadingState(false);
            this.content.SetInstantVisibility(false);

            // Wait for the loader to finish the exit animation
            yield return new WaitWhile(() => this.loader.Animating);

            AudioManager.Instance.PlayAudio(Sounds.Instance.DrawStartAnimation);

            this.content.SetInstantVisibility(false);
            this.content.OnShowComplete += () =>
            {
                // Marks the canvas layout for rebuild now that the content is at its final size.
                LayoutRebuilder.MarkLayoutForRebuild(this.paintCanvas.transform as RectTransform);
                this.EnableColorScroll();
            };
            this.content.SetVisibility(true);
        }

        /// <summary>
        /// "//colorplate" matches colorplate elements at any depth. Each needs an id attribute and
        /// overlay, regions and thumbnail children that name bundle assets. On any failure it logs,
        /// hides the loader, shows the exception dialog and stops, keeping the plates added so far.
        /// </summary>
        private IEnumerator LoadColorplates(XmlDocument indexDoc)
        {
            this.colorplates.Clear();

            XmlNodeList colorplateNodeList = indexDoc.SelectNodes("//colorplate");
            for (int i = 0; i < colorplateNodeList.Count; i++)
            {
                XmlNode colorplateNode = colorplateNodeList[i];

                // The null-conditional gives a null path, rather than throwing here, when a child
                // element is missing.
                string overlayPath = colorplateNode["overlay"]?.InnerText;
                string regionsPath = colorplateNode["regions"]?.InnerText;
                string thumbnailPath = colorplateNode["thumbnail"]?.InnerText;

                // A runtime page config is created per plate. This view owns it and destroys it in
                // OnDestroy.
                var plate = new Colorplate { PageConfig = ScriptableObject.CreateInstance<PenguinPageConfig>() };
                string uniqueId = XmlUtil.GetStringAttribute(colorplateNode, "id");

                if (string.IsNullOrEmpty(uniqueId))
                {
                    PLog.Error("Failed to get the uuid");
                    this.ShowLoadingState(false);
                    AppController.Instance.ShowExceptionDialog();
                    yield break;
                }

                plate.PageConfig.UniqueId = uniqueId;
                plate.PageConfig.UpdateKey = AppController.Instance.CurrentBundle.Meta.UpdateKey;
                plate.PageConfig.name = plate.PageConfig.UniqueId;

                var overlayRequest = this.assetBundle.LoadAssetAsync<Texture2D>(overlayPath);
                yield return overlayRequest;

                var overlayTexture = overlayRequest.asset as Texture2D;

                if (overlayTexture == null)
                {
                    PLog.Error("Failed to get the overlay");
                    this.ShowLoadingState(false);
                    AppController.Instance.ShowExceptionDialog();
                    yield break;
                }

                plate.Overlay = overlayTexture;
                // The overlay texture doubles as the page's outline texture.
                plate.PageConfig.OutlineTexture = overlayTexture;

                var regionsRequest = this.assetBundle.LoadAssetAsync<Texture2D>(regionsPath);
                yield return regionsRequest;

                var regionsTexture = regionsRequest.asset as Texture2D;

                if (regionsTexture == null)
                {
                    PLog.Error("Failed to get the regions");
                    this.ShowLoadingState(false);
                    AppController.Instance.ShowExceptionDialog();
                    yield break;
                }

                plate.Regions = regionsTexture;
                plate.PageConfig.RegionTexture = regionsTexture;
                // Page size comes from the regions texture. For example, a 2048x1536 regions image
                // gives Size (2048, 1536).
                plate.PageConfig.Size = new Vector2Int(regionsTexture.width, regionsTexture.height);

                var thumbnailRequest = this.assetBundle.LoadAssetAsync<Texture2D>(thumbnailPath);
                yield return thumbnailRequest;

                var thumbnailTexture = thumbnailRequest.asset as Texture2D;

                if (thumbnailTexture == null)
                {
                    PLog.Error("Failed to get the thumbnail");
                    this.ShowLoadingState(false);
                    AppController.Instance.ShowExceptionDialog();
                    yield break;
                }

                plate.Thumbnail = thumbnailTexture;

                this.colorplates.Add(plate);
            }

            yield return null;

            // Add empty plate
            var width = 1024;

            // The width is 1024 when no plate loaded, and otherwise the first plate's outline
            // width. The empty page is square, so a 2048x1536 first plate gives a 2048x2048 empty
            // page.
            if (this.colorplates.Count > 0)
            {
                width = this.colorplates[0].PageConfig.OutlineTexture.width;
            }

            var emptyPlate = new Colorplate { PageConfig = ScriptableObject.CreateInstance<PenguinPageConfig>() };
            // The id is the bundle's update key plus "-empty", so it differs per bundle.
            emptyPlate.PageConfig.UniqueId = $"{AppController.Instance.CurrentBundle.Meta.UpdateKey}-empty";
            emptyPlate.PageConfig.UpdateKey = AppController.Instance.CurrentBundle.Meta.UpdateKey;
            emptyPlate.PageConfig.name = emptyPlate.PageConfig.UniqueId;
            emptyPlate.PageConfig.Size = new Vector2Int(width, width);

            // The empty plate gets only a fully transparent square thumbnail, IconSize.x on each
            // side, and no overlay or regions textures.
            var emptyThumbnailTexture = CreateTexture(emptyPlate.PageConfig.IconSize.x, new Color32(255, 255, 255, 0));
            emptyPlate.Thumbnail = emptyThumbnailTexture;

            this.colorplates.Add(emptyPlate);
        }

        /// <summary>
        /// Builds an RGBA32 texture with no mipmaps and the linear flag, fills all size*size
        /// pixels, for example 128 gives 16384, and uploads it with Apply(false).
        /// </summary>
        private static Texture2D CreateTexture(int size, Color fillColor)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false, true);
            var fillPixels = Enumerable.Repeat(fillColor, texture.width * texture.height).ToArray();
            texture.SetPixels(fillPixels);
            texture.Apply(false);
            return texture;
        }

        #endregion

        #region [ Preparations ]

        /// <summary>
        /// Rebuilds the thumbnail strip from colorplates. Old toggles are destroyed and the
        /// sequence cleared first, then one grouped toggle per plate is created and added to the
        /// sequence, which starts hidden.
        /// </summary>
        private void PrepareThumbnails()
        {
            foreach (var instantiatedThumbnail in this.thumbnailList)
            {
                Destroy(instantiatedThumbnail.gameObject);
            }

            this.thumbnailList.Clear();

            var sequence = this.colorplateThumbnailContainer.GetComponent<UiItemSequence>(true);
            sequence.Clear();

            foreach (Colorplate plate in this.colorplates)
            {
                var thumbnail = Instantiate(this.colorplateThumbnailTogglePrefab, this.colorplateThumbnailContainer, false);
                thumbnail.Init(plate);
                var toggle = thumbnail.GetComponent<Toggle>();
                toggle.group = this.colorplateThumbnailGroup;
                // foreach gives each iteration its own plate variable, so every toggle selects its
                // own plate. Turning a toggle off does nothing.
                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        this.ColorplateChanged(plate);
                        AudioManager.Instance.PlayAudio(Sounds.Instance.SelectBackground);
                    }
                });
                // Set without notifying, so ColorplateChanged does not fire now. Load sets the
                // first page config directly.
                toggle.SetIsOnWithoutNotify(plate == this.colorplates[0]);
                sequence.Add(thumbnail.GetComponent<UiItem>());
                this.thumbnailList.Add(thumbnail);
            }

            sequence.SetInstantVisibility(false);
        }

        /// <summary>
        /// The brush toggle already on is selected with visual false, with no sound or size popup,
        /// so its swatch is applied at once. Later selections go through the listener added below,
        /// and tapping a brush opens the size select if it is hidden.
        /// </summary>
        private void PrepareBrushes()
        {
            foreach (var brushToggle in this.brushes)
            {
                var toggle = brushToggle.GetComponent<Toggle>();

                if (toggle.isOn)
                {
                    this.SelectBrush(brushToggle, false);
                    brushToggle.UpdateLineConfig(this.paintingLineConfig);
                    PenguinAnalytics.Custom("draw_select_brush", new Dictionary<string, object>{{ "type", brushToggle.name }});
                    // Raised before this view's own listener is added below, so only previously
                    // registered listeners react and the selection is not handled twice.
                    toggle.onValueChanged?.Invoke(toggle.isOn);
                }

                toggle.onValueChanged?.AddListener(isOn =>
                    {
                        if (isOn)
                        {
                            this.SelectBrush(brushToggle);
                            brushToggle.UpdateLineConfig(this.paintingLineConfig);
                            PenguinAnalytics.Custom("draw_select_brush", new Dictionary<string, object> { { "type", brushToggle.name } });
                        }
                    });

                brushToggle.BrushTapped += () =>
                    {
                        if (!this.sizeSelect.IsVisible)
                        {
                            this.sizeSelect.Show(brushToggle);
                        }
                    };
            }

            // Starts with a random entry from the palette just applied. ColorSelected writes it
            // into the current brush and its swatch mates.
            this.ColorSelected(this.currentColors.Items.GetRandom());
        }

        /// <summary>
        /// Reselecting the current brush does nothing. A brush that shares the previous brush's
        /// swatch keeps the existing palette and only syncs the toggles; any other swatch rebuilds
        /// the palette. On the first call previousSwatch is null.
        /// </summary>
        private void SelectBrush(BrushToggle brushToggle, bool visual = true)
        {
            if (this.currentBrush == brushToggle)
            {
                return;
            }

            var previousSwatch = this.currentBrush != null ? this.currentBrush.Swatch : null;

            this.currentBrush = brushToggle;

            if (visual)
            {
                AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(brushToggle.AudioSelectTool));
                this.sizeSelect.Show(brushToggle);
            }

            if (previousSwatch == brushToggle.Swatch)
            {
                this.allowColorChange = false;

                for (int j = 0; j < this.colorToggleContainer.childCount; j++)
                {
                    var color = this.colorToggleContainer.GetChild(j).GetComponent<BrushColorToggle>();
                    // Exactly the toggles whose colour equals the new brush's ViewColor end up on.
                    color.Toggle.isOn = color.Color == this.currentBrush.ViewColor;
                }
                this.allowColorChange = true;

                return;
            }

            this.ApplyColorSwatch(brushToggle.Swatch, visual);
        }

        #endregion

        #region [ UI ]

        /// <summary>
        /// The loader's visibility follows the loading state directly.
        /// </summary>
        protected override void ShowLoadingState(bool loading)
        {
            this.loader.SetVisibility(loading);
        }

        #endregion

        #region [ Listeners ]

        /// <summary>
        /// Switches the controller to the plate's page, then calls Reload on every thumbnail, not
        /// only the selected one.
        /// </summary>
        private void ColorplateChanged(Colorplate colorplate)
        {
            this.paintingController.SetActivePageConfig(colorplate.PageConfig);

            foreach (var thumbnailToggle in this.thumbnailList)
            {
                thumbnailToggle.Reload();
            }
        }

        #endregion

        #region [ Methods ]

        private void Undo()
        {
            // Acts only when there is history, then schedules a save to disk for the next frame.
            if (this.paintingController.UndoManager.HasUndo())
            {
                this.paintingController.UndoManager.Undo();
                this.paintingController.SaveChangesToDiskOnNextFrame();
            }
        }

        private void UpdateUndoButton()
        {
            if (this.btnUndo == null)
            {
                return;
            }

            // The button is interactable only while undo history exists. ClearCanvas calls this
            // after clearing.
            this.btnUndo.interactable = this.paintingController.UndoManager.HasUndo();
        }

        private void ClearCanvas()
        {
            // Only the yes callback clears. The no option passes null, so dismissing leaves the
            // canvas as it is.
            PopupView.Show(
                LanguageManager.Instance.GetLocalisedString("draw.clear.title"),
                LanguageManager.Instance.GetLocalisedString("draw.clear.text"),
                LanguageManager.Instance.GetLocalisedString("popup.yes"),
                () =>
                {
                    // Punches the canvas scale by -0.1 over 0.6 s, with vibrato 10 and elasticity
                    // 1, as the clear runs.
                    this.paintCanvas.transform.DOPunchScale(Vector3.one * -0.1f, 0.6f, 10, 1f);
                    this.paintingController.ClearCanvas();
                    this.UpdateUndoButton();
                },
                LanguageManager.Instance.GetLocalisedString("popup.no"),
                null);
        }

        /// <summary>
        /// Exports the painting first, makes sure a folder under the user's Pictures folder exists,
        /// then asks for a save path. Cancelling gives an empty path and nothing is written.
        /// </summary>
        private void Share()
        {
            Texture2D image = this.GetImage();

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Evrovo");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The default name fills the localised pattern with the bundle title and a
            // yyMMddhhmmss stamp, then lowercases it and passes it through MakeValidFileName. hh
            // is a 12-hour clock, so 14:05:09 gives 020509 in the stamp.
            var path = FileBrowser.SaveFile(LanguageManager.Instance.GetLocalisedString("draw.save.title"), folder, string.Format(LanguageManager.Instance.GetLocalisedString("draw.save.default.name"), AppController.Instance.CurrentBundle.Meta.Title, DateTime.Now.ToString("yyMMddhhmmss")).ToLowerInvariant().MakeValidFileName(), "png");

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Writes the PNG bytes, replacing any file already at that path.
            File.WriteAllBytes(path, image.EncodeToPNG());

            PenguinAnalytics.Custom("draw_share", new Dictionary<string, object>{{ "type", "save" }});

            OnShareCompletion(null, null);
        }

        /// <summary>
        /// The null-conditionals let it log with a null result or error, as Share passes.
        /// </summary>
        private static void OnShareCompletion(ShareSheetResult result, Error error)
        {
            PLog.Info("Finishing sharing");
            PLog.Info($"Share result = {result?.ResultCode}, error = {error?.Description}");
        }

        private void Print()
        {
            PLog.Error("This feature has not been implemented yet!");
            PenguinAnalytics.Custom("draw_share", new Dictionary<string, object> { { "type", "print" } });
        }

        private Texture2D GetImage()
        {
            return this.paintingController.ExportResultImage();
        }

        /// <summary>
        /// A disabled button is deactivated and marked IgnoreInSequence; an enabled one is
        /// activated and unmarked.
        /// </summary>
        private static void SetEnabled(Component button, bool enabled)
        {
            button.gameObject.SetActive(enabled);
            var itemBase = button.GetComponent<UiItemBase>();

            if (itemBase != null)
            {
                itemBase.IgnoreInSequence = !enabled;
            }
        }

        #endregion

        #region [ Colors ]

        private void InitColors()
        {
            // SetupColorToggle runs for each toggle the infinite scroll creates. The scroll stays
            // inactive until EnableColorScroll.
            var infiniteScroll = this.colorScroll.GetComponent<InfiniteScroll>();
            infiniteScroll.OnCreate += this.SetupColorToggle;
            infiniteScroll.Active = false;
        }

        private void EnableColorScroll()
        {
            this.colorScroll.GetComponent<InfiniteScroll>().Active = true;
        }

        private void DisableColorScroll()
        {
            this.colorScroll.GetComponent<InfiniteScroll>().Active = false;
        }

        /// <summary>
        /// Clears the scroll and locks every brush toggle until the new palette has finished
        /// showing. With visual set, the old palette animates out and ShowColors runs on hide
        /// complete; otherwise ShowColors runs at once.
        /// </summary>
        private void ApplyColorSwatch(DrawCornerColorSwatch swatch, bool visual)
        {
            this.colorScroll.GetComponent<InfiniteScroll>().Clear();

            foreach (var brushToggle in this.brushes)
            {
                brushToggle.GetComponent<Toggle>().interactable = false;
            }

            if (visual)
            {
                this.colorUIItem.OnHideComplete += ShowColors;
                this.colorUIItem.SetVisibility(false);
            }
            else
            {
                ShowColors();
            }

            void ShowColors()
            {
                // Unsubscribes itself so each ApplyColorSwatch rebuilds the palette once.
                this.colorUIItem.OnHideComplete -= ShowColors;

                // Old toggles are destroyed before currentColors switches, so no toggle from the
                // previous palette remains.
                this.colorToggleContainer.DestroyAllChildrenImmediate();

                this.currentColors = swatch.BrushColors;

                this.colorUIItem.Clear();

                foreach (var color in swatch.BrushColors.Items)
                {
                    var togg = Instantiate(this.colorTogglePrefab, this.colorToggleContainer, false);

                    togg.SetData(color);
                }

                this.colorUIItem.OnShowComplete += AllowInteraction;
                this.colorUIItem.SetInstantVisibility(false);
                this.colorUIItem.SetVisibility(true);
            }

            void AllowInteraction()
            {
                this.colorUIItem.OnShowComplete -= AllowInteraction;

                var infiniteScroll = this.colorScroll.GetComponent<InfiniteScroll>();

                // More than 10 colours use the infinite scroll: 12 colours go through Init, while
                // 8 are each set up directly below.
                if (this.colorToggleContainer.childCount > 10)
                {
                    infiniteScroll.SetPivot(true);
                    infiniteScroll.enabled = true;
                    infiniteScroll.Init();
                }
                else
                {
                    infiniteScroll.SetPivot(false);

                    for (int i = 0; i < this.colorToggleContainer.childCount; i++)
                    {
                        this.SetupColorToggle(this.colorToggleContainer.GetChild(i).gameObject);
                    }
                }

                // Brush toggles become interactable again only after the palette has shown.
                foreach (var brush in this.brushes)
                {
                    brush.GetComponent<Toggle>().interactable = true;
                }
            }
        }

        /// <summary>
        /// When allowed, writes the picked paint and view colours into the current brush and every
        /// brush sharing its swatch, logs analytics only when the paint colour actually changes,
        /// and refreshes the line config. Toggle states and the size select are then synced whether
        /// or not the colours were written.
        /// </summary>
        private void ColorSelected(BrushColors colors)
        {
            if (this.allowColorChange)
            {
                if (this.currentBrush.Color != colors.PaintColor)
                {
                    PenguinAnalytics.Custom("draw_select_color", new Dictionary<string, object> { { "name", colors.Name } });
                }
                this.currentBrush.Color = colors.PaintColor;
                this.currentBrush.ViewColor = colors.ViewColor;

                foreach (var brushToggle in this.brushes)
                {
                    if (brushToggle.Swatch == this.currentBrush.Swatch)
                    {
                        brushToggle.Color = colors.PaintColor;
                        brushToggle.ViewColor = colors.ViewColor;
                    }
                }

                currentBrush.UpdateLineConfig(this.paintingLineConfig);
            }

            // Find returns the first palette entry whose paint colour equals the brush's.
            var brushColors = this.currentColors.Items.Find(brushColor => brushColor.PaintColor == this.currentBrush.Color);

            foreach(var toggle in colorScroll.GetComponentsInChildren<BrushColorToggle>())
            {
                // Toggles are matched by view colour, so each toggle showing the brush's colour is
                // turned on and the others off.
                toggle.Toggle.isOn = toggle.Color == brushColors.ViewColor;
            }

            if (this.sizeSelect != null)
            {
                this.sizeSelect.UpdateVisual();
            }
        }

        /// <summary>
        /// Looks up the palette entry by the toggle's view colour, routes its selection to
        /// ColorSelected, and turns it on when that entry paints in the brush's colour. It is then
        /// shown at once and added to the palette item.
        /// </summary>
        private void SetupColorToggle(GameObject toggleObject)
        {
            var toggle = toggleObject.GetComponent<BrushColorToggle>();

            var color = this.currentColors.Items.Find(brushColor => brushColor.ViewColor == toggle.Color);

            toggle.SetData(color);
            toggle.OnSelected += this.ColorSelected;
            toggle.Toggle.isOn = color.PaintColor == this.currentBrush.Color;

            var uiItem = toggle.GetComponent<UiItem>();
            uiItem.SetInstantVisibility(true);
            this.colorUIItem.Add(uiItem);
        }

        #endregion
    }
}
