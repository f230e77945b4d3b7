// Stand-in for the Unity engine (UnityEngine.UI): InputField, an editable one- or multi-line text
// field. It holds its text, takes keys from the IMGUI event queue while focused, shows the text in
// its Text component and fires onValueChanged and onEndEdit as Unity does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's InputField, this stub handles no pointer-down, drag or submit events. A click
    /// focuses the field but never places the caret, and dragging selects nothing.
    /// </summary>
    public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class EndEditEvent : UnityEvent<string>
        {
        }

        protected enum EditState
        {
            Continue,
            Finish
        }

        /// <summary>
        /// Fixed here, whereas in Unity the masking character is the settable asteriskChar
        /// property, whose default is this one.
        /// </summary>
        private const char AsteriskChar = '*';

        [SerializeField]
        protected Text m_TextComponent;

        [SerializeField]
        protected Graphic m_Placeholder;

        [SerializeField]
        private ContentType m_ContentType = ContentType.Standard;

        [SerializeField]
        private LineType m_LineType = LineType.SingleLine;

        [SerializeField]
        private int m_CharacterLimit;

        [SerializeField]
        private EndEditEvent m_OnEndEdit = new EndEditEvent();

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        protected string m_Text = string.Empty;

        [NonSerialized]
        private Event m_ProcessingEvent = new Event();
        private bool m_AllowInput;
        private bool m_ShouldActivateNextUpdate;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;

        // The caret, and the other end of the selection (equal when nothing is selected).
        private int m_CaretPosition;
        private int m_CaretSelectPosition;

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        /// <summary>Every type but Standard, Autocorrected and Custom edits a single line.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                if (value != ContentType.Standard && value != ContentType.Autocorrected && value != ContentType.Custom)
                {
                    m_LineType = LineType.SingleLine;
                }
                UpdateLabel();
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            // Unity's setter also turns contentType into Custom unless it is Standard or
            // Autocorrected. This stub only stores the line type, so the two settings can
            // disagree.
            set { m_LineType = value; }
        }

        /// <summary>The most characters the text may hold; 0 for no limit.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Mathf.Max(0, value); }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public EndEditEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        private bool multiLine
        {
            get { return m_LineType != LineType.SingleLine; }
        }

        private bool hasSelection
        {
            get { return m_CaretPosition != m_CaretSelectPosition; }
        }

        /// <summary>
        /// Sets the text as Unity does: nulls become empty, single-line fields drop line breaks and
        /// tabs, the character limit cuts the rest; onValueChanged fires only on a change.
        /// </summary>
        private void SetText(string value)
        {
            if (m_Text == value)
            {
                return;
            }
            if (value == null)
            {
                value = string.Empty;
            }
            value = value.Replace("\0", string.Empty);
            if (!multiLine)
            {
                value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
            }
            // Unity also drops characters that the content type does not allow (such as letters in
            // an IntegerNumber field) before applying the limit. This stub keeps every character.
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            m_Text = value;
            if (m_CaretPosition > m_Text.Length)
            {
                m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            }
            else if (m_CaretSelectPosition > m_Text.Length)
            {
                m_CaretSelectPosition = m_Text.Length;
            }
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null)
            {
                m_Text = string.Empty;
            }
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Focus starts in the next LateUpdate, with the whole text selected, as in Unity.</summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable())
            {
                return;
            }
            m_ShouldActivateNextUpdate = true;
        }

        private void ActivateInputFieldInternal()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            SelectAll();
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
            UpdateLabel();
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                // Cleared after activating: selecting the field asks for activation once more.
                if (!isFocused)
                {
                    ActivateInputFieldInternal();
                }
                m_ShouldActivateNextUpdate = false;
            }
        }

        /// <summary>Ends editing and fires onEndEdit; Escape during editing restores the old text first.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
            if (m_TextComponent != null && IsInteractable())
            {
                if (m_WasCanceled)
                {
                    text = m_OriginalText;
                }
                m_CaretPosition = m_CaretSelectPosition = 0;
                m_OnEndEdit.Invoke(m_Text);
                UpdateLabel();
            }
        }

        public void SelectAll()
        {
            m_CaretPosition = text.Length;
            m_CaretSelectPosition = 0;
        }

        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        /// <summary>Shows the text in the Text component (masked for passwords) and the placeholder when empty.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                bool masked = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
                m_TextComponent.text = masked ? new string(AsteriskChar, m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        /// <summary>Applies one key: editing keys, Enter and Escape end editing, other characters are typed.</summary>
        protected EditState KeyPressed(Event evt)
        {
            // Unlike Unity, this handles no Ctrl or Command shortcuts (copy, cut, paste, select
            // all), no Up or Down arrows and no word-wise caret moves. Such keys only reach the
            // character step below.
            switch (evt.keyCode)
            {
                case KeyCode.Backspace:
                    Backspace();
                    return EditState.Continue;
                case KeyCode.Delete:
                    ForwardDelete();
                    return EditState.Continue;
                case KeyCode.Home:
                    MoveCaret(0, evt.shift);
                    return EditState.Continue;
                case KeyCode.End:
                    MoveCaret(text.Length, evt.shift);
                    return EditState.Continue;
                case KeyCode.LeftArrow:
                    MoveCaret(hasSelection && !evt.shift ? Mathf.Min(m_CaretPosition, m_CaretSelectPosition) : m_CaretPosition - 1, evt.shift);
                    return EditState.Continue;
                case KeyCode.RightArrow:
                    MoveCaret(hasSelection && !evt.shift ? Mathf.Max(m_CaretPosition, m_CaretSelectPosition) : m_CaretPosition + 1, evt.shift);
                    return EditState.Continue;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    if (lineType != LineType.MultiLineNewline)
                    {
                        return EditState.Finish;
                    }
                    break;
                case KeyCode.Escape:
                    m_WasCanceled = true;
                    return EditState.Finish;
            }

            char c = evt.character;
            if (!multiLine && (c == '\t' || c == '\r' || c == '\n'))
            {
                return EditState.Continue;
            }
            if (c == '\r' || c == (char)3)
            {
                c = '\n';
            }
            // Unity also checks each typed character against the content type. This stub types any
            // character that passes this test, so number or e-mail fields accept letters and
            // spaces.
            if (c == '\t' || c == '\n' || (c >= ' ' && c != (char)127))
            {
                Append(c);
            }
            return EditState.Continue;
        }

        private void MoveCaret(int position, bool extendSelection)
        {
            m_CaretPosition = Mathf.Clamp(position, 0, text.Length);
            if (!extendSelection)
            {
                m_CaretSelectPosition = m_CaretPosition;
            }
        }

        private void DeleteSelection()
        {
            int start = Mathf.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Mathf.Max(m_CaretPosition, m_CaretSelectPosition);
            m_Text = m_Text.Substring(0, start) + m_Text.Substring(end);
            m_CaretPosition = m_CaretSelectPosition = start;
        }

        private void Backspace()
        {
            if (hasSelection)
            {
                DeleteSelection();
            }
            else if (m_CaretPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_CaretSelectPosition = m_CaretPosition - 1;
            }
            else
            {
                return;
            }
            SendOnValueChangedAndUpdateLabel();
        }

        private void ForwardDelete()
        {
            if (hasSelection)
            {
                DeleteSelection();
            }
            else if (m_CaretPosition < m_Text.Length)
            {
                m_Text = m_Text.Remove(m_CaretPosition, 1);
            }
            else
            {
                return;
            }
            SendOnValueChangedAndUpdateLabel();
        }

        private void Append(char input)
        {
            if (hasSelection)
            {
                DeleteSelection();
            }
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
            {
                return;
            }
            m_Text = m_Text.Insert(m_CaretPosition, input.ToString());
            m_CaretPosition = m_CaretSelectPosition = m_CaretPosition + 1;
            SendOnValueChangedAndUpdateLabel();
        }

        private void SendOnValueChangedAndUpdateLabel()
        {
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        /// <summary>While focused, applies the queued key events (Enter and Escape end editing).</summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused)
            {
                return;
            }
            bool consumedEvent = false;
            while (Event.PopEvent(m_ProcessingEvent))
            {
                if (m_ProcessingEvent.rawType == EventType.KeyDown)
                {
                    consumedEvent = true;
                    if (KeyPressed(m_ProcessingEvent) == EditState.Finish)
                    {
                        DeactivateInputField();
                        break;
                    }
                }
                if ((m_ProcessingEvent.type == EventType.ValidateCommand || m_ProcessingEvent.type == EventType.ExecuteCommand)
                    && m_ProcessingEvent.commandName == "SelectAll")
                {
                    SelectAll();
                    consumedEvent = true;
                }
            }
            if (consumedEvent)
            {
                UpdateLabel();
            }
            eventData.Use();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
