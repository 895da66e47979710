// Stand-in for the engine's Cursor and SystemInfo: fixed values for a headless run.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0
    }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public static partial class SystemInfo
    {
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType
        {
            get { return UnityEngine.Rendering.GraphicsDeviceType.Null; }
        }
    }
}
