// Stand-in for TextMesh Pro's TMP_InputField (TMPro): holds a text; focused when selected or clicked; while focused, typed characters edit it (through onValidateInput), replacing the selection (all of it on activation); onValueChanged on change, onSelect, onSubmit on Enter, onEndEdit when editing ends.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler, IUpdateSelectedHandler, IPointerClickHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        OnValidateInput m_OnValidateInput;
        bool m_Focused;
        int m_SelectionAnchor, m_SelectionFocus;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_Text == value) { UpdateLabel(); return; }
            m_Text = value;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        // Activation selects the whole text, so that typing replaces it.
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) { m_SelectionAnchor = 0; m_SelectionFocus = m_Text.Length; }
            m_Focused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        // A click activates the field again (one still selected after Return takes typing anew).
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        // While focused, the characters typed this frame edit the text (each passed through onValidateInput); Enter submits the text and ends the editing.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!m_Focused) return;
            string t = TypedText.Apply(m_Text, m_SelectionAnchor, m_SelectionFocus, m_OnValidateInput == null ? null : (text, index, ch) => m_OnValidateInput(text, index, ch));
            if (t != null)
            {
                m_SelectionAnchor = m_SelectionFocus = t.Length;
                if (t != m_Text) SetText(t, true);
                eventData.Use();
            }
            if (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter)) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
            eventData.Use();
        }
    }
}
