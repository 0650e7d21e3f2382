// Stand-in for Unity's TextElement (UnityEngine.UIElements): an element that holds a text.
namespace UnityEngine.UIElements
{
    public class TextElement : BindableElement, INotifyValueChanged<string>, ITextSelection
    {
        public new class UxmlFactory : UxmlFactory<TextElement, UxmlTraits> { }

        public new class UxmlTraits : BindableElement.UxmlTraits
        {
            readonly UxmlStringAttributeDescription m_Text = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((TextElement)ve).text = m_Text.GetValueFromBag(bag, cc);
            }
        }

        string m_Text = string.Empty;

        public ITextSelection selection => this;
        bool ITextSelection.isSelectable { get; set; }

        public virtual string text
        {
            get => ((INotifyValueChanged<string>)this).value;
            set => ((INotifyValueChanged<string>)this).value = value;
        }

        string INotifyValueChanged<string>.value
        {
            get => m_Text ?? string.Empty;
            set
            {
                if (m_Text == value) return;
                string previous = m_Text;
                ((INotifyValueChanged<string>)this).SetValueWithoutNotify(value);
                if (panel != null)
                    using (var e = ChangeEvent<string>.GetPooled(previous, m_Text)) { e.target = this; SendEvent(e); }
            }
        }

        void INotifyValueChanged<string>.SetValueWithoutNotify(string newValue) { m_Text = newValue; }
    }
}
