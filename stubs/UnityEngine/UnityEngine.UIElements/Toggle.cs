// Stand-in for Unity's UI Toolkit Toggle (UnityEngine.UIElements): a bool field with a text; a click flips its value.
namespace UnityEngine.UIElements
{
    public class Toggle : BaseField<bool>
    {
        public new class UxmlFactory : UxmlFactory<Toggle, UxmlTraits> { }

        public new class UxmlTraits : BaseField<bool>.UxmlTraits
        {
            readonly UxmlBoolAttributeDescription m_Value = new UxmlBoolAttributeDescription { name = "value" };
            readonly UxmlStringAttributeDescription m_Text = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var t = (Toggle)ve;
                t.SetValueWithoutNotify(m_Value.GetValueFromBag(bag, cc));
                t.text = m_Text.GetValueFromBag(bag, cc);
            }
        }

        readonly Label m_TextElement = new Label { name = "unity-toggle__text" };

        public Toggle() : this(null) { }

        public Toggle(string label) : base(label, new VisualElement { name = "unity-toggle__input" })
        {
            AddToClassList("unity-toggle");
            this.AddManipulator(new Clickable(() => value = !value));
        }

        public string text
        {
            get => m_TextElement.text;
            set
            {
                m_TextElement.text = value;
                if (string.IsNullOrEmpty(value)) m_TextElement.RemoveFromHierarchy();
                else if (m_TextElement.parent == null) hierarchy.Add(m_TextElement);
            }
        }

        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            EnableInClassList("unity-toggle--checked", newValue);
        }
    }
}
