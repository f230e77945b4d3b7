/*
 * Asks the user for a license text: OK passes non-empty input to the Correct callback and closes
 * the popup, while Cancel turns hot keys back on, calls Cancel and closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnbinedPopup : BasicUI
{
    public Action<String> Correct = null;
    public Action Cancel = null;
    public InputField license = null;
    public Button okBtn = null;
    public Button cancelBtn = null;

    public void Setup(Action<String> inputCorrectEvent = null, Action inputCancelEvent = null)
    {
        this.Correct = inputCorrectEvent;
        this.Cancel = inputCancelEvent;

        okBtn.onClick.AddListener(OnOkBtnClicked);
        cancelBtn.onClick.AddListener(OnCancelBtnClick);
    }

    void OnOkBtnClicked()
    {
        // Empty input leaves the popup open and invokes no callback.
        if (!string.IsNullOrEmpty(license.text))
        {
            Correct(license.text);
            Dispose();
        }
    }

    private void OnCancelBtnClick()
    {
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        Cancel();
        Dispose();
    }
}
