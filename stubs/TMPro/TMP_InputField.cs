// Stand-in for TMPro.TMP_InputField (TextMesh Pro is not here): an editable text with a caret. A
// change raises onValueChanged unless set without notify; selecting it focuses it and raises
// onSelect; leaving a focused field raises onEndEdit, as the keyboard would.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        private int m_anchor, m_caret;

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public SelectionEvent onSelect { get; } = new SelectionEvent();

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public string text { get => m_Text; set => Set(value, true); }
        public void SetTextWithoutNotify(string input) => Set(input, false);

        public bool isFocused { get; private set; }
        public int selectionStringAnchorPosition { get => m_anchor; set => m_anchor = Mathf.Clamp(value, 0, m_Text.Length); }
        public int caretPosition { get => m_caret; set => m_caret = Mathf.Clamp(value, 0, m_Text.Length); }

        private void Set(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_Text == value) return;
            m_Text = value;
            if (m_anchor > value.Length) m_anchor = value.Length;
            if (m_caret > value.Length) m_caret = value.Length;
            if (m_TextComponent != null) m_TextComponent.text = value;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>Puts the caret at the end; with shift the anchor stays, selecting up to it.</summary>
        public void MoveTextEnd(bool shift)
        {
            m_caret = m_Text.Length;
            if (!shift) m_anchor = m_caret;
        }

        /// <summary>Puts the caret at the end of its line, or of the text with ctrl.</summary>
        public void MoveToEndOfLine(bool shift, bool ctrl)
        {
            int end = ctrl ? -1 : m_Text.IndexOf('\n', m_caret);
            m_caret = end < 0 ? m_Text.Length : end;
            if (!shift) m_anchor = m_caret;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
            onSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
