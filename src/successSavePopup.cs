/*
 * Confirmation popup whose only action is an OK button that closes it.
 */
using UnityEngine;
using UnityEngine.UI;


public class SuccessSavePopup : BasicUI
{
    public Button okBtn = null;

    public void Setup()
    {
        okBtn.onClick.AddListener(OnOkBtnClicked);
    }

    void OnOkBtnClicked()
    {
        Dispose();
    }
}
