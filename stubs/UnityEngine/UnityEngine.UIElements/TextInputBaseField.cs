// Stand-in for Unity's TextInputBaseField<T> (UnityEngine.UIElements): a field edited as text; text and value stay in step.
namespace UnityEngine.UIElements
{
    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        string m_Text = string.Empty;

        protected TextInputBaseField(string label, int maxLength, char maskChar) : base(label, new VisualElement { name = "unity-text-input" })
        {
            this.maxLength = maxLength;
            this.maskChar = maskChar;
            AddToClassList("unity-base-text-field");
        }

        public int maxLength { get; set; }
        public char maskChar { get; set; }
        public bool isPasswordField { get; set; }
        public bool isReadOnly { get; set; }
        public bool isDelayed { get; set; }

        public string text
        {
            get => m_Text;
            protected set => m_Text = value ?? string.Empty;
        }

        protected virtual string ValueToString(TValueType value) { return value == null ? string.Empty : value.ToString(); }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            string s = ValueToString(rawValue);
            if (maxLength >= 0 && s.Length > maxLength) s = s.Substring(0, maxLength);
            text = s;
        }
    }
}
