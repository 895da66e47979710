// Stand-in for the engine's Canvas and CanvasGroup, and the text layout enums: plain settings.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
        LowerLeft = 6
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public bool pixelPerfect { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>
        /// This does nothing: no layout or graphic rebuild runs, whereas the engine's call brings
        /// every canvas up to date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
