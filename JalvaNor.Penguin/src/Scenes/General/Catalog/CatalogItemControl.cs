/*
 * Drives a single catalog tile: ProcessData picks a behaviour object from the item's runtime type,
 * and that behaviour's Setup coroutine fills in the cover, the corner pip, the favourite icon and
 * the click handlers. RefreshState later re-applies state through the same behaviour. All
 * behaviours write to this control's serialized widgets through their Control field and keep their
 * own loaded bundles and download subscriptions, which Stop releases when the control is
 * destroyed. Wapiti items pick one presentation (buy, borrow, download, activate, update,
 * downloading, ready or offline) from their activation, license, subscription, credits and any
 * running download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameDifficultySelect;
using JalvaNor.Penguin.Scenes.Corners.MovieCorner;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using JalvaNor.Penguin.Scenes.General.BackFlip.Seasons;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Download;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using PaintCraft;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
	/// <summary>
	/// Visibility methods only toggle the root uiItem; everything specific to the kind of content
	/// is handed to the CatalogItemBehaviour created in ProcessData.
	/// </summary>
	public class CatalogItemControl : BaseCatalogControl<ICatalogItem>
	{
		/// <summary>
		/// Root element that Show, Hide and their instant variants switch; it is also exposed
		/// through the UiItem property.
		/// </summary>
		[SerializeField]
		UiItem uiItem;
		/// <summary>
		/// Only HideDownloadOverlay touches this, setting it back to interactable.
		/// </summary>
		[SerializeField]
		CanvasGroup canvasGroup;
		[Header("Cover")]
		[SerializeField]
		Image coverImage;
		[SerializeField]
		Button coverButton;
		[Header("Button")]
		[SerializeField]
		UiItem buttonGroup;
		/// <summary>
		/// One text button shared by every Wapiti state; each state clears its listeners before
		/// adding its own, so a click runs only the current action.
		/// </summary>
		[SerializeField]
		Button textButton;
		[SerializeField]
		TextMeshProUGUI label;
		[Header("Icon")]
		[SerializeField]
		UiItem iconGroup;
		[SerializeField]
		Button favoriteButton;
		[SerializeField]
		Image favouriteImage;
		/// <summary>
		/// UpdateFavoriteView tints favouriteImage with this colour or favouriteColorActive,
		/// depending on the behaviour's favourite flag.
		/// </summary>
		[SerializeField]
		ColorReference favouriteColorDefault;
		[SerializeField]
		ColorReference favouriteColorActive;
		[Header("Pip")]
		[SerializeField]
		RectTransform pip;
		[SerializeField]
		Image pipIcon;
		[SerializeField]
		TextMeshProUGUI pipLabel;
		[Header("Download")]
		[SerializeField]
		UiItem downloadOverlay;
		[SerializeField]
		Progress downloadProgress;
		/// <summary>
		/// FormerlySerializedAs lets Unity read values stored under the name offlineOveraly into
		/// this field.
		/// </summary>
		[FormerlySerializedAs("offlineOveraly")]
		[Header("Offline")]
		[SerializeField]
		RectTransform offlineOverlay;
		[Header("Icons")]
		[SerializeField]
		ColoredIcon movieIcon;
		[SerializeField]
		ColoredIcon colorIcon;
		[SerializeField]
		ColoredIcon gameIcon;
		/// <summary>
		/// Maps a GameType to the cover image and game colour used by the game behaviour.
		/// </summary>
		[SerializeField]
		GameButtonCollection gameButtons;
		[Header("Selmerex")]
		[SerializeField]
		Image bibIconBorrowed;
		[SerializeField]
		RectTransform bibIconScanned;
		[SerializeField]
		HolidayCollection holidayCollection;
		[SerializeField]
		ColorReference defaultSelmerexColor;
		
		Action loadComplete;
		
		/// <summary>
		/// Set by ProcessData; RefreshState and OnDestroy forward to it.
		/// </summary>
		CatalogItemBehaviour currentBehaviour;
		ICatalogItem currentCatalogItem;
		
		public UiItem UiItem => uiItem;
		
		#region UnityCallbacks
		/// <summary>
		/// Every optional part starts hidden, so nothing shows until a behaviour decides which
		/// parts apply to its item.
		/// </summary>
		void Awake()
		{
			uiItem.SetInstantVisibility(false);
			buttonGroup.SetInstantVisibility(false);
			iconGroup.SetInstantVisibility(false);
			downloadOverlay.SetInstantVisibility(false);
			
			downloadProgress.gameObject.SetActive(false);
			offlineOverlay.gameObject.SetActive(false);
			pip.gameObject.SetActive(false);
			bibIconBorrowed.gameObject.SetActive(false);
			bibIconScanned.gameObject.SetActive(false);
		}
		#endregion
		
		public override void Show()
		{
			uiItem.SetVisibility(true);
		}
		
		public override void Hide()
		{
			uiItem.SetVisibility(false);
		}
		
		public override void InstantShow()
		{
			uiItem.SetInstantVisibility(true);
		}
		
		public override void InstantHide()
		{
			uiItem.SetInstantVisibility(false);
		}
		
		/// <summary>
		/// Replaces the item and creates a new behaviour for it, activates the GameObject, then
		/// waits for the behaviour's Setup to finish before onComplete runs. The previous
		/// behaviour's Stop is not called here.
		/// </summary>
		public override IEnumerator ProcessData(ICatalogItem item, Action onComplete = null)
		{
			currentCatalogItem = item;
			currentBehaviour = GetBehaviour(currentCatalogItem);
			gameObject.SetActive(true);
			
			yield return LoadRoutine(onComplete);
		}
		
		/// <summary>
		/// A null item keeps the stored one, so callers can refresh without passing it again. The
		/// item goes through the behaviour's CurrentItem setter, which casts with as, so an item of
		/// another kind becomes null inside the behaviour. onComplete runs even when no item is
		/// set, and the coroutine finishes without waiting a frame.
		/// </summary>
		public override IEnumerator RefreshState(ICatalogItem item, Action onComplete = null)
		{
			if(item != null) 
			{
				currentCatalogItem = item;
			}
			
			if(currentCatalogItem == null) 
			{
				PLog.Error("[CatalogItemControl] RefreshState - No catalog item set!");
			}
			else 
			{
				currentBehaviour.CurrentItem = currentCatalogItem;
				currentBehaviour.RefreshState();
			}
			
			onComplete?.Invoke();
			
			yield break;
		}
		
		/// <summary>
		/// Uses the stored item's Equals, so equality follows whatever the concrete catalog item
		/// type defines.
		/// </summary>
		public override bool ItemEquals(ICatalogItem item)
		{
			return currentCatalogItem.Equals(item);
		}

		/// <summary>
		/// Setup may wait on asset bundle loads, so onComplete only fires once cover and handlers
		/// are in place.
		/// </summary>
		IEnumerator LoadRoutine(Action onComplete = null)
		{
			yield return currentBehaviour.Setup(this, currentCatalogItem);
			
			onComplete?.Invoke();
		}
	
		/// <summary>
		/// Checks run in this order and the first match wins. Any other item type throws
		/// NotImplementedException naming the type, so each new catalog item kind needs its own
		/// branch here.
		/// </summary>
		private static CatalogItemBehaviour GetBehaviour(ICatalogItem item)
		{
			if(item is WapitiCatalogItem) 
			{
				return new WapitiCatalogItemBehaviour();
			}
			if(item is ColorPlateCatalogItem) 
			{
				return new ColorPlateCatalogItemBehaviour();
			}
			if(item is VideoCatalogItem) 
			{
				return new VideoCatalogItemBehaviour();
			}
			if(item is GameCatalogItem) 
			{
				return new GameCatalogItemBehaviour();
			}
			
			throw new NotImplementedException($"[CatalogItemControl] No behaviour is found for catalog item of type {item.GetType()}");
		}

		/// <summary>
		/// Releases what the active behaviour holds, such as loaded bundles and download event
		/// subscriptions. The ?. covers a control destroyed before ProcessData ever ran.
		/// </summary>
		void OnDestroy()
		{
			currentBehaviour?.Stop(this);
		}
		
		/// <summary>
		/// Serializable sprite and colour pair for configuring pip icons in the inspector; Color
		/// reads color.Value on every access.
		/// </summary>
		[Serializable]
		public class ColoredIcon
		{
			[SerializeField]
			Sprite icon;
			[SerializeField]
			ColorReference color;

			public Sprite Icon => icon;
			public Color Color => color.Value;
		}

		#region Behaviours
		
		/// <summary>
		/// Uses a cover from the item's meta bundle, drawn over the user's saved colouring when one
		/// exists; a click opens the draw corner.
		/// </summary>
		class ColorPlateCatalogItemBehaviour : CatalogItemBehaviour
		{
			ColorPlateCatalogItem currentItem;
			AssetBundle meta;
			
			public override ICatalogItem CurrentItem
			{
				get => currentItem;
				set => currentItem = value as ColorPlateCatalogItem;
			}
	
			/// <summary>
			/// The favourite and pip setup runs before the bundle check, so an item without a
			/// bundle still shows the favourite icon and colour pip but keeps its previous cover
			/// and gets no click handler.
			/// </summary>
			public override IEnumerator Setup(CatalogItemControl control, ICatalogItem catalogItem) 
			{
				Control = control;
				currentItem = catalogItem as ColorPlateCatalogItem;
				if(currentItem == null) 
				{
					yield break;
				}
				
				UpdateFavoriteState();
				UpdateFavoriteView();
				ShowFavorite();
				SetPipIcon(Control.colorIcon);

				if(currentItem.Bundle == null) 
				{
					PLog.Warning("Color plate catalog item without bundle!");
					yield break;
				}
				
				// The thumbnails live in the meta asset bundle; if the loaded result is not an
				// AssetBundle, setup stops with an error.
				var metaPath = currentItem.Bundle.GetMetaAssetBundlePath();
				var assetLoader = AssetManager.LoadAssetBundle(metaPath);
				yield return assetLoader.LoadAsset();
				meta = assetLoader.Result.Result as AssetBundle;
				
				if(meta == null) 
				{
					PLog.Error("[CatalogItemControlBehaviour] The meta bundle is not loaded");
					yield break;
				}

				// GetColorThumbnail returns the page id through colorId. With a saved colouring
				// for page "2", the cover is page 2's thumbnail; with none, a random colour plate
				// thumbnail is chosen.
				var colorId = (string)null;
				var colorThumb = GetColorThumbnail(currentItem.Bundle.Meta.UpdateKey, ref colorId);
				var coverPath = string.IsNullOrEmpty(colorId) ? currentItem.Bundle.Content.GetRandomColorplateThumbnail() : currentItem.Bundle.Content.GetColorplateThumbnail(colorId);
				var imageLoader = meta.LoadAssetAsync<Sprite>(coverPath);
				yield return imageLoader;

				var coverSprite = (Sprite)imageLoader.asset;
				// Unload(false) frees the bundle but keeps already loaded assets, so coverSprite
				// remains usable below.
				meta.Unload(false);
				
				// The saved colouring is blitted into a temporary RenderTexture of its own size,
				// the cover texture is blitted on top through the cover Image's material, and the
				// result is read back into an RGB24 texture. The previously active render target
				// is restored and the temporary texture released afterwards, so later rendering
				// does not go to rt.
				if(colorThumb != null) 
				{
					var colorRect = new Rect(0, 0, colorThumb.width, colorThumb.height);
					var temp = RenderTexture.active;
					
					var rt = RenderTexture.GetTemporary(colorThumb.width, colorThumb.height);
					RenderTexture.active = rt;
					Graphics.Blit(colorThumb, rt);
					Graphics.Blit(coverSprite.texture, rt, Control.coverImage.material);

					var tex = new Texture2D(colorThumb.width, colorThumb.height, TextureFormat.RGB24, false);
					tex.ReadPixels(colorRect, 0, 0, false);
					// Apply(false, true) uploads without mipmaps and drops the CPU-side copy, so
					// tex cannot be read back afterwards.
					tex.Apply(false, true);
					
					RenderTexture.active = temp;
					RenderTexture.ReleaseTemporary(rt);

					// The pivot of 0.5 on both axes centres the sprite on the full composited
					// rectangle.
					Control.coverImage.sprite = Sprite.Create(tex, colorRect, Vector2.one * 0.5f);
				}
				else 
				{
					Control.coverImage.sprite = coverSprite;
				}
				
				// Offsets the cover by (-1, 25) and shrinks it by 50 units on each axis relative
				// to its anchors; the other behaviours leave these values as they are.
				var imgTrans = Control.coverImage.transform as RectTransform;
				if(imgTrans != null)
				{
					imgTrans.anchoredPosition = new Vector2(-1, 25);
					imgTrans.sizeDelta = new Vector2(-50, -50);
				}
				
				Control.coverButton.onClick.AddListener(OpenColorPlate);
			}

			public override void RefreshState() {}

			/// <summary>
			/// Tries page ids "1", "2" and "3" in that order on a temporary PenguinPageConfig that
			/// carries this update key. The first id whose IconSavePath exists is written to
			/// colorPlateId, and its saved PNG is loaded as RGB24 with point filtering. If none
			/// exists, it returns null and leaves colorPlateId unchanged.
			/// </summary>
			Texture2D GetColorThumbnail(string updateKey, ref string colorPlateId) 
			{
				var config = ScriptableObject.CreateInstance<PenguinPageConfig>();
				for(var i = 0; i < 3; i++) 
				{
					var id = (i + 1).ToString();
					config.UniqueId = id;
					config.UpdateKey = updateKey;
					config.name = config.UniqueId;
					if(!config.IconSavePath.Exists) 
					{
						continue;
					}
					
					colorPlateId = id;
					return config.IconSavePath.GetTexture(TextureSaveFormat.Png, TextureFormat.RGB24, FilterMode.Point, true);
				}

				return null;
			}
			
			/// <summary>
			/// Unload(true) also destroys the assets loaded from the bundle.
			/// </summary>
			public override void Stop(CatalogItemControl control)
			{
				// Cleanup first
				if(meta != null) 
				{
					meta.Unload(true);
					meta = null;
				}
			}
			
			/// <summary>
			/// The item's bundle becomes CurrentBundle before the draw corner opens with its Draw
			/// corner bundle, which the view unloads when it closes. The corner_open event then
			/// sends null for any meta field that is missing.
			/// </summary>
			void OpenColorPlate()
			{
				var viewData = new ViewData
				{
					AssetBundleUri = currentItem.Bundle.GetCornerAssetBundlePath(CornerType.Draw),
					UnloadAssetBundleWhenClosed = true
				};
				
				AppController.Instance.CurrentBundle = currentItem.Bundle;
				
				ViewController.Instance.OpenView<DrawCornerView>(viewData);
				
				PenguinAnalytics.Custom("corner_open", new Dictionary<string, object>()
				{
					{"type", CornerType.Draw.ToString()},
					{"mode", "collection"},
					{"title", currentItem.Bundle?.Meta?.Title},
					{"update_key", currentItem.Bundle?.Meta?.UpdateKey},
					{"abstract_key", currentItem.Bundle?.Meta?.AbstractKey},
					{"product_key", currentItem.Bundle?.Meta?.Key},
					{"version", currentItem.Bundle?.Meta?.Version?.ToString()}
				});
			}
		}
		
		/// <summary>
		/// Needs no downloads: the cover and colour come from gameButtons by GameType, and a click
		/// opens difficulty selection.
		/// </summary>
		class GameCatalogItemBehaviour : CatalogItemBehaviour
		{
			GameCatalogItem currentItem;
			AssetBundle gameBundle;
			
			GameButtonData buttonData;
			
			public override ICatalogItem CurrentItem
			{
				get => currentItem;
				set => currentItem = value as GameCatalogItem;
			}
	
			public override IEnumerator Setup(CatalogItemControl control, ICatalogItem catalogItem)
			{
				Control = control;
				currentItem = catalogItem as GameCatalogItem;
				if(currentItem == null) 
				{
					yield break;
				}
				
				UpdateFavoriteState();
				UpdateFavoriteView();
				ShowFavorite();
				SetPipIcon(Control.gameIcon);
				
				// With no button data for this type, the previous cover sprite stays in place.
				buttonData = Control.gameButtons.FindButtonData(currentItem.GameType);
				if(buttonData != null) 
				{
					Control.coverImage.sprite = buttonData.Image;
				}
				
				Control.coverButton.onClick.AddListener(OpenGame);
			}

			public override void RefreshState() {}
			
			public override void Stop(CatalogItemControl control)
			{
				// Cleanup first
				if(gameBundle != null) 
				{
					gameBundle.Unload(true);
					gameBundle = null;
				}
			}

			/// <summary>
			/// Passes the game type and colour to the difficulty view under ViewData meta keys,
			/// then logs corner_open with the same two values.
			/// </summary>
			void OpenGame()
			{
				var difficultyViewData = new ViewData();
				difficultyViewData.SetMeta("game.difficulty.select.type", currentItem.GameType);
				difficultyViewData.SetMeta("game.difficulty.select.color", buttonData.GameColor);
				ViewController.Instance.OpenView<GameDifficultySelectView>(difficultyViewData);
				
				PenguinAnalytics.Custom("corner_open", new Dictionary<string, object>()
				{
					{"type", CornerType.Game.ToString()},
					{"mode", "collection"},
					{"game_type", currentItem.GameType},
					{"game_color", buttonData.GameColor}
				});
			}
		}

		/// <summary>
		/// Loads the cover from VideoThumbnail in the meta bundle; a click opens the movie corner
		/// with the Watch corner bundle.
		/// </summary>
		class VideoCatalogItemBehaviour : CatalogItemBehaviour
		{
			VideoCatalogItem currentItem;
			AssetBundle meta;
			
			public override ICatalogItem CurrentItem
			{
				get => currentItem;
				set => currentItem = value as VideoCatalogItem;
			}
	
			public override IEnumerator Setup(CatalogItemControl control, ICatalogItem catalogItem)
			{
				Control = control;
				currentItem = catalogItem as VideoCatalogItem;
				if(currentItem == null) 
				{
					yield break;
				}
				
				UpdateFavoriteState();
				UpdateFavoriteView();
				ShowFavorite();
				SetPipIcon(Control.movieIcon);
				
				var metaPath = currentItem.Bundle.GetMetaAssetBundlePath();
				var assetLoader = AssetManager.LoadAssetBundle(metaPath);
				yield return assetLoader.LoadAsset();
				// meta holds a value only while setup is loading the thumbnail; it is cleared
				// after Unload(false), so Stop only unloads a bundle left over from an interrupted
				// setup.
				meta = assetLoader.Result.Result as AssetBundle;

				var imageLoader = meta.LoadAssetAsync<Sprite>(currentItem.Bundle.Content.VideoThumbnail);
				yield return imageLoader;

				Control.coverImage.sprite = (Sprite)imageLoader.asset;
				meta.Unload(false);
				meta = null;
				
				// Clearing first means running Setup again on the same button still leaves only
				// one LoadVideo handler.
				Control.coverButton.onClick.RemoveAllListeners();
				Control.coverButton.onClick.AddListener(LoadVideo);
			}

			public override void RefreshState() {}

			public override void Stop(CatalogItemControl control)
			{
				// Cleanup first
				if(meta != null) 
				{
					meta.Unload(true);
					meta = null;
				}
			}

			/// <summary>
			/// The movie corner unloads its bundle on close; the analytics event mirrors the one
			/// sent when a colour plate opens, with type Watch.
			/// </summary>
			void LoadVideo()
			{
				var viewData = new ViewData
				{
					AssetBundleUri = currentItem.Bundle.GetCornerAssetBundlePath(CornerType.Watch),
					UnloadAssetBundleWhenClosed = true
				};
				
				ViewController.Instance.OpenView<MovieCornerView>(viewData);
				
				PenguinAnalytics.Custom("corner_open", new Dictionary<string, object>()
				{
					{"type", CornerType.Watch.ToString()},
					{"mode", "collection"},
					{"title", currentItem.Bundle?.Meta?.Title},
					{"update_key", currentItem.Bundle?.Meta?.UpdateKey},
					{"abstract_key", currentItem.Bundle?.Meta?.AbstractKey},
					{"product_key", currentItem.Bundle?.Meta?.Key},
					{"version", currentItem.Bundle?.Meta?.Version?.ToString()}
				});
			}
		}
		
		/// <summary>
		/// Setup sets the pip and cover once; RefreshState then chooses what the text button,
		/// overlays and badges show.
		/// </summary>
		class WapitiCatalogItemBehaviour : CatalogItemBehaviour
		{
			/// <summary>
			/// The download this tile is listening to. It is set when subscribing, cleared on
			/// completion, cancellation or a cancel-button abort, and unsubscribed in Stop.
			/// </summary>
			IProductDownload productDownload;
			
			/// <summary>
			/// Worked out in Setup and reused by RefreshState to choose which Selmerex credit pool
			/// to check.
			/// </summary>
			bool isAvi;
			WapitiCatalogItem currentItem;
			AssetBundle meta;
			/// <summary>
			/// Cached by RefreshState so that ActivateAndDownloadBundle can activate the same
			/// license later.
			/// </summary>
			WapitiLicense licenseToActivate;

			public override ICatalogItem CurrentItem
			{
				get => currentItem;
				set => currentItem = value as WapitiCatalogItem;
			}
	
			public override IEnumerator Setup(CatalogItemControl control, ICatalogItem catalogItem)
			{
				Control = control;
				currentItem = catalogItem as WapitiCatalogItem;
				if(currentItem == null) 
				{
					yield break;
				}
				
				// The local bundle's meta wins over the product when both exist; with neither, the
				// book counts as not Avi.
				isAvi = false;
				if(currentItem.Bundle != null) 
				{
					isAvi = currentItem.Bundle.Meta.BookType == WapitiProduct.WapitiProductBookType.Avi;
				}
				else if(currentItem.Product != null) 
				{
					isAvi = currentItem.Product.BookType == WapitiProduct.WapitiProductBookType.Avi;
				}

				// Only Avi books with a non-empty level show it as a text pip. AviLevel is read
				// from Product only, so an Avi item known only from its bundle hides the pip.
				if(isAvi) 
				{
					var aviLevel = currentItem.Product?.AviLevel;
					if(string.IsNullOrEmpty(aviLevel)) 
					{
						HidePip();
					}
					else 
					{
						SetPipText(aviLevel);
					}
				}
				else 
				{
					HidePip();
				}
				
				// Load cover
				yield return LoadCover(currentItem);
				
				// Only the cover handler is installed here; the text button gets its handler from
				// RefreshState's state methods, and the favourite button from ShowFavorite.
				Control.favoriteButton.onClick.RemoveAllListeners();
				Control.coverButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.RemoveAllListeners();
				
				// Cover navigates to backflip
				Control.coverButton.onClick.AddListener(OpenBackflip);
			}

			/// <summary>
			/// With an activation: badge, then running download, local bundle (update or ready),
			/// otherwise download. Without one: subscription, cached license, credits, otherwise
			/// buy. For example, no activation, no subscription, no license and 2 credits gives the
			/// borrow state; 0 credits gives buy.
			/// </summary>
			public override void RefreshState()
			{
				UpdateFavoriteState();
				UpdateFavoriteView();
				
				if(currentItem == null) 
				{
					return;
				}
				
				// Reset on every refresh; only SetOfflineState turns it back on.
				HideOfflineOverlay();
				
				var activation = currentItem.Activation;
				if(activation != null)
				{
					// We already have an activation
					// If the borrowed bundle has an interactive selmerex, the first time it was scanned business logic can be executed.
					if (activation.License.Type == WapitiLicense.WapitiLicenseType.Borrowed)
					{
						// For a selmerex2 token, the "period" meta property picks a holiday
						// colour; the default colour is used when the property or its holiday data
						// is missing. These badges are only ever switched on here.
						if (activation.Token.Type == "selmerex2")
						{
							Control.bibIconBorrowed.gameObject.SetActive(true);
							
							var periodString = activation.Token.GetMetaProperty("period");
							if (periodString != null)
							{
								var selmerexColor = HolidayCollection.GetHolidayFromPeriod(periodString);
								var holidayData = Control.holidayCollection.GetHolidayData(selmerexColor);

								Control.bibIconBorrowed.color = holidayData != null ? holidayData.Color : Control.defaultSelmerexColor;
							}
							else
							{
								Control.bibIconBorrowed.color = Control.defaultSelmerexColor;
							}
						}
						else
						{
							Control.bibIconScanned.gameObject.SetActive(true);
						}
					}
					
					// Attaches to a download already registered for this product key in
					// ProductDownloadController, so it shows with progress and a cancel button.
					productDownload = ProductDownloadController.GetProductDownload(currentItem.ProductKey);
					if(productDownload != null)
					{
						// Show download button with progress
						ShowDownloadOverlay();
						SetDownloadingState();
						SubscribeDownload(productDownload);
					}
					else if(currentItem.Bundle != null)
					{
						if(currentItem.UpdateAvailable)
						{
							SetUpdateAvailableState();
						}
						else
						{
							// Ready to open bundle
							SetReadyToStartState();
						}
					}
					else
					{
						SetDownloadState();
					}
				}
				else
				{
					// Check if activation can be created with subscription
					if(currentItem.CanActivateWithSubscription)
					{
						// Returns straight away, so licenseToActivate keeps its earlier value in
						// this branch.
						SetActivateAndDownloadState();
						return;
					}
					
					// Check if activation can be made with borowed license
					licenseToActivate = currentItem.LicenseToActivate;
					if(licenseToActivate != null) 
					{
						// Activate and download
						SetActivateAndDownloadState();
					}
					else
					{
						// Buy or borrow
						var wapitiProductBookType = isAvi ? WapitiProduct.WapitiProductBookType.Avi : WapitiProduct.WapitiProductBookType.Picture;
						var remainingSelmerexCredits = SelmerexManager.Instance.GetRemainingCredits(wapitiProductBookType);
						if(remainingSelmerexCredits > 0) 
						{
							SetBorrowState();
						}
						else
						{
							SetBuyState();
						}
					}
				}
			}
			
			public override void Stop(CatalogItemControl control)
			{
				// Cleanup first
				if(meta != null) 
				{
					meta.Unload(true);
					meta = null;
				}
				
				if(productDownload != null) 
				{
					UnsubscribeDownload(productDownload);
				}
			}

			/// <summary>
			/// The buy, borrow, download and activate states all fall back to the offline state
			/// when AppController reports offline mode; the update and downloading states do not
			/// check.
			/// </summary>
			void SetBuyState()
			{
				if(AppController.Instance.OfflineModus) 
				{
					SetOfflineState();
					return;
				}
				
				// The label shows the purchase price, but the button opens the backflip view
				// rather than buying directly.
				Control.label.text = currentItem.PurchasePrice;
				ShowTextButton();
				Control.textButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.AddListener(OpenBackflip);
			}

			/// <summary>
			/// The text button gets the localised offline label and no listener, so tapping it does
			/// nothing.
			/// </summary>
			void SetOfflineState()
			{
				Control.label.text = LanguageManager.Instance.GetLocalisedString("catalog.item.offline");
				Control.textButton.onClick.RemoveAllListeners();
				ShowTextButton();
				ShowOfflineOverlay();
			}

			void SetDownloadState()
			{
				if(AppController.Instance.OfflineModus) 
				{
					SetOfflineState();
					return;
				}
				
				Control.label.text = LanguageManager.Instance.GetLocalisedString("catalog.item.download");
				ShowTextButton();
				Control.textButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.AddListener(DownloadBundle);
				ShowDownloadOverlay();
			}
			
			void SetActivateAndDownloadState()
			{
				if(AppController.Instance.OfflineModus) 
				{
					SetOfflineState();
					return;
				}
				
				Control.label.text = LanguageManager.Instance.GetLocalisedString("catalog.item.download");
				ShowTextButton();
				Control.textButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.AddListener(ActivateAndDownloadBundle);
				ShowDownloadOverlay();
			}

			/// <summary>
			/// An update is not started here; the button opens the backflip view.
			/// </summary>
			void SetUpdateAvailableState()
			{
				Control.textButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.AddListener(OpenBackflip);
				
				Control.label.text = LanguageManager.Instance.GetLocalisedString("catalog.item.update");
				ShowTextButton();
				ShowDownloadOverlay();
			}
			
			void SetBorrowState()
			{
				if(AppController.Instance.OfflineModus) 
				{
					SetOfflineState();
					return;
				}
				
				Control.label.text = LanguageManager.Instance.GetLocalisedString("catalog.item.borrow");
				ShowTextButton();
				Control.textButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.AddListener(OpenBackflip);
			}

			/// <summary>
			/// Hides the download UI and shows the favourite group, which also hides the text
			/// button group.
			/// </summary>
			void SetReadyToStartState()
			{
				HideDownloadProgress();
				HideDownloadOverlay();
				
				ShowFavorite();
			}

			/// <summary>
			/// The progress bar restarts at 0. The button becomes cancel, which aborts the download
			/// and forgets it; the tile only changes state again when a download event comes in.
			/// </summary>
			void SetDownloadingState()
			{
				ShowDownloadProgress();
				Control.label.text = LanguageManager.Instance.GetLocalisedString("catalog.item.cancel");
				Control.textButton.onClick.RemoveAllListeners();
				Control.textButton.onClick.AddListener(() =>
				{
					if(productDownload != null) 
					{
						productDownload.Abort();
						productDownload = null;
					}
				});
				ShowTextButton();
			}

			/// <summary>
			/// Uses the subscription path when a valid subscription activation exists, otherwise
			/// the cached license; both activate silently. On success it downloads when no local
			/// bundle exists, or goes to the ready state when one does; an error shows a dialog and
			/// leaves the current state.
			/// </summary>
			void ActivateAndDownloadBundle()
			{
				if(currentItem.Product != null && currentItem.Product.AppUpdateRequired) 
				{
					AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te openen zal je de app moeten updaten.");
					return;
				}
				
				// The second argument is passed as null; only the book type narrows the search.
				var subscriptionActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(currentItem.Product.BookType, null);
				if(subscriptionActivation != null)
				{
					WapitiController.ActivateProductWithSubscription(currentItem.ProductKey, (exception) =>
					{
						if(exception != null)
						{
							AppController.Instance.ShowExceptionDialog(exception);
						}
						else if(currentItem.Bundle == null)
						{
							// Product just activated, so we can use the activation and start downloading
							DownloadBundle();
						}
						else
						{
							// Bundle is already downloaded
							SetReadyToStartState();
						}
					}, true); // Perform silently to avoid extra dialog boxes
				}
				else if(licenseToActivate != null)
				{
					// Perform silently to avoid extra dialog boxes
					WapitiController.ActivateLicense(licenseToActivate.Key, licenseToActivate.UserKey, licenseToActivate.Token.Type, licenseToActivate.Token.Code, ex =>
					{
						if(ex != null)
						{
							AppController.Instance.ShowExceptionDialog(ex);
						}
						else if(currentItem.Bundle == null)
						{
							// Product just activated, so we can use the activation and start downloading
							DownloadBundle();
						}
						else
						{
							// Bundle is already downloaded
							SetReadyToStartState();
						}

					}, true);
				}
				else
				{
					PLog.Error("[CatalogItemControlBehaviour] ActivateAndDownload - There is no token or license to activate!");
				}
			}

			/// <summary>
			/// Needs currentItem.Activation; without it, it logs and shows an error dialog. This is
			/// called from the activation callbacks, so the new activation must be visible on the
			/// item by then.
			/// </summary>
			void DownloadBundle()
			{
				if(currentItem.Product != null && currentItem.Product.AppUpdateRequired) 
				{
					AppController.Instance.ShowMessageDialog("Update vereist", "Om dit boekje te openen zal je de app moeten updaten.");
					return;
				}
				
				// Get wapiti activation from cache
				var wapitiActivation = currentItem.Activation;
				if(wapitiActivation == null) 
				{
					PLog.Error("[CatalogItemControlBehaviour] DownloadBundle() - No activation found for product key '" + currentItem.ProductKey + "'");
					AppController.Instance.ShowExceptionDialog(new Exception("No activation found for product key '" + currentItem.ProductKey + "'"));
				}
				else
				{
					// Switches to the downloading state before starting, so the cancel button is
					// already in place when progress events arrive.
					SetDownloadingState();
                    productDownload = ProductDownloadController.DownloadProduct(wapitiActivation);
                    SubscribeDownload(productDownload);

                    // The catalogue_search event is only sent while a catalog search is active.
                    if (CatalogSearch.SearchActive)
                    {
                        PenguinAnalytics.Custom("catalogue_search", new Dictionary<string, object>
                        {
                             { "state", "request_download" }
                        });
                    }
				}
			}
			
			/// <summary>
			/// Subscribe and unsubscribe must stay paired: each += here needs the matching -= in
			/// UnsubscribeDownload, or handlers stay attached to the download.
			/// </summary>
			void SubscribeDownload(IProductDownload download) 
			{
				download.Complete += ProductDownloadOnComplete;
				download.Cancelled += ProductDownloadOnCancelled;
				download.Progress += ProductDownloadOnProgress;
			}

			void UnsubscribeDownload(IProductDownload download) 
			{
				download.Complete -= ProductDownloadOnComplete;
				download.Cancelled -= ProductDownloadOnCancelled;
				download.Progress -= ProductDownloadOnProgress;
			}
			
			/// <summary>
			/// Each download handler runs its work through UnityThread.ExecuteInUpdate, so widget
			/// changes happen in Unity's update loop rather than on the thread that raised the
			/// event.
			/// </summary>
			void ProductDownloadOnCancelled(IProductDownload sender)
			{
				UnityThread.ExecuteInUpdate(() =>
				{
					UnsubscribeDownload(sender);
					productDownload = null;
					SetDownloadState();
				});
			}

			void ProductDownloadOnProgress(IProductDownload sender, float progress)
			{
				UnityThread.ExecuteInUpdate(() =>
				{
					Control.downloadProgress.SetProgress(progress);
				});
			}

			/// <summary>
			/// A failure shows a dialog and returns to the download state. On success it logs
			/// product_download, reloads the local bundles, sets the bundle by update key and only
			/// then switches to ready, so a later OpenBackflip takes the branch that has a bundle.
			/// </summary>
			void ProductDownloadOnComplete(IProductDownload sender, ServiceException ex)
			{
				UnityThread.ExecuteInUpdate(() =>
				{
					UnsubscribeDownload(sender);
					productDownload = null;
					if(ex != null)
					{
						AppController.Instance.ShowExceptionDialog(ex);
						SetDownloadState();
						return;
					}
					else 
					{
						PenguinAnalytics.Custom("product_download", 
							PenguinAnalytics.GetCatalogItemAnalyticsData(currentItem)
						);
					}

					CatalogManager.Instance.ReloadLocalBundles(() =>
					{
						currentItem.Bundle = CatalogManager.Instance.GetBundle(currentItem.UpdateKey);
						SetReadyToStartState();
					});
				});
			}

			/// <summary>
			/// Both branches pass the item under "backflip.catalog_item". Only when a bundle exists
			/// is it made CurrentBundle and unloaded when the view closes.
			/// </summary>
			void OpenBackflip() 
			{
				if(currentItem.Bundle != null) 
				{
					AppController.Instance.CurrentBundle = currentItem.Bundle;
					var viewData = new ViewData {
						UnloadAssetBundleWhenClosed = true
					};
					viewData.Metadata.Add("backflip.catalog_item", currentItem);
					ViewController.Instance.OpenView<BackFlipView>(viewData);
				}
				else 
				{
					var viewData = new ViewData();
					viewData.Metadata.Add("backflip.catalog_item", currentItem);
					ViewController.Instance.OpenView<BackFlipView>(viewData);
				}
				
				PenguinAnalytics.Custom("catalogue_select_product", 
                    PenguinAnalytics.GetCatalogItemAnalyticsData(currentItem)
                );
			}
		}

		/// <summary>
		/// Holds the control and the favourite flag, with helpers that switch the shared widgets.
		/// Setup must assign Control before any helper runs, because every helper goes through it.
		/// </summary>
		abstract class CatalogItemBehaviour
		{
			protected CatalogItemControl Control;

			bool isFavorite;

			public abstract ICatalogItem CurrentItem { get; set; }
			
			public abstract IEnumerator Setup(CatalogItemControl control, ICatalogItem catalogItem);
			public abstract void RefreshState();
			public abstract void Stop(CatalogItemControl control);

			/// <summary>
			/// A NullReferenceException, such as from an unset Control or ColorReference, is caught
			/// and ignored, leaving the colour unchanged.
			/// </summary>
			protected void UpdateFavoriteView()
			{
				try
				{
					Control.favouriteImage.color = isFavorite ? Control.favouriteColorActive.Value : Control.favouriteColorDefault.Value;
				}
				catch(NullReferenceException)
				{
				}
			}
			
			/// <summary>
			/// The icon group and the text button group are shown one at a time; this shows the
			/// icons, ShowTextButton does the reverse. Listeners are replaced, so repeated calls
			/// leave one handler.
			/// </summary>
			protected void ShowFavorite()
			{
				Control.iconGroup.SetInstantVisibility(true);
				Control.buttonGroup.SetInstantVisibility(false);
                Control.favoriteButton.onClick.RemoveAllListeners();
				Control.favoriteButton.onClick.AddListener(FavoriteButtonPressed);
			}

			protected void ShowTextButton()
			{
				Control.iconGroup.SetInstantVisibility(false);
				Control.buttonGroup.SetInstantVisibility(true);
			}

			protected void HideTextButton()
			{
				Control.buttonGroup.SetInstantVisibility(false);
			}
			
			protected void ShowOfflineOverlay()
			{
				Control.offlineOverlay.gameObject.SetActive(true);
			}
			
			protected void HideOfflineOverlay()
			{
				Control.offlineOverlay.gameObject.SetActive(false);
			}

			/// <summary>
			/// Keeps the progress bar off; SetDownloadingState calls ShowDownloadProgress after
			/// this, and reversing that order would hide the bar again.
			/// </summary>
			protected void ShowDownloadOverlay() {
				Control.downloadOverlay.gameObject.SetActive(true);
				Control.downloadOverlay.SetVisibility(true);
				Control.downloadProgress.gameObject.SetActive(false);
			}

			/// <summary>
			/// Animates the overlay out but leaves its GameObject active, unlike
			/// ShowDownloadOverlay, which activates it.
			/// </summary>
			protected void HideDownloadOverlay() {
				Control.downloadOverlay.SetVisibility(false);
				Control.downloadProgress.gameObject.SetActive(false);
				Control.canvasGroup.interactable = true;
			}

			protected void ShowDownloadProgress()
			{
				Control.downloadProgress.gameObject.SetActive(true);
				Control.downloadProgress.SetProgress(0);
			}

			protected void HideDownloadProgress()
			{
				Control.downloadProgress.gameObject.SetActive(false);
			}

			/// <summary>
			/// Shows the icon child and hides the text label; the tint comes from the ColoredIcon's
			/// ColorReference.
			/// </summary>
			protected void SetPipIcon(ColoredIcon icon) 
			{
				Control.pip.gameObject.SetActive(true);
				Control.pipLabel.gameObject.SetActive(false);
				Control.pipIcon.gameObject.SetActive(true);
				Control.pipIcon.sprite = icon.Icon;
				Control.pipIcon.color = icon.Color;
			}
			
			protected void SetPipText(string text) 
			{
				Control.pip.gameObject.SetActive(true);
				Control.pipIcon.gameObject.SetActive(false);
				Control.pipLabel.gameObject.SetActive(true);
				Control.pipLabel.text = text;
			}
			
			protected void HidePip() 
			{
				Control.pip.gameObject.SetActive(false);
			}

			/// <summary>
			/// A remote product cover wins, using CoverCatalogUrl and falling back to CoverUrl. A
			/// null result or a missing Image keeps the old sprite. The bundle branch stops without
			/// a message if the meta bundle failed to load.
			/// </summary>
			protected IEnumerator LoadCover(WapitiCatalogItem catalogItem)
			{
				// Load cover
				if(catalogItem.Product != null) 
				{
					var coverLoader = AssetManager.LoadCover(catalogItem.CoverCatalogUrl ?? catalogItem.CoverUrl);
					yield return coverLoader.LoadAsset();

					if (coverLoader.Result.Result != null && Control.coverImage != null)
					{
						Control.coverImage.sprite = (Sprite)coverLoader.Result.Result;
					}
				}
				else if(catalogItem.Bundle != null)
				{
					var metaPath = catalogItem.Bundle.GetMetaAssetBundlePath();
					var assetLoader = AssetManager.LoadAssetBundle(metaPath);
					yield return assetLoader.LoadAsset();

					if(assetLoader.Result.Exception != null) {
						yield break;
					}

					var meta = assetLoader.Result.Result as AssetBundle;
					var imageLoader = meta.LoadAssetAsync<Sprite>(catalogItem.Bundle.Meta.Cover);
					yield return imageLoader;

					Control.coverImage.sprite = (Sprite)imageLoader.asset;
					meta.Unload(false);
				}
			}
			
			/// <summary>
			/// Reads through the abstract CurrentItem, so each subclass answers for the item it
			/// currently holds.
			/// </summary>
			protected void UpdateFavoriteState()
			{
				isFavorite = AppController.Instance.Favorites.IsFavorite(CurrentItem);
			}
			
			/// <summary>
			/// Flips the flag, adds or removes the item from the shared favourites, plays the
			/// matching tap sound and recolours the icon.
			/// </summary>
			protected void FavoriteButtonPressed()
            {
				isFavorite = !isFavorite;
				if(isFavorite) 
				{
					isFavorite = true;
					AppController.Instance.Favorites.AddFavorite(CurrentItem);
				}
				else 
				{
					isFavorite = false;
					AppController.Instance.Favorites.RemoveFavorite(CurrentItem);
				}
				
				AudioManager.Instance.PlayAudio(isFavorite ? Sounds.Instance.LikeButtonTapOn : Sounds.Instance.LikeButtonTapOff, 0f);
				UpdateFavoriteView();
			}
		}
		#endregion
	}
}
