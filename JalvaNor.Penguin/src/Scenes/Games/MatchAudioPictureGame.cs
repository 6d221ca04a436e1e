/*
 * Runs a matching game in which a sound clip plays and the player picks the picture that fits it.
 * Setup builds one reusable audio button and an empty button zone, and StartAssignmentRoutine
 * parses the rounds from XML into assignments. Each round then draws a RoundData, loads its
 * pictures and clip, and animates them in. AnswerButtonClicked either records a mistake or clears
 * the wrong answers and completes the round, after which CompleteRoundRoutine pops everything out
 * and destroys the answer buttons. The round routines rely on fields set by Setup and
 * StartAssignmentRoutine, so both must have run first.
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
using static JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using AssetBundle = JalvaNor.Penguin.Source.Assets.ContentBundle;
using Random = JalvaNor.Penguin.Source.Util.ManagedRandom;

namespace JalvaNor.Penguin.Scenes.Games {
	public class MatchAudioPictureGame : BaseGame {
		/// <summary>
		/// These keys store values in CMData components: the clip on the audio button and the
		/// correct flag on each answer button.
		/// </summary>
		const string SOUND_AUDIO_CLIP_KEY = "matchaudiopicture.audioclip.id";
		const string BUTTON_CORRECT_KEY = "matchaudiopicture.button.correct";

		/// <summary>
		/// With the default of 1, only the correct picture fills the selection, so a round shows a
		/// single answer.
		/// </summary>
		int answerCount;

		CMInteractable audioButton;
		CMGroup buttonGroup;
		CMZone buttonZone;

		List<RoundData> assignments;
		Random assignmentRandom;

		AudioClip currentClip;

		public MatchAudioPictureGame(GameView view, GameScene scene, AssetBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml) { }

		public override void ShowHint() {
		}

		protected override void ReadSettings(XmlElement settingsNode) {
			answerCount = settingsNode.GetIntAttribute("answers", 1);
		}

		public override IEnumerator Setup() {
			GameObject soundButton = GamePieceHelper.CreateAudioButton(Scene, ContentFlags.Big, 0.05f);

			soundButton.AddComponent<CMData>();

			audioButton = soundButton.GetComponent<CMInteractable>(true);
			// The button starts hidden and non-interactable because PlaySoundButton reads its clip
			// from CMData, and that clip is only set in StartRoundRoutine.
			audioButton.Interactable = false;
			audioButton.OnPointerClick.AddListener(SoundButtonClicked);

			soundButton.SetActive(false);

			LayoutHelper.SetRelativeSize(soundButton, 0.25f);

			soundButton.transform.position = LayoutHelper.GetRelativePosition(HorizontalAnchor.CenterLeft, VerticalAnchor.CenterBottom, 0.0f, 0.25f);

			GameObject buttons = GetGameObject("buttons");

			buttonGroup = buttons.AddComponent<CMGroup>();
			// The random sort shuffles the answer order on each Sort call, so the HashSet's
			// enumeration order does not decide where the correct picture sits.
			buttonGroup.SortBehaviour = new CMRandomSort();

			// The zone spans the full width with a 0.05 margin and sits on the bottom edge, with a
			// relative height of 0.5 + 0.125 = 0.625.
			buttonZone = LayoutHelper.AddZone(buttons
				).SetFullWidth(0.05f
				).SetRelativeHeight(verticalAnchor: VerticalAnchor.Bottom, relativeMargin: 0.05f, relativeHeight: 0.5f + 0.125f);

			buttonZone.LayoutBehaviour = new CMLinearLayout() {
				Center = true,
				Direction = CMLinearLayout.LinearDirection.Right,
				FitImages = true,
				MaxRelativeSize = 0.325f,
				RelativeSpacing = 0.05f,
				Rescale = true
			};

			yield break;
		}

		protected override IEnumerator StartAssignmentRoutine() {
			XmlNode assignmentNode = GetRandomAssignment();

			// Versions above 1.0 treat each child of the assignment node as a separate round,
			// while older games treat the assignment node itself as the only round.
			if (GameVersion > new Version(1, 0)) {
				assignments = new List<RoundData>(assignmentNode.ChildNodes.Count);

				foreach (XmlNode roundNode in assignmentNode) {
					assignments.Add(new RoundData(roundNode));
				}

				// The result of GetRandom is used as an index into assignments, so the random is
				// sized to the round count.
				assignmentRandom = new Random(assignments.Count);
			}
			else {
				assignments = new List<RoundData>(1) {
					new RoundData(assignmentNode)
				};

				assignmentRandom = new Random(assignments.Count);
			}

			yield break;
		}

		protected override IEnumerator StartRoundRoutine() {
			RoundData data = assignments[assignmentRandom.GetRandom()];

			HashSet<PictureData> selection = new HashSet<PictureData> {
				data.Pictures.Find(pictureData => pictureData.Correct)
			};

			// The correct picture is always in the set; random extra pictures fill it up, and
			// duplicates collapse in the HashSet, so the loop ends at answerCount pictures or once
			// every distinct picture of the round is in the set.
			while (selection.Count < answerCount && selection.Count < data.Pictures.Count) {
				selection.Add(data.Pictures.GetRandom());
			}

			// Each yield waits for one sprite to finish loading before its button is created, so
			// pictures load one after another.
			foreach (PictureData pictureData in selection) {
				AssetRequest<Sprite> imageLoad = Bundle.LoadAsset<Sprite>(pictureData.AssetPath);

				yield return imageLoad;

				buttonGroup.Add(CreateImageButton(imageLoad.Asset, pictureData.Correct));
			}

			AssetRequest<AudioClip> audioLoad = Bundle.LoadAsset<AudioClip>(data.AudioAssetPath);

			yield return audioLoad;

			// The clip is attached to the button rather than held in a field, so PlaySoundButton
			// can read it from whichever button it is given.
			audioButton.GetComponent<CMData>()
					   .SetData(SOUND_AUDIO_CLIP_KEY, audioLoad.Asset);

            audioButton.gameObject.SetActive(true);
            audioButton.Interactable = true;

            buttonGroup.Sort();
			buttonZone.Layout();

			// The audio button pops in, then the clip plays while the button pulses, and the
			// sequence waits the clip's length before all answers pop in together. As a result,
			// answers only appear once the sound has finished.
			yield return DOTween.Sequence()
								.Join(audioButton.gameObject.PopIn())
								.AppendCallback(() => {
									PlaySoundButton(audioButton.gameObject);
									audioButton.gameObject.Pop();
								}).AppendInterval(audioLoad.Asset.length)
								.AppendCustomAnimation(buttonGroup, new PopAnimation(0.0f, AnimationSequence.Simultaneous, AnimationType.In) { Clip = Sounds.Instance.PopIn })
								.WaitForCompletion();

			audioButton.Interactable = true;
		}

		protected override IEnumerator CompleteRoundRoutine() {
			audioButton.Interactable = false;

			// The scale is saved before the pop-out animation and restored after it, because the
			// same button is shown again next round.
			Vector3 audioButtonScale = audioButton.transform.localScale;

			// This stops a clip that may still be playing when the round ends.
			Source.Stop();

			yield return DOTween.Sequence()
								.AppendCustomAnimation(buttonGroup, new PopAnimation(0.0f, AnimationSequence.Simultaneous, AnimationType.Out))
								.Join(audioButton.gameObject.PopOut())
								.WaitForCompletion();

			audioButton.transform.localScale = audioButtonScale;

			audioButton.gameObject.SetActive(false);

			buttonGroup.DestroyAndClear();
		}

		void AnswerButtonClicked(GameObject button) {
			// Disabling the clicked button first blocks repeated clicks on it while its feedback
			// runs.
			button.GetComponent<CMInteractable>().Interactable = false;

			if (button.GetComponent<CMData>().GetData(BUTTON_CORRECT_KEY, false)) {
				foreach (GameObject o in buttonGroup) {
					o.GetComponent<CMInteractable>().Interactable = false;
				}

				List<GameObject> wrongButtons = buttonGroup.Items.FindAll(o => !o.GetComponent<CMData>().GetData(BUTTON_CORRECT_KEY, false));

				// Removing the wrong buttons from Items means the next Layout places only the
				// correct button.
				buttonGroup.Items.RemoveAll(o => !o.GetComponent<CMData>().GetData(BUTTON_CORRECT_KEY, false));

				// Layout moves the button at once. Its target position is recorded, and the button
				// is put back at its old place so DoDefaultMove can animate the move.
				Vector3 oldPosition = button.transform.position;

				buttonZone.Layout();

				Vector3 newPosition = button.transform.position;

				button.transform.position = oldPosition;

				DOTween.Sequence()
					   .AppendCustomAnimation(wrongButtons, new PopAnimation(0.0f, AnimationSequence.Simultaneous, AnimationType.Out) { Clip = Sounds.Instance.PopOut })
					   .Join(button.DoDefaultMove(newPosition))
					   .AppendCallback(() => {
							PlaySoundButton(audioButton.gameObject);
					   })
					   .Append(ShowPositiveFeedback(button))
					   .OnComplete(CompleteRound);
			}
			else {
				// A wrong answer becomes clickable again after its negative feedback, so the
				// player can retry, and each miss is counted.
				button.ShowNegativeFeedback().OnComplete(() => {
					button.GetComponent<CMInteractable>().Interactable = true;
				});

				RegisterMistake();
			}
		}

		AudioSource Source => Scene.GetComponent<AudioSource>(true);

		void SoundButtonClicked(GameObject soundButton) {
			PlaySoundButton(soundButton);
		}

		void PlaySoundButton(GameObject soundButton) {
			AudioClip clip = soundButton.GetComponent<CMData>().GetData<AudioClip>(SOUND_AUDIO_CLIP_KEY);

            // Stopping before PlayOneShot keeps repeated clicks from layering the same clip.
            Source.Stop();
			Source.PlayOneShot(clip);
		}

		GameObject CreateImageButton(Sprite sprite, bool correct) {
			GameObject result = GamePieceFactory
				.Create(Scene, string.Format("answer_{0} - {1}", sprite, correct))
				.AddImage(ContentFlags.Round | ContentFlags.Big, 10)
				.SetSortingOrder(10)
				.FitChild(GamePieceFactory
						  .Create(Scene, "visual")
						  .AddImage(sprite, 20)
						  .Complete(), 0.8f)
				.AddShadow()
				.MakeButton(interactable => {
					interactable.OnPointerClick.AddListener(AnswerButtonClicked);
				})
				.Complete();

			// AnswerButtonClicked reads this flag, defaulting to false, to decide between the
			// correct and wrong paths.
			result.AddComponent<CMData>().SetData(BUTTON_CORRECT_KEY, correct);

			return result;
		}

		/// <summary>
		/// Holds one round parsed from a node with an audio child, giving the clip path, and an
		/// image-list child, giving one picture per child.
		/// </summary>
		class RoundData {
			public readonly string AudioAssetPath;

			public readonly List<PictureData> Pictures;

			public RoundData(XmlNode node) {
				// A missing audio element leaves the path null.
				AudioAssetPath = node["audio"]?.InnerText;

				XmlNodeList imageNodes = node["image-list"]?.ChildNodes;

				// Without an image-list element, Pictures stays null.
				if (imageNodes != null) {
					Pictures = new List<PictureData>(imageNodes.Count);

					foreach (XmlNode imageNode in imageNodes) {
						PictureData data = new PictureData {
							AssetPath = imageNode.InnerText
						};

						if (imageNode.Attributes != null) {
							XmlAttribute valueAttribute = imageNode.Attributes["value"];

							// The value attribute takes precedence: an integer above zero marks
							// the picture correct, so "1" gives true and "0" gives false.
							// Otherwise the correct attribute is parsed as a bool, and an image
							// with no attributes stays incorrect.
							if (valueAttribute != null) {
#pragma warning disable 0618
								data.Correct = int.Parse(valueAttribute.Value) > 0;
#pragma warning restore 0618
							}
							else {
								XmlAttribute correctAttribute = imageNode.Attributes["correct"];

								data.Correct = bool.Parse(correctAttribute.Value);
							}
						}

						Pictures.Add(data);
					}
				}
			}
		}

		/// <summary>
		/// No equality override is shown, so the selection HashSet compares pictures by reference
		/// and drops a picture drawn twice from the same list.
		/// </summary>
		class PictureData {
			public bool Correct;
			public string AssetPath;
		}
	}
}
