/*
 * Places a book's narrated words on its pages as pooled, clickable TextMeshPro labels, and
 * highlights each word while its narration audio plays. Load reads the timing files for a normal
 * and a slow reading speed (each possibly split into several audio parts) and the page XML, then
 * builds the word pool. LoadAudio must run after Load because it reads the narrations Load parses,
 * and SetWord needs both the pool from Load and at least one font from LoadFonts. Page-to-word
 * maps link timing entries to placed labels, and the nested AudioTrack converts between
 * milliseconds and samples and picks the clip for the current speed and part. SyncTextWithAudio
 * walks the open spread word by word, and StartAudioFromWord plays one clicked word.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
{
    [RequireComponent (typeof(BookView))]
    [RequireComponent (typeof(BookViewAudio))]
    public class BookViewText : BookViewComponent
    {
        /// <summary>
        /// Cached shader property ID for the main texture, used when a font material is given its
        /// atlas texture.
        /// </summary>
        private static readonly int MainTex = Shader.PropertyToID ("_MainTex");

        /// <summary>
        /// Maps page index to word index to placed label, and only SetWord fills it. Nothing in
        /// this class removes entries, so placing the same word index on a page twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, Dictionary<int, Word>> PageDictionary { get; } = new Dictionary<int, Dictionary<int, Word>> ();

        /// <summary>
        /// Holds one PageData per page node of pages.xml, in document order. Load replaces the list
        /// each time it runs.
        /// </summary>
        public List<PageData> PageList { get; private set; } = new List<PageData> ();

        [SerializeField]
        private BookViewAudio audioComponent;

        /// <summary>
        /// Fonts from the bundle, keyed by their index 'name' attribute. SetWord falls back to the
        /// first entry, so it needs at least one.
        /// </summary>
        private readonly Dictionary<string, TMP_FontAsset> bundleFonts = new Dictionary<string, TMP_FontAsset> ();

        /// <summary>
        /// Pool of pre-instantiated word labels. GetUnusedWord hands them out from the front and
        /// moves each one to the back, so the least recently handed-out label is reused next.
        /// </summary>
        private readonly List<ClickableWord> textDumpList = new List<ClickableWord> ();

        /// <summary>
        /// Owns the clips and the playback position. Its MultiPartIndex and narration type change
        /// as side effects of CurrentNarrativeDictionary and SetMultiPartIndexIfContainsKey.
        /// </summary>
        private AudioTrack audioTrack = new AudioTrack ();
        /// <summary>
        /// Handle of the single-word NarrateWordRoutine, kept so a new click can stop the previous
        /// one.
        /// </summary>
        private Coroutine audioRoutine;

        private Color highlightColor = Color.green;

        private NarrationData currNarrValue;

        /// <summary>
        /// Holds one timing dictionary (page to word to timing) per audio part. LoadNarration
        /// replaces these length-1 arrays to match each narration's parts.
        /// </summary>
        private Dictionary<int, Dictionary<int, NarrationData>>[] narrationPageDictionaryNormal = new Dictionary<int, Dictionary<int, NarrationData>>[1];
        private Dictionary<int, Dictionary<int, NarrationData>>[] narrationPageDictionarySlow = new Dictionary<int, Dictionary<int, NarrationData>>[1];
        /// <summary>
        /// The page the sync routine is on. It starts at leftPageIndex and advances past each
        /// finished or empty page.
        /// </summary>
        private int currentPageIndex;

        [SerializeField]
        private Shader materialShader;

        /// <summary>
        /// First page of the open spread. The sync routine flips once currentPageIndex reaches two
        /// past it.
        /// </summary>
        private int leftPageIndex;

        private Coroutine audioSyncRoutine;
        private Narration narrationNormal;
        private Narration narrationSlow;

        [SerializeField]
        private NarrationCornerView narrationView;

        /// <summary>
        /// Added to the reference page width in SetWord's font scaling. LoadFonts reads it from the
        /// font-list element, and it stays zero when the attribute is absent.
        /// </summary>
        private float fontSizeRatioFix;

        private Transform textDumpParent;

        [SerializeField]
        private GameObject TMProWordPrefab;

        /// <summary>
        /// Setting a value first clears the previous word's highlight, so assigning null removes
        /// any highlight.
        /// </summary>
        private NarrationData CurrentNarrative {
            get => currNarrValue;   
            set
            {
                RemoveCurrentNarrativeHighlight();
                currNarrValue = value;
            }
        }

        public bool InDIYWithHelpMode
        {
            get {
                return narrationView.CurrentReadMode == NarrationCornerView.ReadMode.DIYWithHelp;
            }
        }
        private bool InAutoNarrateMode
        {
            get {
                return narrationView.CurrentReadMode == NarrationCornerView.ReadMode.Narrate;
            }
        }

        /// <summary>
        /// When set, and the audio position already lies inside the page's timing span,
        /// SyncTextWithAudio keeps the audio playing until the page's last word ends before its
        /// word loop runs. By then the word timings are behind the audio, so the loop mostly just
        /// moves past them.
        /// </summary>
        public bool NarrationAudioExistsWithoutData { private get; set; }

        /// <summary>
        /// Stores the colour and immediately recolours the word being narrated, if it has a placed
        /// label, so the change shows without waiting for the next word.
        /// </summary>
        public Color HighlightColor
        {
            set
            {
                highlightColor = value;
                if (PageDictionary != null && CurrentNarrative != null && PageDictionary.ContainsKey (CurrentNarrative.Page) && PageDictionary[CurrentNarrative.Page].ContainsKey (CurrentNarrative.Word))
                    PageDictionary[CurrentNarrative.Page][CurrentNarrative.Word].Label.color = highlightColor;
            }
        }

        /// <summary>
        /// Gets the normal or slow narration based on user setting. If that list is empty the opposite one is returned.
        /// </summary>
        /// <value>The current narrative dictionary.</value>
        private Dictionary<int, Dictionary<int, NarrationData>> CurrentNarrativeDictionary
        {
            get {
                // Reading this property has side effects. It may switch the track's narration type
                // and audio part, and it rebinds CurrentNarrative to the entry with the same word
                // in the chosen dictionary, which also clears the highlight.
                if (InAutoNarrateMode) {
                    var useSlow = BookViewSettings.Narration.UseSlowNarration;

                    // Only a missing narration overrides the user setting; if both are missing,
                    // slow is chosen.
                    if (narrationNormal == null)
                        useSlow = true;
                    else if (narrationSlow == null)
                        useSlow = false;

                    // The type is set before the part is chosen because the MultiPartIndex setter
                    // loads the clip for the current type.
                    audioTrack.SetNarrationType (useSlow ? AudioTrack.NarrationType.Slow : AudioTrack.NarrationType.Normal);
                    SetMultiPartIndexIfContainsKey (useSlow ? narrationPageDictionarySlow : narrationPageDictionaryNormal, currentPageIndex, CurrentNarrative?.Word);

                    var dictionaryToReturn = useSlow
                        ? narrationPageDictionarySlow[audioTrack.MultiPartIndex]
                        : narrationPageDictionaryNormal[audioTrack.MultiPartIndex];
                    // Rebinding to the entry with the same word index keeps the reading position
                    // while taking that speed's timings, which matters when the speed setting has
                    // changed.
                    if (CurrentNarrative != null && dictionaryToReturn.ContainsKey(currentPageIndex) && dictionaryToReturn[currentPageIndex].ContainsKey(CurrentNarrative.Word))
                        CurrentNarrative = dictionaryToReturn[currentPageIndex][CurrentNarrative.Word];

                    return dictionaryToReturn;
                } else {
                    // Outside auto-narrate mode only the slow timings are used.
                    SetMultiPartIndexIfContainsKey (narrationPageDictionarySlow, currentPageIndex, CurrentNarrative?.Word);
                    return narrationPageDictionarySlow[audioTrack.MultiPartIndex];
                }
            }
        }

        public override void Initialize ()
        {
            base.Initialize ();
            // Toggles based on BookViewSettings.IsPaused. Pausing calls Pause, which stops every
            // coroutine on this component. Resuming restarts the sync routine only in auto-narrate
            // mode, so in other modes this handler starts nothing on resume.
            audioComponent.ButtonPausePlay.onClick.AddListener(() =>
            {
                var paused = !BookViewSettings.IsPaused;
                audioComponent.SetPauseButton(paused);
                
                if (paused) Pause();
                else if (InAutoNarrateMode) StartSyncRoutine();
            });
        }

        private void StartSyncRoutine ()
        {
            // Stopping first keeps a single sync routine alive; two would both advance
            // currentPageIndex.
            StopSyncRoutine ();
            audioSyncRoutine = StartCoroutine (SyncTextWithAudio ());
        }

        private void StopSyncRoutine ()
        {
            if (audioSyncRoutine != null)
                StopCoroutine (audioSyncRoutine);
        }

        protected override void OnBeginFlip ()
        {
        }

        protected override void OnTween (float progress)
        {
        }

        public override void OnFlipComplete ()
        {
            // Clearing this removes the last highlight on the old spread. It also makes a later
            // resume start from the page's first word, because SyncTextWithAudio falls back to
            // that word when CurrentNarrative is null.
            CurrentNarrative = null;

            StopSyncRoutine ();

            // The open spread is where narration goes on from, also when play is pressed after the flip.
            SetLeftPageAsCurrentPage ();

            var mode = narrationView.CurrentReadMode;
            // Narrate and DIYNoHelp get no sync routine here. In any other read mode the routine
            // starts right away and follows whatever audio position it reads, without starting
            // audio itself.
            if (mode == NarrationCornerView.ReadMode.Narrate || mode == NarrationCornerView.ReadMode.DIYNoHelp)
                return;

            StartSyncRoutine ();
        }

        public void SetLeftPageAsCurrentPage ()
        {
            leftPageIndex = currentPageIndex = GetLeftPageAccordingToBookView ();
        }

        private int GetLeftPageAccordingToBookView ()
        {
            // Example: CurrentPage 7 gives page 4, and CurrentPage 1 or 2 clamps to 0. The upper
            // bound is twice the length of the papers array.
            return Mathf.Clamp (bookViewComponent.CurrentPage - 3, 0, bookViewComponent.BookPro.papers.Length * 2);
        }

        protected override void OnCancelFlip ()
        {
        }

        private bool SetMultiPartIndexIfContainsKey (Dictionary<int, Dictionary<int, NarrationData>>[] dic, int page, int? word)
        {
            // If the current audio part has no timings for the page, this switches to the first
            // other part that does, and setting MultiPartIndex also reassigns the clip. If no part
            // has the page, the index stays. Example: part 0 covers pages 0 to 9 and part 1 covers
            // pages 10 to 19, so asking for page 12 while on part 0 selects part 1.
            if (!dic[audioTrack.MultiPartIndex].ContainsKey (page))
                for (var i = 0; i < dic.Length; i++)
                    if (i != audioTrack.MultiPartIndex && dic[i].ContainsKey (page))
                    {
                        audioTrack.MultiPartIndex = i;
                        break;
                    }

            // Returns true when no word was asked for, or when the chosen part has both the page
            // and that word. StartAudioFromWord treats false as a reason to skip playback.
            return !word.HasValue || (dic[audioTrack.MultiPartIndex].ContainsKey (page) && dic[audioTrack.MultiPartIndex][page].ContainsKey (word.Value));
        }

        private IEnumerator SyncTextWithAudio ()
        {
            // Short delay before the first check, after a flip or a resume.
            yield return new WaitForSeconds (0.5f);
            
            while (true)
            {
                // Both pages of the spread are done. Pause runs StopAllCoroutines, and the flip
                // coroutine is started after that call so it is not stopped with the others. This
                // routine still reaches the break, because stopping only takes effect at its next
                // yield.
                if (currentPageIndex >= leftPageIndex + 2)
                {
                    PauseAndFlipToNextPage ();
                    audioComponent.SetPauseButton (false);
                    break;
                }

                // if the current page has no words move on to the next page
                if (!PageHasNarrativeWords ())
                {
                    // No yield is needed here, because the spread check above ends the loop after
                    // at most two pages.
                    currentPageIndex++;
                    continue;
                }

                // This goes through the getter again, which may switch the speed, the audio part
                // and CurrentNarrative.
                var pageWords = CurrentNarrativeDictionary[currentPageIndex];
                
                if (NarrationAudioExistsWithoutData && pageWords.First().Value != null)
                {
                    var firstWord = pageWords.First().Value;
                    var lastWord = pageWords.Last().Value;
                    int currentMillis;
                    
                    // Example: the page's timings span 2000 to 9000 ms and the audio is at 4000
                    // ms. The loop makes sure the track plays, waits 5 s and rechecks, and it ends
                    // once the position passes 9000.
                    while ((currentMillis = audioTrack.GetCurrentMillis()) <= lastWord.End && currentMillis >= firstWord.Start)
                    {
                        var timeout = Mathf.Abs((lastWord.End - currentMillis) / 1000f);
                        if (!audioTrack.IsPlaying)
                            PlayAudioFromWordMillis (currentMillis);
                        yield return new WaitForSeconds (timeout);
                    }
                }

                // In auto-narrate mode, a stopped track restarts at the remembered word, or at the
                // page's first word after a flip cleared it. In other modes the routine only
                // follows audio started elsewhere.
                if (InAutoNarrateMode && !audioTrack.IsPlaying)
                    PlayAudioFromWordMillis(CurrentNarrative?.Start ?? pageWords.First().Value.Start);
                
                // Words are visited in the dictionary's enumeration order. Each word waits for its
                // start, stays highlighted until its end, and is then cleared. A word whose end
                // already lies behind the audio position is passed without a highlight.
                foreach (var word in pageWords)
                {
                    // The setter clears the previous word's highlight.
                    CurrentNarrative = word.Value;

                    int currentMillis;
                    while ((currentMillis = audioTrack.GetCurrentMillis ()) < CurrentNarrative.Start)
                    {
                        // Sleeps for the gap to the word's start. Example: with the audio at 1200
                        // ms and a word starting at 1500 ms, it waits 0.3 s and then reads the
                        // position again.
                        var timeout = Mathf.Abs ((currentMillis - CurrentNarrative.Start) / 1000f);
                        yield return new WaitForSeconds (timeout);
                    }

                    while (CurrentNarrative.Start <= (currentMillis = audioTrack.GetCurrentMillis ()) && CurrentNarrative.End >= currentMillis)
                    {
                        // Entries with a negative word index are waited for but never highlighted,
                        // here or in HighlightCurrentNarrative.
                        if (word.Value.Word < 0)
                            break;

                        if (PageDictionary.ContainsKey (currentPageIndex) && PageDictionary[currentPageIndex].ContainsKey (word.Value.Word))
                            PageDictionary[currentPageIndex][word.Value.Word].Label.color = highlightColor;

                        // Waits out the rest of the word. Example: for a word from 1500 to 1800 ms
                        // with the audio at 1550, it waits 0.25 s, then rereads the position and
                        // leaves once it passes 1800.
                        var timeout = Mathf.Abs((CurrentNarrative.End - currentMillis) / 1000f);
                        yield return new WaitForSeconds (timeout);
                    }

                    RemoveCurrentNarrativeHighlight ();
                }

                currentPageIndex++;
            }
        }

        private void PauseAndFlipToNextPage ()
        {
            Pause ();

            StartCoroutine (bookViewComponent.FlipRightPageDelayed (WAIT_TIME_BEFORE_AND_AFTER_PAGE_FLIP));
        }

        public void Pause ()
        {
            // StopAllCoroutines ends the sync routine, NarrateWordRoutine and every other
            // coroutine started on this component.
            audioTrack.Pause ();
            audioComponent.SetPauseButton (true);
            StopAllCoroutines ();
        }
        public void Stop ()
        {
            // Unlike Pause, this leaves coroutines running. It clears the highlight before
            // stopping the audio.
            RemoveCurrentNarrativeHighlight ();
            audioTrack.Stop ();
        }

        private bool PageHasNarrativeWords ()
        {
            // Reads CurrentNarrativeDictionary, so even this check can switch the speed and the
            // audio part.
            return CurrentNarrativeDictionary.ContainsKey (currentPageIndex);
        }

        public void StartAudioFromWord (int startWordPageIndex = 0, int startWordIndex = 0)
        {
            // Clicked words always play from the slow timings and clip. The type is set before the
            // part lookup so that a part change loads the slow clip.
            audioTrack.Stop ();
            audioTrack.SetNarrationType (AudioTrack.NarrationType.Slow);
            // Returns silently, with the track stopped, when no part has a timing for that page
            // and word.
            if (!SetMultiPartIndexIfContainsKey (narrationPageDictionarySlow, startWordPageIndex, startWordIndex))
                return;

            PlayAudioFromWordMillis (narrationPageDictionarySlow[audioTrack.MultiPartIndex][startWordPageIndex][startWordIndex].Start);
            StartNarrationRoutine (startWordPageIndex, startWordIndex);
        }

        private void PlayAudioFromWordMillis (int wordStart)
        {
            // The position is set before Play so playback starts at the word; the pause button is
            // then shown in its non-paused state.
            SetAudioPositionWithMillis (wordStart);
            audioTrack.Play ();
            audioComponent.SetPauseButton (false);
        }

        private void SetAudioPositionWithMillis (int wordStart)
        {
            audioTrack.SetTime (wordStart);
        }

        private void StartNarrationRoutine (int startWordPageIndex = 0, int startWordIndex = 0)
        {
            // Only one single-word routine runs at a time; a click during another word's playback
            // replaces it.
            if (audioRoutine != null)
                StopCoroutine (audioRoutine);
            audioRoutine = StartCoroutine(NarrateWordRoutine (startWordPageIndex, startWordIndex));
        }

        private IEnumerator NarrateWordRoutine (int pageIndex = 0, int wordIndex = 0)
        {
            // The label lookup below expects SetWord to have placed this word on the timing
            // entry's page; an absent key makes the indexer throw.
            CurrentNarrative = narrationPageDictionarySlow[audioTrack.MultiPartIndex][pageIndex][wordIndex];
            PageDictionary[CurrentNarrative.Page][wordIndex].Label.color = highlightColor;

            // Checks once per frame. At the word's end the track pauses and the routine ends,
            // leaving the word highlighted until the current narrative changes. If the audio stops
            // some other way, the loop simply ends.
            while (audioTrack.IsPlaying)
            {
                if (audioTrack.GetCurrentMillis () >= narrationPageDictionarySlow[audioTrack.MultiPartIndex][pageIndex][wordIndex].End)
                {
                    audioTrack.Pause ();
                    yield break;
                }

                yield return null;
            }
        }

        private void RemoveCurrentNarrativeHighlight ()
        {
            HighlightCurrentNarrative (false);
        }

        public void UpdateCurrentNarrativeHighlight ()
        {
            HighlightCurrentNarrative (true);
        }

        private void HighlightCurrentNarrative (bool highlight)
        {
            // Does nothing when there is no current word, when its word index is negative, or when
            // the word has no placed label.
            if (CurrentNarrative == null || CurrentNarrative.Word < 0 || !PageDictionary.ContainsKey (CurrentNarrative.Page) || !PageDictionary[CurrentNarrative.Page].ContainsKey (CurrentNarrative.Word))
                return;

            var word = PageDictionary[CurrentNarrative.Page][CurrentNarrative.Word];
            if (word != null)
                word.Label.color = highlight ? highlightColor : word.WordData.Color;
        }

        public override IEnumerator Load (AssetBundle assetBundle, XmlDocument indexDoc)
        {
            // Timings are loaded first, and LoadAudio later reads the narrations set here.
            yield return LoadNarration (assetBundle, indexDoc);

            // The index document names the pages.xml asset inside the bundle; a missing node gives
            // a null name.
            var pagesXmlReq = assetBundle.LoadAssetAsync<TextAsset> (indexDoc.SelectSingleNode ("//pages")?.InnerText);
            yield return pagesXmlReq;

            var pagesXml = pagesXmlReq.asset as TextAsset;
            if (pagesXml == null)
            {
                bookViewComponent.CatchError ("Failed to load pages.xml.");
                yield break;
            }

            var pagesDoc = new XmlDocument ();
            pagesDoc.LoadXml (pagesXml.text);
            var pagesNodeList = pagesDoc.SelectNodes ("//page");
            if (pagesNodeList == null)
            {
                bookViewComponent.CatchError ("Failed to select page nodes from pages.xml.");
                yield break;
            }

            var mostWords = 0;
            PageList = new List<PageData>();
            for (var i = 0; i < pagesNodeList.Count; i++)
            {
                var source = pagesNodeList[i]["source"]?.InnerText;
                // Each page node's source child names a separate XML asset, and these are loaded
                // one at a time.
                pagesXmlReq = assetBundle.LoadAssetAsync<TextAsset>(source);
                yield return pagesXmlReq;
                var textAsset = pagesXmlReq.asset as TextAsset;
                var pageXml = new XmlDocument();
                // A missing page asset leaves an empty document, and its PageData is still added,
                // so list indices match node order.
                if (textAsset != null)
                    pageXml.LoadXml(textAsset.text);

                var pageData = new PageData(pageXml);
                PageList.Add(pageData);

                // Tracks the largest word count on any page, which sizes the pool.
                if (mostWords <= pageData.WordDatas.Count)
                    mostWords = pageData.WordDatas.Count;
            }

            CreateTextDump (mostWords);
        }

        private void CreateTextDump (int max)
        {
            // A new pool holder, parented under the book, is created on each call.
            textDumpParent = new GameObject ("TEXT DUMP").transform;
            textDumpParent.SetParent (bookViewComponent.BookPro.transform);
            // Creates six labels per word of the busiest page. Example: if the busiest page has 40
            // words, the pool gets 240 labels, all created inactive and bound back to this
            // component.
            for (var i = 0; i < max * 6; i++)
            {
                var word = Instantiate (TMProWordPrefab, textDumpParent).GetComponentInChildren<ClickableWord> ();
                word.TextComponent = this;
                textDumpList.Add (word);
                word.RectTransform.gameObject.SetActive (false);
            }
        }

        private IEnumerator LoadNarration (AssetBundle assetBundle, XmlDocument indexDoc)
        {
            // Each narration node is either normal (Speed 0) or slow (any other speed). With
            // several nodes of one kind, the last one parsed is kept.
            var narrationNode = indexDoc.SelectNodes ("//narration");

            if (narrationNode != null)
            {
                for (var i = 0; i < narrationNode.Count; i++)
                {
                    var narration = Narration.ParseFromXmlNode (narrationNode[i]);
                    if (narration.Speed == 0)
                        narrationNormal = narration;
                    else
                        narrationSlow = narration;
                }
            }

            // if no multiple audio files, load only 1 page dictionary, else load all
            if (narrationNormal != null)
            {
                // The array is sized by the audio part count but filled from the subtitle part
                // list, so there must be no more subtitle parts than audio parts. Slot i holds the
                // timings for audio part i.
                narrationPageDictionaryNormal = new Dictionary<int, Dictionary<int, NarrationData>>[narrationNormal.AudioPartsList.Count];

                if (narrationNormal.UseMultiPart)
                    for (var i = 0; i < narrationNormal.SubtitlePartsList.Count; i++)
                    {
                        var textReq = assetBundle.LoadAssetAsync<TextAsset> (narrationNormal.SubtitlePartsList[i]);
                        yield return textReq;
                        // A missing subtitle asset passes null text to GetNarratives.
                        narrationPageDictionaryNormal[i] = GetNarratives (textReq.asset as TextAsset != null ? (textReq.asset as TextAsset).text : null);
                    }
                else
                {
                    var textReq = assetBundle.LoadAssetAsync<TextAsset> (narrationNormal.SubtitlePath);
                    yield return textReq;
                    // Single-file narration always gets a one-slot array, whatever the audio part
                    // count.
                    narrationPageDictionaryNormal = new Dictionary<int, Dictionary<int, NarrationData>>[1];
                    narrationPageDictionaryNormal[0] = GetNarratives (textReq.asset as TextAsset != null ? (textReq.asset as TextAsset).text : null);
                }
            }

            // same as before
            if (narrationSlow != null)
            {
                narrationPageDictionarySlow = new Dictionary<int, Dictionary<int, NarrationData>>[narrationSlow.AudioPartsList.Count];
                if (narrationSlow.UseMultiPart)
                    for (var i = 0; i < narrationSlow.SubtitlePartsList.Count; i++)
                    {
                        var textReq = assetBundle.LoadAssetAsync<TextAsset> (narrationSlow.SubtitlePartsList[i]);
                        yield return textReq;
                        narrationPageDictionarySlow[i] = GetNarratives (textReq.asset as TextAsset != null ? (textReq.asset as TextAsset).text : null);
                    }
                else
                {
                    var textReq = assetBundle.LoadAssetAsync<TextAsset> (narrationSlow.SubtitlePath);
                    yield return textReq;
                    narrationPageDictionarySlow = new Dictionary<int, Dictionary<int, NarrationData>>[1];
                    narrationPageDictionarySlow[0] = GetNarratives (textReq.asset as TextAsset != null ? (textReq.asset as TextAsset).text : null);
                }
            }
        }

        /// <summary>
        /// Must run after Load, which sets narrationNormal and narrationSlow. With neither set, no
        /// clip is loaded.
        /// </summary>
        public IEnumerator LoadAudio (AssetBundle assetBundle)
        {
            // Load audioClips
            if (narrationNormal != null)
            {

                // if there are multiple audio files, load them all
                if (narrationNormal.UseMultiPart)
                {
                    // The track becomes multi-part if either speed uses parts, and nothing here
                    // sets it back to single-file.
                    audioTrack.SetTrackType (AudioTrack.TrackType.MultiPart);
                    yield return audioTrack.LoadMultiTrack (AudioTrack.NarrationType.Normal, assetBundle, narrationNormal.AudioPartsList, CatchLoadError);
                }
                else // else, load only 1 file
                    yield return audioTrack.Load (AudioTrack.NarrationType.Normal, assetBundle, narrationNormal.AudioPath, CatchLoadError);
            }

            // same as before
            if (narrationSlow != null)
            {
                if (narrationSlow.UseMultiPart)
                {
                    audioTrack.SetTrackType (AudioTrack.TrackType.MultiPart);
                    yield return audioTrack.LoadMultiTrack(AudioTrack.NarrationType.Slow,
                        assetBundle,
                        narrationSlow.AudioPartsList,
                        CatchLoadError);
                }
                else
                    yield return audioTrack.Load(AudioTrack.NarrationType.Slow, assetBundle, narrationSlow.AudioPath, CatchLoadError);
            }
            // The source is attached after loading but before SetNarrationType, which reads the
            // source's clip for single-file tracks.
            audioTrack.AudioSource = audioComponent.Source;

            // set narration type
            audioTrack.SetNarrationType(narrationNormal != null ? AudioTrack.NarrationType.Normal : AudioTrack.NarrationType.Slow);

            // set audio playing clip
            audioComponent.Source.clip = audioTrack.GetAudioClip();
        }

        public IEnumerator LoadFonts (AssetBundle assetBundle, XmlDocument indexDoc)
        {
            // Without a font-list element no fonts are loaded, and SetWord's First call on the
            // empty font map then throws.
            var fontListAttributes = indexDoc.SelectSingleNode ("//font-list")?.Attributes;
            if (fontListAttributes == null)
                yield break;

            var ratioFix = 0f;
            var ratioFixAttribute = fontListAttributes["fontsize-ratio-fix"];
            if (ratioFixAttribute != null)
                ParseUtil.ParseFloat (ratioFixAttribute.Value, 0f, out ratioFix);
            fontSizeRatioFix = ratioFix;

            var fonts = indexDoc.SelectNodes ("//font");
            if (fonts != null)
                for (var i = 0; i < fonts.Count; i++)
                {
                    // Each font element's text is the asset name in the bundle, and its name
                    // attribute is the family key that SetWord looks up.
                    var unityFontReq = assetBundle.LoadAssetAsync<TMP_FontAsset> (fonts[i].InnerText);
                    yield return unityFontReq;

                    if (unityFontReq == null)
                        bookViewComponent.CatchError ("Failed to load unity font asset: " + fonts[i].InnerText);
                    else if (fonts[i].Attributes != null)
                    {
                        var fontAsset = unityFontReq.asset as TMP_FontAsset;

                        if (fontAsset == null)
                        {
                            Debug.LogError ("Failed to load font asset '" + fonts[i].InnerText + "'");
                            continue;
                        }

                        /*
                         * So for some reason the font imported does not have a material,
                         * so a new material had to be created and the font asset's 
                         * material was set the that new material.
                         *
                         * Also, because the font assets are stored in an asset bundle, setting the material in for example the
                         * Unity 2018.3.5f1 editor does not set the material on the
                         * actual font asset. It sets the material only on the assigned asset. We therefore
                         * needed to set the material in code.
                         */
                        if (fontAsset.material.mainTexture == null)
                        {
                            var shader = Shader.Find ("TextMeshPro/Distance Field");
                            fontAsset.material.shader = shader;
                            fontAsset.material.SetTexture (MainTex, fontAsset.atlasTexture);
                        }

                        // Afterwards both atlas and atlasTexture refer to the same texture, and
                        // SetWord reads atlas.
                        if (fontAsset.atlas == null)
                            fontAsset.atlas = fontAsset.atlasTexture;

                        // Dictionary.Add throws if two fonts share a name.
                        bundleFonts.Add (fonts[i].Attributes["name"].Value, fontAsset);
                    }
                }
        }

        public bool BothNarrationModesExists => narrationNormal != null && narrationSlow != null;

        public void SetWord (RectTransform parent, Vector2 refPageSize, WordData wordData, int pageIndex)
        {
            // Words not marked for narration get no label and no PageDictionary entry.
            if (!wordData.Narrate) return;

            var clickableWord = GetUnusedWord (parent);
            clickableWord.RectTransform.SetParent (parent, false);

            clickableWord.RectTransform.pivot = new Vector2 (0, 1);
            // Position is relative to the page rect, with a top-left pivot. Example: an 800 by
            // 1000 page and a relative position of (0.25, 0.1) give an anchored position of (200,
            // 100).
            clickableWord.RectTransform.anchoredPosition = Vector2.Scale (parent.rect.size, wordData.RelativePosition);
            clickableWord.RectTransform.localEulerAngles = Vector3.forward * wordData.Rotation;
            clickableWord.RectTransform.localScale = Vector3.one;
            clickableWord.Label.text = wordData.Text;
            clickableWord.Label.color = wordData.Color;
            clickableWord.Label.alignment = TextAlignmentOptions.TopLeft;

            // Scales the stored font size by the actual page width over the reference width plus
            // the LoadFonts offset. Example: a page width of 800, a reference width of 1600 and a
            // zero offset give ratio 0.5, so size 40 becomes 20.
            var ratio = parent.rect.width / (refPageSize.x + fontSizeRatioFix);
            clickableWord.Label.fontSize = wordData.FontSize * ratio;
            // The label is sized to its unwrapped preferred size before wrapping is turned off, so
            // each word stays on one line at its measured width.
            clickableWord.Label.rectTransform.sizeDelta = clickableWord.Label.GetPreferredValues (float.PositiveInfinity, float.PositiveInfinity);
            clickableWord.Label.enableWordWrapping = false;

            LayoutRebuilder.ForceRebuildLayoutImmediate (clickableWord.Label.rectTransform);

            // Only letter or digit words are clickable, and only when DIYWithHelp is the mode at
            // placement time; a later mode change does not update this here.
            clickableWord.ClickZone.raycastTarget = wordData.Narrate && wordData.IsLetterOrDigit && InDIYWithHelpMode;

            // Defaults to the first loaded font, and throws if LoadFonts loaded none.
            var fontToApply = bundleFonts.First ().Value;

            if (bundleFonts.ContainsKey (wordData.FontFamily))
                fontToApply = bundleFonts[wordData.FontFamily];
            else
                Debug.LogWarning ("bundleFonts did not contain " + wordData.FontFamily + ", is the font not included in the index font list?");

            if (fontToApply != null)
            {
                // The font asset's material gets this component's shader and the atlas texture
                // each time a word uses that font.
                fontToApply.material.shader = materialShader;
                fontToApply.material.SetTexture (MainTex, fontToApply.atlas);
                clickableWord.Label.font = fontToApply;
            }

            clickableWord.RectTransform.gameObject.SetActive (true);

            // Only letter or digit words carry their page and word index; other words keep the -1
            // set by GetUnusedWord.
            if (wordData.IsLetterOrDigit)
            {
                clickableWord.PageListIndex = pageIndex;
                clickableWord.WordIndex = wordData.Index;
            }

            if (!PageDictionary.ContainsKey (pageIndex))
                PageDictionary[pageIndex] = new Dictionary<int, Word> ();

            // Throws if this page already has a label for the same word index.
            PageDictionary[pageIndex].Add (wordData.Index, new Word (wordData, clickableWord));
        }

        private ClickableWord GetUnusedWord (Transform currentPage)
        {
            // Takes the front-most pooled word whose RectTransform is not the given transform.
            // This throws if the pool is empty or no word qualifies, so Load must have built the
            // pool first.
            var availableWord = textDumpList.First (word => word.RectTransform != currentPage);
            MoveClickableWordToBackOfList (availableWord);

            availableWord.PageListIndex = -1;
            availableWord.WordIndex = -1;

            return availableWord;
        }

        public void MoveClickableWordToBackOfList (ClickableWord clickableWord)
        {
            textDumpList.Remove (clickableWord);
            // Inserting at Count appends, so this moves the word to the end of the list.
            textDumpList.Insert (textDumpList.Count, clickableWord);
        }

        public void ForAllText(Action<ClickableWord> action)
        {
            // Includes inactive pooled labels, not only placed ones.
            foreach (var clickableWord in textDumpList)
            {
                action.Invoke (clickableWord);
            }
        }

        /// <summary>
        /// Pairs a word's layout data with the pooled label that shows it; Label is reached through
        /// the ClickableWord.
        /// </summary>
        public class Word
        {
            public readonly ClickableWord ClickableWord;
            public readonly WordData WordData;

            public TextMeshProUGUI Label => ClickableWord.Label;

            public Word (WordData wordData, ClickableWord clickableWord)
            {
                ClickableWord = clickableWord;
                WordData = wordData;
            }
        }

        /// <summary>
        /// Wraps the AudioSource and holds one clip per speed for single-file narration, or one
        /// list of part clips per speed for multi-part narration. AudioSource must be assigned
        /// before the timing, position and clip-selecting members are used; only Play, Pause and
        /// Stop check it for null.
        /// </summary>
        private class AudioTrack
        {
            public enum NarrationType { Normal, Slow }
            public enum TrackType { Audio, MultiPart }

            public AudioSource AudioSource;

            private int multiPartIndex;
            private NarrationType narrationType;
            private TrackType trackType;

            private List<AudioClip> MultiPartAudioClipsNormal { get; set; } = new List<AudioClip>();
            private List<AudioClip> MultiPartAudioClipsSlow { get; set; } = new List<AudioClip>();
            private AudioClip AudioClipNormal { get; set; }
            private AudioClip AudioClipSlow { get; set; }

            public int MultiPartIndex
            {
                get { return multiPartIndex; }
                // Changing the part also swaps the source's clip to that part's clip for the
                // current narration type.
                set
                {
                    multiPartIndex = value;
                    AudioSource.clip = GetAudioClip ();
                }
            }

            public AudioClip GetAudioClip (NarrationType? type = null)
            {
                switch (trackType)
                {
                    // Single-file tracks fall back to the other speed's clip when the requested
                    // one was not loaded.
                    case TrackType.Audio:
                        switch (type ?? narrationType)
                        {
                            case NarrationType.Normal:
                                return AudioClipNormal != null ? AudioClipNormal : AudioClipSlow;
                            case NarrationType.Slow:
                                return AudioClipSlow != null ? AudioClipSlow : AudioClipNormal;
                            default:
                                throw new ArgumentOutOfRangeException ();
                        }
                    // Multi-part tracks index the part list directly, so an index past the loaded
                    // parts throws.
                    case TrackType.MultiPart:
                        switch (type ?? narrationType)
                        {
                            case NarrationType.Normal:
                                return MultiPartAudioClipsNormal[MultiPartIndex];
                            case NarrationType.Slow:
                                return MultiPartAudioClipsSlow[MultiPartIndex];
                            default:
                                throw new ArgumentOutOfRangeException ();
                        }
                    default:
                        throw new ArgumentOutOfRangeException ();
                }
            }

            public bool IsPlaying => AudioSource.isPlaying;

            public void SetNarrationType (NarrationType type)
            {
                narrationType = type;
                var isNormal = narrationType == NarrationType.Normal;

                // Multi-part tracks only record the type here; their clip changes when
                // MultiPartIndex is set.
                if (trackType != TrackType.Audio)
                    return;

                if (isNormal)
                {
                    if (AudioSource.clip == AudioClipNormal)
                        return;
                }
                else
                {
                    if (AudioSource.clip == AudioClipSlow)
                        return;
                }

                // Example: if normal is requested but only a slow clip was loaded, the slow clip
                // is assigned.
                if (isNormal)
                    AudioSource.clip = AudioClipNormal != null ? AudioClipNormal : AudioClipSlow;
                else
                    AudioSource.clip = AudioClipSlow != null ? AudioClipSlow : AudioClipNormal;
            }

            public void SetTrackType (TrackType type)
            {
                trackType = type;
            }

            public int GetCurrentMillis ()
            {
                // Converts the sample position to whole milliseconds, rounding down. Example:
                // 66150 samples at 44100 Hz give 1500 ms.
                return (int) Math.Floor (AudioSource.timeSamples * (1 / (float) AudioSource.clip.frequency) * 1000);
            }

            public void Pause ()
            {
                if (AudioSource != null)
                    AudioSource.Pause ();
            }

            public void Stop ()
            {
                if (AudioSource != null)
                    AudioSource.Stop ();
            }

            public void Play ()
            {
                if (AudioSource != null)
                    AudioSource.Play ();
            }

            public void SetTime (int ms)
            {
                // The inverse of GetCurrentMillis, rounded to the nearest sample. Example: 1500 ms
                // at 44100 Hz gives sample 66150.
                AudioSource.timeSamples = (int) Math.Round (ms * (AudioSource.clip.frequency / 1000f));
            }

            /// <summary>
            /// Loads the audio clip at the specified path from the AssetBundle.
            /// </summary>
            /// <remarks>
            /// The specified delegate's caller requires execution
            /// on the main thread.
            /// </remarks>
            /// <param name="type">Narration type.</param>
            /// <param name="bundle">Bundle.</param>
            /// <param name="path">Path.</param>
            /// <param name="error">Error.</param>
            public IEnumerator Load (NarrationType type, AssetBundle bundle, string path, Action<string> error)
            {
                var request = bundle.LoadAssetAsync<AudioClip> (path);
                yield return request;

                // A failed load is reported through the callback and leaves the stored clips
                // unchanged.
                if (request.asset == null)
                {
                    error.Invoke ("Failed to load audio '" + path + "'. (Bundle contains audio: " + bundle.Contains (path));
                    yield break;
                }

                try
                {
                    // A clip is stored only while the track type is single-file.
                    if (trackType == TrackType.Audio)
                        switch (type)
                        {
                            case NarrationType.Normal:
                                AudioClipNormal = request.asset as AudioClip;
                                break;
                            case NarrationType.Slow:
                                AudioClipSlow = request.asset as AudioClip;
                                break;
                        }
                }
                catch (Exception e)
                {
                    Debug.LogWarning (e);
                    throw;
                }
            }

            public IEnumerator LoadMultiTrack (NarrationType type, AssetBundle bundle, List<string> paths, Action<string> error)
            {
                foreach (var path in paths)
                {
                    var request = bundle.LoadAssetAsync<AudioClip> (path);
                    yield return request;

                    if (request.asset == null)
                    {
                        error.Invoke ("Failed to load audio '" + path + "'. (Bundle contains audio: " + bundle.Contains (path));
                        // Loading stops at the first failed part, so later parts are not added and
                        // the list can be shorter than the path list.
                        break;
                    }

                    try
                    {
                        switch (type)
                        {
                            case NarrationType.Normal:
                                // Parts are appended in path order, so each list index equals its
                                // part index.
                                MultiPartAudioClipsNormal.Add (request.asset as AudioClip);
                                break;
                            case NarrationType.Slow:
                                MultiPartAudioClipsSlow.Add (request.asset as AudioClip);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException ("type", type, null);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning (e);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// One timing entry, holding the start and end in milliseconds, the page and the word
        /// index. Word is writable because GetNarratives renumbers duplicates.
        /// </summary>
        private class NarrationData
        {
            public readonly int End;
            public readonly int Page;
            public readonly int Start;

            public int Word;

            public NarrationData (XmlElement narrationElement)
            {
                Start = GetMillis (narrationElement["start"].InnerText);
                End = GetMillis (narrationElement["end"].InnerText);
                // Page and word must be integer text. int.Parse throws otherwise, and a missing
                // child element also makes this line throw.
                Page = int.Parse (narrationElement["page"].InnerText);
                Word = int.Parse (narrationElement["word"].InnerText);
            }

            private int GetMillis (string time)
            {
                DateTime parsed;
                if (!DateTime.TryParse(time, out parsed))
                    PLog.Error("Parsing millis failed: " + time);
                // Takes the time of day from the parsed text. Example: '00:00:01.500' gives 1500.
                // On a failed parse the error is logged and the default DateTime gives 0.
                return (int) parsed.TimeOfDay.TotalMilliseconds;
            }
        }

        private void CatchLoadError(string log)
        {
            bookViewComponent.CatchError(log);
        }

        /// <summary>
        /// Builds a page-to-word-to-timing map from a narration-list document. Every child of the
        /// root must be an element, because the loop casts each one.
        /// </summary>
        private static Dictionary<int, Dictionary<int, NarrationData>> GetNarratives(string xml)
        {
            var narratives = new XmlDocument();
            narratives.LoadXml(xml);
            var narratedWordsNode = narratives["narration-list"]?.ChildNodes;
            if (narratedWordsNode == null)
                throw new NullReferenceException("No narratives available");

            var result = new Dictionary<int, Dictionary<int, NarrationData>>(narratedWordsNode.Count);

            foreach (XmlElement node in narratedWordsNode)
            {
                var data = new NarrationData(node);

                // Add all pages that has narration in this book
                if (!result.ContainsKey(data.Page))
                    result.Add(data.Page, new Dictionary<int, NarrationData>());

                // Make sure the narration data contains unique word indices, since these are used for highlighting the Label later on
                if (result[data.Page].ContainsKey(data.Word))
                {
                    // Example: a page already holds words 0, 1 and 2, with 2 added last, and gets
                    // another entry for word 1. That entry is stored as word 3, and it moves
                    // further up if 3 is taken.
                    var nextWordIndex = result[data.Page].Values.Last().Word + 1;
                    while (result[data.Page].ContainsKey(nextWordIndex))
                        nextWordIndex++;

                    data.Word = nextWordIndex;
                    result[data.Page].Add(nextWordIndex, data);
                }
                else
                    result[data.Page].Add(data.Word, data);
            }
            return result;
        }
    }
}
