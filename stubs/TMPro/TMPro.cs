// Stand-in for TextMesh Pro (TMPro): text components as plain holders of their text, colour, alignment and
// size. Nothing is laid out, so the rendered size stays zero.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        BottomLeft = 1025,
        BaselineLeft = 2049,
        MidlineLeft = 4097,
        CaplineLeft = 8193,
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public float fontSize { get; set; } = 36f;

        public bool enableWordWrapping { get; set; } = true;

        public bool enableAutoSizing { get; set; }

        public bool overrideColorTags { get; set; }

        public float renderedWidth => 0f;

        public float renderedHeight => 0f;

        public Vector2 GetPreferredValues() => Vector2.zero;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
