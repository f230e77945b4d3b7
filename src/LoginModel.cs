/*
 * Handles the login screen's data and server work: it loads or creates the encrypted login record,
 * runs password, guest, ghost and third-party logins, binds and unbinds licenses, and reports
 * results to callbacks or a LoginView. LoadLoginData must run before LoginBtnClicked or
 * GhostLoginBtnClicked, which write into the loginData it fills. SetThirdPartyLogin subscribes
 * handlers on each provider; a provider's user triggers a server login, then payment setup and the
 * editor config, then the home page. The shared isLogining flag makes a second password or
 * third-party attempt return early while one is in flight, and loginRequest lets a new attempt
 * cancel the pending one.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using UniRx;

public class LoginModel
{
    /// <summary>
    /// Results the view receives: MatchError for an unknown account or wrong password,
    /// SessionInvalid when the server answers "account duplicate login", ThirdPartyLoginError for
    /// provider or token rejections, and NetworkConnectError for every other failure code.
    /// </summary>
    public enum LoginResult
    {
        Success,
        MatchError,
        SessionInvalid,
        NetworkConnectError,
        ThirdPartyLoginError,
    }

    /// <summary>
    /// Pending password or token login request; CancelPreLoginRequest cancels and clears it before
    /// a new attempt, and a successful password login sets it back to null.
    /// </summary>
    private WebRequestBase loginRequest;

    /// <summary>
    /// The deep-link logins are built in the constructor rather than passed in, so
    /// SetThirdPartyLogin can subscribe to them and CheckDeepLinkLogin can hand them codes.
    /// </summary>
    private ISchoolDeepLinkLogin ischoolDeepLinkLogin;
    private OpenIDDeepLinkLogin openIDDeepLinkLogin;

    public GoogleLogin googleLogin;
    public AppleLogin appleLogin;
    public ISchoolLogin ischoolLogin;
    /// <summary>
    /// Last user delivered by a token-based provider; ThirdPartyForceLogin reuses its accessToken,
    /// and the success paths read its userIconUrl.
    /// </summary>
    private ThirdPartyUserInfo thirdPartyUserInfo;
    private ThirdPartyAppleUserInfo thirdPartyAppleUserInfo;

    /// <summary>
    /// Besides creating the deep-link logins, resets the shared User and renews the login data
    /// store, so the screen starts with no user set up.
    /// </summary>
    public LoginModel()
    {
        ischoolDeepLinkLogin = new ISchoolDeepLinkLogin();
        openIDDeepLinkLogin = new OpenIDDeepLinkLogin();

        User.Instance.Reset();
        DataStorage.Instance.LoginData.RenewData();
    }

    private Garmetor.Data.LoginData loginData;
    /// <summary>
    /// Fills loginData from the encrypted record file and passes it to callback, creating a default
    /// record first when no file exists.
    /// </summary>
    public void LoadLoginData(System.Action<Garmetor.Data.LoginData> callback)
    {
        // The fresh LoginData only supplies the filePath used below; it is replaced by the record
        // read from disk.
        loginData = new Garmetor.Data.LoginData();

        // The RecordFile folder must exist before the encrypted record can be written into it.
        if (!Directory.Exists(UnityEngine.Application.persistentDataPath + "/RecordFile"))
            Directory.CreateDirectory(UnityEngine.Application.persistentDataPath + "/RecordFile");

        // Any pre-login file is deleted on every load.
        if (FileTools.IsFileExist(Garmetor.Data.SettingData.PRE_LOGIN_DATA_PATH))
            File.Delete(Garmetor.Data.SettingData.PRE_LOGIN_DATA_PATH);

        // First run: a default record is written, and reading happens only in the write's
        // completion callback, so callback runs after the file exists.
        if (!FileTools.IsFileExist(Garmetor.Data.SettingData.LOGIN_DATA_PATH))
        {
            JObject newData = new JObject();
            newData.Add("account", "");
            newData.Add("password", "");
            newData.Add("is_remember_password", true);
            newData.Add("server_location", 0);
            newData.Add("license", "");
            newData.Add("session_key", "");
            // vr_mode mirrors the current simulateCamera value, so a fresh record keeps whatever
            // mode is active now.
            newData.Add("vr_mode", HyperComment.Instance.simulateCamera);
            newData.Add("edu_school", "");
            newData.Add("edu_account", "");
            newData.Add("edu_password", "");

            var encode = newData.ToString();
            ValvovexEncryption.EncrypContentAsFile(Garmetor.Data.SettingData.LOGIN_DATA_PATH, encode, () =>
            {
                loginData = ReadFileToRecordData(loginData.filePath);
                HyperComment.Instance.simulateCamera = loginData.vr_mode;
                callback(loginData);
                return;
            });
            // Returns so that callback fires once, from the write completion, and not again from
            // the path below.
            return;
        }

        // Existing record: read synchronously, and its stored vr_mode then overrides
        // simulateCamera.
        loginData = ReadFileToRecordData(loginData.filePath);
        HyperComment.Instance.simulateCamera = loginData.vr_mode;

        callback(loginData);
    }

    /// <summary>
    /// Stores the three provider objects and subscribes handlers on them and on the two deep-link
    /// logins. Subscriptions use +=, so each call adds another handler per event.
    /// ClearThirdPartyRequest needs the provider fields set here.
    /// </summary>
    public void SetThirdPartyLogin(LoginView view, GoogleLogin _googleLogin, AppleLogin _appleLogin, ISchoolLogin _ischoolLogin)
    {
        googleLogin = _googleLogin;
        appleLogin = _appleLogin;
        ischoolLogin = _ischoolLogin;

        InitThirdPartyLogin(view, ischoolLogin);
        InitThirdPartyLogin(view, ischoolDeepLinkLogin);
        InitThirdPartyLogin(view, googleLogin);
        InitThirdPartyAppleLogin(view, appleLogin);
        InitThirdPartyOpenIdLogin(view, openIDDeepLinkLogin);
    }

    /// <summary>
    /// Wires one token-based provider. When it yields a user, the handler claims isLogining, sends
    /// a non-forced server login, awaits payment setup for the new User ID and fetches the editor
    /// config; isLogining is released only after the config result, and a config error shows a
    /// license label instead of going home.
    /// </summary>
    private void InitThirdPartyLogin(LoginView view, IThirdPartyLogin<ThirdPartyUserInfo> thirdPartyLogin)
    {
        thirdPartyLogin.GetUserCallback += (user) =>
        {
            // Drops provider results that arrive while another login is running.
            if (isLogining) return;
            isLogining = true;
            thirdPartyUserInfo = user;
            // With forceLogin false the server can answer "account duplicate login", which becomes
            // SessionInvalid and leads to the force-login prompt below.
            ThirdPartyLogin(thirdPartyLogin.partyName, user.accessToken, false, async () =>
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                this.GetEditorConfig((errorMsg) =>
                {
                    isLogining = false;
                    if (!string.IsNullOrEmpty(errorMsg))
                        view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                    else
                        ToHomePage();
                });
            }, (type, errorMsg) =>
            {
                // SessionInvalid asks the user whether to force the login, which
                // ThirdPartyForceLogin then retries with the saved token; every other result shows
                // feedback.
                if (errorMsg == LoginResult.SessionInvalid)
                {
                    view.ShowForceLoginAlarm(type);
                }
                else
                {
                    view.ShowUserErrorFeedBack(errorMsg);
                }
                isLogining = false;
            });
        };

        // Provider-side failures never reach the server and leave isLogining untouched.
        thirdPartyLogin.GetUserErrorCallback += (msg) =>
        {
            view.ShowUserErrorFeedBack(LoginResult.ThirdPartyLoginError);
        };
    }
    
    /// <summary>
    /// Same flow as InitThirdPartyLogin, but Apple sign-in sends the auth code, ID token and names,
    /// and passes forceLogin true from the first request.
    /// </summary>
    private void InitThirdPartyAppleLogin(LoginView view, IThirdPartyLogin<ThirdPartyAppleUserInfo> thirdPartyLogin)
    {
        thirdPartyLogin.GetUserCallback += (user) =>
        {
            if (isLogining) return;
            isLogining = true;
            thirdPartyAppleUserInfo = user;
            ThirdPartyAppleLogin(thirdPartyLogin.partyName, user.authCode, user.idToken, user.firstName, user.lastName, true, async () =>
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                this.GetEditorConfig((errorMsg) =>
                {
                    isLogining = false;
                    if (!string.IsNullOrEmpty(errorMsg))
                        view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                    else
                        ToHomePage();
                });
            }, (type, errorMsg) =>
            {
                if (errorMsg == LoginResult.SessionInvalid)
                {
                    view.ShowForceLoginAlarm(type);
                }
                else
                {
                    view.ShowUserErrorFeedBack(errorMsg);
                }
                isLogining = false;
            });
        };

        thirdPartyLogin.GetUserErrorCallback += (msg) =>
        {
            view.ShowUserErrorFeedBack(LoginResult.ThirdPartyLoginError);
        };
    }

    /// <summary>
    /// Same flow for OpenID deep links; the user's profile fields go straight into the server
    /// request and are not kept on this model.
    /// </summary>
    private void InitThirdPartyOpenIdLogin(LoginView view, IThirdPartyLogin<ThirdPartyOpenIDUserInfo> thirdPartyLogin)
    {
        thirdPartyLogin.GetUserCallback += (user) =>
        {
            if (isLogining) return;
            isLogining = true;
            ThirdPartyOpenIDLogin(user.unit, user.name, user.gender, user.birth, user.email, user.guid, user.claimedId, user.schoolId, async () =>
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                this.GetEditorConfig((errorMsg) =>
                {
                    isLogining = false;
                    if (!string.IsNullOrEmpty(errorMsg))
                        view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                    else
                        ToHomePage();
                });
            }, (type, errorMsg) =>
            {
                if (errorMsg == LoginResult.SessionInvalid)
                {
                    view.ShowForceLoginAlarm(type);
                }
                else
                {
                    view.ShowUserErrorFeedBack(errorMsg);
                }
                isLogining = false;
            });
        };

        thirdPartyLogin.GetUserErrorCallback += (msg) =>
        {
            view.ShowUserErrorFeedBack(LoginResult.ThirdPartyLoginError);
        };
    }

    /// <summary>
    /// Shared by the password, token, Apple, OpenID and force logins; each path sets it on entry
    /// and clears it in both its success and error callbacks.
    /// </summary>
    private bool isLogining;
    /// <summary>
    /// Retries the last token-based login with forceLogin true, using the accessToken saved by the
    /// provider handler, so a prior GetUserCallback is required. Success here calls successCallback
    /// directly, without the payment and config steps the handler runs.
    /// </summary>
    public void ThirdPartyForceLogin(string partyName, System.Action successCallback, System.Action<string, LoginResult> errorCallback)
    {
        if (isLogining) return;
        isLogining = true;
        ThirdPartyLogin(partyName, thirdPartyUserInfo.accessToken, true, () =>
        {
            successCallback();
            isLogining = false;
        }, (type, errorMsg) =>
        {
            errorCallback(type, errorMsg);
            isLogining = false;
        });
    }

    public void ClearThirdPartyRequest()
    {
        // Needs SetThirdPartyLogin first; these fields are null until then.
        googleLogin.ClearRequest();
        appleLogin.ClearRequest();
        ischoolLogin.ClearRequest();
    }

    /// <summary>
    /// Asks the server for the license bound to this device. A request error gives (false,
    /// "network_error"); "license_key expired" gives (true, key); "device_id not exist" gives
    /// (false, ""); any other result gives (true, key). If the response has no license_key field,
    /// callback is not invoked.
    /// </summary>
    public void CheckLicense(System.Action<bool, string> callback)
    {
        var apiWebRequest = new GetBindLicense();
        apiWebRequest.Run((data, errorMsg) =>
        {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                callback(false, "network_error");
                return;
            }

            if (data["license_key"] != null)
            {
                var resultMsg = data["license_key"].ToString();
                // The expired case yields the same values as the fallback below and only ends
                // early.
                if (data["result"].ToString() == "license_key expired")
                {
                    callback(true, resultMsg);
                    return;
                }
                else if(data["result"].ToString() == "device_id not exist")
                {
                    callback(false, "");
                    return;
                }

                callback(true, resultMsg);
            }
        });
    }

    /// <summary>
    /// Cancels any pending password or token request before setting up a guest user; isLogining is
    /// neither checked nor set here.
    /// </summary>
    public void GuestLoginBtnClicked()
    {
        CancelPreLoginRequest();
        LoginAsGuest();
    }

    /// <summary>
    /// Sends a password login. On success the credentials and options are saved to the record file
    /// before callback gets Success; on failure the server message is mapped to a LoginResult.
    /// force is passed through unchanged.
    /// </summary>
    public void LoginBtnClicked(string account, string password, bool is_remember_password, int serverLocationIndex, bool force, System.Action<LoginResult> callback)
    {
        if (isLogining) return;
        isLogining = true;

        CancelPreLoginRequest();
        // Removes line breaks and tabs, then doubles backslashes before escaping quotes; reversing
        // the last two would double the backslash added for each quote. Example: a"b\ becomes
        // a"b\\ after the backslash step and a\"b\\ after the quote step.
        account = account.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        password = password.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        var request = new LoginRequest(account, password, () =>
        {
            LoginCorrectCallback(account, password, is_remember_password, serverLocationIndex, callback);
            isLogining = false;
        }, (errorMsg) =>
        {
            LoginErrorCallback(errorMsg, callback);
            isLogining = false;
        }, force);

        // Kept so the next password or token attempt can cancel this one.
        loginRequest = request.requestBase;
    }

    /// <summary>
    /// The escaped strings are what get saved, so a quote typed in the password is stored with its
    /// added backslash.
    /// </summary>
    private void LoginCorrectCallback(string account, string password, bool is_remember_password, int serverLocationIndex, System.Action<LoginResult> callback)
    {
        loginRequest = null;
        loginData.account = account;
        loginData.password = password;
        loginData.is_remember_password = is_remember_password;
        loginData.server_location = serverLocationIndex;

        // callback waits for the encrypted write to finish.
        WriteRecordFile(() =>
        {
            callback(LoginResult.Success);
        });
    }

	/// <summary>
	/// Serializes the current loginData and encrypts it to loginData.filePath; onFinished runs from
	/// the write's completion callback.
	/// </summary>
	private void WriteRecordFile(System.Action onFinished)
	{
		var accountJobj = ParseValueToRecordJson();
		var jsonstr = accountJobj.ToString();
		ValvovexEncryption.EncrypContentAsFile(loginData.filePath, jsonstr, () =>
		{
            onFinished();
        });
	}

    /// <summary>
    /// Builds the saved record from loginData; license and session_key, present in the default
    /// record, are not included, and vr_mode comes from simulateCamera rather than loginData.
    /// </summary>
    private JObject ParseValueToRecordJson()
    {
        var jsonObj = new JObject();
        jsonObj.Add("account", loginData.account);
        jsonObj.Add("password", loginData.password);
        jsonObj.Add("is_remember_password", loginData.is_remember_password);
        jsonObj.Add("server_location", loginData.server_location);
        jsonObj.Add("vr_mode", HyperComment.Instance.simulateCamera);
        jsonObj.Add("edu_school", loginData.edu_school);
        jsonObj.Add("edu_account", loginData.edu_account);
        jsonObj.Add("edu_password", loginData.edu_password);
        return jsonObj;
    }

    /// <summary>
    /// Only the text before the first colon is matched. Example: "password error: 3" splits to
    /// "password error" and gives MatchError; an empty message or any unlisted code gives
    /// NetworkConnectError.
    /// </summary>
    private void LoginErrorCallback(string msg, System.Action<LoginResult> callback)
    {
        var errorCode = msg.Split(':')[0];
        var result = LoginResult.NetworkConnectError;

        switch (errorCode)
        {
            case "user_id not exist":
            case "password error":
                result = LoginResult.MatchError;
                break;

            case "account duplicate login":
                result = LoginResult.SessionInvalid;
                break;

            default:
                result = LoginResult.NetworkConnectError;
                break;
        }

        callback(result);
    }

    /// <summary>
    /// Sets up a local user named by account without contacting a server: both IDs are "ghost" and
    /// the head picture is the default from the first SettingData entry. loginData must already
    /// exist from LoadLoginData.
    /// </summary>
    public void GhostLoginBtnClicked(string account, System.Action callback)
    {
        DataStorage.Instance.LoginData.RenewData();
        loginData.account = account;
        User.Instance.SetUp(new Garmetor.Data.UserData()
        {
            user_id = account,
            name = account,
            shared_id = "ghost",
            session_key = "ghost",
            head_pic = (DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData).default_head_pic
        });

        // JObject.Add throws when a key is already present, so this relies on SetUp leaving
        // editor_config without these three keys.
        User.Instance.userData.editor_config.Add("web_domain", new Newtonsoft.Json.Linq.JArray { "localhost" });
        User.Instance.userData.editor_config.Add("show_tips", true);
        User.Instance.userData.editor_config.Add("show_youtube", true);

        // Stores loginData, now carrying the ghost account, in the login data store renewed above.
        DataStorage.Instance.LoginData.AddData(loginData);
        callback();
    }

    public void QuitBtnClicked()
    {
        UnityEngine.Application.Quit();
    }

    public void BindLicenseBtnClicked(string key, System.Action successCallback, System.Action<string> failedCallback)
    {
        // Same escaping as the login fields, before the key is sent with this device's ID.
        key = key.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("\\", "\\\\").Replace("\"", "\\\"");

        var apiWebRequest = new BindLicense(key, Garmetor.Data.SettingData.DEVICE_ID);
        apiWebRequest.Run((data, error) =>
        {
            if (!string.IsNullOrEmpty(error))
            {
                failedCallback(error);
                return;
            }

            // The result text is read only when the request reported no error; the four known
            // refusal texts become message keys, and any other result counts as success.
            var resultMsg = data["result"].ToString();

            if (resultMsg == "license_key not exist")
            {
                failedCallback("Msg/LicenseKeyNotExist");
                return;
            }
            else if (resultMsg == "over device_count")
            {
                failedCallback("Msg/LicenseOverDeviceCount");
                return;
            }
            else if (resultMsg == "device_id has bind before")
            {
                failedCallback("Msg/DeviceIdHasBindBefore");
                return;
            }
            else if (resultMsg == "license_key expired")
            {
                failedCallback("Msg/LicenseKeyExpired");
                return;
            }

            successCallback();
        });
    }

    public void UnbindLicenseBtnClicked(System.Action successCallback, System.Action failedCallback, System.Action cancelCallback)
    {
        // The unbind popup is created before RemovePopup is called; Setup then gives it a confirm
        // handler taking the entered key and a cancel handler.
        var unbindPopup = (UICreator.Instance.CreateView<PopupView>("Popup/UnbinedPopup", ViewLayer.PopupLayer, true) as UnbinedPopup);
        PopupView.RemovePopup();

        unbindPopup.Setup((key) =>
        {
            // The request body carries only license_key; any request error calls failedCallback
            // without details.
            var d = new JObject();
            d.Add("license_key", key);
            var apiWebRequest = new UnBindLicense(d);

            apiWebRequest.Run((data, error) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    failedCallback();
                    return;
                }
                successCallback();
            });

        }, () =>
        {
            cancelCallback();
        });
    }
    public void RegisterBtnClicked()
    {
        // Both URLs come from the first SettingData entry and open outside the app.
        OpenURL((DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData).REGISTER_URL);
    }

    public void ForgetPasswordBtnClicked()
    {
        OpenURL((DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData).RESET_PWD_URL);
    }

    public void RemoveExistExternalPopup()
    {
    }

    public void CheckDeepLinkLogin()
    {
        // Consumes at most one pending deep link per call. A regular entry is removed whatever its
        // action, but only "login_ischool" starts the iSchool login; OpenID entries are checked
        // only when no regular entry is pending. Results arrive through the handlers wired in
        // SetThirdPartyLogin.
        if (DataStorage.Instance.DeepLinkData.GetAllData().Count > 0)
        {
            var data = DataStorage.Instance.DeepLinkData.GetAllData()[0] as Garmetor.Data.DeepLinkData;
            // A link logs in once.
            DataStorage.Instance.DeepLinkData.RemoveData(data);

            if (data.action == "login_ischool")
            {
                ischoolDeepLinkLogin.Authorize(data.code);
            }
        }
        else if (DataStorage.Instance.DeepLinkOpenIDData.GetAllData().Count > 0)
        {
            var data = DataStorage.Instance.DeepLinkOpenIDData.GetAllData()[0] as Garmetor.Data.DeepLinkOpenIDData;
            DataStorage.Instance.DeepLinkOpenIDData.RemoveData(data);
            openIDDeepLinkLogin.Authorize(data);
        }
    }

    private void CancelPreLoginRequest()
    {
        // Does nothing when no request is pending.
        if (loginRequest != null)
        {
            loginRequest.Canacel();
            loginRequest = null;
        }
    }

    private void LoginAsGuest()
    {
        var guest = new GuestUser();
        guest.SetUp();
    }

    /// <summary>
    /// Cancels any pending request, sends the token login and stores it as loginRequest so a later
    /// attempt can cancel it. Failure codes are matched on the text before the first colon.
    /// </summary>
    private void ThirdPartyLogin(string thirdParty, string accessToken, bool forceLogin, System.Action successCallback, System.Action<string, LoginResult> errorCallback)
    {
        CancelPreLoginRequest();

        var request = new ThirdPartyLoginRequest(thirdParty, accessToken, forceLogin, () =>
        {
            var settingData = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;

            // A provider icon replaces the head picture only while it still equals the default.
            // Example: head_pic equal to default_head_pic and a non-empty userIconUrl gives the
            // provider icon; an empty userIconUrl keeps the default.
            if (!string.IsNullOrEmpty(thirdPartyUserInfo.userIconUrl) && User.Instance.userData.head_pic == settingData.default_head_pic)
                User.Instance.userData.head_pic = thirdPartyUserInfo.userIconUrl;

            successCallback();
        }, (type, msg) =>
        {
            var errorCode = msg.Split(':')[0];
            var result = LoginResult.NetworkConnectError;

            // Example: "invalid_token: expired" splits to "invalid_token" and gives
            // ThirdPartyLoginError; "account duplicate login" gives SessionInvalid; any other code
            // gives NetworkConnectError.
            switch (errorCode)
            {
                case "login fail":
                case "client not exist":
                case "thirdparty not exist":
                case "thirdparty email duplicate":
                case "invalid_token":
                    result = LoginResult.ThirdPartyLoginError;
                    break;

                case "account duplicate login":
                    result = LoginResult.SessionInvalid;
                    break;

                default:
                    result = LoginResult.NetworkConnectError;
                    break;
            }

            errorCallback(type, result);
        });

        loginRequest = request.requestBase;
    }
    
    /// <summary>
    /// Unlike ThirdPartyLogin, this neither cancels a pending request nor stores the new one in
    /// loginRequest, so CancelPreLoginRequest cannot stop it.
    /// </summary>
    private void ThirdPartyAppleLogin(string thirdParty, string authCode, string idToken, string firstName, string lastName, bool forceLogin, System.Action successCallback, System.Action<string, LoginResult> errorCallback)
    {
        var request = new ThirdPartyLoginRequest(thirdParty, authCode, idToken, firstName, lastName, forceLogin, () =>
        {
            var settingData = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;

            if (!string.IsNullOrEmpty(thirdPartyUserInfo.userIconUrl) && User.Instance.userData.head_pic == settingData.default_head_pic)
                User.Instance.userData.head_pic = thirdPartyUserInfo.userIconUrl;

            successCallback();
        }, (type, msg) =>
        {
            var errorCode = msg.Split(':')[0];
            var result = LoginResult.NetworkConnectError;

            switch (errorCode)
            {
                case "login fail":
                case "client not exist":
                case "thirdparty not exist":
                case "thirdparty email duplicate":
                case "invalid_token":
                    result = LoginResult.ThirdPartyLoginError;
                    break;

                case "account duplicate login":
                    result = LoginResult.SessionInvalid;
                    break;

                default:
                    result = LoginResult.NetworkConnectError;
                    break;
            }

            errorCallback(type, result);
        });
    }

    /// <summary>
    /// Like the Apple path, the request is not kept in loginRequest; the same colon split and code
    /// mapping decide the LoginResult.
    /// </summary>
    private void ThirdPartyOpenIDLogin(string unit, string name, string gender, string birth, string email, string guid, string claimed, string schoolId, System.Action successCallback, System.Action<string, LoginResult> errorCallback)
    {
        new ThirdPartyLoginRequest(unit, name, gender, birth, email, guid, claimed, schoolId, () =>
        {
            var settingData = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;

            if (!string.IsNullOrEmpty(thirdPartyUserInfo.userIconUrl) && User.Instance.userData.head_pic == settingData.default_head_pic)
                User.Instance.userData.head_pic = thirdPartyUserInfo.userIconUrl;

            successCallback();
        }, (type, msg) =>
        {
            var errorCode = msg.Split(':')[0];
            var result = LoginResult.NetworkConnectError;

            switch (errorCode)
            {
                case "login fail":
                case "client not exist":
                case "thirdparty not exist":
                case "thirdparty email duplicate":
                    result = LoginResult.ThirdPartyLoginError;
                    break;

                case "account duplicate login":
                    result = LoginResult.SessionInvalid;
                    break;

                default:
                    result = LoginResult.NetworkConnectError;
                    break;
            }

            errorCallback(type, result);
        });
    }

    /// <summary>
    /// In offline mode the server is skipped: the data stores are renewed, one SettingData with
    /// default map position 0,0 is added, and callback gets an empty string. Online, it waits one
    /// second, requests the editor config and passes errorMsg on; callers treat null or empty as
    /// success.
    /// </summary>
    public async void GetEditorConfig(System.Action<string> callback)
    {
        if (HyperComment.Instance.offlineMode)
        {
            RenewDataStorageData();

            var d = new Garmetor.Data.SettingData();
            var dic = new JObject();
            dic.Add("lat", 0f);
            dic.Add("lng", 0f);
            d.default_map_pos = dic;
            DataStorage.Instance.SettingData.AddData(d);
            callback("");
            return;
        }

        await System.Threading.Tasks.Task.Delay(1000);
        var apiWebRequest = new GetEditorConfig();
        apiWebRequest.Run((jsonData, errorMsg) =>
        {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                callback(errorMsg);
                return;
            }
            callback(errorMsg);
        });
    }

    public void ToHomePage()
    {
        MainMono.Instance.ChangeToHomePage();
    }

    /// <summary>
    /// Decrypts the record at path and loads it into the login data store, returning the store's
    /// first entry. A null decrypt result or an exception during parsing or storing both produce
    /// the default record, which is encrypted back to loginData.filePath without waiting for the
    /// write.
    /// </summary>
    private Garmetor.Data.LoginData ReadFileToRecordData(string path)
    {
        var req = ValvovexEncryption.DecrypContentFromFile(path);
        JObject jsonData = null;

        try
        {
            if (req != null)
            {
                jsonData = JObject.Parse(req);
            }
            else
            {
                var newData = new JObject();
                newData.Add("account", "");
                newData.Add("password", "");
                newData.Add("is_remember_password", true);
                newData.Add("server_location", 0);
                newData.Add("license", "");
                newData.Add("session_key", "");
                newData.Add("vr_mode", HyperComment.Instance.simulateCamera);
                newData.Add("edu_school", "");
                newData.Add("edu_account", "");
                newData.Add("edu_password", "");

                jsonData = newData;

                ValvovexEncryption.EncrypContentAsFile(loginData.filePath, jsonData.ToString(), () =>
                {
                    return;
                });
            }

            DataStorage.Instance.LoginData.RenewData();
            DataStorage.Instance.LoginData.AddData(jsonData);
        }
        catch (System.Exception)
        {
            // Reached when parsing or storing throws, for example on decrypted text that is not
            // valid JSON; the same defaults are written and stored.
            var newData = new JObject();
            newData.Add("account", "");
            newData.Add("password", "");
            newData.Add("is_remember_password", true);
            newData.Add("server_location", 0);
            newData.Add("license", "");
            newData.Add("session_key", "");
            newData.Add("vr_mode", HyperComment.Instance.simulateCamera);
            newData.Add("edu_school", "");
            newData.Add("edu_account", "");
            newData.Add("edu_password", "");

            jsonData = newData;

            ValvovexEncryption.EncrypContentAsFile(loginData.filePath, jsonData.ToString(), () =>
            {
                return;
            });

            DataStorage.Instance.LoginData.RenewData();
            DataStorage.Instance.LoginData.AddData(jsonData);
        }

        return DataStorage.Instance.LoginData.GetAllData()[0] as Garmetor.Data.LoginData;
    }

    /// <summary>
    /// Renews nine data stores before offline mode adds its own SettingData entry; SortData and
    /// UserResourceData are renewed with false.
    /// </summary>
    private void RenewDataStorageData()
    {
        DataStorage.Instance.SortData.RenewData(false);
        DataStorage.Instance.OnlineResource.RenewData();
        DataStorage.Instance.UserResourceData.RenewData(false);
        DataStorage.Instance.NowEditProjectData.RenewData();
        DataStorage.Instance.ExtraProjectData.RenewData();
        DataStorage.Instance.TemplateProjectData.RenewData();
        DataStorage.Instance.ProjectData.RenewData();
        DataStorage.Instance.TargetData.RenewData();
        DataStorage.Instance.SettingData.RenewData();
    }

    private void OpenURL(string url)
    {
        UnityEngine.Application.OpenURL(url);
    }

    public void Dispose()
    {

    }
}
