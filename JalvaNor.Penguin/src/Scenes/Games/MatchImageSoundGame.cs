/*
 * Runs a sound-to-image matching game. A tile at the top shows the first character of a randomly
 * chosen sound, and a grid below holds image buttons, some whose id matches that sound and the
 * rest not. Setup builds the two zones, StartAssignmentRoutine parses the sound and word lists,
 * and StartRoundRoutine loads assets, builds the tiles and animates them in. A click on a matching
 * image marks it completed, and after enough matches the round ends; a wrong click shows a cross
 * and registers a mistake. Per-button state is kept in CMData under the three key constants.
 */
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
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games {
  public sealed class MatchImageSoundGame : BaseGame {
    /// <summary>
    /// CMData keys. SOUND_ID_KEY holds an answer's id, which is compared with roundSound.Id.
    /// SOUND_AUDIO_CLIP_KEY holds the clip a tile plays. COMPLETED_KEY marks matched buttons so
    /// that hints and re-enabling skip them.
    /// </summary>
    private const string SOUND_ID_KEY = "matchimagesound.sound.id";
    private const string SOUND_AUDIO_CLIP_KEY = "matchimagesound.audioclip.id";
    private const string COMPLETED_KEY = "matchimagesound.completed";

    /// <summary>
    /// correctImageCount is both the number of matching images per round and the number of correct
    /// clicks that ends the round. totalImageCount is the number of image buttons in all.
    /// </summary>
    private int correctImageCount;
    private int totalImageCount;

    private CMGroup soundGroup;
    private CMZone soundZone;

    private CMGroup buttonGroup;
    private CMZone buttonZone;

    private List<MatchImageSoundAsset> soundList;
    private List<MatchImageSoundAsset> wordList;
    private MatchImageSoundAsset roundSound;
    /// <summary>
    /// Counts correct clicks in the current round. It is reset at the start of each round and
    /// compared with correctImageCount.
    /// </summary>
    private int roundCorrectCount;

    public MatchImageSoundGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml) { }

    protected override void ReadSettings(XmlElement settingsNode) {
      // Missing attributes fall back to one correct image out of three.
      correctImageCount = XmlUtil.GetIntAttribute(settingsNode, "correct-image-count", 1);
      totalImageCount = XmlUtil.GetIntAttribute(settingsNode, "total-image-count", 3);
    }

    public override void ShowHint() {
      base.ShowHint();
      StartCoroutine(ShowHintRoutine());
    }

    private IEnumerator ShowHintRoutine() {
      StartHintPlaying();
      // Chooses at random among buttons that match the round sound and are not yet completed, then
      // plays that button's clip. The routine waits the clip length plus 0.3 s before ending the
      // hint. If no button is returned, the hint stops at once.
      GameObject buttonObject = buttonGroup.Items.FindAll(o => !o.GetComponent<CMData>().GetData(COMPLETED_KEY, false) && o.GetComponent<CMData>().GetData<string>(SOUND_ID_KEY).Equals(roundSound.Id)).GetRandom();
      if (buttonObject != null) {
        AudioSource audio = PlaySoundButton(buttonObject);
        yield return new WaitForSeconds(audio.clip.length + 0.3f);
      }
      StopHintPlaying(true);
    }

    public override IEnumerator Setup() {
      GameObject soundObject = GetGameObject("sound");
      soundGroup = soundObject.AddComponent<CMGroup>();
      // The sound tile takes the top 30% of the height and the image grid the bottom 60%, both
      // with a 5% side margin.
      soundZone = soundObject.AddZone().SetFullWidth(0.05f).SetRelativeHeight(VerticalAnchor.Top, 0.3f, 0.025f);
      soundZone.LayoutBehaviour = new CMGridLayout {Columns = 1, Rows = 1, Rescale = true, MaxRelativeSize = 0.3f};

      GameObject buttonObject = GetGameObject("images");
      buttonGroup = buttonObject.AddComponent<CMGroup>();
      buttonGroup.SortBehaviour = new CMRandomSort();
      buttonZone = buttonObject.AddZone().SetFullWidth(0.05f).SetRelativeHeight(VerticalAnchor.Bottom, 0.6f, 0.05f);

      // Rows are a third of the image count, rounded down, so the default of 3 gives one row of
      // three and 6 gives 2 rows of 3. Fewer than 3 images still get a single row.
      int rows = Mathf.Max(1, totalImageCount / 3);
      // Integer division fills the rows, so 4 images give 1 row of 4 columns and 6 give 2 rows of
      // 3.
      int columns = totalImageCount / rows;
      buttonZone.LayoutBehaviour = new CMGridLayout {Columns = columns, Rows = rows, Rescale = true, MaxRelativeSize = 0.25f, RelativeSpacing = 0.05f};
      yield break;
    }

    protected override IEnumerator StartAssignmentRoutine() {
      XmlNode assignment = GetRandomAssignment();
      XmlNodeList soundNodes = assignment["sound-list"].ChildNodes;
      if (soundNodes == null) {
        throw new System.NullReferenceException("No images available");
      }

      soundList = new List<MatchImageSoundAsset>(soundNodes.Count);
      // Each child of sound-list is cast to XmlElement and becomes one asset; the foreach cast
      // means the children must all be elements.
      foreach (XmlElement soundNode in soundNodes) {
        soundList.Add(new MatchImageSoundAsset(soundNode));
      }

      XmlNodeList wordNodes = assignment["word-list"].ChildNodes;
      if (wordNodes == null) {
        throw new System.NullReferenceException("No words available");
      }

      wordList = new List<MatchImageSoundAsset>(wordNodes.Count);
      foreach (XmlElement wordNode in wordNodes) {
        wordList.Add(new MatchImageSoundAsset(wordNode));
      }

      // Only the word list is checked against totalImageCount, because every image button is drawn
      // from wordList.
      if (wordNodes.Count < totalImageCount) {
        throw new System.ArgumentException("Game needs more images than are provided");
      }

      yield break;
    }

    protected override IEnumerator StartRoundRoutine() {
      roundCorrectCount = 0;
      // Random.Range with ints excludes the upper bound, so any index of soundList can be picked.
      roundSound = soundList[Random.Range(0, soundList.Count)];

      AssetRequest<AudioClip> assetRequest = Bundle.LoadAsset<AudioClip>(roundSound.AudioAssetPath);
      yield return assetRequest;

      // The tile shows only the first character of the sound's id, together with its loaded clip.
      GameObject soundImage = CreateImage(roundSound.Id[0], assetRequest.Asset);
      soundGroup.Add(soundImage);

      int correctCounter = 0;
      int wrongCounter = 0;
      // Shuffling varies which words are used each round. The loop keeps the first
      // correctImageCount words matching the round sound and the first totalImageCount minus
      // correctImageCount that don't. With the defaults that is one match and two others. If
      // wordList runs short of either kind, fewer buttons are made.
      wordList.Shuffle();
      foreach (MatchImageSoundAsset asset in wordList) {
        if (asset.Id.Equals(roundSound.Id) && correctCounter < correctImageCount) {
          AssetRequest<Sprite> spriteRequest = Bundle.LoadAsset<Sprite>(asset.ImageAssetPath);
          assetRequest = Bundle.LoadAsset<AudioClip>(asset.AudioAssetPath);
          yield return spriteRequest;
          yield return assetRequest;
          buttonGroup.Add(CreateAnswerImage(spriteRequest.Asset, assetRequest.Asset, asset.Id));
          correctCounter++;
        }
        else if (!asset.Id.Equals(roundSound.Id) && wrongCounter < totalImageCount - correctImageCount) {
          AssetRequest<Sprite> spriteRequest = Bundle.LoadAsset<Sprite>(asset.ImageAssetPath);
          assetRequest = Bundle.LoadAsset<AudioClip>(asset.AudioAssetPath);
          yield return spriteRequest;
          yield return assetRequest;
          buttonGroup.Add(CreateAnswerImage(spriteRequest.Asset, assetRequest.Asset, asset.Id));
          wrongCounter++;
        }
      }

      // CMRandomSort, set in Setup, mixes the order so matching images don't always come first.
      // Layout then runs before anything is animated.
      buttonGroup.Sort();
      soundZone.Layout();
      buttonZone.Layout();

      // The sound tile pops in, its clip plays, the sequence waits the clip's length, and then the
      // buttons pop in. Hints are enabled only after all of this completes.
      Sequence sequence = DOTween.Sequence();
      sequence.AppendCustomAnimation(soundGroup, new PopAnimation {Clip = Sounds.Instance.PopIn});
      sequence.AppendCallback(() => { PlaySoundButton(soundGroup.Items[0]); });
      sequence.AppendInterval(soundGroup.Items[0].GetComponent<CMData>().GetData<AudioClip>(SOUND_AUDIO_CLIP_KEY).length);
      sequence.AppendCustomAnimation(buttonGroup, new PopAnimation {Clip = Sounds.Instance.PopIn});

      yield return sequence.WaitForCompletion();
      EnableHint();
    }

    protected override IEnumerator CompleteRoundRoutine() {
      // Buttons pop out together and the sound tile pops out after them. Both groups are then
      // destroyed and cleared so the next round starts empty.
      Sequence sequence = DOTween.Sequence().AppendCustomAnimation(buttonGroup, new PopAnimation(0f, Helpers.Animation.AnimationSequence.Simultaneous, Helpers.Animation.AnimationType.Out) {Clip = Sounds.Instance.PopOut});
      yield return sequence.AppendCustomAnimation(soundGroup, new PopAnimation(0f, Helpers.Animation.AnimationSequence.Sequential, Helpers.Animation.AnimationType.Out) {Clip = Sounds.Instance.PopOut}).WaitForCompletion();
      soundGroup.DestroyAndClear();
      buttonGroup.DestroyAndClear();
    }

    private void ImageButtonClicked(GameObject button) {
      // A match is judged by comparing the stored id with roundSound.Id. On a match every button
      // is disabled and the hint turned off while feedback plays.
      if (button.GetComponent<CMData>().GetData(SOUND_ID_KEY).Equals(roundSound.Id)) {
        foreach (GameObject go in buttonGroup) {
          go.GetComponentsInChildren<CMInteractable>().ForEach(interactable => interactable.Interactable = false);
        }

        DisableHint();
        button.GetComponent<CMData>().SetData(COMPLETED_KEY, true);

        Sequence sequence = DOTween.Sequence();
        // The scale is captured before rising so that StopRise can restore it.
        Vector3 startScale = button.transform.localScale;
        sequence.Append(button.StartRise());
        sequence.AppendCallback(() => {
          AudioManager.Instance.PlayAudio(Sounds.Instance.GameFeedbackPositive);
          AnimationHelper.EmitParticles(Scene, button);
        });
        // The round sound plays when the sequence is built rather than in a callback. The interval
        // waits its length plus 0.3 s before the clicked button's own clip plays.
        AudioSource clip = PlaySoundButton(soundGroup.Items[0]);
        sequence.AppendInterval(clip.clip.length + 0.3f);
        sequence.AppendCallback(() => { PlaySoundButton(button); });
        SpriteRenderer visual = button.transform.Find("visual").GetComponent<SpriteRenderer>();
        // The fade, the check mark pop-in and the scale restore are joined, so they run at the
        // same time.
        sequence.Append(visual.DOFade(0.5f, 0.3f));
        sequence.Join(Scene.AddCheckToParent(button).PopIn());
        sequence.Join(button.StopRise(startScale));
        // Once enough correct clicks have been made, the buttons stay disabled and CompleteRound
        // runs after the animation. Otherwise only buttons not yet completed are re-enabled and
        // hints return.
        if (++roundCorrectCount >= correctImageCount) {
          foreach (GameObject go in buttonGroup) {
            go.GetComponentsInChildren<CMInteractable>().ForEach(interactable => interactable.Interactable = false);
          }

          sequence.OnComplete(CompleteRound);
        }
        else {
          sequence.OnComplete(() => {
            foreach (GameObject go in buttonGroup) {
              if (!go.GetComponent<CMData>().GetData(COMPLETED_KEY, false)) {
                go.GetComponentsInChildren<CMInteractable>().ForEach(interactable => interactable.Interactable = true);
              }
            }

            EnableHint();
          });
        }

        sequence.Play();
      }
      else {
        // The cross is captured through the callback from AddCrossToParent. It is popped out after
        // the shake and pop-in, and destroyed when the sequence completes.
        GameObject cross = null;
        Sequence sequence = DOTween.Sequence();
        sequence.Join(button.ShowNegativeFeedback());
        sequence.Join(Scene.AddCrossToParent(button, o => cross = o).PopIn());
        sequence.Append(cross.PopOut());
        sequence.OnComplete(() => {
          button.GetComponentsInChildren<CMInteractable>().ForEach(intractable => intractable.Interactable = true);
          if (cross != null) {
            Destroy(cross);
          }
        });
        // The wrong button is disabled until its feedback finishes, when the OnComplete handler
        // enables it again.
        button.GetComponentsInChildren<CMInteractable>().ForEach(interactable => interactable.Interactable = false);

        RegisterMistake();
      }
    }

    private void SoundButtonClicked(GameObject soundButton) {
      PlaySoundButton(soundButton);
    }

    /// <summary>
    /// Returns the AudioSource so that callers can time their waits by its clip length.
    /// </summary>
    private AudioSource PlaySoundButton(GameObject soundButton) {
      AudioClip audioClip = soundButton.GetComponent<CMData>().GetData<AudioClip>(SOUND_AUDIO_CLIP_KEY);
      return AudioManager.Instance.PlayAudio(audioClip);
    }

    /// <summary>
    /// Builds an answer button with a round background, its picture fitted to 80%, and a nested
    /// audio button that replays the clip. Clicking the button itself goes to ImageButtonClicked,
    /// and its root CMData holds the id and the clip.
    /// </summary>
    private GameObject CreateAnswerImage(Sprite sprite, AudioClip audioClip, string id) {
      GameObject gameObject = Scene.Create("answer_" + id)
      .AddImage(ContentFlags.Round | ContentFlags.Big, 10)
      .SetSortingOrder(10)
      .FitChild(Scene.Create("visual").AddImage(sprite, 20).Complete(), 0.8f)
      .AddShadow()
      .AddAudioButton(audioClip, o => {
        o.GetComponent<CMInteractable>(true).OnPointerClick.AddListener(SoundButtonClicked);
        o.AddComponent<CMData>().SetData(SOUND_AUDIO_CLIP_KEY, audioClip);
      })
      .AddCollider()
      .Complete();
      gameObject.AddComponent<CMInteractable>().OnPointerClick.AddListener(ImageButtonClicked);
      CMData data = gameObject.AddComponent<CMData>();
      data.SetData(SOUND_ID_KEY, id);
      data.SetData(SOUND_AUDIO_CLIP_KEY, audioClip);
      return gameObject;
    }

    /// <summary>
    /// Builds the sound tile as a letter in a random letter color. Both the tile and its nested
    /// audio button send clicks to SoundButtonClicked, and each keeps the clip in its own CMData.
    /// </summary>
    private GameObject CreateImage(char sound, AudioClip audioClip) {
      GameObject gameObject = Scene.Create("sound")
      .AddImage(ContentFlags.Round | ContentFlags.Big, 10)
      .SetSortingOrder(10)
      .FitChild(GamePieceHelper.CreateLetterVisual(Scene, "sound", sound, (Color) Scene.Assets.LetterColors.GetRandom(), 20, GamePieceHelper.Font.BoldLabel), 0.8f)
      .AddShadow()
      .MakeButton(interactable => interactable.OnPointerClick.AddListener(SoundButtonClicked), false)
      .AddAudioButton(audioClip, o => {
        o.GetComponent<CMInteractable>(true).OnPointerClick.AddListener(SoundButtonClicked);
        o.AddComponent<CMData>().SetData(SOUND_AUDIO_CLIP_KEY, audioClip);
      }).Complete();
      gameObject.AddComponent<CMData>().SetData(SOUND_AUDIO_CLIP_KEY, audioClip);
      return gameObject;
    }

    /// <summary>
    /// Id comes from the "id" attribute, otherwise from "sound", otherwise it is null. The asset
    /// paths are the text of the "audio" and "image" child elements, or null when those are absent.
    /// </summary>
    private readonly struct MatchImageSoundAsset {
      public string Id { get; }
      public string AudioAssetPath { get; }
      public string ImageAssetPath { get; }

      public MatchImageSoundAsset(XmlElement node) {
        if (node.HasAttribute("id")) {
          Id = node.GetAttribute("id");
        }
        else if (node.HasAttribute("sound")) {
          Id = node.GetAttribute("sound");
        }
        else {
          Id = null;
        }

        AudioAssetPath = node.SelectSingleNode("audio")?.InnerText;
        ImageAssetPath = node.SelectSingleNode("image")?.InnerText;
      }
    }
  }
}
