// Stand-in for Unity's BaseField<T> (UnityEngine.UIElements): a labelled field holding a value; setting a different value sends ChangeEvent<T>.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        public new class UxmlTraits : BindableElement.UxmlTraits
        {
            readonly UxmlStringAttributeDescription m_Label = new UxmlStringAttributeDescription { name = "label" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((BaseField<TValueType>)ve).label = m_Label.GetValueFromBag(bag, cc);
            }
        }

        TValueType m_Value;
        Label m_LabelElement;

        protected BaseField(string label, VisualElement visualInput)
        {
            focusable = true;
            AddToClassList("unity-base-field");
            m_LabelElement = new Label { name = "unity-label" };
            m_LabelElement.AddToClassList("unity-base-field__label");
            if (visualInput != null)
            {
                visualInput.AddToClassList("unity-base-field__input");
                hierarchy.Add(visualInput);
            }
            this.label = label;
        }

        protected TValueType rawValue { get => m_Value; set => m_Value = value; }

        public string label
        {
            get => m_LabelElement.text;
            set
            {
                if (m_LabelElement.text == value) return;
                m_LabelElement.text = value;
                if (string.IsNullOrEmpty(value)) { if (m_LabelElement.parent == this) hierarchy.Remove(m_LabelElement); }
                else if (m_LabelElement.parent != this) hierarchy.Insert(0, m_LabelElement);
            }
        }

        public bool showMixedValue { get; set; }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) return;
                TValueType previous = m_Value;
                SetValueWithoutNotify(value);
                if (panel != null)
                    using (var e = ChangeEvent<TValueType>.GetPooled(previous, m_Value)) { e.target = this; SendEvent(e); }
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { m_Value = newValue; }
    }
}
