/*
 * Runs a matching round in which the player drags pictures from a left column onto their
 * silhouettes in a right-hand grid that also holds distractor silhouettes. ReadSettings supplies
 * the picture and silhouette counts. StartAssignmentRoutine parses the image list and marks which
 * entries may be pictures. StartRoundRoutine picks the pictures, builds the distractor set, spawns
 * the pieces and animates them in, using the groups and zones that Setup creates. A picture and
 * its silhouette share an integer id stored in CMData under IMAGE_ID_KEY. OnDrop compares these
 * ids and completes the round once every picture carries the completion flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Animation = JalvaNor.Penguin.Scenes.Games.Helpers.Animation;

namespace JalvaNor.Penguin.Scenes.Games
{
	public class MatchShadowsGame : BaseGame
	{
		/// <summary>
		/// Holds the parts of one draggable picture: the root object, the circle outline child
		/// marking its start spot, and the renderer showing the picture.
		/// </summary>
		private class DragObject
		{
			private const float BLACKOUT_DURATION = 0.8f;

			private readonly GameObject dragObject;

			private readonly GameObject circleObject;

			private readonly SpriteRenderer dragImage;

			public DragObject(GameObject dragObject, SpriteRenderer dragImage, GameObject circleObject)
			{
				this.dragObject = dragObject;
				this.circleObject = circleObject;
				this.dragImage = dragImage;
			}

			/// <summary>
			/// Moves the circle from the picture to the picture's parent, so the circle stays at
			/// the start spot while the picture is dragged.
			/// </summary>
			public void DropCircle()
			{
				circleObject.transform.SetParent(dragObject.transform.parent);
			}

			public void RemoveCircle()
			{
				AnimationHelper.PopOut(circleObject, true);
			}

			/// <summary>
			/// Tweens to the shadow colour over half of BLACKOUT_DURATION, then yoyos back, so the
			/// whole flash lasts 0.8 seconds.
			/// </summary>
			public Tween Blackout()
			{
				return dragImage.DOColor(ShadowObject.ShadowColor, BLACKOUT_DURATION / 2f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
			}
		}

		/// <summary>
		/// One entry of the image list. ShadowOf is -1 for an ordinary image, or the Index of the
		/// image this entry is a shadow of.
		/// </summary>
		private class ImageData
		{
			public bool CanBeAssignment;

			public string AssetPath;

			public bool FlipX;

			public bool FlipY;

			public int Index;

			public int ShadowOf;

			/// <summary>
			/// Equality looks only at Index and both flip flags, so AssetPath and ShadowOf never
			/// separate two entries; the filler HashSet relies on this.
			/// </summary>
			public override bool Equals(object obj)
			{
				ImageData imageData = obj as ImageData;
				if (imageData != null)
				{
					return Equals(imageData);
				}
				return false;
			}

			private bool Equals(ImageData other)
			{
				if (FlipX == other.FlipX && FlipY == other.FlipY)
				{
					return Index == other.Index;
				}
				return false;
			}

			public override int GetHashCode()
			{
				// Built from the same three fields that Equals compares, which keeps hashing
				// consistent with equality.
				return ((FlipX.GetHashCode() * 397) ^ FlipY.GetHashCode()) * 397 ^ Index;
			}

			public override string ToString()
			{
				return $"#{Index}, flip x: {FlipX}, flip y: {FlipY}, is shadow: {ShadowOf > 0}";
			}
		}

		/// <summary>
		/// Id shared by a picture and its matching silhouette; OnDrop and the hint compare it.
		/// </summary>
		private const string IMAGE_ID_KEY = "matchshadows.image.id";

		/// <summary>
		/// Key under which each picture's DragObject is stored.
		/// </summary>
		private const string DRAG_OBJECT_KEY = "matchshadows.image.dragobject";

		/// <summary>
		/// Flag set on a picture once it has been dropped on the right silhouette.
		/// </summary>
		private const string COMPLETED_KEY = "matchshadows.image.complete";

		/// <summary>
		/// Sorting order passed to GamePieceHelper.CreateShadow for every silhouette.
		/// </summary>
		private const int IMAGE_ORDER = 1;

		private const int IMAGE_DRAG_ORDER = 5;

		private readonly DragHelper dragHelper = new DragHelper();

		/// <summary>
		/// Pictures per round; shadowCount is the total number of silhouettes, the pictures' own
		/// silhouettes included.
		/// </summary>
		private int imageCount;

		private int shadowCount;

		private CMGroup shadowGroup;

		private CMZone shadowZone;

		private CMGroup imageGroup;

		private CMZone imageZone;

		/// <summary>
		/// Parsed once per assignment in StartAssignmentRoutine and reused by each round.
		/// </summary>
		private List<ImageData> assetData;

		/// <summary>
		/// Ids of the pictures spawned this round; any silhouette id not in it belongs to a
		/// distractor.
		/// </summary>
		private List<int> correctAnswers;

		public MatchShadowsGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml)
			: base(view, scene, bundle, gameXml)
		{
			// Turns off UI raycast blocking while a drag is in progress and turns it back on when
			// the drag ends.
			dragHelper.OnDragStart += delegate
			{
				view.UIBlockRayCast(blocking: false);
			};
			dragHelper.OnDragEnd += delegate
			{
				view.UIBlockRayCast(blocking: true);
			};
		}

		protected override void ReadSettings(XmlElement settingsNode)
		{
			// XmlElement.GetAttribute returns an empty string for a missing attribute, and
			// int.Parse rejects that with a FormatException.
			imageCount = int.Parse(settingsNode.GetAttribute("images"));
			shadowCount = int.Parse(settingsNode.GetAttribute("shadows"));
		}

		public override void ShowHint()
		{
			base.ShowHint();
			StartCoroutine(HintRoutine());
		}

		/// <summary>
		/// Prefers to remove one random distractor silhouette. Only when none are left does it
		/// flash an unplaced picture.
		/// </summary>
		private IEnumerator HintRoutine()
		{
			StartHintPlaying();
			// A silhouette with no stored id falls back to -1, which is never a picture id, so it
			// counts as a distractor.
			List<GameObject> wrongShadows = shadowGroup.Items.FindAll((GameObject o) => !correctAnswers.Contains(o.GetComponent<CMData>().GetData(IMAGE_ID_KEY, -1)));
			if (wrongShadows.Count > 0)
			{
				GameObject wrongShadow = wrongShadows[UnityEngine.Random.Range(0, wrongShadows.Count)];
				// Taken out of the group before it animates out, so a later hint cannot pick the
				// same silhouette again.
				shadowGroup.Remove(wrongShadow);
				if (wrongShadow.GetComponent<CMData>().GetData("penguin.game.shadowobject") is ShadowObject shadowObject)
				{
					AudioManager.Instance.PlayAudio(Sounds.Instance.PopOut);
					yield return shadowObject.AnimateOutAnimation().WaitForCompletion();
				}
				Destroy(wrongShadow);
			}
			else
			{
				List<GameObject> unplacedImages = imageGroup.Items.FindAll((GameObject o) => !o.GetComponent<CMData>().GetData(COMPLETED_KEY, defaultValue: false));
				if (unplacedImages.Count > 0)
				{
					GameObject unplacedImage = unplacedImages[UnityEngine.Random.Range(0, unplacedImages.Count)];
					CMInteractable interactable = unplacedImage.GetComponent<CMInteractable>();
					// The picture cannot be dragged while it flashes and is enabled again once the
					// tween finishes.
					interactable.Interactable = false;
					if (unplacedImage.GetComponent<CMData>().GetData(DRAG_OBJECT_KEY) is DragObject dragObject)
					{
						yield return dragObject.Blackout().WaitForCompletion();
					}
					interactable.Interactable = true;
				}
			}
			StopHintPlaying(true);
		}

		public override IEnumerator Setup()
		{
			GameObject shadowsObject = GetGameObject("shadows");
			shadowGroup = shadowsObject.AddComponent<CMGroup>();
			shadowGroup.SortBehaviour = new CMRandomSort();
			// Silhouettes take 70% of the width on the right; the pictures' zone below takes 20%
			// on the left.
			shadowZone = LayoutHelper.SetRelativeWidth(LayoutHelper.SetFullHeight(LayoutHelper.AddZone(shadowsObject), 0.1f), HorizontalAnchor.Right, 0.7f, 0.025f);
			// Two columns when shadowCount is a multiple of 4, otherwise three. Rows round up,
			// so a count divisible by neither, such as 5, still gets enough cells.
			int columns = ((shadowCount % 4 == 0) ? 2 : 3);
			CMLayout shadowLayout = new CMGridLayout
			{
				Columns = columns,
				Rows = (shadowCount + columns - 1) / columns,
				RelativeSpacing = 0.05f,
				Rescale = true,
				MaxRelativeSize = 0.25f
			};
			shadowZone.LayoutBehaviour = shadowLayout;
			GameObject imagesObject = GetGameObject("images");
			imageGroup = imagesObject.AddComponent<CMGroup>();
			imageZone = LayoutHelper.SetRelativeWidth(LayoutHelper.SetFullHeight(LayoutHelper.AddZone(imagesObject), 0.1f), HorizontalAnchor.Left, 0.2f, 0.025f);
			imageZone.LayoutBehaviour = new CMLinearLayout
			{
				Direction = CMLinearLayout.LinearDirection.Down,
				Rescale = false,
				RelativeSpacing = 0.05f,
				FitImages = true
			};
			// Drops that land on no silhouette reach this catch-all target and send the picture
			// back to its start position.
			GamePieceHelper.CreateCatchAllDropTarget(Scene).OnDropped.AddListener(OnWrongDrop);
			yield break;
		}

		protected override IEnumerator StartAssignmentRoutine()
		{
			// ChildNodes is null when the assignment has no image-list element, and that is
			// reported as an exception.
			XmlNodeList imageNodes = GetRandomAssignment()["image-list"]?.ChildNodes;
			if (imageNodes == null)
			{
				throw new NullReferenceException("No images available");
			}
			assetData = new List<ImageData>(imageNodes.Count);
			int position = 0;
			foreach (XmlNode imageNode in imageNodes)
			{
				// The position counter is advanced for every node, so an entry without an index
				// attribute gets its 1-based place in the list.
				assetData.Add(new ImageData
				{
					Index = imageNode.GetIntAttribute("index", ++position),
					AssetPath = imageNode.InnerText,
					FlipX = imageNode.GetBoolAttribute("mirror-horizontal"),
					FlipY = imageNode.GetBoolAttribute("mirror-vertical"),
					ShadowOf = imageNode.GetIntAttribute("shadow-of", -1)
				});
			}
			// Counts the entries that are not shadows of anything. Each such entry can serve as a
			// distractor for any picture.
			int nonShadowCount = assetData.FindAll((ImageData data) => data.ShadowOf < 0).Count;
			foreach (ImageData imageData in assetData)
			{
				int possibleShadows = 0;
				possibleShadows += assetData.FindAll((ImageData data) => data.ShadowOf == imageData.Index).Count;
				if (imageData.FlipX)
				{
					possibleShadows++;
				}
				if (imageData.FlipY)
				{
					possibleShadows++;
				}
				possibleShadows += nonShadowCount;
				// An entry qualifies only if it is no shadow and has enough possible silhouettes.
				// Example: with 6 silhouettes and 3 pictures it needs at least 6 - 2 = 4, and 5
				// ordinary entries plus one listed shadow plus FlipX give 7.
				imageData.CanBeAssignment = imageData.ShadowOf < 0 && !(possibleShadows < shadowCount - (imageCount - 1));
			}
			if (assetData.FindAll((ImageData data) => data.CanBeAssignment).Count < imageCount)
			{
				GameFailed("Game needs more images than are provided");
			}
			yield break;
		}

		protected override IEnumerator StartRoundRoutine()
		{
			// Rebuilt every round and filled by SpawnDragImage, so it has to exist before any
			// picture is spawned.
			correctAnswers = new List<int>(imageCount);
			List<ImageData> assignableImages = assetData.FindAll((ImageData data) => data.CanBeAssignment);
			if (assignableImages.Count < imageCount)
			{
				GameFailed("not enough assignment images");
				yield break;
			}
			List<ImageData> assignmentImages = new List<ImageData>(imageCount);
			// Draws with replacement until imageCount distinct indices are held. This ends only
			// because assignableImages.Count >= imageCount was checked above.
			do
			{
				ImageData random = assignableImages.GetRandom();
				// Uniqueness is tested by Index alone, so the same entry is never chosen twice.
				if (assignmentImages.Find((ImageData data) => data.Index == random.Index) == null)
				{
					assignmentImages.Add(random);
				}
			}
			while (assignmentImages.Count < imageCount);
			// Collects each picture's listed shadows plus mirrored copies of pictures that allow
			// flipping. The copies keep the picture's Index, but they are spawned under distractor
			// ids and so never match.
			List<ImageData> shadowImages = new List<ImageData>();
			foreach (ImageData assignmentData in assignmentImages)
			{
				shadowImages.AddRange(assetData.FindAll((ImageData data) => data.ShadowOf == assignmentData.Index));
				if (assignmentData.FlipX)
				{
					shadowImages.Add(new ImageData
					{
						Index = assignmentData.Index,
						AssetPath = assignmentData.AssetPath,
						FlipX = true,
						FlipY = false,
						ShadowOf = -1
					});
				}
				if (assignmentData.FlipY)
				{
					shadowImages.Add(new ImageData
					{
						Index = assignmentData.Index,
						AssetPath = assignmentData.AssetPath,
						FlipX = false,
						FlipY = true,
						ShadowOf = -1
					});
				}
			}
			HashSet<ImageData> fillerShadows = new HashSet<ImageData>();
			// Fillers come from ordinary entries that were not chosen as pictures.
			List<ImageData> fillerCandidates = assetData.FindAll((ImageData data) => data.ShadowOf < 0 && assignmentImages.Find((ImageData otherData) => otherData.Index == data.Index) == null);
			if (fillerCandidates.Count + shadowImages.Count + assignmentImages.Count < shadowCount)
			{
				GameFailed($"all possible shadows ({fillerCandidates.Count}), assignments ({assignmentImages.Count}) " + $"and assignment-derived images ({shadowImages.Count}) aren't enough to make a game");
				yield break;
			}
			// The earlier count check keeps this loop from spinning on an empty fillerCandidates. It
			// still assumes fillerCandidates holds enough distinct indices once duplicates collapse.
			while (fillerShadows.Count + shadowImages.Count + assignmentImages.Count < shadowCount)
			{
				ImageData picked = fillerCandidates[UnityEngine.Random.Range(0, fillerCandidates.Count)];
				ImageData filler = new ImageData
				{
					Index = picked.Index,
					AssetPath = picked.AssetPath,
					CanBeAssignment = false,
					FlipX = false,
					FlipY = false,
					ShadowOf = -1
				};
				// All fillers are unflipped, so the set collapses repeated picks of one Index.
				fillerShadows.Add(filler);
			}
			// Fixed before any filler is added, so the loop below stops after shadowCount fillers.
			int maxShadowImages = shadowCount + shadowImages.Count;
			foreach (ImageData fillerShadow in fillerShadows)
			{
				shadowImages.Add(new ImageData
				{
					AssetPath = fillerShadow.AssetPath,
					CanBeAssignment = false,
					FlipX = false,
					FlipY = false,
					Index = fillerShadow.Index,
					ShadowOf = fillerShadow.ShadowOf
				});
				if (shadowImages.Count >= maxShadowImages)
				{
					break;
				}
			}
			// Only the first shadowCount - imageCount entries are spawned, so the shuffle decides
			// which derived images and fillers appear.
			shadowImages.Shuffle();
			int counter = 0;
			// Guarantees that the index i used below stays inside shadowImages.
			if (shadowImages.Count + assignmentImages.Count < shadowCount)
			{
				PLog.Error("MatchShadowsGame - Too little round images found");
				yield break;
			}
			// Pictures get ids 0 to imageCount - 1, each with an unflipped silhouette under the
			// same id.
			foreach (ImageData assignmentImage in assignmentImages)
			{
				AssetRequest<Sprite> assetRequest = Bundle.LoadAsset<Sprite>(assignmentImage.AssetPath);
				yield return assetRequest;
				Sprite imageSprite = assetRequest.Asset;
				imageGroup.Add(SpawnDragImage(imageSprite, counter, flipX: false, flipY: false));
				shadowGroup.Add(SpawnShadow(imageSprite, counter, flipX: false, flipY: false));
				counter++;
			}
			// Distractors continue the counter past imageCount, so no picture id matches them.
			// Example: 3 pictures and 6 silhouettes give distractor ids 3, 4 and 5.
			for (int i = 0; i < shadowCount - imageCount; i++)
			{
				ImageData imageData = shadowImages[i];
				AssetRequest<Sprite> assetRequest = Bundle.LoadAsset<Sprite>(imageData.AssetPath);
				yield return assetRequest;
				Sprite shadowSprite = assetRequest.Asset;
				shadowGroup.Add(SpawnShadow(shadowSprite, counter, imageData.FlipX, imageData.FlipY));
				counter++;
			}
			// The group's CMRandomSort mixes the silhouettes before the grid is laid out.
			shadowGroup.Sort();
			shadowZone.Layout();
			// Pictures are sized to the first silhouette's height relative to the game height, so
			// both columns show the same scale.
			float relativeHeight = shadowGroup.Items[0].transform.localScale.y / LayoutHelper.GetGameHeight();
			foreach (GameObject image in imageGroup)
			{
				LayoutHelper.SetRelativeSize(image, relativeHeight);
			}
			imageZone.Layout();
			// Pictures pop in one after another with a sound, then the silhouettes animate in.
			yield return DOTween.Sequence().InsertCustomAnimation(imageGroup, AnimationHelper.PlayAudioForEachPop(new PopAnimation(0f, Animation.AnimationSequence.Sequential, Animation.AnimationType.In), Sounds.Instance.PopIn, null)).AppendCustomAnimation(shadowGroup, new ShadowAnimation(0f, Animation.AnimationSequence.Sequential, Animation.AnimationType.In))
				.WaitForCompletion();
			// Start positions are recorded only after layout and the intro, so wrong drops return
			// to the laid-out spot. Pictures become draggable only at this point.
			foreach (GameObject image in imageGroup)
			{
				DragHelper.RegisterStartPosition(image);
				(image.GetComponent<CMData>().GetData(DRAG_OBJECT_KEY) as DragObject)?.DropCircle();
				image.GetComponent<CMInteractable>().Interactable = true;
			}
			EnableHint();
		}

		protected override IEnumerator CompleteRoundRoutine()
		{
			// Silhouettes animate out first, then the pictures pop out together, before both
			// groups and the drag helper are cleared.
			yield return DOTween.Sequence().AppendCustomAnimation(shadowGroup, new ShadowAnimation(0f, Animation.AnimationSequence.Simultaneous, Animation.AnimationType.Out)).AppendCustomAnimation(imageGroup, AnimationHelper.PlayAudioForEachPop(new PopAnimation(0f, Animation.AnimationSequence.Simultaneous, Animation.AnimationType.Out), Sounds.Instance.PopOut, null)).WaitForCompletion();
			imageGroup.DestroyAndClear();
			shadowGroup.DestroyAndClear();
			dragHelper.Clear();
		}

		private void OnDrop(CMDraggable image, CMDropTarget shadow)
		{
			// Blocks further drags until the drop resolves. A correct drop never re-enables it.
			image.GetComponent<CMInteractable>().Interactable = false;
			CMData data = image.GetComponent<CMData>();
			// The defaults -1 and -2 differ, so a picture and a silhouette that both lack an id
			// never count as a match.
			int imageId = data.GetData(IMAGE_ID_KEY, -1);
			int shadowId = shadow.GetComponent<CMData>().GetData(IMAGE_ID_KEY, -2);
			if (imageId == shadowId)
			{
				// Set before the move tween starts, so the completion count below already includes
				// this picture.
				data.SetData(COMPLETED_KEY, value: true);
				// After the picture slides onto the silhouette, the silhouette leaves the group,
				// its renderer is hidden, and it is destroyed once it has animated out.
				image.gameObject.DoShortMove(shadow.transform.position).OnComplete(delegate
				{
					ShowPositiveFeedback(image.gameObject);
					CMData shadowData = shadow.GetComponent<CMData>();
					shadowGroup.Remove(shadow.gameObject);
					if (!(shadowData == null) && shadowData.GetData("penguin.game.shadowobject") is ShadowObject shadowObject)
					{
						AudioManager.Instance.PlayAudio(Sounds.Instance.SpotlightOff);
						shadowObject.ShadowRenderer.enabled = false;
						shadowObject.AnimateOutAnimation().OnComplete(delegate
						{
							Destroy(shadow.gameObject);
						});
						(data.GetData(DRAG_OBJECT_KEY) as DragObject)?.RemoveCircle();
					}
				});
				// Removing the picture's collider and turning off the silhouette's target and
				// collider keep either piece from taking part in another drag.
				Destroy(image.GetComponent<Collider2D>());
				shadow.enabled = false;
				shadow.GetComponent<Collider2D>().enabled = false;
				// A picture not flagged complete counts as unplaced. With fewer than two left, no
				// hint is needed, and with none left the round ends.
				bool allPlaced = true;
				int unplacedCount = 0;
				{
					foreach (GameObject picture in imageGroup)
					{
						if (!picture.GetComponent<CMData>().GetData(COMPLETED_KEY, defaultValue: false))
						{
							allPlaced = false;
							unplacedCount++;
						}
					}
					if (unplacedCount < 2)
					{
						DisableHint();
					}
					if (allPlaced)
					{
						CompleteRoundDelayed(2f);
					}
					return;
				}
			}
			// A wrong drop sends the picture back while the silhouette shows negative feedback at
			// the same time. The picture is enabled again only when both finish.
			DOTween.Sequence().Append(DragHelper.ReturnToStartPosition(image.gameObject)).Join(shadow.gameObject.ShowNegativeFeedback())
				.OnComplete(delegate
				{
					image.GetComponent<CMInteractable>().Interactable = true;
				});
			RegisterMistake();
		}

		/// <summary>
		/// Listener for the catch-all drop target added in Setup.
		/// </summary>
		private static void OnWrongDrop(CMDraggable image, CMDropTarget backdrop)
		{
			DragHelper.ReturnToStartPosition(image.gameObject);
		}

		private static void OnWrongDrop(GameObject image)
		{
			DragHelper.ReturnToStartPosition(image);
		}

		private GameObject SpawnShadow(Sprite sprite, int index, bool flipX, bool flipY)
		{
			// Silhouettes are drawn at IMAGE_ORDER, and the flips apply to the shadow renderer
			// only.
			GameObject shadow = GamePieceHelper.CreateShadow(Scene, $"shadow_{index}", sprite, IMAGE_ORDER);
			if (shadow.GetComponent<CMData>().GetData("penguin.game.shadowobject") is ShadowObject shadowObject)
			{
				shadowObject.ShadowRenderer.flipX = flipX;
				shadowObject.ShadowRenderer.flipY = flipY;
			}
			// Every silhouette sends drops to OnDrop, which decides by the stored id whether the
			// drop was correct.
			shadow.AddComponent<CMDropTarget>().OnDropped.AddListener(OnDrop);
			shadow.GetComponent<CMData>(createIfNecessary: true).SetData(IMAGE_ID_KEY, index);
			return shadow;
		}

		private GameObject SpawnDragImage(Sprite sprite, int index, bool flipX, bool flipY)
		{
			// The root gets a hidden outline renderer that is used only for sizing, plus a circle
			// child and a visual child.
			GameObject image = GetGameObject($"image_{index}");
			SpriteRenderer outlineRenderer = image.AddComponent<SpriteRenderer>();
			outlineRenderer.sprite = Scene.Assets.CircleOutlineNarrow;
			outlineRenderer.enabled = false;
			image.AddComponent<SortingGroup>().sortingOrder = 2;
			GameObject circle = GetGameObject("circle");
			circle.transform.SetParent(image.transform);
			SpriteRenderer circleRenderer = circle.AddComponent<SpriteRenderer>();
			circleRenderer.sprite = Scene.Assets.CircleOutlineNarrow;
			circleRenderer.sortingOrder = 1;
			// The circle starts in the transparent asset colour.
			circleRenderer.color = Scene.Assets.TransparentColor;
			GameObject visual = GetGameObject("visual");
			visual.transform.SetParent(image.transform);
			SpriteRenderer visualRenderer = visual.AddComponent<SpriteRenderer>();
			visualRenderer.sprite = sprite;
			visualRenderer.sortingOrder = 2;
			visualRenderer.flipX = flipX;
			visualRenderer.flipY = flipY;
			// Fits the picture into the outline's box at a 0.6 factor, and the collider below
			// takes the outline's bounds.
			LayoutHelper.FitImageInParentLetterBox(outlineRenderer, visualRenderer, 0.6f);
			image.AddComponent<BoxCollider2D>().size = outlineRenderer.bounds.size;
			// Stays disabled until the intro animation ends in StartRoundRoutine.
			image.GetComponent<CMInteractable>(createIfNecessary: true).Interactable = false;
			image.AddComponent<CMDraggable>();
			dragHelper.AddDragItem(image);
			image.AddComponent<CMButtonAudio>().PlayUp = false;
			CMData data = image.GetComponent<CMData>(createIfNecessary: true);
			data.SetData(IMAGE_ID_KEY, index);
			data.SetData(DRAG_OBJECT_KEY, new DragObject(image, visualRenderer, circle));
			// Adds this picture's id to the round's answer list, which the hint uses to find
			// distractors.
			correctAnswers.Add(index);
			return image;
		}
	}
}
