// Stand-in for Unity's Scroller (UnityEngine.UIElements): a scroll bar value between lowValue and highValue that reports its changes.
using System;

namespace UnityEngine.UIElements
{
    public class Scroller : VisualElement
    {
        float m_Value;
        float m_Low, m_High;
        internal Func<float> highValueSource;

        public event Action<float> valueChanged;

        public Scroller() : this(0f, 0f, null) { }

        public Scroller(float lowValue, float highValue, Action<float> valueChanged)
        {
            AddToClassList("unity-scroller");
            m_Low = lowValue;
            m_High = highValue;
            this.valueChanged = valueChanged;
        }

        public float lowValue { get => m_Low; set => m_Low = value; }
        public float highValue { get => highValueSource != null ? highValueSource() : m_High; set => m_High = value; }

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue));
                if (v == m_Value) return;
                m_Value = v;
                valueChanged?.Invoke(m_Value);
            }
        }
    }
}
