// Stand-in for Unity's UnityEngine (device and input): Screen, SystemInfo, Input (host-settable state), Touch, Cursor — values held, no real device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
	public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
	public enum CursorMode { Auto = 0, ForceSoftware = 1 }
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304, Mouse0 = 323, Mouse1 = 324 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get; set; } = 96f;
		public static bool fullScreen { get; set; }
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// Always the whole screen here. Unity reports the smaller area left clear by notches and
		/// rounded corners on devices that have them.
		/// </summary>
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>
		/// Only stores the values here. Unity resizes the actual window or display.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode; fullScreen = fullscreenMode != FullScreenMode.Windowed; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } = "standin-" + Environment.MachineName.ToLowerInvariant();
		public static string deviceName => Environment.MachineName;
		public static string deviceModel => "Stand-in PC";
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => Environment.OSVersion.ToString();
		/// <summary>
		/// Any platform other than WindowsPlayer reports Linux, even on macOS, where Unity gives
		/// MacOSX.
		/// </summary>
		public static OperatingSystemFamily operatingSystemFamily => Application.platform == RuntimePlatform.WindowsPlayer ? OperatingSystemFamily.Windows : OperatingSystemFamily.Linux;
		public static string processorType => "Stand-in CPU";
		public static int processorFrequency => 2000;
		public static int processorCount => Environment.ProcessorCount;
		/// <summary>
		/// These memory sizes are fixed numbers, unlike Unity, which reads them from the machine.
		/// </summary>
		public static int systemMemorySize => 8192;
		public static int graphicsMemorySize => 1024;
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => "None";
		public static int graphicsDeviceID => 0;
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceVersion => "NULL 1.0";
		public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType => UnityEngine.Rendering.GraphicsDeviceType.Null;
		public static bool graphicsMultiThreaded => false;
		public static bool supportsAudio => true;
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Input state that a host may set (keys held / pressed this frame, mouse, touches); nothing comes from a device.</summary>
	public static class Input
	{
		public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();
		public static readonly List<Touch> Touches = new List<Touch>();
		public static Vector3 mousePosition { get; set; }
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Unknown;
		public static bool GetKey(KeyCode key) => KeysHeld.Contains(key);
		public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => KeysUp.Contains(key);
		public static bool anyKey => KeysHeld.Count > 0;
		public static int touchCount => Touches.Count;
		public static Touch[] touches => Touches.ToArray();
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		/// <summary>
		/// Does nothing here, unlike Unity, which replaces the cursor image.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
		public static bool visible => false;
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
