/*
 * Checks two corner rules against the app's own components: the theatre recorder's state machine
 * when saving is turned off, and how a narration page's XML places its words. The recorder test
 * builds a stage with TheatreStagePrefab and StageWithProp. It then drives the stage through
 * StartRecord, StopRecord, ClearStage and ResetState while frames are stepped. Finally it loads
 * the saved show into a second stage built the same way, whose player reads it from a bundle that
 * ServedCorner zips from the served product's theatre folder. The page test parses two inline XML
 * pages with PageData and compares positions, flags and fallbacks.
 */
using System;
using System.IO;
using System.Xml;
using JalvaNor.Penguin.Scenes.Corners.NarrationCorner;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Source.Managers;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The rules of some corner parts, run through the app's own components as a scene or prefab holds them.</summary>
    public class CornerRulesTests : AppTestBase
    {
        public CornerRulesTests()
        {
            // Each stepped frame advances 0.05 seconds, so the recorder's countdown and the short
            // recording below take a fixed number of frames.
            EngineHost.FixedDeltaTime = 0.05f;
        }

        [Fact]
        public void TheRecorderTakesCommandsOnlyInTurnAndAShowRecordedWithSavingOffIsKeptApartAsTemporary()
        {
            // Saving is switched off before the stage exists, so the show that comes back must be
            // marked temporary and must stay out of the saved list checked further down.
            SettingsManager.Instance.SetBooleanSetting("settings_settings_theatre_save", false);
            var (stage, prop) = StageWithProp();
            TheatreRecorder recorder = stage.Recorder;
            int countdowns = 0;
            TheatreSaveFile saved = null;
            recorder.OnPrepareRecording += () => countdowns++;
            // The saved file is captured from the event; RunUntil below waits for it, because
            // saving finishes some frames after StopRecord.
            recorder.OnRecordingSaved += file => saved = file;

            // Stop and reset on a recorder that never started must leave it Ready, as the
            // assertion after them expects.
            recorder.StopRecord();
            recorder.ResetState();
            Assert.Equal(TheatreRecorder.State.Ready, recorder.RecordingState);
            recorder.StartRecord();
            // The second StartRecord, the StopRecord and the ClearStage that follow all come
            // during preparation and are expected to change nothing: the state stays Prepared and
            // the countdown event has fired exactly once.
            recorder.StartRecord();
            recorder.StopRecord();
            recorder.ClearStage(true);
            Assert.Equal((TheatreRecorder.State.Prepared, 1), (recorder.RecordingState, countdowns));
            // The countdown runs on stepped frames; the prop must still exist afterwards, although
            // ClearStage(true) was called while preparing.
            RunUntil(() => recorder.RecordingState == TheatreRecorder.State.Recording);
            Assert.True(prop != null);
            // A reset while recording is refused, so the state must still read Recording.
            recorder.ResetState();
            Assert.Equal(TheatreRecorder.State.Recording, recorder.RecordingState);
            // Five frames of 0.05 seconds give a quarter second of recording before it stops.
            EngineHost.RunFrames(5);
            recorder.StopRecord();
            RunUntil(() => saved != null);
            // Once the save has arrived the recorder is Finished, and a new StartRecord must not
            // leave that state.
            recorder.StartRecord();
            Assert.Equal(TheatreRecorder.State.Finished, recorder.RecordingState);

            Assert.True(saved.Temp);
            // With saving off, the temporary show must not appear among the listed theatre save
            // files, while its recorded audio still reaches the player's AudioSource.
            Assert.Empty(TheatreSaveFiles.GetTheatreSaveFiles());
            Assert.NotNull(LoadedPlayer(saved).GetComponent<AudioSource>().clip);
            // Only from Finished does a reset return the recorder to Ready.
            recorder.ResetState();
            Assert.Equal(TheatreRecorder.State.Ready, recorder.RecordingState);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>The stage as the recording view leaves it: a background chosen and one prop dragged on.</summary>
        private static (TheatreStage, GameObject) StageWithProp()
        {
            TheatreStage stage = TheatreStagePrefab();
            // The background carries both its path and an 8 by 8 texture, as though one had
            // already been chosen and loaded.
            stage.BackgroundRenderer.Data = new TheatreBackground { BackgroundPath = "backgrounds/snow.png", Background = new Texture2D(8, 8) };
            var prop = new GameObject("ball");
            // Recordables is wired by TheatreStagePrefab to the stage's "objects" child, the same
            // transform the player uses for its playables.
            prop.transform.SetParent(stage.Recordables);
            prop.AddComponent<TheatreRecordable>().Data = new TheatreObject { ObjectPath = "objects/snowball.png" };
            return (stage, prop);
        }

        /// <summary>A fresh stage whose player has loaded the show, as the player view does, from the served theatre corner's bundle.</summary>
        private TheatreStage LoadedPlayer(TheatreSaveFile show)
        {
            // A separate stage, so the loaded show cannot mix with anything left on the recording
            // stage.
            TheatreStage player = TheatreStagePrefab();
            AssetBundle bundle = ServedCorner("theater");
            bool loaded = false;
            // Load is a coroutine running on the player's frames; the flag turns true only after
            // it, and RunUntil steps the engine until then.
            player.StartCoroutine(Then(player.Player.Load(bundle, show), () => loaded = true));
            RunUntil(() => loaded);
            return player;
        }

        [Fact]
        public void APageWordsArePlacedFromTheCentreOfTheirReferenceSizeWithTheirNarrationFlags()
        {
            var page = new XmlDocument();
            // Worked example with reference size 1000 by 500: x 250 gives 250/1000 - 0.5 = -0.25,
            // and y 125 gives 0.5 - 125/500 = 0.25, so y grows upwards from the centre. The XML
            // comment between the words must not count as a word, and the unreadable rotation
            // "tilted" must fall back to 0.
            page.LoadXml("<page><words narrate=\"1\" ref-width=\"1000\" ref-height=\"500\">" +
                "<word index=\"0\" narrate=\"1\" x=\"250\" y=\"125\" rotation=\"5\" color=\"#FF0000\" font-size=\"30\"><value>Pingo</value></word><!-- note -->" +
                "<word index=\"1\" narrate=\"0\" x=\"500\" y=\"250\" rotation=\"tilted\"><value>!</value></word></words></page>");
            var unsized = new XmlDocument();
            // This page has no ref-width and no colours, so the parser has to supply defaults.
            unsized.LoadXml("<page><words narrate=\"0\" ref-height=\"500\"><word x=\"500\" y=\"250\"><value>a</value></word></words></page>");

            var data = new PageData(page);
            var fallback = new PageData(unsized);

            Assert.True(data.Narrate);
            Assert.Equal(2, data.WordDatas.Count);
            WordData pingo = data.WordDatas[0], mark = data.WordDatas[1];
            // The first word sits a quarter of the width left of the centre and a quarter of the
            // height above it.
            Assert.Equal(new Vector2(-0.25f, 0.25f), pingo.RelativePosition);
            Assert.Equal((5f, 30f, Color.red, true, true), (pingo.Rotation, pingo.FontSize, pingo.Color, pingo.Narrate, pingo.IsLetterOrDigit));
            // The word at 500, 250 is exactly the centre of the 1000 by 500 reference, hence zero.
            Assert.Equal(Vector2.zero, mark.RelativePosition);
            // The missing colour becomes white, and "!" is not a letter or digit.
            Assert.Equal((0f, Color.white, false, false), (mark.Rotation, mark.Color, mark.Narrate, mark.IsLetterOrDigit));
            Assert.False(fallback.Narrate);
            // The missing width falls back to 1000 next to the given height of 500, and the word
            // at 500, 250 again lands on the centre.
            Assert.Equal(new Vector2(1000, 500), fallback.Size);
            Assert.Equal(Vector2.zero, fallback.WordDatas[0].RelativePosition);
        }

        /// <summary>The theatre stage prefab: recorder and player share the stage's Animation and its "objects", "audio" and "weather effects" children.</summary>
        private static TheatreStage TheatreStagePrefab()
        {
            var root = new GameObject("TheatreStage");
            // The root stays inactive while it is built, so the components' Awake runs only at
            // SetActive(true) below, after every reference has been wired.
            root.SetActive(false);
            // The "objects" and "audio" children are wired to both the recorder side and the
            // player side of the stage.
            Transform objects = Child(root, "objects"), audio = Child(root, "audio"), weather = Child(root, "weather effects");
            var background = Child(root, "background").gameObject.AddComponent<TheatreBackgroundView>();
            var camera = Child(root, "camera").gameObject.AddComponent<TheatreCamera>();
            camera.tag = "MainCamera";
            var countdown = Child(root, "countdown").gameObject.AddComponent<SpriteRenderer>();
            var stage = root.AddComponent<TheatreStage>();
            var recorder = root.AddComponent<TheatreRecorder>();
            var player = root.AddComponent<TheatrePlayer>();
            Wire(recorder, ("theatreStage", stage), ("anim", root.GetComponent<Animation>()), ("countdownCircleImage", countdown),
                ("countdownText", Child(root, "countdownText").gameObject.AddComponent<TextMeshPro>()),
                ("slateTop", Child(root, "slateTop")), ("slateBottom", Child(root, "slateBottom")));
            Wire(player, ("theatreStage", stage), ("anim", root.GetComponent<Animation>()), ("audioSource", root.AddComponent<AudioSource>()));
            Wire(stage, ("backgroundRenderer", background), ("recorder", recorder), ("recordables", objects), ("recordablesAudio", audio),
                ("player", player), ("playables", objects), ("playablesAudio", audio), ("theatreCamera", camera), ("weatherEffects", weather));
            root.SetActive(true);
            return stage;
        }

        private static Transform Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Passing false keeps the child's local position at the parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child.transform;
        }

        /// <summary>A corner's bundle of the served product pingo-snow-en-us: its folder on the content server, zipped (by the app's zip library) as the download holds it.</summary>
        private AssetBundle ServedCorner(string corner)
        {
            // A fresh name per call keeps bundles zipped during the same run from overwriting one
            // another.
            string bundle = Path.Combine(DataFolder, corner + "-" + Guid.NewGuid().ToString("N") + ".bundle");
            // The folder is the corner's content as served for the product; the assertion expects
            // compressDir to report 1 for a finished archive.
            Assert.Equal(1, lzip.compressDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "products", "pingo-snow-en-us", corner), 0, bundle));
            return AssetBundle.LoadFromFile(bundle);
        }
    }
}
