// Stand-in for Unity's TextInputBaseField<T> (UnityEngine.UIElements): a field edited as text; typed keys edit the text and the value follows it.
namespace UnityEngine.UIElements
{
    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        string m_Text = string.Empty;
        bool m_AllSelected;

        protected TextInputBaseField(string label, int maxLength) : base(label, new VisualElement { name = "unity-text-input" })
        {
            this.maxLength = maxLength;
            AddToClassList("unity-base-text-field");
        }

        public int maxLength { get; set; }

        public string text
        {
            get => m_Text;
            protected set => m_Text = value ?? string.Empty;
        }

        protected virtual string ValueToString(TValueType value) { return value == null ? string.Empty : value.ToString(); }

        // The value an edited text stands for; false when the text is no value (yet).
        internal abstract bool TryTextToValue(string s, out TValueType v);

        // Typing: a character is added, Backspace takes the last one off (the whole text is selected on focus, so the first key replaces it); the value follows the text when it parses.
        protected override void ExecuteDefaultAction(EventBase evt)
        {
            base.ExecuteDefaultAction(evt);
            if (evt is FocusEvent) { m_AllSelected = true; return; }
            if (evt is BlurEvent) { m_AllSelected = false; return; }
            if (!(evt is KeyDownEvent kd) || !enabledInHierarchy) return;
            string t = text;
            char c = kd.character;
            bool erase = c == '\b' || (c == '\0' && kd.keyCode == KeyCode.Backspace);
            if (!erase && (c == '\0' || char.IsControl(c))) return;
            if (m_AllSelected) { t = string.Empty; m_AllSelected = false; }
            else if (erase) { if (t.Length == 0) return; t = t.Substring(0, t.Length - 1); }
            if (!erase)
            {
                if (maxLength >= 0 && t.Length >= maxLength) return;
                t += c;
            }
            text = t;
            if (TryTextToValue(t, out TValueType v)) { value = v; text = t; }
        }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            string s = ValueToString(rawValue);
            if (maxLength >= 0 && s.Length > maxLength) s = s.Substring(0, maxLength);
            text = s;
        }
    }
}
