// Stand-in for TextMesh Pro's TMP_Text (TMPro): a text graphic holding text, font, size, colour and alignment; its size is estimated from the characters and font size.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => m_text;
            set
            {
                value = value ?? string.Empty;
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float characterSpacing { get; set; }

        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get => (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF);
            set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value);
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get => (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00);
            set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value);
        }

        // No glyph metrics here: a character is taken as half the font size wide and a line as 1.2 font sizes high.
        string[] lines => (m_text ?? string.Empty).Split('\n');

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var l in lines) longest = Math.Max(longest, l.Length);
                return longest * m_fontSize * 0.5f;
            }
        }

        public float preferredHeight => string.IsNullOrEmpty(m_text) ? 0f : lines.Length * m_fontSize * 1.2f;

        // The box the text takes in local space, placed in the rect by the alignment.
        public Bounds textBounds => bounds;

        public Bounds bounds
        {
            get
            {
                var r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                float w = preferredWidth, h = preferredHeight;
                var ha = horizontalAlignment; var va = verticalAlignment;
                float x = ha == HorizontalAlignmentOptions.Right ? r.xMax - w * 0.5f : ha == HorizontalAlignmentOptions.Center ? r.center.x : r.xMin + w * 0.5f;
                float y = va == VerticalAlignmentOptions.Bottom ? r.yMin + h * 0.5f : va == VerticalAlignmentOptions.Top ? r.yMax - h * 0.5f : r.center.y;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
            }
        }
    }
}
