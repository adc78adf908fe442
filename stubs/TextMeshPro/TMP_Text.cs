// Stand-in for TMPro.TMP_Text, TMPro.TextMeshProUGUI and TMPro.FontStyles (TextMesh Pro package),
// written for this project's stand-in engine.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    /// <summary>
    /// A text shown by TextMesh Pro. The stand-in lays nothing out: its sizes are estimated from the
    /// visible characters (rich-text tags left out) and the font size, each character half the font
    /// size wide and each line 1.2 font sizes high, wrapped at the rectangle's width.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float CharacterWidth = 0.5f;
        private const float LineHeight = 1.2f;
        private static readonly Regex Tags = new Regex("<[^<>]*>");

        [SerializeField]
        private string Text = string.Empty;

        [SerializeField]
        private float FontSize = 36f;

        [SerializeField]
        private FontStyles FontStyle;

        /// <summary>
        /// The source text, rich-text tags included. A new text asks for a layout rebuild and raises
        /// <see cref="TMPro_EventManager.TEXT_CHANGED_EVENT"/>.
        /// </summary>
        public virtual string text
        {
            get => Text;
            set
            {
                value = value ?? string.Empty;
                if (Text == value)
                {
                    return;
                }
                Text = value;
                SetLayoutDirty();
                TMPro_EventManager.ON_TEXT_CHANGED(this);
            }
        }

        /// <summary>
        /// Sets the text; the flag (whether a linked input field takes it too) has no use without one.
        /// </summary>
        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

        public float fontSize
        {
            get => FontSize;
            set
            {
                if (FontSize == value)
                {
                    return;
                }
                FontSize = value;
                SetLayoutDirty();
            }
        }

        public FontStyles fontStyle
        {
            get => FontStyle;
            set => FontStyle = value;
        }

        /// <summary>
        /// The opacity of the text's colour.
        /// </summary>
        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>
        /// The width of the longest line, unwrapped.
        /// </summary>
        public float preferredWidth => Lines().Select(l => l.Length * CharacterWidth * FontSize).DefaultIfEmpty(0f).Max();

        /// <summary>
        /// The height of the lines, wrapped at the rectangle's current width.
        /// </summary>
        public float preferredHeight => HeightFor(rectTransform.rect.width);

        /// <summary>
        /// The box the shown text takes in the object's local space, around the rectangle's centre:
        /// as wide as the text up to the rectangle's width, and as high as its lines.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var rect = rectTransform.rect;
                float width = rect.width > 0f ? Mathf.Min(preferredWidth, rect.width) : preferredWidth;
                return new Bounds(rect.center, new Vector3(width, HeightFor(rect.width), 0f));
            }
        }

        /// <summary>
        /// Rebuilds the text's mesh now; the stand-in computes its sizes when asked, so nothing waits.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        private string[] Lines() => Tags.Replace(Text, string.Empty).Split('\n');

        private float HeightFor(float width)
        {
            int lines = 0;
            foreach (var line in Lines())
            {
                float lineWidth = line.Length * CharacterWidth * FontSize;
                lines += width > 0f && lineWidth > width ? Mathf.CeilToInt(lineWidth / width) : 1;
            }
            return Text.Length == 0 ? 0f : lines * LineHeight * FontSize;
        }
    }

    /// <summary>
    /// A TextMesh Pro text in a UI canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
