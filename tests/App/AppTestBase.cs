using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Program.Tests.App
{
    /// <summary>The engine and the app's singletons are process-wide: every app test runs in this one collection.</summary>
    [CollectionDefinition("Engine")]
    public class EngineCollection { }

    /// <summary>
    /// Gives each test a fresh data folder and a freshly started app: the engine is reset there and the app's
    /// singletons (static fields holding an instance of their own class) are dropped, as on a new start.
    /// </summary>
    [Collection("Engine")]
    public abstract class AppTestBase : IDisposable
    {
        protected readonly string DataFolder;

        protected AppTestBase()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Restart();
        }

        /// <summary>A new start of the app on the same data folder.</summary>
        protected void Restart()
        {
            EngineHost.Reset(DataFolder);
            foreach (Type type in typeof(JalvaNor.Penguin.Source.Managers.SettingsManager).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                             .Where(f => f.FieldType == type && !f.IsLiteral && !f.IsInitOnly))
                {
                    field.SetValue(null, null);
                }
            }
            // A new process starts with AudioManager's shutting-down flag clear; destroying the manager, as Reset does, sets it.
            typeof(JalvaNor.Penguin.Source.Managers.AudioManager).GetField("sShuttingDown", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            // A new process starts the init chain with its flags as they are declared.
            foreach (FieldInfo flag in typeof(JalvaNor.Penguin.App.AppInitChain).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (!flag.IsLiteral && !flag.IsInitOnly) flag.SetValue(null, flag.FieldType.IsValueType ? Activator.CreateInstance(flag.FieldType) : null);
            typeof(JalvaNor.Penguin.App.AppInitChain).TypeInitializer?.Invoke(null, null);
        }

        /// <summary>Sets serialized fields as the scene or prefab holds them.</summary>
        protected static void Wire(object component, params (string field, object value)[] fields)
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

        /// <summary>The code drawn by ZXing's writer, as camera pixels (rows bottom-up, as Texture2D.GetPixels32).</summary>
        protected static Color32[] RenderQr(string text, int width, int height)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new QrCodeEncodingOptions { Width = width, Height = height, Margin = 2 } };
            var image = writer.Write(text);
            var pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = (y * image.Width + x) * 4; // BGRA, rows top-down
                    pixels[(image.Height - 1 - y) * image.Width + x] = new Color32(image.Pixels[i + 2], image.Pixels[i + 1], image.Pixels[i], image.Pixels[i + 3]);
                }
            return pixels;
        }

        /// <summary>Runs the routine, then the given action.</summary>
        protected static IEnumerator Then(IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>A tap on the object, as the event system sends it to the object under the pointer.</summary>
        protected static void Tap(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { worldPosition = target.transform.position } };
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
        }

        protected static void RunUntil(Func<bool> condition, float seconds = 10)
        {
            Assert.True(EngineHost.RunUntil(condition, seconds), "timed out");
        }

        public virtual void Dispose()
        {
            EngineHost.FixedDeltaTime = 0; // the next test's frames run in real time unless it says otherwise
            EngineHost.Reset(Path.Combine(Path.GetTempPath(), "program-tests", "idle"));
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
