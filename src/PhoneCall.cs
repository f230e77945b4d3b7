/*
 * Edits the phone number of one dial click action. SetUp extracts the EventDial from the wrapped
 * click event, wires the listeners, then fills the input field from it. The number is written back
 * exactly as typed, and only when editing ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PhoneCall : CanFoldEditor
{
    public Action<GameObject> OnDelete;
    public Button deleteButton;
    public InputField phoneNumberInputField;
    /// <summary>
    /// Null unless the wrapped event is a TriggerClick.ClickEvent carrying an EventDial; the
    /// handlers below dereference it.
    /// </summary>
    private Behaviour.EventDial eventDial;

    public object wrapEvent;
    InspectorWindow inspectorWindow;
    protected override void Start()
    {
        base.Start();
        if (inspectorWindow != null)
            foldToggle.isOn = inspectorWindow.openPhone;
    }
    public void SetUp(InspectorWindow _inspectorWindow, object _wrapEvent)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvent = _wrapEvent;
        if (wrapEvent is Behaviour.TriggerClick.ClickEvent)
            eventDial = (wrapEvent as Behaviour.TriggerClick.ClickEvent).ev as Behaviour.EventDial;

        AddListener();
        UpdateUIValuesByObj();
    }

    protected override void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        // Keeps the phone editor's fold state on the shared window, where Start reads it back.
        inspectorWindow.openPhone = b;
    }

    void AddListener()
    {
        deleteButton.onClick.AddListener(DeleteBtnClick);
        phoneNumberInputField.onEndEdit.AddListener(OnPhoneNumberInputFieldEditEnd);
    }

    void DeleteBtnClick()
    {
        TriggerBroker.Instance.clickTrigger.RemoveEvent(eventDial);

        OnDelete?.Invoke(gameObject);
        Destroy(gameObject);
    }

    private void OnPhoneNumberInputFieldEditEnd(string str)
    {
        UpdateValuesFromUIToObj();
    }

    void UpdateValuesFromUIToObj()
    {
        eventDial.phoneNumber = phoneNumberInputField.text;
    }
    void UpdateUIValuesByObj()
    {
        phoneNumberInputField.text = eventDial.phoneNumber;
    }

}
