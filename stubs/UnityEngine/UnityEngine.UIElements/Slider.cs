// Stand-in for Unity's UI Toolkit Slider (UnityEngine.UIElements): a float slider.
namespace UnityEngine.UIElements
{
    public class Slider : BaseSlider<float>
    {
        public new class UxmlFactory : UxmlFactory<Slider, UxmlTraits> { }

        public new class UxmlTraits : BaseField<float>.UxmlTraits
        {
            readonly UxmlFloatAttributeDescription m_Low = new UxmlFloatAttributeDescription { name = "low-value", defaultValue = 0f };
            readonly UxmlFloatAttributeDescription m_High = new UxmlFloatAttributeDescription { name = "high-value", defaultValue = 10f };
            readonly UxmlFloatAttributeDescription m_Value = new UxmlFloatAttributeDescription { name = "value" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var s = (Slider)ve;
                s.lowValue = m_Low.GetValueFromBag(bag, cc);
                s.highValue = m_High.GetValueFromBag(bag, cc);
                s.SetValueWithoutNotify(m_Value.GetValueFromBag(bag, cc));
            }
        }

        public Slider() : this(null) { }
        public Slider(string label, float start = 0f, float end = 10f) : base(label, start, end) { AddToClassList("unity-slider"); }
    }
}
