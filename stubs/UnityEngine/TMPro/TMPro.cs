// Stand-in for TextMesh Pro's text components and enums: plain settings; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomRight = 1028
    }

    public enum TextOverflowModes
    {
        Overflow = 0
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }

    public partial class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool richText { get; set; } = true;
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
