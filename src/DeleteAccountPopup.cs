/*
 * Asks the user to confirm account deletion. Third-party accounts must type a localized
 * confirmation phrase, and other accounts must enter the password held in the local user data. A
 * match sends the delete request and disposes the popup if it succeeds. A mismatch or a failed
 * request shows the error message instead.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DeleteAccountPopup : BasicUI
{
    public Text infoText;
    public InputFieldPlus passwordInputField;
    public GameObject errorMsg;
    public Button cancelBtn, confirmBtn;

    public void SetUp()
    {
        UpdateUI();
        AddListener();
    }

    private void UpdateUI()
    {
        // Third-party accounts see a different prompt, which matches the phrase check in Confirm.
        if (User.Instance.ACCOUNTTYPE == "third_party")
        {
            infoText.text = LocalizationManager.GetTranslation("Popup/DeleteAccount/DeletcAccount_ThirdPartyLogin");
        }
        else
        {
            infoText.text = LocalizationManager.GetTranslation("Popup/DeleteAccount/DeletcAccount");
        }
    }

    private void AddListener()
    {
        confirmBtn.onClick.AddListener(Confirm);
        cancelBtn.onClick.AddListener(Cancel);
        // Any edit hides the error again, so the error only reflects the latest attempt.
        passwordInputField.onValueChanged.AddListener((_) =>
        {
            if (errorMsg.activeSelf)
            {
                errorMsg.SetActive(false);
            }
        });
    }

    public async void Confirm()
    {
        if (User.Instance.ACCOUNTTYPE == "third_party")
        {
            // The expected phrase is the translation of a term, so the text to type depends on the
            // current language.
            if (passwordInputField.text == LocalizationManager.GetTranslation("Popup/DeleteAccount/DeletcAccount_ThirdPartyLoginKey"))
            {

                // The result flag under data decides success; when it is false the popup stays
                // open and shows the error.
                if ((bool)(await APISender.Instance.DeleteAccount(User.Instance.ID))["data"]["result"])
                {
                    Dispose();
                }
                else
                {
                    errorMsg.SetActive(true);
                }
            }
            else
            {
                errorMsg.SetActive(true);
            }
        }
        else if (passwordInputField.text == User.Instance.userData.password)
        {
            if ((bool)(await APISender.Instance.DeleteAccount(User.Instance.ID))["data"]["result"])
            {
                Dispose();
            }
            else
            {
                errorMsg.SetActive(true);
            }
        }
        else
        {
            errorMsg.SetActive(true);
        }
    }

    public void Cancel()
    {
        Dispose();
    }

}
