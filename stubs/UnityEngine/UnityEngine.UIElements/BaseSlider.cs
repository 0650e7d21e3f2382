// Stand-in for Unity's BaseSlider<T> (UnityEngine.UIElements): a value kept between lowValue and highValue.
using System;

namespace UnityEngine.UIElements
{
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        TValueType m_Low, m_High;

        internal BaseSlider(string label, TValueType start, TValueType end) : base(label, new VisualElement { name = "unity-drag-container" })
        {
            m_Low = start;
            m_High = end;
        }

        public TValueType lowValue { get => m_Low; set { m_Low = value; SetValueWithoutNotify(rawValue); } }
        public TValueType highValue { get => m_High; set { m_High = value; SetValueWithoutNotify(rawValue); } }

        TValueType Clamp(TValueType v)
        {
            TValueType lo = m_Low, hi = m_High;
            if (lo.CompareTo(hi) > 0) { var t = lo; lo = hi; hi = t; }
            if (v.CompareTo(lo) < 0) return lo;
            if (v.CompareTo(hi) > 0) return hi;
            return v;
        }

        public override TValueType value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(TValueType newValue) { base.SetValueWithoutNotify(Clamp(newValue)); }
    }
}
