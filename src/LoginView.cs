/*
 * Drives the login screen. Setup builds a LoginMediator and wires the buttons, fields, toggles and
 * dropdown either to mediator methods or to local handlers. The mediator side can then call the
 * public methods to lock inputs, show errors, mask a bound license and show popups. Setup must run
 * first, because the listeners and Dispose use the mediator it creates. Switching between the main
 * login panel and the license or education panel only records a mode and a target page; Update
 * then slides both panels each frame. The login, offline and ghost buttons act only while the mode
 * is InternationalLogin.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginView : BasicUI
{
    public UnityEngine.UI.InputField accountInputField;
    public Toggle showPasswordToggle;
    public UnityEngine.UI.InputField passwordInputField;
    public UnityEngine.UI.Button forgetPasswordBtn;
    public UnityEngine.UI.Button registerBtn;
    public Dropdown serverlocation;

    public UnityEngine.UI.InputField licenseInputField;
    public UnityEngine.UI.Text licenseInputFieldText_Placeholder;
    public UnityEngine.UI.Text licenseInputField_Text;
    public UnityEngine.UI.Text licenseButtonText;

    public UnityEngine.UI.Button switchLicenseBtn;
    public UnityEngine.UI.Button switchLicenseToLoginBtn;
    public UnityEngine.UI.Button switchEduBtn;
    public UnityEngine.UI.Button switchEduToLoginBtn;
    public UnityEngine.UI.Button bindLicenseBtn;
    public UnityEngine.UI.Button loginBtn;
    public UnityEngine.UI.Button offlineLoginBtn;
    public UnityEngine.UI.Button ghostLoginBtn;
    public UnityEngine.UI.Button quitBtn;

    public GameObject SignUpRoot;
    public GameObject ForgetPasswordRoot;
    public GameObject SerialNumberRoot;
    public GameObject LoginRoot;
    public GameObject EducationLoginPage;

    public GameObject NormalLoginRoot;
    public GameObject OfflineLoginRoot;

    public UnityEngine.UI.Text userErrorText;
    public UnityEngine.UI.Text licenseErrorText;

    /// <summary>
    /// InitUI overwrites the Inspector values of these colors with theme codes; defaultColor and
    /// disableColor both come from Grey4.
    /// </summary>
    public Color defaultColor;
    public Color errorColor;
    public Color editingColor;
    public Color disableColor;

    [Header("Toggle")]
    public Toggle rememberPassword;
    public UnityEngine.UI.Image ToggleActiveImage;
    public UnityEngine.UI.Image ToggleFrame;

    public ISchoolLogin ischoolLogin;
    public GoogleLogin googleLogin;
    public AppleLogin appleLogin;

    public EducationLoginManager educationLoginManager;

    private LoginMediator mediator;

    public delegate void InputChanged();
    /// <summary>
    /// Raised when the account, password, remember toggle or server dropdown changes.
    /// </summary>
    public event InputChanged InputChangedEvent;

    public override void Setup(Action<BasicMediator> OnSetup, Action OnDispose)
    {
        base.Setup(OnSetup, OnDispose);

        // Must be created before InitListener, because several listeners are bound directly to
        // mediator methods; the mediator receives this view plus the three third-party login
        // components.
        mediator = new LoginMediator(this, googleLogin, appleLogin, ischoolLogin);
        InitUI();
        InitListener();
        mediator.RemoveExistExternalPopup();

        educationLoginManager.SetUp();

        // Hands the mediator to the base callback only after the listeners and the education
        // manager are ready.
        OnSetupComplete(mediator);
    }

    public void SyncDataToPage(Garmetor.Data.LoginData loginData)
    {
        // An empty saved account or password keeps whatever the field already shows instead of
        // blanking it.
        accountInputField.text = string.IsNullOrEmpty(loginData.account) ? accountInputField.text: loginData.account;
        passwordInputField.text = string.IsNullOrEmpty(loginData.password) ? passwordInputField.text: loginData.password;
        rememberPassword.isOn = loginData.is_remember_password;
        serverlocation.value = loginData.server_location;
        // Called explicitly because assigning isOn the value it already has does not raise
        // onValueChanged, so the toggle visuals would otherwise not be refreshed.
        OnToggleChanged(rememberPassword.isOn);

        educationLoginManager.SyncDataToPage(loginData);
    }

    private void InitUI()
    {
        // Exactly one of the normal and offline login roots is shown, chosen by the offline flag.
        NormalLoginRoot.SetActive(!HyperComment.Instance.offlineMode);
        OfflineLoginRoot.SetActive(HyperComment.Instance.offlineMode);
        ghostLoginBtn.gameObject.SetActive(HyperComment.Instance.allowGhost);
        // The quit button is only offered in fullscreen.
        quitBtn.gameObject.SetActive(Screen.fullScreen);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey4), out defaultColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Red2), out errorColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Blue3), out editingColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey4), out disableColor);
    }

    private void InitListener()
    {
        // Each login-type listener first clears the UI selection. The action then runs only in
        // InternationalLogin mode, which is also loginMode's default value before any page switch.
        offlineLoginBtn.onClick.AddListener(() => {
            EventSystem.current.SetSelectedGameObject(null);
            if (loginMode == LoginMode.InternationalLogin)
            {
                mediator.GuestLoginBtnClicked();
            }
        });

        loginBtn.onClick.AddListener(() =>
        {
            EventSystem.current.SetSelectedGameObject(null);
            // An empty account or password does nothing at all: no mediator call and no error
            // feedback.
            if (loginMode == LoginMode.InternationalLogin && !string.IsNullOrEmpty(accountInputField.text) && !string.IsNullOrEmpty(passwordInputField.text))
            {
                mediator.LoginBtnClicked(accountInputField.text, passwordInputField.text, rememberPassword.isOn, serverlocation.value);
            }
        });

        ghostLoginBtn.onClick.AddListener(() =>
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (loginMode == LoginMode.InternationalLogin)
            {
                mediator.GhostLoginBtnClicked(accountInputField.text);
            }
        });

        // Page switches only record the mode and page, and Update performs the slide. NextPage
        // aims for -1 (panel shown) and LastPage for 0 (panel hidden).
        switchLicenseBtn.onClick.AddListener(() => {
            NextPage(LoginMode.SerialNumer, SerialNumberRoot);
        });

        switchLicenseToLoginBtn.onClick.AddListener(() => {
            LastPage(LoginMode.InternationalLogin, SerialNumberRoot);
        });

        switchEduBtn.onClick.AddListener(() => {
            NextPage(LoginMode.EducationLogin, EducationLoginPage);
        });

        switchEduToLoginBtn.onClick.AddListener(() => {
            LastPage(LoginMode.InternationalLogin, EducationLoginPage);
        });

        showPasswordToggle.onValueChanged.AddListener((bool isOn) => {
            // ForceLabelUpdate redraws the label at once, so the text switches between masked and
            // plain without further input.
            passwordInputField.contentType = isOn ? InputField.ContentType.Standard : InputField.ContentType.Password;
            passwordInputField.ForceLabelUpdate();
        });

        quitBtn.onClick.AddListener(mediator.QuitBtnClicked);
        bindLicenseBtn.onClick.AddListener(mediator.BindLicenseBtnClicked);
        forgetPasswordBtn.onClick.AddListener(mediator.ForgetPasswordBtnClicked);
        registerBtn.onClick.AddListener(mediator.RegisterBtnClicked);

        accountInputField.onValueChanged.AddListener(OnAccountInputFieldChange);
        passwordInputField.onValueChanged.AddListener(OnPasswordInputFieldChange);
        licenseInputField.onValueChanged.AddListener(OnLicenseInputFieldChange);
        rememberPassword.onValueChanged.AddListener(OnToggleChanged);
        serverlocation.onValueChanged.AddListener(OnDropdownChanged);
    }

    public void SetErrorUserInputField()
    {
        SetUIColorNormalToErrorColor(accountInputField.GetComponent<UIColorHandler>());
        SetUIColorNormalToErrorColor(passwordInputField.GetComponent<UIColorHandler>());
    }

    private void SetUIColorNormalToErrorColor(UIColorHandler uiColor)
    {
        // Only the first entry of UIItemList is recolored, so the field must carry a
        // UIColorHandler with at least one item.
        uiColor.UIItemList[0].normalColor = errorColor;
    }

    private void OnAccountInputFieldChange(string str)
    {
        // Typing clears the error color on that field right away, before any new login attempt.
        SetUIColorNormalToDefaultColor(accountInputField.GetComponent<UIColorHandler>());
        InputChangedEvent?.Invoke();
    }

    private void OnPasswordInputFieldChange(string str)
    {
        SetUIColorNormalToDefaultColor(passwordInputField.GetComponent<UIColorHandler>());
        InputChangedEvent?.Invoke();
    }

    private void OnLicenseInputFieldChange(String str)
    {
        // Unlike account and password edits, license edits do not raise InputChangedEvent.
        SetUIColorNormalToDefaultColor(licenseInputField.GetComponent<UIColorHandler>());
    }

    public void SetLicenseErrorLabel(string msg)
    {
        // msg is used as a localization term, not as display text.
        licenseErrorText.GetComponent<I2.Loc.Localize>().Term = msg;
    }

    public void SwitchAccountInput(bool flag)
    {
        accountInputField.interactable = flag;
    }

    public void SwitchPasswordInput(bool flag)
    {
        passwordInputField.interactable = flag;
    }

    public void SwitchLicenseInput(bool flag)
    {
        licenseInputField.interactable = flag;
    }

    public void SwitchBindLicenseBtn(bool flag)
    {
        bindLicenseBtn.interactable = flag;
    }

    public void SwitchLoginBtn(bool flag)
    {
        loginBtn.interactable = flag;
    }

    /// <summary>
    /// isOn true means a license is bound: the field is locked, it shows a masked key and the
    /// button switches to the unbind term. In that case lincenseKey needs at least four characters
    /// for the Substring calls. For example, the 8-character key ABCD1234 becomes
    /// ABCD****-****-****-****-********1234.
    /// </summary>
    public void SwtichLicenseMode(bool isOn, string lincenseKey = "")
    {
        SwitchLicenseInput(!isOn);

        if (isOn)
        {
            string start = lincenseKey.Substring(0, 4);
            string end = lincenseKey.Substring(lincenseKey.Length - 4);
            string hide_license_key = start + "****-****-****-****-********" + end;

            licenseInputFieldText_Placeholder.text = "";
            licenseInputField.text = hide_license_key;
            licenseButtonText.gameObject.GetComponent<I2.Loc.Localize>().Term = "LoginPage/LicenseUnbind";
        }
        else
        {
            licenseInputFieldText_Placeholder.GetComponent<I2.Loc.Localize>().Term = "LoginPage/InputLicense";
            // With the default empty key this clears the field.
            licenseInputField.text = lincenseKey;
            licenseInputField_Text.color = Color.white;
            licenseButtonText.gameObject.GetComponent<I2.Loc.Localize>().Term = "LoginPage/LicenseBind";
        }
    }

    /// <summary>
    /// Also toggles the bind license button, so one call locks or unlocks the account, password,
    /// login and bind controls together.
    /// </summary>
    public void SwitchUserInputs(bool flag)
    {
        SwitchAccountInput(flag);
        SwitchPasswordInput(flag);
        SwitchLoginBtn(flag);
        SwitchBindLicenseBtn(flag);
    }

    public void SetDefaultUserInput()
    {
        SetUIColorNormalToDefaultColor(accountInputField.GetComponent<UIColorHandler>());
        SetUIColorNormalToDefaultColor(passwordInputField.GetComponent<UIColorHandler>());
        SetUIColorNormalToDefaultColor(licenseInputField.GetComponent<UIColorHandler>());
        // Clears only the user error text; licenseErrorText is cleared by ClearLicenseErrorLabel.
        userErrorText.text = "";
    }

    public void ClearLicenseErrorLabel()
    {
        licenseErrorText.GetComponent<I2.Loc.Localize>().Term = null;
        licenseErrorText.text = string.Empty;
    }

    public void SetErrorLicenseInputField()
    {
        SetUIColorNormalToErrorColor(licenseInputField.GetComponent<UIColorHandler>());
        // Also tints the Image on the direct child named frame; Find returns null when that child
        // is missing, so the field's hierarchy must include it.
        licenseInputField.transform.Find("frame").GetComponent<Image>().color = errorColor;
    }

    private void SetUIColorNormalToDefaultColor(UIColorHandler uiColor)
    {
        uiColor.UIItemList[0].normalColor = defaultColor;
    }

    public void ShowUserErrorFeedBack(LoginModel.LoginResult result)
    {
        // Match, session and network errors set a term on userErrorText and mark both fields red.
        // A third-party error shows a popup and leaves the fields alone, and any other result
        // changes nothing.
        switch(result)
        {
            case LoginModel.LoginResult.MatchError:
                userErrorText.GetComponent<I2.Loc.Localize>().Term = "Msg/AccountMatchError";
                SetErrorUserInputField();
                break;
            case LoginModel.LoginResult.SessionInvalid:
                userErrorText.GetComponent<I2.Loc.Localize>().Term = "Msg/AccountSessionInvalid";
                SetErrorUserInputField();
                break;
            case LoginModel.LoginResult.NetworkConnectError:
                userErrorText.GetComponent<I2.Loc.Localize>().Term = "Msg/Networking/ErrorConnectServer";
                SetErrorUserInputField();
                break;
            case LoginModel.LoginResult.ThirdPartyLoginError:
                PopupView.ShowSimpleAlarmPopup("Msg/AccountThirdPartyError");
                break;
            default:
                break;
        }
    }

    public void OnToggleChanged(bool isOn)
    {
        InputChangedEvent?.Invoke();
        ToggleActiveImage.enabled = isOn;
        ToggleFrame.enabled = !isOn;
        // When on, the toggle's own image becomes fully transparent (alpha 0) so that only
        // ToggleActiveImage shows; when off, the image is opaque alongside ToggleFrame.
        rememberPassword.GetComponent<Toggle>().image.color = isOn ? new Color(1,1,1,0) : new Color(1, 1, 1, 1);
    }

    private void OnDropdownChanged(int index)
    {
        // The index is not used here; the login click reads serverlocation.value itself.
        InputChangedEvent?.Invoke();
    }

    public void ShowLoadingPopup()
    {
        Loading.Instance.Show(100, LocalizationManager.GetTranslation("Msg/Loading"), 0);
    }

    public void ShowForceLoginAlarm(string type)
    {
        // Starts as a no-op, so an unrecognized type still shows the alarm but confirming it does
        // nothing.
        Action forceLogin = () => { };

        switch (type)
        {
            case "normal":
                // The lambda reads the fields when the alarm is confirmed, not when it opens, so
                // edits made in between are used.
                forceLogin = () => { mediator.ForceLogin(accountInputField.text, passwordInputField.text, rememberPassword.isOn, serverlocation.value); };
                break;
            case "ischool":
            case "google":
            case "education":
                // ischool, google and education share one path that passes the type string through
                // to the mediator.
                forceLogin = () => { mediator.ThirdPartyForceLogin(type); };
                break;
        }

        PopupView.ShowAlarmPopup("Msg/AccountRequrstForceLogin", userErrorText.text, forceLogin );
    }

    public void HideLoadingPopup()
    {
        Loading.Instance.Remove();
    }

    public enum LoginMode
    {
        InternationalLogin,
        SerialNumer,
        EducationLogin
    };

    /// <summary>
    /// Slide state. page is the panel being moved and direction is the goal offset (-1 shown, 0
    /// hidden). target is the current offset that Update eases toward direction; it is shared
    /// across pages and not reset on a switch.
    /// </summary>
    GameObject page;
    LoginMode loginMode;
    float direction;
    float target;
    public void NextPage(LoginMode _loginMode, GameObject nextPage)
    {
        loginMode = _loginMode;
        page = nextPage;
        direction = -1;
    }

    public void LastPage(LoginMode _loginMode, GameObject lastPage)
    {
        loginMode = _loginMode;
        page = lastPage;
        direction = 0;
    }

    private void Update()
    {
        if (page != null)
        {
            // Each frame, target moves toward direction by a fraction equal to deltaTime times 7.
            // At 60 fps that fraction is about 0.117, so going from 0 to -1 the first frame gives
            // target -0.117, page x about 300.3 and LoginRoot x about -39.7.
            if (Mathf.Abs(direction - target) > 0.001f)
            {
                target = Mathf.LerpUnclamped(target, direction, Time.deltaTime * 7.0f);
                // Positions are 340-unit offsets. At target -1 the page sits at x 0 and LoginRoot
                // at -340; at target 0 the page sits at 340 and LoginRoot at 0.
                page.GetComponent<RectTransform>().localPosition = new Vector2(340 * (1 + target), page.GetComponent<RectTransform>().localPosition.y);
                LoginRoot.GetComponent<RectTransform>().localPosition = new Vector2(340 * target, page.GetComponent<RectTransform>().localPosition.y);
            }
            else
            {
                // Within 0.001 the value snaps exactly to direction, and the positions keep being
                // written every frame while page is set.
                target = direction;
                page.GetComponent<RectTransform>().localPosition = new Vector2(340 * (1 + target), page.GetComponent<RectTransform>().localPosition.y);
                LoginRoot.GetComponent<RectTransform>().localPosition = new Vector2(340 * target, page.GetComponent<RectTransform>().localPosition.y);
            }
        }

    }

    public override void Dispose()
    {
        mediator.Dispose();
        base.Dispose();
    }
}
