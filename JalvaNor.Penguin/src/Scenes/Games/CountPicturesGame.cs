/*
 * Runs a counting round: a random number of copies of one picture is scattered in the upper zone,
 * and a row of number buttons in the bottom zone offers that count among distinct other values.
 * Setup builds both groups and zones, and StartAssignmentRoutine reads the picture paths. Each
 * round then draws the count, spawns images and buttons and animates them in. A correct press runs
 * ValidateRoutine, a wrong one registers a mistake, and a hint removes one wrong button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using JalvaNor.Penguin.Scenes.Games.Components.Visual;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using static JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Games
{
	public sealed class CountPicturesGame : BaseGame
	{
		/// <summary>
		/// Key under which each button's CMData stores its number; the hint and answer checks read
		/// it back.
		/// </summary>
		const string ANSWER_KEY = "countpictures.answer";

		/// <summary>
		/// Number of images shown this round and the value of the correct button; -1 until the
		/// first round draws it.
		/// </summary>
		int correctAnswer = -1;

		int answerCount;
		int maxValue;

		NumberPresentation numberPresentation;

		CMGroup buttonGroup;
		CMZone buttonZone;

		CMGroup imageGroup;
		CMZone imageZone;

		List<string> assetPaths;

		ManagedRandom imageRandom;
		ManagedRandom numberRandom;
		
		public CountPicturesGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml)
			: base(view, scene, bundle, gameXml)
		{
		}

		protected override void ReadSettings(XmlElement settingsNode)
		{
			// GetAttribute gives an empty string for a missing attribute, which int.Parse rejects
			// by throwing.
			answerCount = int.Parse(settingsNode.GetAttribute("answers"));
			maxValue = int.Parse(settingsNode.GetAttribute("max-value"));
			numberPresentation = GamePieceHelper.ParseNumberPresentation(settingsNode.GetAttribute("presentation"));
		}

		public override void ShowHint()
		{
			base.ShowHint();
			StartCoroutine(HintRoutine());
		}

		IEnumerator HintRoutine()
		{
			StartHintPlaying();

			// Collects every button whose stored number differs from the correct one and picks one
			// of them at random to drop.
			List<GameObject> wrongButtons = new List<GameObject>(answerCount - 1);
			foreach (GameObject btn in buttonGroup)
			{
				if ((int) btn.GetComponent<CMData>().GetData(ANSWER_KEY) != correctAnswer)
					wrongButtons.Add(btn);
			}

			GameObject wrongButton = wrongButtons[Random.Range(0, wrongButtons.Count)];
			// Removing it first keeps it out of the relayout below while its own tween carries it
			// down and destroys it.
			buttonGroup.Remove(wrongButton);

			Sequence evt = DOTween.Sequence();
			evt.Insert(0, AnimationHelper.DoDefaultMove(wrongButton,
					wrongButton.transform.position + GetButtonOutPosition())
				.OnComplete(() => Destroy(wrongButton)));

			// Positions are captured before Layout so each remaining button can be put back and
			// tweened from its old spot; entries pair by index, so Items must keep its order
			// through Layout.
			List<Vector3> lastPositions = new List<Vector3>(buttonGroup.Items.Count);
			foreach(GameObject go in buttonGroup)
            {
				lastPositions.Add(go.transform.position);
			}

			buttonZone.Layout();
			for (int i = 0; i < buttonGroup.Items.Count; ++i)
			{
				Transform btnTransform = buttonGroup.Items[i].transform;
				Vector3 lastPosition = btnTransform.position;
				btnTransform.position = lastPositions[i];
				evt.Insert(0.15f, AnimationHelper.DoShortMove(btnTransform.gameObject, lastPosition));
			}

			yield return evt.WaitForCompletion();

			buttonZone.Layout();

			// True while more than two buttons remain: with four answers, the first hint leaves
			// three (true), the second leaves two (false).
			StopHintPlaying(buttonGroup.Items.Count > 2);
		}

		public override IEnumerator Setup()
		{
			// Buttons get a random sort and a centred left-to-right row in the bottom band; images
			// get a non-overlapping random scatter over the top 77% of the height, laid out only
			// by explicit Layout calls.
			GameObject buttonGroupGO = GetGameObject("ButtonGroup");
			buttonGroup = buttonGroupGO.AddComponent<CMGroup>();
			buttonGroup.SortBehaviour = new CMRandomSort();
			buttonZone = buttonGroupGO.AddZone().SetFullWidth().SetRelativeHeight(VerticalAnchor.Bottom, 0.13f, 0.05f);
			buttonZone.LayoutBehaviour = new CMLinearLayout()
				{ Direction = CMLinearLayout.LinearDirection.Right, Rescale = true, FitImages = true, RelativeSpacing = 0.05f, Center = true};
			buttonZone.AutoLayout = false;

			GameObject imageGroupGO = GetGameObject("ImageGroup");
			imageGroup = imageGroupGO.AddComponent<CMGroup>();
			imageGroup.AutoSort = false;
			imageZone = imageGroupGO.AddZone().SetFullWidth().SetRelativeHeight(VerticalAnchor.Top, 0.77f);
			imageZone.AutoLayout = false;
			imageZone.LayoutBehaviour = new CMRandomLayout() { AllowOverlap = false, RandomiseRotation = false, Rescale = true };

			yield break;
		}

		protected override IEnumerator StartAssignmentRoutine()
		{
			// Each child of image-list becomes an asset path; one ManagedRandom is sized to the
			// path count for the picture, one to maxValue for numbers.
			XmlNodeList imageList = GetRandomAssignment()["image-list"]?.ChildNodes;
			if (imageList == null)
				GameFailed("No images available");
			assetPaths = new List<string>(imageList.Count);
			foreach (XmlNode node in imageList)
			{
				assetPaths.Add(node.InnerText);
			}

			imageRandom = new ManagedRandom(assetPaths.Count);
			numberRandom = new ManagedRandom(maxValue);

			yield break;
		}

		protected override IEnumerator StartRoundRoutine()
		{
			// The drawn value plus one is both the correct answer and the image count: a draw of 3
			// yields 4 images and a correct button reading 4.
			correctAnswer = numberRandom.GetRandom() + 1;

			HashSet<int> answers = new HashSet<int> {correctAnswer};
			// The set keeps answers distinct, so drawing repeats until answerCount different
			// values exist, the correct one included.
			while (answers.Count < answerCount)
			{
				answers.Add(numberRandom.GetRandom() + 1);
			}

			// Load image
			AssetRequest<Sprite> imageRequest = Bundle.LoadAsset<Sprite>(assetPaths[imageRandom.GetRandom()]);
			yield return imageRequest;
			Sprite sprite = imageRequest.Asset;

			// Create images
			for (int i = 0; i < correctAnswer; ++i)
			{
				GameObject image = GamePieceFactory.Create(Scene, string.Format("image_{0}", i))
					.AddImage(sprite, 10).SetRelativeSize(0.3f)
					.Complete();
				imageGroup.Add(image);
			}

			imageZone.Layout();

			// Create buttons
			IEnumerator<Color> colorEnumerator = Scene.Assets.GetUniqueDigitColors(answerCount).GetEnumerator();
			colorEnumerator.MoveNext();
			foreach (int number in answers)
			{
				GameObject answer = CreateAnswerButton(number, colorEnumerator.Current);
				colorEnumerator.MoveNext();
				buttonGroup.Add(answer);

				var interactable = answer.GetComponent<CMInteractable>();
				interactable.OnPointerClick.AddListener(
					new UnityAction<GameObject>(AnswerButtonPressed));
			}
			
			// Enable audio to say the number sound when touching the correct answer
			try
            {
				// List.Find returns null when nothing matches, so the next call throws into the
				// catch, as does a missing CMButtonBehaviour; only the correct button gets
				// UseAudio.
				GameObject correctAnswer = buttonGroup.Items.Find((btn) => btn.GetComponent<CMData>(true).GetData<int>(ANSWER_KEY) == this.correctAnswer);
				correctAnswer.GetComponent<CMButtonBehaviour>().UseAudio = true;
			}
			catch(System.Exception)
            {
				PLog.Warning("[CountPicturesGame] No correct answer button found or it has no CMButtonBehaviour");
			}

			colorEnumerator.Dispose();
			
			// Layout buttons
			buttonGroup.Sort();
			buttonZone.Layout();

			// Images pop in one after another, each with a sound, then all buttons move together
			// from the out offset to their places; hints are enabled only afterwards.
			yield return AnimationHelper.AppendCustomAnimation(
					AnimationHelper.InsertCustomAnimation(
						DOTween.Sequence(),
						imageGroup,
						AnimationHelper.PlayAudioForEachPop(
							new PopAnimation(0, AnimationSequence.Sequential, AnimationType.In), JalvaNor.Penguin.Audio.Sounds.Instance.PopIn)),
					buttonGroup,
					new MoveAnimation(0, AnimationSequence.Simultaneous, GetButtonOutPosition(), MoveAnimation.MoveMode.From))
				.WaitForCompletion();

			EnableHint();
		}

		protected override IEnumerator CompleteRoundRoutine()
		{
			// Buttons slide down together, then images pop out in turn; both groups are destroyed
			// only after the sequence completes.
			yield return AnimationHelper.AppendCustomAnimation(
					AnimationHelper.InsertCustomAnimation(
						DOTween.Sequence(),
						buttonGroup,
						new MoveAnimation(0, AnimationSequence.Simultaneous, GetButtonOutPosition(),
							MoveAnimation.MoveMode.To)),
					imageGroup,
					AnimationHelper.PlayAudioForEachPop(new PopAnimation(0, AnimationSequence.Sequential, AnimationType.Out), JalvaNor.Penguin.Audio.Sounds.Instance.PopOut))
				.WaitForCompletion();

			buttonGroup.DestroyAndClear();
			imageGroup.DestroyAndClear();
		}

		void AnswerButtonPressed(GameObject answerButton)
		{
			// Check answer
			bool validAnswer = answerButton.GetComponent<CMData>().GetData<int>(ANSWER_KEY) == correctAnswer;
			if (validAnswer)
			{
				DisableHint();
				StartCoroutine(ValidateRoutine());
			}
			else
			{
				// The wrong button is blocked until its negative feedback tween completes, then
				// re-enabled.
				CMInteractable interactable = answerButton.GetComponent<CMInteractable>();
				interactable.Interactable = false;
				AnimationHelper.ShowNegativeFeedback(answerButton).OnComplete(() => interactable.Interactable = true);
				RegisterMistake();
			}
		}

		IEnumerator ValidateRoutine()
		{
			// Every button is disabled; wrong ones slide down and are destroyed without this
			// routine waiting for them.
			List<GameObject> wrongButtons = new List<GameObject>(answerCount - 1);
			GameObject button = null;
			foreach (GameObject btn in buttonGroup.Items)
			{
				btn.GetComponent<CMInteractable>().Interactable = false;
				if (correctAnswer != (int) btn.GetComponent<CMData>().GetData(ANSWER_KEY))
				{
					wrongButtons.Add(btn);
				}
				else
				{
					button = btn;
				}
			}

			foreach (GameObject btn in wrongButtons)
			{
				buttonGroup.Remove(btn);
				AnimationHelper.DoDefaultMove(btn, btn.transform.position + GetButtonOutPosition())
					.OnComplete(() => Destroy(btn));
			}

			// Scale to center and show positive
			if (button != null)
			{
				// Moves to the horizontal centre, 30% of the game height below centre, while
				// scaling by 1.2 over 0.6 seconds; feedback follows that tween.
				Vector3 next = button.transform.position;
				next.x = LayoutHelper.GetGameCenter().x;
				next.y = LayoutHelper.GetGameCenter().y - LayoutHelper.GetGameHeight() * 0.3f;
				yield return DOTween.Sequence()
					.Insert(0, AnimationHelper.DoShortMove(button, next))
					.Insert(0, button.transform.DOScale(button.transform.localScale * 1.2f, 0.6f).SetEase(Ease.InOutSine))
					.WaitForCompletion();

				ShowPositiveFeedback(button);
			}

			CompleteRoundDelayed(2);
		}

		static Vector3 GetButtonOutPosition()
		{
			// Downward offset of 30% of game height: with height 10 it is (0, -3, 0).
			return Vector3.down * LayoutHelper.GetGameHeight() * 0.3f;
		}

		GameObject CreateAnswerButton(int answer, Color color)
		{
			GameObject numberVisual = GamePieceHelper.CreateNumberVisual(Scene, numberPresentation,
				$"answer_{answer}", answer, maxValue, color, 20);

			SpriteRenderer renderer = null;
			// The background is sized to the number sprite in the callback, then grown by 5% of
			// game height per axis after Complete.
			GameObject button = GamePieceFactory.Create(Scene, $"answer_{answer}")
				.AddImage(ContentFlags.Square | ContentFlags.Small, 10,
					r =>
					{
						renderer = r;
						r.size = numberVisual.GetComponent<SpriteRenderer>().size;
					})
				.AddShadow()
				.MakeButton(null, false)
				.FitChild(numberVisual, 1f)
				.SetSortingOrder(10)
				.Complete();

			if (renderer != null)
			{
				renderer.size += Vector2.one * LayoutHelper.GetGameHeight() * 0.05f;
			}
			button.GetComponent<CMData>(true).SetData(ANSWER_KEY, answer);

			return button;
		}
	}
}
