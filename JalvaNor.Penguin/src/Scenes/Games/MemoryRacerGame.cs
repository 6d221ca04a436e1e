/*
 * A race-then-recall minigame. Each round shuffles the assignment's image paths and loads up to
 * memoryOptions sprites; the first memoryCount go to the track during a touch-steered race and the
 * rest act as decoys. After the race the player must pick out the track images from all loaded
 * buttons. StartAssignmentRoutine collects the paths and StartRoundRoutine loads the sprites,
 * builds the buttons and track, plays the take-off and starts GameRoutine. GameRoutine polls track
 * progress until it reaches 1, which leads through RaceComplete and ShowMemory to the recall
 * phase. Setup must run first because it creates every component the round methods share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.MemoryRacer;
using JalvaNor.Penguin.Scenes.Games.SpotDifferences;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Games
{
	public class MemoryRacerGame : BaseGame
	{
		/// <summary>
		/// Key under which each button's CMData stores whether it shows a track image; HintRoutine
		/// filters on it to find a removable decoy.
		/// </summary>
		private const string IS_CORRECT_KEY = "memoryracer.corect";
		
		/// <summary>
		/// Number of images handed to the track and later to be found; read in ReadSettings with
		/// default 1.
		/// </summary>
		private int memoryCount;
		/// <summary>
		/// Total buttons shown in the recall phase, track images plus decoys; default 2.
		/// </summary>
		private int memoryOptions;

		private CMZone shipZone;
		private CMInteractable touchInteractable;
		private MemoryRacerProgressBar raceProgress;
		private CMGroup memoryGroup;
		private CMZone memoryZone;
		private SpotDifferencesProgress memoryProgress;

		private readonly MemoryRacerExtraAssets extraAssets;
		private Racer racer;
		private Background background;
		private Track track;

		private List<string> assetPaths;
		private List<Sprite> correctImages;
		private List<Sprite> otherImages;

		/// <summary>
		/// Counts down once per correct press; reset to memoryCount at the start of each round.
		/// </summary>
		private int remainingImages;
		/// <summary>
		/// Kept so Hit can stop the progress-polling loop when the racer runs out of hit points.
		/// </summary>
		private Coroutine gameRoutine;
		/// <summary>
		/// Background scroll speed while idle and during take-off; the race itself runs at 1.
		/// </summary>
		private const float USER_GUIDE_VELOCITY = 0.6f;

		public MemoryRacerGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml)
			: base(view, scene, bundle, gameXml)
		{
			extraAssets = scene.Assets.GetAssetCollection<MemoryRacerExtraAssets>();

			// The scene's own background object is hidden because Setup creates a separate
			// Background instance.
			GameObject background = scene.transform.Find("background").gameObject;
			background.SetActive(false);
		}
		
		public override void ShowHint()
		{
			base.ShowHint();
			StartCoroutine(HintRoutine());
		}
		
		/// <summary>
		/// Pops out one random decoy, removes it from the group and re-lays the zone.
		/// StopHintPlaying receives whether more than memoryCount + 1 items remain, i.e. whether at
		/// least two decoys are left: with memoryCount 2 and 5 buttons, the first hint leaves 4
		/// (&gt; 3, true), the second leaves 3 (false).
		/// </summary>
		private IEnumerator HintRoutine()
		{
			StartHintPlaying();
			List<GameObject> incorrectItems = memoryGroup.Items.FindAll(o =>
				o.GetComponent<CMData>().GetData<bool>(IS_CORRECT_KEY) == false);
			GameObject inCorrectItem = incorrectItems.GetRandom();
			yield return AnimationHelper.PopOut(inCorrectItem, true).WaitForCompletion();
			memoryGroup.Remove(inCorrectItem);
			Destroy(inCorrectItem);
			memoryZone.Layout();
			StopHintPlaying(memoryGroup.Items.Count > memoryCount + 1);
		}

		protected override void ReadSettings(XmlElement settingsNode)
		{
			memoryCount = settingsNode.GetIntAttribute("memory-count", 1);
			memoryOptions = settingsNode.GetIntAttribute("memory-options", 2);
		}

		public override IEnumerator Setup()
		{
			// Setup components
			// Background
			background = Scene.GetInstance<Background>(extraAssets.Background, Scene.transform);
			// The background scrolls at guide speed from Setup on, so it is already moving before
			// the first round starts.
			background.transform.position = LayoutHelper.GetRelativePosition(0.5f);
			background.Setup(extraAssets.GetRandomBackgroundData(), LayoutHelper.GetRelativePosition(-0.5f),
				LayoutHelper.GetRelativePosition(1.5f));
			background.Speed = USER_GUIDE_VELOCITY;
			background.IsRunning = true;

			track = Scene.GetInstance<Track>(extraAssets.Track, Scene.transform);
			track.StartPos = LayoutHelper.GetRelativePosition(0.5f);
			track.IsRunning = false;
				
			racer = Scene.GetInstance<Racer>(extraAssets.Racer, Scene.transform);
			racer.transform.position = LayoutHelper.GetRelativePosition(-0.5f, 0.5f);
			// Unconstrained so the entry tween can place it outside the ship zone;
			// StartRoundRoutine sets Constrain back on once take-off ends.
			racer.Constrain = false;
			racer.OnHit += Hit;

			GameObject touchZoneObject = GetGameObject("touch zone");
			// A full-game-size collider forwards click, down and hold positions to the racer; it
			// stays non-interactable until ShipControlsEnabled(true).
			touchZoneObject.transform.position = LayoutHelper.GetRelativePosition(0.5f, 0.5f) + Vector3.forward;
			BoxCollider2D touchCollider = touchZoneObject.AddComponent<BoxCollider2D>();
			touchCollider.size = LayoutHelper.GetGameSize();
			touchInteractable = touchZoneObject.AddComponent<CMInteractable>();
			touchInteractable.OnPointerClickPosition.AddListener(racer.ListenToTouch);
			touchInteractable.OnPointerDownPosition.AddListener(racer.ListenToTouch);
			touchInteractable.OnPointerHoldPosition.AddListener(racer.ListenToTouch);
			touchInteractable.Interactable = false;

			GameObject shipConstraintsObject = GetGameObject("ship constraints");
			shipConstraintsObject.AddComponent<CMGroup>();
			// Left-hand area the racer is kept inside while Constrain is true.
			shipZone = LayoutHelper.AddZone(shipConstraintsObject)
				.SetFullHeight(0.2f, 0.1f)
				.SetRelativeWidth(HorizontalAnchor.Left, 0.6f, 0.05f);
			racer.SetZone(shipZone);

			raceProgress = SetCustomProgress(extraAssets.ProgressBar);
			// Hidden until take-off completes.
			raceProgress.SetInstantVisibility(false);

			GameObject memoryGameObject = GetGameObject("memory");
			memoryGroup = memoryGameObject.AddComponent<CMGroup>();
			memoryGroup.SortBehaviour = new Components.Sorts.CMRandomSort();

			memoryZone = LayoutHelper.AddZone(memoryGameObject)
				.SetFullHeight(0.05f, 0.1f)
				.SetRelativeWidth(HorizontalAnchor.CenterLeft, 0.6f, -0.3f);

			// Grows the column count until there are at least as many columns as rows and the
			// count divides evenly. Trace for 6: 1x6, 2x3, then 3 columns by 2 rows. For 4 it
			// gives 2x2. For a prime such as 5, every width until 5 leaves a remainder, giving one
			// row of 5.
			int count = memoryOptions;
			int columns = 0;
			int rows;
			do
			{
				columns++;
				rows = count / columns;
				if (count % columns > 0)
				{
					rows++;
				}
			} while (columns < rows || count % columns != 0);

			memoryZone.LayoutBehaviour = new Components.Layouts.CMGridLayout()
			{
				Columns = columns,
				Rows = rows,
				FitImages = true,
				MaxRelativeSize = 0.2f,
				RelativeSpacing = 0.05f,
				Rescale = true,
			};

			// A spot-differences progress widget is reused to count correct picks in the recall
			// phase.
			memoryProgress = SetCustomProgress(Scene.Assets.SpotDifferencesProgressPrefab);
			memoryProgress.Hide(true);
			yield break;
		}

		protected override IEnumerator StartAssignmentRoutine()
		{
			// Each child of the random assignment's image-list element contributes its inner text
			// as one asset path.
			XmlNodeList sounds = GetRandomAssignment()["image-list"].ChildNodes;

			if (sounds == null)
			{
				throw new System.NullReferenceException("No assets available");
			}

			assetPaths = new List<string>(sounds.Count);
			foreach (XmlElement node in sounds)
			{
				assetPaths.Add(node.InnerText);
			}

			yield break;
		}

		/// <summary>
		/// Runs once per round, including rounds restarted after a crash; it resets hit points,
		/// both progress displays and the recall counter before loading.
		/// </summary>
		protected override IEnumerator StartRoundRoutine()
		{
			// Load images
			racer.Refresh();
			racer.Mute = false;
			raceProgress.SetHitpoints(racer.HitPoints);
			raceProgress.SetProgress(0f, false);
			memoryProgress.Setup(memoryCount);
			memoryProgress.SetProgress(0);
			memoryGroup.gameObject.SetActive(false);
			remainingImages = memoryCount;
			background.Speed = USER_GUIDE_VELOCITY;
			
			// Use first [memoryCount] assets for the track. Load all, and add to group for reference.
			assetPaths.Shuffle();

			correctImages = new List<Sprite>(memoryCount);
			// The capacity is memoryOptions - memoryCount, so memoryCount must not exceed
			// memoryOptions or the List constructor throws.
			otherImages = new List<Sprite>(memoryOptions - memoryCount);

			// Index below memoryCount makes a track image, otherwise a decoy. With memoryCount 2,
			// memoryOptions 5 and only 4 paths, you get 2 track images and 2 decoys, and i = 4 is
			// skipped with a warning, so fewer buttons appear.
			for (int i = 0; i < memoryOptions; i++)
			{
				if (i >= assetPaths.Count)
				{
					Debug.LogWarning($"Asset paths went out of range. Skipped: {i}");
					continue;
				}

				AssetRequest<Sprite> spriteLoad = Bundle.LoadAsset<Sprite>(assetPaths[i]);
				yield return spriteLoad;

				if (i < memoryCount)
				{
					correctImages.Add(spriteLoad.Asset);
				}
				else
				{
					otherImages.Add(spriteLoad.Asset);
				}
			}

			foreach (Sprite s in correctImages)
			{
				memoryGroup.Add(CreateButton(s, true));
			}

			foreach (Sprite s in otherImages)
			{
				memoryGroup.Add(CreateButton(s, false));
			}

			track.CreateTrack(correctImages, correctImages.Count * 2);
			track.SetStartPosition();
			track.IsRunning = false;

			// Sequence: Racer enter
			racer.Invulnerable = true;
			racer.Track = false;
			Transform racerTransform = racer.transform;
			racerTransform.position = LayoutHelper.GetRelativePosition(-0.5f, 0.5f);
			racerTransform.localScale = Vector3.one * 2f;
			// Timeline: background moves 0–1 s; the racer flies in and grows 1–2 s, dips 2–3.5 s,
			// then slides left while shrinking and the background settles 3.5–4.5 s.
			Sequence takeOff = DOTween.Sequence()
				.Join(background.transform.DOMove(LayoutHelper.GetRelativePosition(0.5f, -0.1f), 1.0f))
				.Append(racerTransform.DOMove(LayoutHelper.GetRelativePosition(0.5f, 0.5f), 1.0f)
					.SetEase(Ease.OutBack))
				.Join(racerTransform.DOScale(Vector3.one * 3, 1).SetEase(Ease.InOutSine))
				.Append(racerTransform.DOMove(LayoutHelper.GetRelativePosition(0.5f, 0.45f), 1.5f)
					.SetEase(Ease.InOutSine))
				.Append(racerTransform.DOMove(LayoutHelper.GetRelativePosition(0.1f, 0.5f), 1.0f)
					.SetEase(Ease.InOutSine))
				.Join(racerTransform.DOScale(Vector3.one, 1.0f))
				.Join(background.transform.DOMove(LayoutHelper.GetRelativePosition(0.5f, 0.0f), 1.0f));
			background.EnableAudio(true);

			yield return takeOff.WaitForCompletion();

			// Sequence: Racer cede control
			racer.Invulnerable = false;
			racer.Track = true;
			racer.Constrain = true;
			racer.SetTarget(LayoutHelper.GetRelativePosition(0.1f, 0.5f));
			track.enabled = true;
			track.IsRunning = true;
			background.Speed = 1f;
			background.IsRunning = true;
			raceProgress.SetVisibility(true);
			ShipControlsEnabled(true);

			// Not yielded, so this round routine finishes while the race keeps running in
			// GameRoutine.
			gameRoutine = StartCoroutine(GameRoutine());
		}

		/// <summary>
		/// Also called by ResetRaceRoutine to discard the failed round's track and buttons.
		/// </summary>
		protected override IEnumerator CompleteRoundRoutine()
		{
			track.ClearTrack();
			memoryGroup.DestroyAndClear();
			yield break;
		}

		/// <summary>
		/// Pushes track progress to the bar every 0.1 s. Once progress reaches 1 it pins the bar
		/// full, waits 2 s and switches to the recall phase.
		/// </summary>
		private IEnumerator GameRoutine()
		{
			WaitForSeconds interval = new WaitForSeconds(0.1f);
			while (track.Progress < 1)
			{
				raceProgress.SetProgress(track.Progress, true);
				yield return interval;
			}

			raceProgress.SetProgress(1.0f, true);

			yield return new WaitForSeconds(2);
			raceProgress.SetVisibility(false);
			RaceComplete();
		}

		/// <summary>
		/// Subscribed to racer.OnHit in Setup. At zero hit points the race is abandoned, so
		/// GameRoutine must be stopped to keep it from calling RaceComplete.
		/// </summary>
		private void Hit()
		{
			raceProgress.SetHitpoints(racer.HitPoints);

			if (racer.HitPoints <= 0)
			{
				StopCoroutine(gameRoutine);
				ResetRace();
			}
		}

		private void RaceComplete()
		{
			racer.Constrain = false;
			raceProgress.SetVisibility(false);
			ShipControlsEnabled(false);
			background.Speed = 0.2f;
			background.IsRunning = false;
			ShowMemory();
			racer.Mute = true;
		}

		private void ResetRace()
		{
			StartCoroutine(ResetRaceRoutine());
		}

		/// <summary>
		/// Disables controls, crashes the racer and drops it below the screen at its current x over
		/// 3 s. It then clears the round and calls StartAssignment for a fresh assignment.
		/// </summary>
		private IEnumerator ResetRaceRoutine()
		{
			raceProgress.SetVisibility(false);
			ShipControlsEnabled(false);
			racer.Invulnerable = true;
			racer.Crash();
			racer.Track = false;
			Vector3 belowPosition = LayoutHelper.GetRelativePosition(0.5f, -0.5f);
			belowPosition.x = racer.transform.position.x;
			yield return DOTween.Sequence()
				.Append(racer.transform.DOMove(belowPosition, 3))
				.WaitForCompletion();
			yield return CompleteRoundRoutine();
			StartAssignment();
		}

		/// <summary>
		/// Toggles both the touch zone and every racer collider together, so the racer can neither
		/// be steered nor hit outside the race.
		/// </summary>
		private void ShipControlsEnabled(bool enabled)
		{
			touchInteractable.Interactable = enabled;
			touchInteractable.gameObject.SetActive(enabled);
			
			foreach (Collider2D col in racer.GetComponentsInChildren<Collider2D>())
			{
				col.enabled = enabled;
			}
		}

		/// <summary>
		/// Flies the racer off to the right and plays the finish sound, then lays out and pops in
		/// the buttons. The Physics2DRaycaster is off during the pop-in so buttons cannot be
		/// pressed mid-animation; hints are enabled only once it completes.
		/// </summary>
		private void ShowMemory()
		{
			// Remove ship
			racer.transform.DOMove(LayoutHelper.GetRelativePosition(1.3f, 0.5f), 1f).SetEase(Ease.InBack);
			racer.Constrain = false;
			racer.Track = false;
			background.EnableAudio(false);
			AudioManager.Instance.PlayAudio(Sounds.Instance.FinishSound);
			
			memoryProgress.Show();
			memoryGroup.Sort();
			memoryZone.Layout();
			memoryGroup.gameObject.SetActive(true);
			Physics2DRaycaster raycaster = Object.FindObjectOfType<Physics2DRaycaster>();
			if (raycaster != null)
			{
				raycaster.enabled = false;
			}
			DOTween.Sequence()
				.AppendCustomAnimation(memoryGroup, new PopAnimation(1,
					Helpers.Animation.AnimationSequence.Simultaneous,
					Helpers.Animation.AnimationType.In)).OnComplete(() =>
				{
					if (raycaster != null)
					{
						raycaster.enabled = true;
					}

					EnableHint();
				});
		}

		/// <summary>
		/// Hints are disabled before the pop-out so HintRoutine cannot remove a button that is
		/// animating away; CompleteRound runs after the animation.
		/// </summary>
		private void MemoryComplete()
		{
			DisableHint();
			memoryProgress.Hide(false);
			DOTween.Sequence()
				.AppendCustomAnimation(memoryGroup, new PopAnimation(0,
					Helpers.Animation.AnimationSequence.Simultaneous,
					Helpers.Animation.AnimationType.Out))
				.OnComplete(CompleteRound);
		}

		/// <summary>
		/// The button is disabled at once so the same image cannot count twice. The countdown runs
		/// in OnComplete, so the last correct pick ends the phase only after its feedback and check
		/// mark finish.
		/// </summary>
		private void CorrectItemPressed(GameObject item)
		{
			memoryProgress.IncreaseProgress();
			// Disable button
			item.GetComponent<CMInteractable>().Interactable = false;
			SpriteRenderer mask = item.transform.Find("image").GetComponent<SpriteRenderer>();
			GameObject check = GamePieceHelper.AddCheckToParent(Scene, item);
			DOTween.Sequence()
				.Append(ShowPositiveFeedback(item))
				.Append(mask.DOFade(0.5f, 0.3f))
				.Join(check.PopIn())
				.OnComplete(() =>
				{
					if (--remainingImages <= 0)
					{
						MemoryComplete();
					}
				});
		}


		/// <summary>
		/// Every wrong press registers a mistake immediately; the button is locked only while its
		/// negative feedback plays, so it can be pressed again.
		/// </summary>
		private void WrongItemPressed(GameObject item)
		{
			DOTween.Sequence()
				.OnStart(() => { item.GetComponent<CMInteractable>().Interactable = false; })
				.Append(item.ShowNegativeFeedback())
				.OnComplete(() => { item.GetComponent<CMInteractable>().Interactable = true; });
			RegisterMistake();
		}

		/// <summary>
		/// Builds a rounded button with the sprite fitted at 0.8 of its size and wires the click to
		/// the correct or wrong handler. It also stores the flag under IS_CORRECT_KEY for
		/// HintRoutine.
		/// </summary>
		private GameObject CreateButton(Sprite sprite, bool correct)
		{
			GameObject go = GamePieceFactory.Create(Scene, $"button {correct}")
				.AddImage(ContentFlags.Round, 10)
				.FitChild(GamePieceFactory.Create(Scene, "image")
					.AddImage(sprite, 20)
					.Complete(), 0.8f)
				.AddShadow()
				.AddCollider()
				.SetSortingOrder(10)
				.Complete();

			CMInteractable interactable = go.AddComponent<CMInteractable>();

			if (correct)
			{
				interactable.OnPointerClick.AddListener(CorrectItemPressed);
			}
			else
			{
				interactable.OnPointerClick.AddListener(WrongItemPressed);
			}

			CMData data = go.AddComponent<CMData>();
			data.SetData(IS_CORRECT_KEY, correct);
			return go;
		}
	}
}
