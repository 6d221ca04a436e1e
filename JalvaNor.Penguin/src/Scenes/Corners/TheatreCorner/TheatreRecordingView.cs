/*
 * Runs the theatre recording screen: it loads the backgrounds, characters, objects and sounds
 * listed in an asset bundle's index.xml, builds the toggles and draggable pickers for them, and
 * then drives a TheatreStage whose recorder does the recording. Awake creates the stage, OnEnable
 * subscribes to the recorder's events, and the recorder's state changes then switch the UI between
 * an editing layout, a recording layout (soundboard and weather effects shown) and a
 * post-recording view. A Curtains prefab covers the stage during loading and leaving. After
 * loading it lifts, and the two picker containers spin in. The handler for each recorder event and
 * button press sets the visibility of the same group of controls, so a new control usually has to
 * be handled in all of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
	
	public class TheatreRecordingView : AssetBundleView
	{
		[Header("Views")]
		[SerializeField] private UiItemSequence postRecordingView;
		
		[Header("Buttons")]
		[SerializeField] private TheatreRecordButton theatreRecordButton;
		[SerializeField] private Button closeButton;
		[SerializeField] private Button infoButton;
		[SerializeField] private UiItem trashButton;
		[SerializeField] private Button freshRecordingButton;
		[SerializeField] private Button playRecordingButton;
		[SerializeField] private Button recordAgainButton;
		
		[Header("Labels")]
		[SerializeField] private UiItem lblSaved;

		[Header("Curtains")]
		[SerializeField] private UIAnchor curtainsAnchor;
		/// <summary>
		/// Cloned once for each loaded background by CreateBackgroundToggles, inside
		/// theatreBackgroundToggleContainer.
		/// </summary>
		[SerializeField] private TheatreBackgroundUIItem theatreBackgroundUiItemPrefab;
		[SerializeField] private RectTransform theatreBackgroundToggleContainer;
		[Header("Backgrounds")]
		[SerializeField] private Vector2 theatreBackgroundUiItemSize = Vector2.zero;
		/// <summary>
		/// Cache for the Curtains property; it stays null until the property is first read.
		/// </summary>
		private Curtains curtains;
		
		/// <summary>
		/// Resolves the curtains from curtainsAnchor on first access and reuses them after that.
		/// Unity's overloaded null check also treats a destroyed object as null, so it would
		/// resolve again.
		/// </summary>
		private Curtains Curtains
		{
			get
			{
				if (curtains == null)
				{
					curtains = curtainsAnchor.GetPrefabObject<Curtains>();
				}

				return curtains;
			}
		}

		/// <summary>
		/// Shown once the curtain lifts in ContinueLoadRoutine, at the same moment the picker
		/// containers start spinning.
		/// </summary>
		[SerializeField] private UiItemBase inAnimation;
		
		/// <summary>
		/// Filled by LoadBackgrounds in index.xml order. The first entry becomes the stage
		/// background, and the count is passed to the info view.
		/// </summary>
		private readonly List<TheatreBackground> theatreBackgrounds = new List<TheatreBackground>();
		
		[Header("Characters")]
		[SerializeField] private DraggableObjectUIItem draggableCharacterUiItemPrefab;
		[SerializeField] private TheatreObjectSelector draggableCharacterContainer;

		private readonly List<TheatreObject> theatreCharacters = new List<TheatreObject>();

		[Header("Objects")]
		[SerializeField] private DraggableObjectUIItem draggableObjectUiItemPrefab;
		[SerializeField] private TheatreObjectSelector draggableObjectContainer;

		private readonly List<TheatreObject> theatreObjects = new List<TheatreObject>();
		
		[Header("Soundboard")]
		[SerializeField] private SoundboardUIItem soundboardUiItemPrefab;
		[SerializeField] private UiItemSequence soundboardContainer;

		private readonly List<TheatreSound> theatreSoundboardItems = new List<TheatreSound>();

		[Header("Weather effects")]
		[SerializeField] private UiItemSequence weatherEffectsContainer;

		[Header("Manipulator")]
		[SerializeField] private TheatreMovableManipulator theatreMovableManipulatorPrefab;
		/// <summary>
		/// Its Recording flag follows the recorder state. OnDestroy destroys it together with the
		/// view.
		/// </summary>
		[SerializeField] private TheatreMovableManipulator theatreMovableManipulator;

		[Header("Stage")]
		[SerializeField] private TheatreStage theatreStagePrefab;
		/// <summary>
		/// Instantiated in Awake with no parent, so OnDestroy has to destroy it explicitly.
		/// </summary>
		private TheatreStage theatreStage;

		[Header("Spin in animation")]
		[SerializeField] private float spinDuration = 2f;
		/// <summary>
		/// Peak upward speed of the picker spin, scaled by spinCurve and the frame time; see
		/// ContinueLoadRoutine.
		/// </summary>
		[SerializeField] private float spinSpeed = 2000f;
		/// <summary>
		/// The default curve goes from 1 at progress 0 down to 0 at progress 1, so the spin starts
		/// at full speed and eases to a stop.
		/// </summary>
		[SerializeField] private AnimationCurve spinCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

		/// <summary>
		/// Set by the recorder's save event and handed to the player view. Both reset buttons clear
		/// it, and it stays null until a save event arrives.
		/// </summary>
		private TheatreSaveFile latestTheatreSaveFile;

		/// <summary>
		/// The stage is created here, before the first OnEnable, because OnEnable subscribes to
		/// theatreStage.Recorder.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			Camera.main.GetComponent<Physics2DRaycaster>(true);

			theatreStage = Instantiate(theatreStagePrefab);
			
			// Every control starts hidden with no animation. The record and reset handlers show
			// them later.
			soundboardContainer.SetInstantVisibility(false);
			weatherEffectsContainer.SetInstantVisibility(false);

			infoButton.GetComponent<UiItem>(true).SetInstantVisibility(false);
			closeButton.GetComponent<UiItem>(true).SetInstantVisibility(false);
			trashButton.SetInstantVisibility(false);
			theatreRecordButton.GetComponent<UiItem>(true).SetInstantVisibility(false);
			theatreBackgroundToggleContainer.GetComponent<UiItem>(true).SetInstantVisibility(false);

			// Each selector is given its type string before its data is loaded in
			// CreateCharacterToggles and CreateObjectToggles.
			draggableCharacterContainer.ObjectType = "character";
			draggableCharacterContainer.GetComponent<UiItem>(true).SetInstantVisibility(false);
			
			draggableObjectContainer.ObjectType = "object";
			draggableObjectContainer.GetComponent<UiItem>(true).SetInstantVisibility(false);
			
			postRecordingView.SetVisibility(false);

			SettingsManager settingsManager = SettingsManager.Instance;
			bool recordingsEnabled = settingsManager.GetBooleanSetting("settings_settings_theatre_save");
			// With saving turned off in settings, the saved label is hidden and also excluded from
			// sequences, so showing the post-recording view does not reveal it.
			if (!recordingsEnabled)
			{
				lblSaved.SetInstantVisibility(false);
				lblSaved.IgnoreInSequence = true;
			}

			// The sorter stays on while editing. OnPrepareRecording switches it off and
			// OnStopRecording and the reset buttons switch it back on.
			theatreStage.ObjectSorter.enabled = true;
		}
		
		/// <summary>
		/// Must be paired with OnDisable, which removes exactly these handlers, so that toggling
		/// the view never adds a second subscription.
		/// </summary>
		private void OnEnable()
		{
			theatreStage.Recorder.OnStateChanged += OnRecorderStateChanged;
			theatreStage.Recorder.OnTimeUpdate += OnRecorderTimeUpdate;
			theatreStage.Recorder.OnPrepareRecording += OnPrepareRecording;
			theatreStage.Recorder.OnStartRecording += OnStartRecording;
			theatreStage.Recorder.OnStopRecording += OnStopRecording;
			theatreStage.Recorder.OnRecordingSaved += OnRecordingSaved;
			
			theatreRecordButton.onClick.AddListener(PressRecordButton);
			infoButton.onClick.AddListener(PressInfoButton);
			freshRecordingButton.onClick.AddListener(PressFreshRecordingButton);
			playRecordingButton.onClick.AddListener(PressPlayRecordingButton);
			recordAgainButton.onClick.AddListener(PressRecordAgainButton);
		}
		
		private void OnDisable()
		{
			theatreStage.Recorder.OnStateChanged -= OnRecorderStateChanged;
			theatreStage.Recorder.OnTimeUpdate -= OnRecorderTimeUpdate;
			theatreStage.Recorder.OnPrepareRecording -= OnPrepareRecording;
			theatreStage.Recorder.OnStartRecording -= OnStartRecording;
			theatreStage.Recorder.OnStopRecording -= OnStopRecording;
			theatreStage.Recorder.OnRecordingSaved -= OnRecordingSaved;
			
			theatreRecordButton.onClick.RemoveListener(PressRecordButton);
			infoButton.onClick.RemoveListener(PressInfoButton);
			freshRecordingButton.onClick.RemoveListener(PressFreshRecordingButton);
			playRecordingButton.onClick.RemoveListener(PressPlayRecordingButton);
			recordAgainButton.onClick.RemoveListener(PressRecordAgainButton);
		}

		/// <summary>
		/// The stage and manipulator are separate objects, so they are torn down here along with
		/// the view.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (theatreMovableManipulator != null)
			{
				Destroy(theatreMovableManipulator.gameObject);
			}

			if (theatreStage != null)
			{
				Destroy(theatreStage.gameObject);
			}
		}

		/// <summary>
		/// The base back handling runs only after ReturnRoutine has closed the curtain.
		/// </summary>
		public override void OnBackPressed()
		{
			StartCoroutine(ReturnRoutine(() => { base.OnBackPressed(); }));
		}

		/// <summary>
		/// Shared exit path for back and play. Input is blocked first, then every control is hidden
		/// and the curtain drops. onComplete runs only after the curtain animation plus one more
		/// second, so the next view opens behind a closed curtain.
		/// </summary>
		private IEnumerator ReturnRoutine(Action onComplete)
		{
			// Prevent interaction
			GraphicsRaycaster.enabled = false;

			closeButton.GetComponent<UiItemBase>(true).SetVisibility(false);
			trashButton.SetVisibility(false);
			theatreRecordButton.GetComponent<UiItemBase>(true).SetVisibility(false);
			theatreBackgroundToggleContainer.GetComponent<UiItemBase>(true).SetVisibility(false);
			draggableCharacterContainer.GetComponent<UiItemBase>(true).SetVisibility(false);
			draggableObjectContainer.GetComponent<UiItemBase>(true).SetVisibility(false);
			postRecordingView.SetVisibility(false);
			soundboardContainer.SetVisibility(false);
			weatherEffectsContainer.SetVisibility(false);
			theatreRecordButton.GetComponent<UiItem>(true).SetVisibility(false);

			// Opens the side curtains to their default position first if they are hidden, so the
			// big curtain drops from a consistent layout.
			if (!Curtains.SideAnimation.Visible)
			{
				Curtains.OpenDefault();
			}
			Curtains.DropCurtain();

			yield return new UiItemBase.WaitForAnimationToComplete(Curtains.BigCurtainAnimation);
			yield return new WaitForSeconds(1f);
			
			onComplete?.Invoke();
		}

		/// <summary>
		/// Loads the bundle's content in a fixed order: index, backgrounds, characters, objects,
		/// sounds, then the UI built from them. When a loader stops early on a missing asset, only
		/// that loader ends; Load then goes on to the next loader and to the toggle creation.
		/// </summary>
		protected override IEnumerator Load()
		{
			// The curtains are made visible with no animation before the bundle loads, so the
			// stage stays covered during loading.
			Curtains.MainAnimation.SetInstantVisibility(true);
			Curtains.BigCurtainAnimation.SetInstantVisibility(true);

			yield return base.Load();

			AssetBundleRequest assetBundleIndexRequest = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
			yield return assetBundleIndexRequest;

			// Load the index file
			TextAsset indexFile = assetBundleIndexRequest.asset as TextAsset;
			// Without an index nothing can be listed, so loading stops here and the exception
			// dialog is shown.
			if (indexFile == null)
			{
				PLog.Error("The assetBundle did not contain an index.xml");
				ShowLoadingState(false);
				AppController.Instance.ShowExceptionDialog(null);
				yield break;
			}

			XmlDocument indexDoc = new XmlDocument();
			indexDoc.LoadXml(indexFile.text);

			yield return LoadBackgrounds(indexDoc);
			yield return LoadCharacters(indexDoc);
			yield return LoadObjects(indexDoc);
			yield return LoadSoundboard(indexDoc);

			CreateBackgroundToggles();
			CreateCharacterToggles();
			CreateObjectToggles();
			CreateSoundboard();

			// Started as its own coroutine, so Load itself ends right away while the curtain and
			// spin animation keep running.
			StartCoroutine(ContinueLoadRoutine());
		}
		
		/// <summary>
		/// Waits half a second, lifts the curtain, then moves both picker containers upward for
		/// about spinDuration seconds.
		/// </summary>
		private IEnumerator ContinueLoadRoutine()
		{
			yield return new WaitForSeconds(.5f);

			Curtains.LiftCurtain();

			inAnimation.SetVisibility(true);
			
			float progress = 0;
			// Example with the defaults and a frame time of 0.02 s: the first step moves 2000 × 1
			// × 0.02 = 40 units up, and progress grows by 0.02 / 2 = 0.01 per frame. That gives
			// about 100 frames, ending near curve value 0.
			while (progress <= 1f)
			{
				Vector2 movement =
					spinSpeed * spinCurve.Evaluate(progress) * Time.deltaTime * Vector2.up;
				draggableObjectContainer.Move(movement);
				draggableCharacterContainer.Move(movement);
				yield return null;
				// Progress is advanced after the yield, so each frame's movement uses the curve
				// value from before that frame's time step.
				progress += Time.deltaTime / spinDuration;
			}
		}

		/// <summary>
		/// Reads each image entry of the backgrounds image-list and loads its source and thumbnail
		/// textures one after another. An entry is added only if both load.
		/// </summary>
		private IEnumerator LoadBackgrounds(XmlDocument indexDoc)
		{
			XmlNodeList backgroundNodeList = indexDoc.SelectNodes("//image-list[@type='backgrounds']/image");

			// Cleared before filling, so a repeated load replaces the list instead of adding to
			// it.
			theatreBackgrounds.Clear();

			if (backgroundNodeList == null)
			{
				yield break;
			}

			for (int i = 0; i < backgroundNodeList.Count; i++)
			{
				XmlNode backgroundNode = backgroundNodeList[i];
				
				// A missing child element gives a null path; the texture load then returns no
				// asset, and the failure branch below handles it.
				string sourcePath = backgroundNode["source"]?.InnerText;
				string thumbnailPath = backgroundNode["thumbnail"]?.InnerText;
				
				AssetBundleRequest backgroundRequest = assetBundle.LoadAssetAsync<Texture2D>(sourcePath);
				yield return backgroundRequest;
				Texture2D background = backgroundRequest.asset as Texture2D;

				if (background == null)
				{
					PLog.Error("Failed to get the background");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				AssetBundleRequest thumbnailRequest = assetBundle.LoadAssetAsync<Texture2D>(thumbnailPath);
				yield return thumbnailRequest;
				Texture2D thumbnail = thumbnailRequest.asset as Texture2D;

				if (thumbnail == null)
				{
					PLog.Error("Failed to get the thumbnail");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				// Create background item
				TheatreBackground backgroundItem = new TheatreBackground();
				backgroundItem.BackgroundPath = sourcePath;
				backgroundItem.Background = background;
				backgroundItem.ThumbnailPath = thumbnailPath;
				backgroundItem.Thumbnail = thumbnail;
				theatreBackgrounds.Add(backgroundItem);
			}
		}

		/// <summary>
		/// Same steps as LoadBackgrounds, for the characters image-list, filling theatreCharacters
		/// with TheatreObject entries.
		/// </summary>
		private IEnumerator LoadCharacters(XmlNode indexDoc)
		{
			XmlNodeList characterNodeList = indexDoc.SelectNodes("//image-list[@type='characters']/image");

			theatreCharacters.Clear();

			if (characterNodeList == null)
			{
				yield break;
			}

			for (int i = 0; i < characterNodeList.Count; i++)
			{
				XmlNode characterNode = characterNodeList[i];
				
				string sourcePath = characterNode["source"]?.InnerText;
				string thumbnailPath = characterNode["thumbnail"]?.InnerText;
				
				AssetBundleRequest characterRequest = assetBundle.LoadAssetAsync<Texture2D>(sourcePath);
				yield return characterRequest;
				Texture2D character = characterRequest.asset as Texture2D;

				if (character == null)
				{
					PLog.Error("Failed to get the character");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				AssetBundleRequest thumbnailRequest = assetBundle.LoadAssetAsync<Texture2D>(thumbnailPath);
				yield return thumbnailRequest;
				Texture2D thumbnail = thumbnailRequest.asset as Texture2D;

				if (thumbnail == null)
				{
					PLog.Error("Failed to get the thumbnail");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				// Create character item
				TheatreObject characterItem = new TheatreObject();
				characterItem.ObjectPath = sourcePath;
				characterItem.Object = character;
				characterItem.ThumbnailPath = thumbnailPath;
				characterItem.Thumbnail = thumbnail;
				theatreCharacters.Add(characterItem);
			}
		}
		
		/// <summary>
		/// Same steps as LoadBackgrounds, for the objects image-list, filling theatreObjects.
		/// </summary>
		private IEnumerator LoadObjects(XmlNode indexDoc)
		{
			XmlNodeList objectNodeList = indexDoc.SelectNodes("//image-list[@type='objects']/image");

			theatreObjects.Clear();

			if (objectNodeList == null)
			{
				yield break;
			}

			for (int i = 0; i < objectNodeList.Count; i++)
			{
				XmlNode objectNode = objectNodeList[i];
				
				string sourcePath = objectNode["source"]?.InnerText;
				string thumbnailPath = objectNode["thumbnail"]?.InnerText;
				
				AssetBundleRequest objectRequest = assetBundle.LoadAssetAsync<Texture2D>(sourcePath);
				yield return objectRequest;
				Texture2D objectTexture = objectRequest.asset as Texture2D;

				if (objectTexture == null)
				{
					PLog.Error("Failed to get the object");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				AssetBundleRequest thumbnailRequest = assetBundle.LoadAssetAsync<Texture2D>(thumbnailPath);
				yield return thumbnailRequest;
				Texture2D thumbnail = thumbnailRequest.asset as Texture2D;

				if (thumbnail == null)
				{
					PLog.Error("Failed to get the thumbnail");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				// Create object item
				TheatreObject objectItem = new TheatreObject
				{
					ObjectPath = sourcePath, Object = objectTexture, ThumbnailPath = thumbnailPath, Thumbnail = thumbnail
				};
				theatreObjects.Add(objectItem);
			}
		}
		
		/// <summary>
		/// Reads every sound under soundboard, loading its icon texture from the image element and
		/// its clip from the audio element. An item is added only if both load.
		/// </summary>
		private IEnumerator LoadSoundboard(XmlNode indexDoc)
		{
			XmlNodeList soundNodeList = indexDoc.SelectNodes("//soundboard/sound");

			theatreSoundboardItems.Clear();

			if (soundNodeList == null)
			{
				yield break;
			}

			for (int i = 0; i < soundNodeList.Count; i++)
			{
				XmlNode characterNode = soundNodeList[i];
				
				string imagePath = characterNode["image"]?.InnerText;
				string soundPath = characterNode["audio"]?.InnerText;
				
				AssetBundleRequest soundImageRequest = assetBundle.LoadAssetAsync<Texture2D>(imagePath);
				yield return soundImageRequest;
				Texture2D soundImage = soundImageRequest.asset as Texture2D;

				if (soundImage == null)
				{
					PLog.Error("Failed to get the soundboard image");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				AssetBundleRequest soundClipRequest = assetBundle.LoadAssetAsync<AudioClip>(soundPath);
				yield return soundClipRequest;
				AudioClip soundClip = soundClipRequest.asset as AudioClip;

				if (soundClip == null)
				{
					PLog.Error("Failed to get the soundboard audioclip");
					ShowLoadingState(false);
					AppController.Instance.ShowExceptionDialog(null);
					yield break;
				}

				// Create soundboard item
				TheatreSound item = new TheatreSound();
				item.IconPath = imagePath;
				item.Icon = soundImage;
				item.ClipPath = soundPath;
				item.Clip = soundClip;
				theatreSoundboardItems.Add(item);
			}
		}
		
		/// <summary>
		/// Rebuilds the background toggles from theatreBackgrounds. Unity's Destroy is deferred
		/// until the end of the frame, so childCount does not change while the old children are
		/// removed by index.
		/// </summary>
		private void CreateBackgroundToggles()
		{
			for (int i = 0; i < theatreBackgroundToggleContainer.childCount; i++)
			{
				Transform child = theatreBackgroundToggleContainer.GetChild(i);
				Destroy(child.gameObject);
			}
			
			for (int i = 0; i < theatreBackgrounds.Count; i++)
			{
				// Instantiated keeping world position, so localScale is reset to one just below
				// and the size is set from theatreBackgroundUiItemSize.
				TheatreBackgroundUIItem uiItem = Instantiate(theatreBackgroundUiItemPrefab, theatreBackgroundToggleContainer, true);
				uiItem.Data = theatreBackgrounds[i];
				uiItem.group = theatreBackgroundToggleContainer.GetComponent<ToggleGroup>(true);
				uiItem.GetComponent<RectTransform>().sizeDelta = theatreBackgroundUiItemSize;
				uiItem.transform.localScale = Vector3.one;

				// Fires when a toggle turns on and when it turns off. OnBackgroundChanged acts
				// only on the toggle that is on.
				uiItem.onValueChanged.AddListener((bool isOn) =>
				{
					AudioManager.Instance.PlayAudio(Sounds.Instance.TheatreSelectBackground, 0f);
					OnBackgroundChanged(uiItem);
				});

				// The listener is attached before isOn is set, so turning on the first toggle
				// already applies the first background to the stage and plays the select sound.
				uiItem.isOn = i == 0;
			}
		}
		
		private void CreateCharacterToggles()
		{
			draggableCharacterContainer.LoadData(theatreCharacters);
		}
		
		private void CreateObjectToggles()
		{
			draggableObjectContainer.LoadData(theatreObjects);
		}

		/// <summary>
		/// Rebuilds the soundboard buttons the same way as the background toggles and registers
		/// each one with the soundboard sequence.
		/// </summary>
		private void CreateSoundboard()
		{
			for (int i = 0; i < soundboardContainer.transform.childCount; i++)
			{
				Transform child = soundboardContainer.transform.GetChild(i);
				Destroy(child.gameObject);
			}

			for (int i = 0; i < theatreSoundboardItems.Count; i++)
			{
				SoundboardUIItem item = Instantiate(soundboardUiItemPrefab, soundboardContainer.transform, true);
				item.Data = theatreSoundboardItems[i];
				item.transform.localScale = Vector3.one;
				UiItem uiItem = item.GetComponent<UiItem>(true);
				// New buttons match the container's current visibility, so they are not out of
				// step with a container that is already shown or hidden.
				uiItem.SetInstantVisibility(soundboardContainer.Visible);
				soundboardContainer.Add(uiItem);
			}
		}

		private void OnBackgroundChanged(TheatreBackgroundUIItem uiItem)
		{
			if (uiItem.isOn)
			{
				theatreStage.BackgroundRenderer.Data = uiItem.Data;
			}
		}
		
		private void OnRecorderTimeUpdate(float currentTime, float maxTime)
		{
			theatreRecordButton.TimeUpdate(currentTime, maxTime);
		}

		/// <summary>
		/// The record button mirrors every new state. The manipulator is in recording mode for both
		/// Prepared and Recording.
		/// </summary>
		private void OnRecorderStateChanged(TheatreRecorder.State oldState, TheatreRecorder.State newState)
		{
			theatreRecordButton.SetState(newState);
			if (theatreMovableManipulator != null)
			{
				theatreMovableManipulator.Recording = newState == TheatreRecorder.State.Prepared || newState == TheatreRecorder.State.Recording;
			}

			// On leaving Recording, all weather toggles are turned off. The true argument makes
			// the group send the toggles' change callbacks.
			if (oldState == TheatreRecorder.State.Recording)
			{
				weatherEffectsContainer.GetComponent<ToggleGroup>(true).SetAllTogglesOff(true);
			}
		}
		
		/// <summary>
		/// Switches to the recording layout: sorting stops, soundboard and weather controls appear,
		/// editing controls and trash hide, and the curtains open wide.
		/// </summary>
		private void OnPrepareRecording()
		{
			theatreStage.ObjectSorter.enabled = false;
			
			soundboardContainer.SetVisibility(true);
			weatherEffectsContainer.SetVisibility(true);

			theatreBackgroundToggleContainer.GetComponent<UiItem>().SetVisibility(false);
			draggableCharacterContainer.GetComponent<UiItem>().SetVisibility(false);
			draggableObjectContainer.GetComponent<UiItem>().SetVisibility(false);
			trashButton.SetVisibility(false);

			Curtains.OpenWide();
		}

		private void OnStartRecording()
		{
		}

		/// <summary>
		/// Reverses OnPrepareRecording's curtain and sorter changes and replaces the recording
		/// controls with the post-recording view.
		/// </summary>
		private void OnStopRecording()
		{
			Curtains.OpenDefault();

			theatreStage.ObjectSorter.enabled = true;

			postRecordingView.SetVisibility(true);
			soundboardContainer.SetVisibility(false);
			weatherEffectsContainer.SetVisibility(false);
			theatreRecordButton.GetComponent<UiItem>(true).SetVisibility(false);
		}

		private void OnRecordingSaved(TheatreSaveFile theatreSaveFile)
		{
			latestTheatreSaveFile = theatreSaveFile;
		}

		/// <summary>
		/// Only Ready starts a recording and only Recording stops one. Presses in any other state,
		/// such as Prepared, do nothing.
		/// </summary>
		private void PressRecordButton()
		{
			switch (theatreStage.Recorder.RecordingState)
			{
				case TheatreRecorder.State.Ready:
					theatreStage.Recorder.StartRecord();
					break;
				case TheatreRecorder.State.Recording:
					theatreStage.Recorder.StopRecord();
					break;
			}
		}

		/// <summary>
		/// Both pickers are snapped before the info view opens, and the view is given the number of
		/// loaded backgrounds.
		/// </summary>
		private void PressInfoButton()
		{
			draggableObjectContainer.Snap();
			draggableCharacterContainer.Snap();
			
			ViewData data = new ViewData();
			data.SetMeta("background_count", theatreBackgrounds.Count);
			ViewController.Instance.OpenView<TheatreRecordingInfoView>(data);
		}
		
		/// <summary>
		/// Returns to the editing layout with ClearStage(true) and logs the rerecord as type scene.
		/// Apart from the ClearStage argument and the analytics type, it matches
		/// PressRecordAgainButton.
		/// </summary>
		private void PressFreshRecordingButton()
		{
			latestTheatreSaveFile = null;
			theatreStage.Recorder.ClearStage(true);
			theatreStage.Recorder.ResetState();
			postRecordingView.SetVisibility(false);
			theatreBackgroundToggleContainer.GetComponent<UiItem>().SetVisibility(true);
			draggableCharacterContainer.GetComponent<UiItem>().SetVisibility(true);
			draggableObjectContainer.GetComponent<UiItem>().SetVisibility(true);
			soundboardContainer.SetVisibility(false);
			weatherEffectsContainer.SetVisibility(false);
			trashButton.SetVisibility(true);
			theatreRecordButton.GetComponent<UiItem>().SetVisibility(true);
			theatreStage.ObjectSorter.enabled = true;
			
			PenguinAnalytics.Custom("theatre_rerecord", new Dictionary<string, object>()
			{
				{ "type", "scene" }
			});
		}

		private void PressPlayRecordingButton()
		{
			// The static field is set before the curtain routine, so the player view can read it
			// once it opens. It is null if no save event arrived after the last reset.
			TheatrePlayerView.SaveFile = latestTheatreSaveFile;
			StartCoroutine(ReturnRoutine(() => { ViewController.Instance.OpenView<TheatrePlayerView>(ViewData); }));
			
			PenguinAnalytics.Custom("theatre_load_movie", new Dictionary<string, object>()
			{
				{ "type", "recording" }
			});
		}

		/// <summary>
		/// Same reset as PressFreshRecordingButton, but with ClearStage(false) and the analytics
		/// type animation.
		/// </summary>
		private void PressRecordAgainButton()
		{
			latestTheatreSaveFile = null;
			theatreStage.Recorder.ClearStage(false);
			theatreStage.Recorder.ResetState();
			postRecordingView.SetVisibility(false);
			theatreBackgroundToggleContainer.GetComponent<UiItem>().SetVisibility(true);
			draggableCharacterContainer.GetComponent<UiItem>().SetVisibility(true);
			draggableObjectContainer.GetComponent<UiItem>().SetVisibility(true);
			soundboardContainer.SetVisibility(false);
			weatherEffectsContainer.SetVisibility(false);
			trashButton.SetVisibility(true);
			theatreRecordButton.GetComponent<UiItem>().SetVisibility(true);
			theatreStage.ObjectSorter.enabled = true;
			
			PenguinAnalytics.Custom("theatre_rerecord", new Dictionary<string, object>()
			{
				{ "type", "animation" }
			});
		}

		/// <summary>
		/// The load error paths call this. This override takes no action, so the exception dialog
		/// is the only visible sign of a failure.
		/// </summary>
		protected override void ShowLoadingState(bool loading)
		{
		}
	}
}
