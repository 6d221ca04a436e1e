using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.Splash;
using JalvaNor.Penguin.Scenes.Startup.Base;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Scenes.General.Loading;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Util;
using JalvaNor.Platypus.Localisation;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AppHost
{
    /// <summary>
    /// Plays the engine's part for the app: registers its two scenes (the splash, and the base scene whose
    /// BaseSceneScript starts the app), points the app at a content server, loads scene 0 and runs frames
    /// until the init chain completes. Scenes and art are not written: each scene's few objects are built
    /// here (the base scene: the view controller with its view containers, BaseSceneScript and the XXXApp
    /// object), and a view's prefab is a GameObject with the view's component and its Canvas.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: AppHost <services host, e.g. 127.0.0.1:8080> [data folder] [seconds]");
                return 2;
            }
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "apphost-data");
            float seconds = args.Length > 2 ? float.Parse(args[2]) : 120f;
            View opened = Run(args[0], dataFolder, seconds);
            Console.WriteLine(opened != null ? "Init chain complete; opened view: " + opened.GetType().Name : "Init chain did not complete");
            return opened != null ? 0 : 1;
        }

        /// <summary>Starts the app against the services host; returns the view on top when the init chain completed, else null.</summary>
        public static View Run(string servicesHost, string dataFolder, float seconds)
        {
            EngineHost.Reset(dataFolder);
            LoadLocalisationSettings();
            SettingsManager.Instance.SetStringSetting("settings_services_host", servicesHost);
            SettingsManager.Instance.SetStringSetting("settings_services_protocol", "http");
            SettingsManager.Instance.Save();

            EngineHost.RegisterScene(0, "Splash", BuildSplash);
            EngineHost.RegisterScene(1, "Base", BuildBase);
            SceneManager.LoadScene(0);

            bool done = EngineHost.RunUntil(() => AppInitChain.InitComplete && TopView() != null && !TopView().InTransition, seconds);
            return done ? TopView() : null;
        }

        /// <summary>What the project's localisation settings asset holds: the default locale and its string table.</summary>
        public static void LoadLocalisationSettings()
        {
            LanguageManagerSettings.DefaultLocale = AppConstants.LOCALE_DEFAULT.ToString();
            string table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localisation", LanguageManagerSettings.DefaultLocale + ".json");
            LanguageManagerSettings.AddTextAsset(new TextAsset(File.ReadAllText(table)));
        }

        private static View TopView()
        {
            return ViewController.HasInstance() ? ViewController.Instance.GetTopView() : null;
        }

        private static void BuildSplash()
        {
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            GameObject face = new GameObject("face", typeof(RectTransform));
            face.transform.SetParent(canvas.transform, false);
            SplashScene splash = canvas.AddComponent<SplashScene>();
            Assign(splash, "face", face.GetComponent<RectTransform>());
        }

        private static void BuildBase()
        {
            ViewContainer container = ScriptableObject.CreateInstance<ViewContainer>();
            container.Prefabs = typeof(View).Assembly.GetTypes()
                .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(ViewPrefab).ToList();

            GameObject views = new GameObject("ViewController", typeof(RectTransform));
            views.SetActive(false);
            ViewController controller = views.AddComponent<ViewController>();
            Assign(controller, "tabletViewContainer", container);
            Assign(controller, "phoneViewContainer", container);
            Assign(controller, "desktopViewContainer", container);
            views.SetActive(true);

            new GameObject("Base").AddComponent<BaseSceneScript>();
            new GameObject("CustomApp").AddComponent<XXXApp>();
        }

        private static View ViewPrefab(Type type)
        {
            GameObject prefab = EngineHost.CreatePrefab(type.Name, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), type);
            View view = (View)prefab.GetComponent(type);
            Fill(view, 3);
            if (type == typeof(LoadingView))
            {
                // The loading view's button carries its show/hide animation item; its background cycles through colours.
                Field<GameObject>(view, "button").AddComponent<UiItemChildren>();
                Field<List<ColorReference>>(view, "colorSequence").Add(new ColorReference());
            }
            return view;
        }

        /// <summary>
        /// Stands in for the prefab's authored content: every serialized reference left empty gets a child object
        /// holding that component (its own references filled in turn), every asset a blank placeholder, and
        /// lists, arrays, strings and plain serializable values their empty serialized form.
        /// </summary>
        private static void Fill(Component owner, int depth)
        {
            for (Type type = owner.GetType(); type != null && type.Assembly == typeof(View).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false)
                        && (field.GetValue(owner) == null || field.GetValue(owner) is List<Sprite> sprites && sprites.Count == 0))
                    {
                        object value = Placeholder(field.FieldType, owner, field.Name, depth);
                        if (value != null) field.SetValue(owner, value);
                    }
                }
            }
        }

        private static object Placeholder(Type type, Component owner, string name, int depth)
        {
            if (type == typeof(List<Sprite>)) return new List<Sprite> { (Sprite)Placeholder(typeof(Sprite), owner, name, depth) };
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4);
            if (type == typeof(GameObject))
            {
                // A prefab field named after the component its prefab carries (prefabLandingMain) gets that component.
                GameObject placeholder = Child(owner, name).gameObject;
                Type carried = name.StartsWith("prefab") ? typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name.Substring(6) && typeof(Component).IsAssignableFrom(t)) : null;
                if (carried != null && depth > 0) Fill(placeholder.AddComponent(carried), depth - 1);
                return placeholder;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
            if (!typeof(Component).IsAssignableFrom(type) || depth == 0) return null;
            Type concrete = type == typeof(UiItemBase) ? typeof(UiItemChildren) : type.IsAbstract || type.IsInterface
                ? typeof(View).Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract && !typeof(View).IsAssignableFrom(t))
                : type;
            if (concrete == null) return null;
            Transform child = Child(owner, name);
            if (concrete == typeof(UiAnimationSkeleton)) child.gameObject.AddComponent<UiItem>();
            Component component = concrete == typeof(RectTransform) || concrete == typeof(Transform) ? child : child.gameObject.AddComponent(concrete);
            if (concrete.Assembly == typeof(View).Assembly) Fill(component, depth - 1);
            return component;
        }

        private static Transform Child(Component owner, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            return child.transform;
        }

        private static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        private static void Assign(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
