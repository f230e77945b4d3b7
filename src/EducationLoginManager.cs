/*
 * Runs the school-account login form. SetUp must run first: it loads the theme colors and wires
 * the field, toggle and button listeners. A click locks the inputs, shows the loading overlay and
 * sends the school, account and password. On success the user and login record are updated, and
 * the record is written to an encrypted file. Only after that write are payment data and the
 * editor config fetched and the home page opened. Failures become a LoginError, which picks a
 * localized message, error-colored fields or a popup; a duplicate-session error offers a retry
 * with the force flag set.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using I2.Loc;

public class EducationLoginManager : MonoBehaviour
{
    public struct SchoolData
    {
        public string id;
        public string name;
    }

    /// <summary>
    /// Cases handled by ShowUserErrorFeedBack. The first three come from server messages in
    /// EduLoginErrorCallback, and the last from a failed editor-config request.
    /// </summary>
    public enum LoginError
    {
        MatchError,
        SessionInvalid,
        NetworkConnectError,
        ThirdPartyLoginError,
        ErrorReceiveEditorConfig
    }

    private ThirdPartyUserInfo thirdPartyUserInfo;

    public WebRequestBase loginRequest;

    public InputField schoolInputField;
    public InputField accountInputField;
    public Toggle showPasswordToggle;
    public InputField passwordInputField;

    public Text userErrorText;

    public Button loginBtn;

    public EducationLogin educationLogin;

    public Color defaultColor;
    public Color errorColor;
    public Color editingColor;
    public Color disableColor;

    /// <summary>
    /// Record passed in by SyncDataToPage. It must be set before a login succeeds, because success
    /// writes the edu fields into it and saves the whole record to loginData.filePath.
    /// </summary>
    private LoginData loginData;


    /// <summary>
    /// Overwrites the four color fields with theme colors, so values set in the inspector are
    /// replaced, and then registers the listeners.
    /// </summary>
    public void SetUp()
    {
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey4), out defaultColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Red2), out errorColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Blue3), out editingColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey4), out disableColor);

        AssignAction();
    }

    private void AssignAction()
    {
        accountInputField.onValueChanged.AddListener(OnAccountInputFieldChange);
        passwordInputField.onValueChanged.AddListener(OnPasswordInputFieldChange);


        // Toggling switches between plain and masked text. ForceLabelUpdate redraws the text
        // already entered rather than waiting for the next edit.
        showPasswordToggle.onValueChanged.AddListener((bool isOn) =>
        {
            passwordInputField.contentType = (isOn) ? InputField.ContentType.Standard : InputField.ContentType.Password;
            passwordInputField.ForceLabelUpdate();
        });

        // A click with an empty account or password is ignored: no request is sent and no error is
        // shown.
        loginBtn.onClick.AddListener(() => { if (!string.IsNullOrEmpty(accountInputField.text) && !string.IsNullOrEmpty(passwordInputField.text)) { LoginBtnClicked(); } });
    }

    /// <summary>
    /// Only non-empty stored values replace field text. For example, a record with edu_school ""
    /// and edu_account "a1" leaves the school field as typed and sets the account field to a1.
    /// </summary>
    public void SyncDataToPage(LoginData _loginData)
    {
        loginData = _loginData;
        schoolInputField.text = (string.IsNullOrEmpty(loginData.edu_school)) ? schoolInputField.text : loginData.edu_school;
        accountInputField.text = (string.IsNullOrEmpty(loginData.edu_account)) ? accountInputField.text : loginData.edu_account;
        passwordInputField.text = (string.IsNullOrEmpty(loginData.edu_password)) ? passwordInputField.text : loginData.edu_password;
    }

    public void CancelPreLoginRequest()
    {
        if (loginRequest != null)
        {
            loginRequest.Canacel();
            loginRequest = null;
        }
    }

    public void LoginBtnClicked()
    {
        // The earlier request is cancelled and old error colors and text are cleared before the
        // inputs lock, so nothing stale carries into the new attempt.
        CancelPreLoginRequest();
        SetDefaultUserInput();
        SwitchUserInputs(false);

        SwitchLoadingIcon(true);

        // The final false asks for a normal login; ShowForceLoginAlarm sends the same request with
        // true. An empty errorMsg counts as success.
        new EduLoginRequest(schoolInputField.text,accountInputField.text,passwordInputField.text, false).Run((json, errorMsg) => 
        {
            if (string.IsNullOrEmpty(errorMsg))
            {
                EduLoginCorrectCallback();
                return;
            }

            EduLoginErrorCallback(errorMsg);
        });
    }

    /// <summary>
    /// The user's picture is replaced by the third-party icon only when an icon exists and the
    /// picture is still the default from the first SettingData entry, so a custom picture is kept.
    /// </summary>
    private void EduLoginCorrectCallback()
    {
        UserData userData = User.Instance.userData;
        SettingData settingData = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;

        if (!string.IsNullOrEmpty(thirdPartyUserInfo.userIconUrl) && userData.head_pic == settingData.default_head_pic)
        {
            userData.head_pic = thirdPartyUserInfo.userIconUrl;
        }

        HyperComment.Instance.is_edu = true;
        // The typed credentials go into loginData before WriteRecordFile, because
        // ParseValueToRecordJson reads them from there.
        loginData.edu_school = schoolInputField.text;
        loginData.edu_account = accountInputField.text;
        loginData.edu_password = passwordInputField.text;
        // The config load starts only after the encrypted write reports it is done.
        WriteRecordFile(() => GetEditorConfig());
    }

    private void WriteRecordFile(System.Action onFinished)
    {
        var recordJson = ParseValueToRecordJson();
        string scriptContent = recordJson.ToString();
        
        Debug.Log(loginData.filePath);
        ValvovexEncryption.EncrypContentAsFile(loginData.filePath, scriptContent, () =>
        {
            onFinished.Invoke();
        });
    }

    /// <summary>
    /// Builds the full record, not just the edu fields, so saving a school login keeps the stored
    /// account, password, server, session key and camera mode.
    /// </summary>
    private JObject ParseValueToRecordJson()
    {
        var json = new JObject
            {
                { "account", loginData.account},
                { "password", loginData.password},
                { "is_remember_password", loginData.is_remember_password},
                { "server_location", loginData.server_location},
                { "session_key", loginData.session_key},
                { "vr_mode", HyperComment.Instance.simulateCamera},
                { "edu_school",loginData.edu_school},
                { "edu_account",loginData.edu_account},
                { "edu_password",loginData.edu_password}
            };

        return json;
    }

    private void EduLoginErrorCallback(string msg)
    {
        SwitchUserInputs(true);
        SwitchLoadingIcon(false);

        // Exact message strings pick the case. "password error" gives MatchError, "account
        // duplicate login" gives SessionInvalid, and any other text is reported as a connection
        // error.
        switch (msg)
        {
            case "code error":
            case "client not exist":
            case "user_id not exist":
            case "password error":
                ShowUserErrorFeedBack(LoginError.MatchError);
                break;
            case "account duplicate login":
                ShowUserErrorFeedBack(LoginError.SessionInvalid);
                break;
            default:
                ShowUserErrorFeedBack(LoginError.NetworkConnectError);
                break;
        }
    }

    /// <summary>
    /// Declared async void, so its caller does not wait for it. Payment data is set up before
    /// either branch, which means both the offline and online paths reach the home page with it
    /// loaded.
    /// </summary>
    private async void GetEditorConfig()
    {
        await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
        SwitchLoadingIcon(true);

        // Offline, no request is sent: the setting data is renewed and one new SettingData is
        // added with default map position lat 0, lng 0.
        if (HyperComment.Instance.offlineMode)
        {
            SwitchLoadingIcon(false);
            DataStorage.Instance.SettingData.RenewData(true);
            var temp = new SettingData();
            JObject defaultMapPos = new JObject { { "lat", 0f }, { "lng", 0f } };
            temp.default_map_pos = defaultMapPos;
            DataStorage.Instance.SettingData.AddData(temp);
            ToHomePage();
            return;
        }

        new GetEditorConfig().Run((jsonData, errorMsg) =>
        {
            SwitchLoadingIcon(false);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                ShowUserErrorFeedBack(LoginError.ErrorReceiveEditorConfig);
                return;
            }

            ToHomePage();
        });
    }

    /// <summary>
    /// Every case re-enables the inputs and removes the overlay. Only MatchError and SessionInvalid
    /// color the fields with errorColor, and the last two cases show a popup instead of inline
    /// text.
    /// </summary>
    public void ShowUserErrorFeedBack(LoginError errorType)
    {
        SwitchUserInputs(true);
        SwitchLoadingIcon(false);

        switch (errorType)
        {
            case LoginError.MatchError:
                userErrorText.GetComponent<Localize>().Term = "Msg/AccountMatchError";
                SetErrorUserInputField();
                break;
            case LoginError.SessionInvalid:
                userErrorText.GetComponent<Localize>().Term = "Msg/AccountSessionInvalid";
                SetErrorUserInputField();
                ShowForceLoginAlarm();
                break;
            case LoginError.NetworkConnectError:
                userErrorText.GetComponent<Localize>().Term = "Msg/Networking/ErrorConnectServer";
                break;
            case LoginError.ThirdPartyLoginError:
                PopupView.ShowSimpleAlarmPopup("Msg/AccountThirdPartyError");
                break;
            case LoginError.ErrorReceiveEditorConfig:
                PopupView.ShowSimpleAlarmPopup("Msg/ErrorReceiveEditorConfig");
                break;
        }
    }

    public void SetDefaultUserInput()
    {
        SetUIColorNormalToDefaultColor(accountInputField.GetComponent<UIColorHandler>());
        SetUIColorNormalToDefaultColor(passwordInputField.GetComponent<UIColorHandler>());
        userErrorText.text = "";
    }

    private void SetUIColorNormalToDefaultColor(UIColorHandler uiColor)
    {
        uiColor.UIItemList[0].normalColor = defaultColor;
    }

    private void SetUIColorNormalToErrorColor(UIColorHandler uiColor)
    {
        uiColor.UIItemList[0].normalColor = errorColor;
    }

    public void SwitchLoadingIcon(bool flag)
    {
        if (flag)
        {
            Loading.Instance.Show(100, LocalizationManager.GetTranslation("Msg/Loading"), 0);
        }
        else
        {
            Loading.Instance.Remove();
        }
    }

    public void SwitchUserInputs(bool flag)
    {
        SwitchAccountInput(flag);
        SwitchPasswordInput(flag);
        SwitchLoginBtn(flag);
    }

    public void SwitchAccountInput(bool flag)
    {
        accountInputField.interactable = flag;
    }

    public void SwitchPasswordInput(bool flag)
    {
        passwordInputField.interactable = flag;
    }

    public void SwitchLoginBtn(bool flag)
    {
        loginBtn.interactable = flag;
    }

    public void SetErrorUserInputField()
    {
        SetUIColorNormalToErrorColor(accountInputField.GetComponent<UIColorHandler>());
        SetUIColorNormalToErrorColor(passwordInputField.GetComponent<UIColorHandler>());
    }

    public void ShowForceLoginAlarm()
    {
        // Confirming repeats the login with the force flag true, using the current field text. The
        // result goes through the same callbacks, so another duplicate-session reply opens this
        // popup again.
        PopupView.ShowAlarmPopup("Msg/AccountRequrstForceLogin", userErrorText.text, () =>
        {
            CancelPreLoginRequest();
            new EduLoginRequest(schoolInputField.text, accountInputField.text, passwordInputField.text, true).Run((json, errorMsg) =>
            {
                if (string.IsNullOrEmpty(errorMsg))
                {
                    EduLoginCorrectCallback();
                    return;
                }

                EduLoginErrorCallback(errorMsg);
            });
        });
    }

    private void ToHomePage()
    {
        MainMono.Instance.ChangeToHomePage();
    }

    /// <summary>
    /// Typing in a field clears the error color of that field only; userErrorText stays until the
    /// next SetDefaultUserInput.
    /// </summary>
    private void OnAccountInputFieldChange(string str)
    {
        SetUIColorNormalToDefaultColor(accountInputField.GetComponent<UIColorHandler>());
    }

    private void OnPasswordInputFieldChange(string str)
    {
        SetUIColorNormalToDefaultColor(passwordInputField.GetComponent<UIColorHandler>());
    }
}
