using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The corners' jobs, each run through the app's own components as a scene or prefab holds them.</summary>
    public class CornerJobTests : AppTestBase
    {
        public CornerJobTests()
        {
            EngineHost.FixedDeltaTime = 0.05f;
        }

        public override void Dispose()
        {
            EngineHost.FixedDeltaTime = 0;
            base.Dispose();
        }

        [Fact]
        public void ATheatreRecordingIsSavedAndPlaysBackAfterANewStart()
        {
            TheatreStage stage = TheatreStagePrefab();
            stage.BackgroundRenderer.Data = new TheatreBackground { BackgroundPath = "backgrounds/forest.png", Background = new Texture2D(8, 8) };
            var prop = new GameObject("ball");
            prop.transform.SetParent(stage.Recordables);
            prop.AddComponent<TheatreRecordable>().Data = new TheatreObject { ObjectPath = "props/ball.png" };
            TheatreSaveFile saved = null;
            stage.Recorder.OnRecordingSaved += file => saved = file;

            stage.Recorder.StartRecord();
            RunUntil(() => stage.Recorder.RecordingState == TheatreRecorder.State.Recording);
            for (int frame = 0; frame <= 20; frame++)
            {
                prop.transform.position = new Vector3(frame * 0.1f, 1f, 0f);
                EngineHost.Step();
            }
            stage.Recorder.StopRecord();
            RunUntil(() => saved != null);

            Assert.Equal(TheatreRecorder.State.Finished, stage.Recorder.RecordingState);
            Restart();
            EngineHost.FixedDeltaTime = 0.05f;
            TheatreSaveFile listed = Assert.Single(TheatreSaveFiles.GetTheatreSaveFiles());
            Assert.Equal(saved.SaveId, listed.SaveId);
            Assert.False(listed.Temp);
            Assert.True(File.Exists(Path.Combine(TheatreSaveFiles.TheatreDirectory, listed.ThumbnailPath)));

            TheatreStage player = TheatreStagePrefab();
            AssetBundle bundle = Bundle(("backgrounds/forest.png", new Texture2D(8, 8).EncodeToPNG()), ("props/ball.png", new Texture2D(4, 4).EncodeToPNG()));
            bool loaded = false;
            player.StartCoroutine(Then(player.Player.Load(bundle, listed), () => loaded = true));
            RunUntil(() => loaded);
            bool ended = false;
            player.Player.OnLoopPointReached += () => ended = true;
            player.Player.PrepareRecord();
            player.Player.PlayRecord();

            Transform ball = player.Playables.Find("ball");
            Assert.NotNull(ball);
            EngineHost.RunFrames(10);
            Assert.InRange(ball.localPosition.x, 0.95f, 1.05f);
            Assert.Equal(1f, ball.localPosition.y, 3);
            Assert.NotNull(player.GetComponent<AudioSource>().clip);
            RunUntil(() => ended);
            Assert.InRange(ball.localPosition.x, 1.95f, 2.05f);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>The theatre stage prefab: recorder and player share the stage's Animation and its "objects", "audio" and "weather effects" children.</summary>
        private static TheatreStage TheatreStagePrefab()
        {
            var root = new GameObject("TheatreStage");
            root.SetActive(false);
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
            child.transform.SetParent(parent.transform, false);
            return child.transform;
        }

        /// <summary>Sets serialized fields as the scene or prefab holds them.</summary>
        private static void Wire(object component, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields)
            {
                FieldInfo info = null;
                for (Type type = component.GetType(); info == null && type != null; type = type.BaseType)
                    info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                Assert.True(info != null, field);
                info.SetValue(component, value);
            }
        }

        /// <summary>An asset bundle holding the given files, as a downloaded product bundle (zipped by the app's zip library).</summary>
        private AssetBundle Bundle(params (string path, byte[] data)[] files)
        {
            string folder = Path.Combine(DataFolder, "bundle-source", Guid.NewGuid().ToString("N"));
            foreach (var (name, data) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                File.WriteAllBytes(Path.Combine(folder, name), data);
            }
            Assert.Equal(1, lzip.compressDir(folder, 0, folder + ".bundle"));
            return AssetBundle.LoadFromFile(folder + ".bundle");
        }

        private static IEnumerator Then(IEnumerator routine, Action done)
        {
            yield return routine;
            done();
        }
    }
}
