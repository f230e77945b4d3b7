/*
 * Static entry point for alert dialogs, each built as an AlarmPopup view through UICreator. A
 * private singleton keeps two slots: currectPopup for ordinary alerts, and spectialPopup for the
 * quit and error dialogs. Every Show method destroys whatever its slot holds before creating the
 * new popup, so each slot tracks at most one. The overloads only fill in defaults such as
 * "Generic/ButtonOk" and pass on to CreateAlarm, which hands a JObject of texts plus the callbacks
 * to AlarmPopup.Setup.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PopupView
{
    /// <summary>
    /// All state lives on this one instance, reached only through the static methods.
    /// </summary>
    private static PopupView Instance { get; } = new PopupView();

    /// <summary>
    /// Popup tracked by RemovePopup, HasPopup and IsCheck. The special slot below is managed
    /// separately, so one of each can be open at once.
    /// </summary>
    private BasicUI currectPopup;
    private BasicUI spectialPopup;

    public static void ShowSimpleAlarmPopup(string msg)
    {
        RemovePopup();
        // Cancel callback and label are both null here, whereas the ShowAlarmPopup chain always
        // supplies a cancel callback and label.
        Instance.currectPopup = Instance.CreateAlarm(
            msg,
            "Generic/TitleError",
            () => { },
            "Generic/ButtonOk",
            null,
            null);
    }

    public static void ShowSimpleAlarmPopup(string msg, string title)
    {
        RemovePopup();
        Instance.currectPopup = Instance.CreateAlarm(
            msg,
            title,
            () => { },
            "Generic/ButtonOk",
            null,
            null);
    }

    /// <summary>
    /// The only variant that sets showCheckBox. While this popup is still the current one, IsCheck
    /// reads its checkbox state.
    /// </summary>
    public static void ShowSimpleAlarmPopupWithCheckbox(string msg, string title, Action okCallback, string okBtnLabel)
    {
        RemovePopup();
        Instance.currectPopup = Instance.CreateAlarm(
            msg,
            title,
            okCallback,
            okBtnLabel,
            () => { },
            null,
            true);
    }

    /// <summary>
    /// Defaults the button label and defers to the four-argument overload.
    /// </summary>
    public static void ShowSimpleAlarmPopup(string msg, string title, Action okCallback)
    {
        ShowSimpleAlarmPopup(msg, title, okCallback, "Generic/ButtonOk");
    }

    public static void ShowSimpleAlarmPopup(string msg, string title, Action okCallback, string okBtnLabel)
    {
        RemovePopup();
        Instance.currectPopup = Instance.CreateAlarm(
            msg,
            title,
            okCallback,
            okBtnLabel,
            () => { },
            null);
    }

    /// <summary>
    /// The ShowAlarmPopup overloads chain down to the six-argument one. Along the way they fill in
    /// the title "Generic/TitleWarning", the OK label "Generic/ButtonOk", the cancel label
    /// "Generic/ButtonCancel" and a no-op cancel callback as needed.
    /// </summary>
    public static void ShowAlarmPopup(string msg, Action okCallback)
    {
        ShowAlarmPopup(msg, "Generic/TitleWarning", okCallback);
    }

    public static void ShowAlarmPopup(string msg, string title, Action okCallback)
    {
        ShowAlarmPopup(msg, title, okCallback, "Generic/ButtonOk");
    }

    public static void ShowAlarmPopup(string msg, string title, Action okCallback, string okBtnLabel)
    {
        ShowAlarmPopup(msg, title, okCallback, okBtnLabel, "Generic/ButtonCancel");
    }

    public static void ShowAlarmPopup(string msg, string title, Action okCallback, string okBtnLabel, string cancelBtnLabel)
    {
        ShowAlarmPopup(msg, title, okCallback, okBtnLabel, ()=>{}, cancelBtnLabel);
    }

    public static void ShowAlarmPopup(string msg, string title, Action okCallback, string okBtnLabel, Action cancelCallback, string cancelBtnLabel)
    {
        RemovePopup();
        Instance.currectPopup = Instance.CreateAlarm(
            msg,
            title,
            okCallback,
            okBtnLabel,
            cancelCallback,
            cancelBtnLabel);
    }

    /// <summary>
    /// Uses the special slot, so RemovePopup leaves it alone, and showing it does not close an
    /// ordinary popup.
    /// </summary>
    public static void ShowWantsToQuitPopup(string msg, string title, Action okCallback, string okBtnLabel, Action cancelCallback, string cancelBtnLabel)
    {
        RemoveSpectialPopup();
        Instance.spectialPopup = Instance.CreateAlarm(msg, title, okCallback, okBtnLabel, cancelCallback, cancelBtnLabel);
    }

    /// <summary>
    /// Cancelling calls Application.Quit, which Unity ignores when running in the editor.
    /// </summary>
    public static void ShowErrorPopup(string msg, Action okCallback)
    {
        RemoveSpectialPopup();
        Instance.spectialPopup = Instance.CreateAlarm(
            msg,
            "Generic/TitleError",
            okCallback,
            "Generic/ButtonOk",
            () => { Application.Quit(); },
            "Generic/ButtonCancel");
    }

    public static void RemovePopup()
    {
        Instance.RemoveExistingPopup();
    }

    public static bool HasPopup()
    {
        return Instance.currectPopup != null;
    }

    public static void RemoveSpectialPopup()
    {
        Instance.RemoveExistingSpectialPopup();
    }

    private BasicUI CreateAlarm(string msg, string title, Action okCallback = null, string btnOkLabel = null, Action cancelCallback = null, string btnCancelLabel = null, bool showCheckBox = false)
    {
        AlarmPopup popup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
        popup.Setup(new JObject()
        {
            {"title", title },
            {"content", msg},
            {"firstBtn", btnOkLabel },
            {"secondBtn", btnCancelLabel },
            {"showCheckBox", showCheckBox }
        }, okCallback, cancelCallback);
        return popup;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the field is cleared at once, so HasPopup
    /// reports false immediately.
    /// </summary>
    private void RemoveExistingPopup()
    {
        if (currectPopup)
        {
            UnityEngine.Object.Destroy(currectPopup.gameObject);
            currectPopup = null;
        }
    }

    private void RemoveExistingSpectialPopup()
    {
        if (spectialPopup)
        {
            UnityEngine.Object.Destroy(spectialPopup.gameObject);
            spectialPopup = null;
        }
    }

    /// <summary>
    /// Returns false when no ordinary popup is tracked; otherwise it reads isCheck from that popup
    /// as an AlarmPopup.
    /// </summary>
    public static bool IsCheck()
    {
        if (Instance.currectPopup == null) { return false; }
        return (Instance.currectPopup as AlarmPopup).isCheck;
    }

}
