// Stand-in for the engine's Application, Cursor, Screen and SystemInfo: fixed values for a headless run.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        WindowsServer = 41,
        LinuxServer = 43
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static partial class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isBatchMode
        {
            get { return true; }
        }

        public static bool isFocused
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
        }

        public static string version { get; set; } = "0.0.0";

        public static string unityVersion
        {
            get { return "2022.3.0f1"; }
        }

        public static string productName { get; set; } = "valheim";

        public static string companyName { get; set; } = string.Empty;

        public static string dataPath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "valheim_Data"); }
        }

        public static string persistentDataPath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "persistent"); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; } = true;

        public static void Quit()
        {
        }

        public static void Quit(int exitCode)
        {
        }
    }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; }
    }

    public static partial class SystemInfo
    {
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType
        {
            get { return UnityEngine.Rendering.GraphicsDeviceType.Null; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return "0000000000000000"; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static int systemMemorySize
        {
            get { return 24576; }
        }
    }
}
