// Stand-in for Unity's IntegerField (UnityEngine.UIElements): a text input holding an integer value.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class IntegerField : TextInputBaseField<int>
    {
        public new class UxmlFactory : UxmlFactory<IntegerField, UxmlTraits> { }

        public new class UxmlTraits : BaseField<int>.UxmlTraits
        {
            readonly UxmlIntAttributeDescription m_Value = new UxmlIntAttributeDescription { name = "value" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((IntegerField)ve).SetValueWithoutNotify(m_Value.GetValueFromBag(bag, cc));
            }
        }

        public IntegerField() : this(null) { }

        public IntegerField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList("unity-integer-field");
            SetValueWithoutNotify(default);
        }

        /// <summary>
        /// Plain integers only; Unity's field also evaluates expressions like 2+3.
        /// </summary>
        internal override bool TryTextToValue(string s, out int v) { return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v); }

        protected override string ValueToString(int v) { return v.ToString(CultureInfo.InvariantCulture); }
    }
}
