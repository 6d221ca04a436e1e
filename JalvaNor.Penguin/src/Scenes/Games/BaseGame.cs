using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using System.Xml;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games {
    public abstract class BaseGame {
        // Scene where this game is playing
        private readonly GameScene scene;

        // Content bundle for this game
        private readonly ContentBundle bundle;

        // XML document containing the settings for this game
        private readonly XmlDocument gameXml;

        // Game view scene
        private readonly GameView view;

        // Game settings
        public string GameType { get; private set; }
        public int Difficulty { get; private set; }
        public Version GameVersion { get; private set; }

        // Round info
        public int RoundCount { get { return roundCount; } }
        public int CurrentRound { get { return currentRound; } }

        // Assignment info
        public int CurrentAssignment { get; protected set; }

        // Rounds
        private readonly int roundCount;
        private int currentRound;
        private ManagedRandom assignmentRandom;

        /* Game scene which uses this game */
        protected GameScene Scene { get { return scene; } }

        /* Content bundle which contains the assets for the game */
        protected ContentBundle Bundle { get { return bundle; } }

        /* Xml document which contains the settings for the game */
        protected XmlDocument GameXml { get { return gameXml; } }

        /* Game view object */
        protected GameView GameView { get { return view; } }

        /* Event handler for when gameplay failed */
        public Action<string> OnGameFailed;

        // Mistake management
        private bool completeRoundOnlyOnce;
        private int roundMistakes;
        private int assignmentMistakes;

        // Analytics
        private Stopwatch roundTimer = new Stopwatch();
        private Stopwatch assignmentTimer = new Stopwatch();

        /* Constructor */
        protected BaseGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) {
            // Fields are assigned before the settings block because the protected accessors used
            // there read them.
            this.scene = scene;
            this.bundle = bundle;
            this.gameXml = gameXml;
            this.view = view;

            // Read settings
            if (GameXml.DocumentElement != null) {
                XmlElement settingsElement = GameXml.DocumentElement["settings"];
                // A missing settings element or "rounds" attribute means a single round. A
                // non-numeric value makes int.Parse throw, which aborts construction.
                roundCount = settingsElement != null && settingsElement.HasAttribute("rounds") ? int.Parse(settingsElement.GetAttribute("rounds")) : 1;
                // "UNKNOWN" marks a missing game type in analytics.
                GameType = GameXml.DocumentElement.GetAttributeValue("type", "UNKNOWN");
                // -1 marks a missing difficulty in every analytics event.
                Difficulty = GameXml.DocumentElement.GetAttributeValue("difficulty", -1);
                // Version.Parse needs at least major and minor parts, so "0.0" is the default. A
                // malformed attribute throws here.
                GameVersion = Version.Parse(gameXml.DocumentElement.GetAttributeValue("version", "0.0"));
                
                // Set assignment values
                SetupAssignments();

                // Run implementation
                ReadSettings(settingsElement);
            }

            // Analytics
            AnalyticsSessionStart();

            // Init round progress
            ResetRoundProgress();
        }

        /* Clean up game in case of removal */
        public void Cleanup() {
            // Only the end event is sent here. Coroutines running on the scene are not stopped.
            AnalyticsSessionEnd();
        }

        /* Show an assignment */
        public void StartAssignment() {
            // StartCoroutine runs the routine up to its first yield before returning. The
            // assignment timer and start event therefore follow the subclass's synchronous setup.
            StartCoroutine(StartRoutine());

            // Analytics
            assignmentTimer.Restart();
            AnalyticsAssignmentStart();
        }

        private IEnumerator StartRoutine() {
            // Start assignment
            yield return StartCoroutine(StartAssignmentRoutine());

            // Start round
            StartCoroutine(StartRoundRoutine());

            // Analytics
            roundTimer.Restart();
            AnalyticsRoundStart();
        }

        /* Complete a round */
        protected void CompleteRound() {
            // This bypasses the once-per-round guard, so calling it twice in one round advances
            // two rounds.
            StartCoroutine(CompleteRoundRoutine(0));
        }

        /* Complete a round with an optional delay */
        protected void CompleteRoundDelayed(float delay = 2) {
            // Only once per round
            if (completeRoundOnlyOnce) {
                return;
            }
            // The guard stays set until the implementation routine has finished. Calls made during
            // the delay or the completion animation are ignored.
            completeRoundOnlyOnce = true;

            // The default two-second delay leaves time for feedback on the last move before the
            // round closes.
            StartCoroutine(CompleteRoundRoutine(delay));
        }

        /* Report that gameplay failed */
        protected void GameFailed(string message) {
            OnGameFailed?.Invoke(message);
        }

        /* Routine for completing a round */
        private IEnumerator CompleteRoundRoutine(float delay) {
            // The hint is hidden first, so it cannot be tapped while the round is closing.
            DisableHint();

            // Delay
            if (delay > 0) {
                // A zero or negative delay skips the wait, so the completion proceeds in the same
                // frame.
                yield return new WaitForSeconds(delay);
            }

            // Display round progress
            view.SetProgress(currentRound + 1, roundCount, true);

            // Run implementation
            yield return CompleteRoundRoutine();

            completeRoundOnlyOnce = false;

            // Analytics
            roundTimer.Stop();
            // This is reported before the increment below, so "round" is the index of the round
            // just finished.
            AnalyticsRoundEnd();

            // Handle game flow
            if (++currentRound >= roundCount) {
                // Complete loop of assignments
                // Analytics
                assignmentTimer.Stop();
                // At this point currentRound already equals the round count, so the reported
                // "round" is one past the last index.
                AnalyticsAssignmentEnd();

                // Hide progress
                view.SetProgressActive(false);

                // Show feedback star particle system
                yield return view.ShowFeedbackRoutine();

                // Setup round progress
                ResetRoundProgress();

                // Start a new assignment
                CurrentAssignment++;
                // This restarts the cycle from inside a coroutine. Each assignment is a new
                // coroutine, not a deeper call stack.
                StartAssignment();
            } else {
                // Another round for the same assignment
                StartCoroutine(StartRoundRoutine());

                // Analytics
                roundTimer.Restart();
                AnalyticsRoundStart();
            }
        }

        /* Show hint */
        public virtual void ShowHint() {
            // Analytics
            AnalyticsHint();
        }

        /* Setup round progress for a new minigame or assignment */
        private void ResetRoundProgress() {
            // This runs before the first round and after each finished assignment, so round
            // indices restart at 0 per assignment.
            currentRound = 0;
            // The progress bar is hidden entirely for single-round games.
            view.SetProgressActive(roundCount > 1);
            view.SetProgress(0, roundCount, false);
        }

        /* Method for registering a mistake */
        protected void RegisterMistake() {
            // Mistakes to keep track of
            roundMistakes++;
            // Both counters grow together. One feeds the round events, the other the
            // assignment-end event.
            assignmentMistakes++;
        }


        /* Enable hint object and wait for player interaction */
        protected void EnableHint() {
            view.SetHintVisibility(true);
            // The hint is shown but not animating, waiting for the player to tap it.
            view.SetHintActive(false);
        }

        /* Disable the hint object, use after completing a game quiz */
        protected void DisableHint() {
            view.SetHintVisibility(false);
            view.SetHintActive(false);
        }

        /* Set the hint button and animation active */
        protected void StartHintPlaying() {
            // Input is blocked while the hint plays, so the player cannot restart it
            // mid-animation.
            view.SetHintInteraction(false);
            view.SetHintActive(true);
        }

        /* Deactivate the hint object and wait for player input again */
        protected void StopHintPlaying(bool keepHintVisible = true) {
            view.SetHintInteraction(true);
            view.SetHintActive(false);

            // By default the hint stays visible and tappable again after playing.
            if (!keepHintVisible) {
                view.SetHintVisibility(false);
            }
        }

        /* Handle game flow */

        /* Read game settings supplied by the implementing game class */
        protected abstract void ReadSettings(XmlElement settingsNode);

        /* Setup all editor supplied values */
        public abstract IEnumerator Setup();

        /* Will be called once when starting an assignment */
        protected abstract IEnumerator StartAssignmentRoutine();

        /* Will be called once on each round start */
        protected abstract IEnumerator StartRoundRoutine();

        /* Called on round completion, after the round progress display has been updated */
        protected abstract IEnumerator CompleteRoundRoutine();

        /* Helper functions */

        /* Replace the progress view with a custom version */
        protected T SetCustomProgress<T>(T customProgressPrefab) where T : MonoBehaviour {
            // The built-in progress is hidden before the custom one is created under the view.
            view.SetProgressActive(false);
            return Scene.GetInstance(customProgressPrefab, view.transform);
        }

        /* Display positive feedback for the player after interacting with a game object */
        protected Tween ShowPositiveFeedback(GameObject target) {
            return AnimationHelper.ShowPositiveFeedback(Scene, target);
        }

        /* Get reference to a game object for use in code */
        protected GameObject GetGameObject(string name) {
            return GamePieceHelper.GetGameObject(scene, name);
        }

        /* Run a coroutine on the scene object */
        protected Coroutine StartCoroutine(IEnumerator routine) {
            return scene.StartCoroutine(routine);
        }

        /* Stop a coroutine running on the scene object */
        protected void StopCoroutine(Coroutine routine) {
            scene.StopCoroutine(routine);
        }

        /* Lambda to call a function any time later */
        protected void CallLater(Action action, float delay) {
            StartCoroutine(CallLaterRoutine(action, delay));
        }

        /// <summary>
        /// The delay uses scaled time through WaitForSeconds, so it stretches or stops with
        /// Time.timeScale.
        /// </summary>
        private static IEnumerator CallLaterRoutine(Action action, float delay) {
            yield return new WaitForSeconds(delay);
            // A null action is skipped after the delay instead of throwing.
            action?.Invoke();
        }

        /* Cleanup game object */
        protected static void Destroy(UnityEngine.Object obj) {
            UnityEngine.Object.Destroy(obj);
        }

        private void SetupAssignments() {
            XmlElement assignmentListNode = GameXml.DocumentElement?["assignment-list"];
            if (assignmentListNode == null || !assignmentListNode.HasChildNodes) {
                // This fires both when the list is absent and when it has no child nodes. If the
                // document element itself is null, the settings block above is skipped and this
                // never runs.
                throw new NullReferenceException("No assignments present");
            }

            // The pool size is the raw child node count, so comment nodes inside the list are
            // counted as assignments too.
            assignmentRandom = new ManagedRandom(assignmentListNode.ChildNodes.Count);
        }

        protected XmlNode GetRandomAssignment() {
            XmlElement assignmentListNode = GameXml.DocumentElement?["assignment-list"];
            if (assignmentListNode == null || !assignmentListNode.HasChildNodes) {
                throw new NullReferenceException("No assignments present");
            }

            XmlNodeList random = assignmentListNode.ChildNodes;
            var index = assignmentRandom.GetRandom();
            
            PLog.Info($"Loading assignment with index {index}");

            // The index comes from the pool sized in SetupAssignments. The list must not change
            // between the two calls, or the index may fall outside it.
            return random[index];
        }

        
        // Analytics events

        private void AnalyticsSessionStart() {
            var eventName = "game_session_start";

            var eventData = new Dictionary<string, object> {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "game_type", GameType },
                { "difficulty", Difficulty }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }

        private void AnalyticsSessionEnd() {
            var eventName = "game_session_end";

            var eventData = new Dictionary<string, object> {
                { "value", ++PenguinAnalytics.GameSessions }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }

        private void AnalyticsAssignmentStart() {
            var eventName = "game_assignment_start";
            
            var eventData = new Dictionary<string, object> {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "game_type", GameType },
                { "difficulty", Difficulty },
                { "assignment", CurrentAssignment }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }

        private void AnalyticsAssignmentEnd() {
            var eventName = "game_assignment_end";

            var eventData = new Dictionary<string, object> {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "game_type", GameType },
                { "difficulty", Difficulty },
                { "round", currentRound },
                { "assignment", CurrentAssignment },
                { "time_in_seconds", assignmentTimer.ElapsedMilliseconds / 1000 },
                { "mistakes", assignmentMistakes }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }

        private void AnalyticsRoundStart() {
            var eventName = "game_round_start";
            
            var eventData = new Dictionary<string, object> {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "game_type", GameType },
                { "difficulty", Difficulty },
                { "assignment", CurrentAssignment },
                { "round", currentRound }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }

        private void AnalyticsRoundEnd() {
            var eventName = "game_round_end";
            
            var eventData = new Dictionary<string, object> {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "game_type", GameType },
                { "difficulty", Difficulty },
                { "round", currentRound },
                { "assignment", CurrentAssignment },
                { "time_in_seconds", roundTimer.ElapsedMilliseconds / 1000 },
                { "mistakes", roundMistakes }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }

        private void AnalyticsHint() {
            var eventName = "game_show_hint";
            
            var eventData = new Dictionary<string, object> {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "game_type", GameType },
                { "difficulty", Difficulty },
                { "assignment", CurrentAssignment },
                { "round", currentRound },
                { "mistakes", roundMistakes }
            };
            
            PenguinAnalytics.Custom(eventName, eventData);
        }
    }
}
