/*
 * Edits one send-email click action. SetUp pulls the EventEmail from the wrapped click event,
 * fills the recipient, subject and body fields, and wires listeners. The subject appears in two
 * fields, a short title and the detail title, which mirror each other on every change with
 * backslashes stripped; the recipient also has its backslashes stripped. Ending an edit in any of
 * the four fields copies the recipient, detail title and body back into the event. The detail
 * panel toggles and is clamped one frame later, in the same way as in OpenWeb.
 */
using Behaviour;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SendEmail : CanFoldEditor
{
    public Button detailBtn = null;
    public Button deleteButton = null;
    public Button closeButton = null;

    public GameObject detailRoot = null;

    public InputFieldPlus mailShortCutTitleInputField = null;
    public InputFieldPlus mailToInputField = null;
    public InputFieldPlus mailTitleInputField = null;
    public InputFieldPlus mailContentInputField = null;

    EventEmail eventEmail = null;
    public object wrapEvent;
    /// <summary>
    /// Detail panel position captured in SetUp and restored when no clamp is needed.
    /// </summary>
    Vector2 initPos;

    InspectorWindow inspectorWindow;
    protected override void Start()
    {
        base.Start();
        if (inspectorWindow != null)
            foldToggle.isOn = inspectorWindow.openEmail;
    }
    public void SetUp(InspectorWindow _inspectorWindow, object _wrapEvent)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvent = _wrapEvent;
        if (wrapEvent is TriggerClick.ClickEvent)
            eventEmail = (wrapEvent as TriggerClick.ClickEvent).ev as EventEmail;

        // Inactive objects cannot start coroutines, so the position is read immediately in that
        // case; when the object is active, the read waits one frame for layout.
        if (gameObject.activeInHierarchy)
            StartCoroutine(YieldForUIRefresh(() => initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition));
        else
            initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
        UpdateUIValuesByObj();
        AddListener();
    }

    protected override void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        inspectorWindow.openEmail = b;
    }

    void UpdateUIValuesByObj()
    {
        mailToInputField.text = eventEmail.mailTo;
        mailTitleInputField.text = eventEmail.subject;
        mailShortCutTitleInputField.text = eventEmail.subject;
        mailContentInputField.text = eventEmail.body;

        mailToInputField.garmetorText.text = eventEmail.mailTo;
        mailTitleInputField.garmetorText.text = eventEmail.subject;
        mailContentInputField.garmetorText.text = eventEmail.body;
    }

    void AddListener()
    {
        deleteButton.onClick.AddListener(DeleteBtnClick);
        detailBtn.onClick.AddListener(DetailBtnClick);
        closeButton.onClick.AddListener(DetailBtnClick);

        mailToInputField.onEndEdit.AddListener(OnAnyInputFieldEditEnd);
        mailToInputField.onValueChanged.AddListener((string value) =>
        {
            DelectIllegalCharacter(mailToInputField, value);
        });

        mailTitleInputField.onEndEdit.AddListener(OnAnyInputFieldEditEnd);
        mailTitleInputField.onValueChanged.AddListener((string value) =>
        {
            // Typing "Hi\there" in either title field leaves "Hithere" in both title fields and in
            // their garmetorText.
            mailTitleInputField.text = value.Replace("\\", "");
            mailTitleInputField.garmetorText.text = value.Replace("\\", "");

            mailShortCutTitleInputField.text = value.Replace("\\", "");
            mailShortCutTitleInputField.garmetorText.text = value.Replace("\\", "");
        });

        mailContentInputField.onEndEdit.AddListener(OnAnyInputFieldEditEnd);
        mailShortCutTitleInputField.onValueChanged.AddListener((string value) =>
        {
            mailTitleInputField.text = value.Replace("\\", "");
            mailTitleInputField.garmetorText.text = value.Replace("\\", "");

            mailShortCutTitleInputField.text = value.Replace("\\", "");
            mailShortCutTitleInputField.garmetorText.text = value.Replace("\\", "");
        });

        // On commit the subject is read from mailTitleInputField, so an edit to the short title is
        // stored through the mirroring above.
        mailShortCutTitleInputField.onEndEdit.AddListener(OnAnyInputFieldEditEnd);
    }

    void DeleteBtnClick()
    {
        TriggerBroker.Instance.clickTrigger.RemoveEvent(eventEmail);
        // Removes the event from the shared click trigger and destroys the editor at once; this
        // class has no delete callback to raise.
        DestroyImmediate(gameObject);
    }

    void DetailBtnClick()
    {
        detailRoot.SetActive(!detailRoot.activeSelf);
        StartCoroutine(YieldForUIRefresh(() => 
        {
            RectTransform rtr = detailRoot.GetComponent<RectTransform>();
            // Lifts the panel so its world y is at least its height, e.g. y 50 with height 400
            // becomes 400; otherwise it restores initPos.
            if (rtr.position.y < rtr.sizeDelta.y)
            {
                rtr.position = new Vector2(rtr.position.x, rtr.sizeDelta.y);
            }
            else
            {
                rtr.anchoredPosition = initPos;
            }
        }));
    }

    IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;
        callback.Invoke();
    }

    void OnAnyInputFieldEditEnd(string str)
    {
        UpdateObjValuesByEditor();
    }

    private void DelectIllegalCharacter(InputField field, string value)
    {
        string newstr = value.Replace("\\", "");
        field.text = newstr;
    }

    /// <summary>
    /// The short title field is not read here; it reaches the event only by mirroring into the
    /// detail title.
    /// </summary>
    void UpdateObjValuesByEditor()
    {
        eventEmail.mailTo = mailToInputField.text;
        eventEmail.subject = mailTitleInputField.text;
        eventEmail.body = mailContentInputField.text;
    }
}
