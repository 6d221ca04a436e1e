/*
 * Exposes fixed device classification values, which are set once at startup, and builds a readable
 * report of the running device. Init fills the properties from the calculation methods. Until it
 * runs, they hold their defaults: Type is Unknown, Quality is Mdpi, QualityKey is null and
 * InGreyZone is false. As written, every device is classed as a Desktop of Xhdpi quality outside
 * the grey zone. GetDeviceDescription reads Unity's Application, Screen and SystemInfo values each
 * time it is called.
 */
using System;
using System.Text;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Util
{
    public static class DeviceInformation
    {
        private const float CLIP_DIAGONAL = 6.2f;
        private const float GREY_ZONE_MAX = 6.2f;
        private const float GREY_ZONE_MIN = 5f;

        public enum DeviceQuality
        {
            Mdpi,
            Xhdpi
        }

        public enum DeviceType
        {
            Unknown,
            Desktop,
            Tablet,
            Phone
        }

        #region Initialization

        /// <summary>
        /// Unity calls this automatically when the runtime loads, so the properties are filled
        /// before normal game code reads them.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            CalculateDeviceType();
            CalculateGreyZone();
            CalculateDeviceQuality();
        }
        #endregion

        #region Properties

        public static DeviceType Type { get; private set; }
        public static DeviceQuality Quality { get; private set; }
        public static String QualityKey { get; private set; }
        public static Boolean InGreyZone { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a multi-line text report, with blank lines separating the groups of build,
        /// device, screen, graphics and system values.
        /// </summary>
        public static String GetDeviceDescription()
        {
            StringBuilder sb = new StringBuilder();
            // Taking the larger side as width makes the report the same in portrait and landscape.
            int width = Mathf.Max(Screen.height, Screen.width);
            int height = Mathf.Min(Screen.height, Screen.width);
            sb.AppendLine("UnityVersion: " + Application.unityVersion);
            // N/A is shown where the platform offers no genuineness check.
            sb.AppendLine("Genuine: " + (Application.genuineCheckAvailable ? Application.genuine.ToString() : "N/A"));
            sb.AppendLine(String.Format("Platform: {0}", Application.platform));
            sb.AppendLine();
            sb.AppendLine("DeviceModel: " + SystemInfo.deviceModel);

            sb.AppendLine("DeviceName: " + SystemInfo.deviceName);
            sb.AppendLine(String.Format("DeviceType: {0}", SystemInfo.deviceType));
            sb.AppendLine("DeviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier);
            sb.AppendLine();

            sb.AppendLine(String.Format("Screen dimensions: {0}px x {1}px", width, height));
            sb.AppendLine(String.Format("Screen dimensions: {0:F1}inch x {1:F1}inch", width / Screen.dpi, height / Screen.dpi));
            // Computes the diagonal in inches from the side lengths; for example, 1920x1080 px at
            // 96 dpi gives 20.0 x 11.25 inch and a diagonal of 22.9 inch.
            sb.AppendLine("screen diagonal: " + String.Format("{0:F1}inch", Mathf.Sqrt(Mathf.Pow(width / Screen.dpi, 2) + Mathf.Pow(height / Screen.dpi, 2))));
            sb.AppendLine(String.Format("dpi: {0}", Screen.dpi));
            // This is the value set by CalculateDeviceType, which can differ from the
            // SystemInfo.deviceType line above.
            sb.AppendLine(String.Format("We identify this device as: {0}", Type));

            sb.AppendLine();
            sb.AppendLine(String.Format("GraphicsDeviceID: {0}", SystemInfo.graphicsDeviceID));
            sb.AppendLine("GraphicsDeviceName: " + SystemInfo.graphicsDeviceName);
            sb.AppendLine(String.Format("GraphicsDeviceType: {0}", SystemInfo.graphicsDeviceType));
            sb.AppendLine("GraphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
            sb.AppendLine(String.Format("GraphicsDeviceVendorID: {0}", SystemInfo.graphicsDeviceVendorID));
            sb.AppendLine("GraphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
            sb.AppendLine(String.Format("GraphicsMemorySize: {0}", SystemInfo.graphicsMemorySize));
            sb.AppendLine(String.Format("GraphicsMultiThreaded: {0}", SystemInfo.graphicsMultiThreaded));

            sb.AppendLine();
            sb.AppendLine("OperatingSystem: " + SystemInfo.operatingSystem);
            sb.AppendLine(String.Format("OperatingSystemFamily: {0}", SystemInfo.operatingSystemFamily));
            sb.AppendLine(String.Format("ProcessorCount: {0}", SystemInfo.processorCount));
            sb.AppendLine(String.Format("ProcessorFrequency: {0}", SystemInfo.processorFrequency));
            sb.AppendLine("ProcessorType: " + SystemInfo.processorType);
            sb.AppendLine(String.Format("SupportsAudio: {0}", SystemInfo.supportsAudio));
            sb.AppendLine(String.Format("SystemMemorySize: {0}", SystemInfo.systemMemorySize));

            return sb.ToString();
        }
        #endregion

        #region Private methods

        private static void CalculateDeviceType()
        {
            // Every platform is classed as Desktop.
            Type = DeviceType.Desktop;
        }


        private static void CalculateGreyZone()
        {
            InGreyZone = false;
        }


        private static void CalculateDeviceQuality()
        {
            //always Xhdpi
            Quality = DeviceQuality.Xhdpi;

            // QualityKey must be derived after Quality is set, since it is only a string form of
            // it.
            QualityKey = QualityToId(Quality);
        }

        /// <summary>
        /// Only Mdpi maps to "mdpi"; any other value, including future enum members, maps to
        /// "xhdpi".
        /// </summary>
        private static String QualityToId(DeviceQuality quality)
        {
            switch (quality)
            {
                case DeviceQuality.Mdpi:
                    return "mdpi";
                default:
                    return "xhdpi";
            }
        }
        #endregion

    }
}
