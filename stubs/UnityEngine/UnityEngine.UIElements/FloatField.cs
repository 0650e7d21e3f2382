// Stand-in for Unity's FloatField (UnityEngine.UIElements): a text input holding a float value.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class FloatField : TextInputBaseField<float>
    {
        public new class UxmlFactory : UxmlFactory<FloatField, UxmlTraits> { }

        public new class UxmlTraits : BaseField<float>.UxmlTraits
        {
            readonly UxmlFloatAttributeDescription m_Value = new UxmlFloatAttributeDescription { name = "value" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((FloatField)ve).SetValueWithoutNotify(m_Value.GetValueFromBag(bag, cc));
            }
        }

        public FloatField() : this(null) { }

        public FloatField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList("unity-float-field");
            SetValueWithoutNotify(default);
        }

        /// <summary>
        /// This stub only parses plain invariant numbers; Unity's FloatField also evaluates math
        /// expressions typed into it.
        /// </summary>
        internal override bool TryTextToValue(string s, out float v) { return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v); }

        protected override string ValueToString(float v) { return v.ToString(CultureInfo.InvariantCulture); }
    }
}
