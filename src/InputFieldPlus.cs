/*
 * Extends InputField so that a second Text, garmetorText, shows the value while the field is
 * unfocused. It also guesses from key presses whether an input method is composing, so that Enter
 * does not end editing mid-composition. Setup runs once from OnEnable, hides the real text and
 * keeps garmetorText in step through onValueChanged. OnSelect and OnDeselect swap which of the two
 * texts is visible and flip the hot-key flag. OnUpdateSelected replaces the base event loop and
 * runs each queued key event through the guess before KeyPressed, while SetText writes a value
 * straight to garmetorText, trimmed to an estimated width.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Handle input text event.
/// </summary>
public class InputFieldPlus : InputField,IDeselectHandler
{
    /// <summary>
    /// Reused for every event popped in OnUpdateSelected, so no Event is allocated per key.
    /// </summary>
    private Event m_ProcessingEvent = new Event();
    public Text garmetorText;
    /// <summary>
    /// Raised right after the base select and deselect handling; nothing is raised when no handler
    /// is subscribed.
    /// </summary>
    public event System.Action StartSelect;
    public event System.Action EndSelect;

    /// <summary>
    /// State of the composition guess. While checkTyping is false, the next KeyDown resets
    /// isTypingChinese, shiftPressed, checkTime and deleteKeyCount; compositionStringLength
    /// survives these resets.
    /// </summary>
    bool checkTyping;
    bool isTypingChinese;
    bool shiftPressed;
    int checkTime;
    int deleteKeyCount;
    int compositionStringLength;

    private BaseInput input
    {
        // Null when there is no current EventSystem or it has no input module.
        get { return (EventSystem.current && EventSystem.current.currentInputModule) ? EventSystem.current.currentInputModule.input : null; }
    }

    public override void OnUpdateSelected(BaseEventData eventData)
    {
        // An unfocused field leaves the queued events untouched.
        if (!isFocused)
            return;

        bool consumedEvent = false;
        // Drains the IMGUI event queue one event at a time into m_ProcessingEvent.
        while (Event.PopEvent(m_ProcessingEvent))
        {
            // Typing.
            EditState kpEdit;
            if (m_ProcessingEvent.rawType == EventType.KeyDown)
            {
                #region Event2.0

                // Starts a fresh guess at the first key press after the previous guess ended.
                if(!checkTyping)
                {
                    checkTyping = true;
                    isTypingChinese = false;
                    shiftPressed = false;
                    checkTime = 0;
                    deleteKeyCount = 0;
                }
                
                if (m_ProcessingEvent.shift)
                {
                    // Stays set until the next reset, so one shifted key makes every later space
                    // count double.
                    shiftPressed = true;
                }

                if (!IsEnterOrReturnKey(m_ProcessingEvent.keyCode))
                {
                    // Backspace and Delete count against the spaces, and a text of at most one
                    // character clears that count.
                    if (IsDeleteKey(m_ProcessingEvent.keyCode))
                    {
                        deleteKeyCount++;
                        if (text.Length <= 1)
                        {
                            deleteKeyCount = 0;
                        }
                    }
                    else if (IsGeneralZhuYinKey(m_ProcessingEvent.keyCode))
                    {
                        // A space or full-width space adds 2 to checkTime when shift was seen and
                        // 1 otherwise, while any other character ends this guess; the else branch
                        // below applies the same rule.
                        if (m_ProcessingEvent.character == ' ' || m_ProcessingEvent.character == '　')
                        {
                            if (shiftPressed)
                            {
                                checkTime += 2;
                            }
                            else
                            {
                                checkTime += 1;
                            }
                        }
                        else
                        {
                            checkTyping = false;
                        }
                    }
                    else
                    {
                        if (m_ProcessingEvent.character == ' ' || m_ProcessingEvent.character == '　')
                        {
                            if (shiftPressed)
                            {
                                checkTime += 2;
                            }
                            else
                            {
                                checkTime += 1;
                            }
                        }
                        else
                        {
                            checkTyping = false;
                        }
                    }
                    
                }

                // Composition is assumed while checkTime exceeds deleteKeyCount. Example: two
                // plain spaces then one Backspace give 2 > 1, so isTypingChinese is true; a second
                // Backspace gives 2 <= 2 and clears it.
                if(checkTime > 0)
                {
                    if(checkTime <= deleteKeyCount)
                    {
                        isTypingChinese = false;
                    }
                    else
                    {
                        isTypingChinese = true;
                    }
                    
                }
                // When a composition of N characters has just ended (compositionString is now
                // empty) and more than N events are still queued, N of them are popped and dropped
                // without processing; otherwise the stored length is cleared.
                if (Event.GetEventCount() > 0 && input.compositionString.Length == 0 && compositionStringLength > 0) 
                {
                    if (Event.GetEventCount() > compositionStringLength)
                    {
                        while(compositionStringLength > 0)
                        {
                            Event.PopEvent(m_ProcessingEvent);
                            compositionStringLength--;
                        }
                    }
                    else
                    {
                        compositionStringLength = 0;
                    }
        
                }

                consumedEvent = true;
                kpEdit = KeyPressed(m_ProcessingEvent);
                // Enter during a guessed composition becomes Continue, so it does not finish
                // editing, and the guess ends.
                if(IsEnterOrReturnKey(m_ProcessingEvent.keyCode) && isTypingChinese)
                {
                    kpEdit = EditState.Continue;
                    checkTyping = false;
                }
                
                if (kpEdit == EditState.Finish)
                {
                    // Finish deactivates the field and leaves the rest of the queue unpopped for
                    // this call.
                    DeactivateInputField();
                    checkTyping = false;
                    break;
                }

                #endregion
            }

            // Records the composition length after every event, key or not, for the check above.
            if(input.compositionString.Length > 0)
            {
                compositionStringLength = input.compositionString.Length;
            }

            // Process any attempts to do selection before it gets clobbered by other events.
            switch (m_ProcessingEvent.type)
            {
                case EventType.ValidateCommand:
                case EventType.ExecuteCommand:
                    {
                        // SelectAll is the only command handled here, and it also counts as a
                        // consumed event.
                        if (m_ProcessingEvent.commandName == "SelectAll")
                        {
                            SelectAll();
                            consumedEvent = true;
                        }
                    }
                    break;
            }
        }

        // The label is redrawn once per call rather than once per event.
        if (consumedEvent)
            UpdateLabel();

        eventData.Use();
    }

    /// <summary>
    /// Setup clears this flag, so OnEnable sets up only on the first enable, and not at all if
    /// Setup already ran.
    /// </summary>
    bool needInit = true;
    protected override void OnEnable()
    {
        if (needInit)
        {
            Setup();
        }
        base.OnEnable();
    }

    /// <summary>
    /// The real text component is kept transparent while unfocused, and garmetorText shows the
    /// value instead, masked for passwords. An existing sibling named "GarmetorText" is reused;
    /// otherwise the text object is cloned right after it.
    /// </summary>
    public void Setup()
    {
        needInit = false;

        if (garmetorText == null)
        {
            // Stays true until a Text named "GarmetorText" is found under the real text's parent,
            // the parent itself included.
            bool done = true;
            GameObject textgo = (textComponent).gameObject;

            foreach (var item in textgo.transform.parent.GetComponentsInChildren<Text>())
            {
                if (item.name == "GarmetorText")
                {
                    garmetorText = item;
                    done = false;
                    break;
                }
            }

            if (done)
            {
                // The clone copies the real text object with its position, rotation and parent; at
                // the next sibling index it draws after the original.
                garmetorText = Instantiate(textgo, (textComponent).rectTransform.position, (textComponent).rectTransform.rotation, (textComponent).transform.parent).GetComponent<Text>();
                garmetorText.gameObject.name = "GarmetorText";
                // Clicks pass through the clone to the field beneath.
                garmetorText.raycastTarget = false;
                garmetorText.horizontalOverflow = HorizontalWrapMode.Wrap;
                garmetorText.transform.SetSiblingIndex((textComponent).transform.GetSiblingIndex() + 1);
            }
        }

        // Color entries aimed at the real text are moved to garmetorText, which is the one visible
        // while unfocused.
        if (GetComponent<UIColorHandler>() != null)
        {
            foreach (var item in GetComponent<UIColorHandler>().UIItemList)
            {
                // Entries are matched by GameObject name, so every entry whose object shares the
                // real text's name is moved.
                if (item.UIItem.name == textComponent.name)
                {
                    item.UIItem = garmetorText;
                }
            }
        }

        // Made fully transparent rather than disabled, so the component stays active while
        // garmetorText is the one seen.
        m_TextComponent.color = new Color(0, 0, 0, 0);

        onValueChanged.AddListener((string value) =>
        {
            // A password value shows one '*' per character, so "abc" becomes "***"; other content
            // types are copied as typed.
            if (contentType == ContentType.Password)
            {
                string temp = "";
                for (int i = 0; i < value.Length; i++)
                {
                    temp = temp + "*";
                }
                garmetorText.text = temp;
            }
            else
            {
                garmetorText.text = value;
            }
        });
    }

    /// <summary>
    /// Per-character width weights from the last SetText call, read backwards when trimming.
    /// </summary>
    private List<float> textLength;
    public void SetText(string value)
    {
        textLength = new List<float>();
        float singleLineWidth = 0f;
        // Characters IsChinese accepts, and anything that is not an ASCII letter, weigh 2;
        // uppercase letters weigh 1.4 and lowercase 1.2. Each weight is scaled by half the real
        // text's font size, so "Ab" at size 20 gives 14 + 12 = 26.
        foreach (char c in value)
        {
            if (IsChinese(c))
            {//中文
                textLength.Add(2f);
            }
            else if (IsUpperCap(c))
            {//大寫
                textLength.Add(1.4f);
            }
            else if (IsLowerCap(c))
            {//小寫
                textLength.Add(1.2f);
            } 
            else
            {
                textLength.Add(2f);
            }

            singleLineWidth += textLength[textLength.Count - 1] * textComponent.fontSize * 0.5f;
        }

        


        int deleteCount = 0;
        garmetorText.text = value;
        // Only a single-line field with a positive rect width is trimmed, one trailing character
        // at a time, subtracting that character's weight until the estimate fits. Example: an
        // estimate of 26 in a 20-wide rect drops 'b' (12), leaving "A" at 14.
        while (singleLineWidth > garmetorText.rectTransform.rect.width && garmetorText.rectTransform.rect.width > 0 && lineType == LineType.SingleLine && garmetorText.text.Length > 0)
        {
            singleLineWidth -= textLength[textLength.Count - 1 - deleteCount] * textComponent.fontSize * 0.5f;

            garmetorText.text = garmetorText.text.Remove(garmetorText.text.Length - 1);
            deleteCount++;
        }
    }

    //中文
    private bool IsChinese(char c)
    {
        // Any test that matches sets the flag and none clears it, so c is accepted when it lies in
        // at least one listed range.
        bool isChinese = false;

        if (c >= (char)0x300C) isChinese = true; //12300
        if ((c >= (char)0x4E00) && (c <= (char)0x9FFF)) isChinese = true; //19968 ~ 40959
        if ((c >= (char)0x3400) && (c <= (char)0x4DBF)) isChinese = true; //13312 ~ 19903
        if ((c >= 0x20000) && (c <= 0x2A6DF)) isChinese = true; //131072 ~ 173791
        if ((c >= 0x2A700) && (c <= 0x2B73F)) isChinese = true; //173824 ~ 177983
        if ((c >= 0x2B740) && (c <= 0x2B81F)) isChinese = true; //177984 ~ 178207
        if ((c >= 0x2B820) && (c <= 0x2CEAF)) isChinese = true; //178208 ~ 183983
        if ((c >= (char)0xF900) && (c <= (char)0xFAFF)) isChinese = true; //63744 ~ 64255
        if ((c >= (char)0x3300) && (c <= (char)0x33FF)) isChinese = true; //13056 ~ 13311
        if ((c >= (char)0xFE30) && (c <= (char)0xFE4F)) isChinese = true; //65072 ~ 65103
        if ((c >= (char)0xF900) && (c <= (char)0xFAFF)) isChinese = true; //63744 ~ 64255
        if ((c >= 0x2F800) && (c <= 0x2FA1F)) isChinese = true; //194560 ~ 195103
        return isChinese;
    }

    //大寫英文
    private bool IsUpperCap(char c)
    {
        // ASCII 'A' to 'Z'.
        if (c >= 65 && c <= 90)
        {
            return true;
        }

        return false;
    }
    //小寫英文
    private bool IsLowerCap(char c)
    {
        // ASCII 'a' to 'z'.
        if (c >= 97 && c <= 122)
        {
            return true;
        }

        return false;
    }
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        if (StartSelect != null)
            StartSelect();

        if (HotKey.HotKeyReader.Instance != null)
            HotKey.HotKeyReader.Instance.allowHotKey = false;

        // The real text takes garmetorText's colour, so colours applied to garmetorText carry over
        // while editing, and garmetorText is hidden.
        m_TextComponent.color = garmetorText.color;
        garmetorText.enabled = false;
    }

    private bool IsChinese(string text)
    {
        return text.Any(c => ((c >= (char)0x4E00) && (c <= 0x2FA1F)));
    }

    bool IsEnterOrReturnKey(KeyCode key)
    {
        if ((key == KeyCode.Return) || (key == KeyCode.KeypadEnter))
        {
            return true;
        }
        return false;
    }

    bool IsDeleteKey(KeyCode key)
    {
        if (key == KeyCode.Backspace || key == KeyCode.Delete)
        {
            return true;
        }
        return false;
    }

    bool IsMouse(KeyCode key)
    {
        if (key == KeyCode.Mouse0 || key == KeyCode.Mouse1)
        {
            return true;
        }
        return false;
    }

    bool IsGeneralZhuYinKey(KeyCode key)
    {
        int intKey = (int)key;

        // Accepts the KeyCode values in the listed ranges plus the two single values.
        if ((intKey > 96 && intKey < 123) || (intKey > 47 && intKey < 58) || (intKey == 32) || (intKey == 59) || (intKey > 43 && intKey < 48))
        {
            return true;
        }

        return false;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        if (EndSelect != null)
            EndSelect();

        if (HotKey.HotKeyReader.Instance != null)
            HotKey.HotKeyReader.Instance.allowHotKey = true;

        // Reverses OnSelect and copies what the real text component shows into garmetorText,
        // replacing any trimming SetText did.
        m_TextComponent.color = new Color(0, 0, 0, 0);
        garmetorText.enabled = true;
        garmetorText.text = m_TextComponent.text;
    }
}
