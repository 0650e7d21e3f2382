// Stand-in for Unity's TextField (UnityEngine.UIElements): a text input whose value is its text.
namespace UnityEngine.UIElements
{
    public class TextField : TextInputBaseField<string>
    {
        public new class UxmlFactory : UxmlFactory<TextField, UxmlTraits> { }

        public new class UxmlTraits : BaseField<string>.UxmlTraits
        {
            readonly UxmlStringAttributeDescription m_Value = new UxmlStringAttributeDescription { name = "value" };
            readonly UxmlStringAttributeDescription m_Text = new UxmlStringAttributeDescription { name = "text" };
            readonly UxmlIntAttributeDescription m_MaxLength = new UxmlIntAttributeDescription { name = "max-length", defaultValue = -1 };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var field = (TextField)ve;
                field.maxLength = m_MaxLength.GetValueFromBag(bag, cc);
                string v = m_Value.GetValueFromBag(bag, cc);
                field.SetValueWithoutNotify(string.IsNullOrEmpty(v) ? m_Text.GetValueFromBag(bag, cc) : v);
            }
        }

        public TextField() : this(null) { }
        public TextField(string label) : base(label, -1)
        {
            AddToClassList("unity-text-field");
            SetValueWithoutNotify(string.Empty);
        }

        public override string value
        {
            get => base.value;
            set => base.value = value ?? string.Empty;
        }

        internal override bool TryTextToValue(string s, out string v) { v = s; return true; }

        public override void SetValueWithoutNotify(string newValue)
        {
            newValue = newValue ?? string.Empty;
            if (maxLength >= 0 && newValue.Length > maxLength) newValue = newValue.Substring(0, maxLength);
            base.SetValueWithoutNotify(newValue);
        }
    }
}
