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
            readonly UxmlBoolAttributeDescription m_Multiline = new UxmlBoolAttributeDescription { name = "multiline" };
            readonly UxmlBoolAttributeDescription m_Password = new UxmlBoolAttributeDescription { name = "password" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var field = (TextField)ve;
                field.maxLength = m_MaxLength.GetValueFromBag(bag, cc);
                field.multiline = m_Multiline.GetValueFromBag(bag, cc);
                field.isPasswordField = m_Password.GetValueFromBag(bag, cc);
                string v = m_Value.GetValueFromBag(bag, cc);
                field.SetValueWithoutNotify(string.IsNullOrEmpty(v) ? m_Text.GetValueFromBag(bag, cc) : v);
            }
        }

        public TextField() : this(null) { }
        public TextField(string label) : this(label, -1, false, false, '*') { }

        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar) : base(label, maxLength, maskChar)
        {
            AddToClassList("unity-text-field");
            this.multiline = multiline;
            this.isPasswordField = isPasswordField;
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline { get; set; }

        public override string value
        {
            get => base.value;
            set => base.value = value ?? string.Empty;
        }

        public override void SetValueWithoutNotify(string newValue)
        {
            newValue = newValue ?? string.Empty;
            if (maxLength >= 0 && newValue.Length > maxLength) newValue = newValue.Substring(0, maxLength);
            base.SetValueWithoutNotify(newValue);
        }
    }
}
