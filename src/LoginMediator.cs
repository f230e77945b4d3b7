/*
 * Links a LoginView to a LoginModel that it creates: the view shows state, the model makes the
 * requests, and each result comes back through a callback. On construction it loads the saved
 * login record into the view and fetches the editor config. When online it also checks the license
 * and wires third-party login before unlocking the inputs. Every successful account, ghost, forced
 * or third-party login sets up payment data, fetches the editor config and opens the home page.
 * isBind decides whether the license button binds or unbinds.
 */
using UnityEngine;
using Garmetor.Data;
using I2.Loc;

public class LoginMediator : BasicMediator
{
    private readonly LoginView view;
    private readonly LoginModel model;
    /// <summary>
    /// True while a license is bound. It is set from CheckLicense and flipped when a bind or unbind
    /// succeeds.
    /// </summary>
    private bool isBind;
    public LoginMediator(
        LoginView _view, 
        GoogleLogin googleLogin, 
        AppleLogin appleLogin, 
        ISchoolLogin ischoolLogin
        )
    {
        view = _view;
        model = new LoginModel();
        // The inputs stay locked until the online license check finishes.
        view.ShowLoadingPopup();
        view.SwitchUserInputs(false);

        model.LoadLoginData((loginData) =>
        {
            SyncDataToPage(loginData);

            model.GetEditorConfig((errorMsg) =>
            {
                // CloudService is set up once the config request returns, whether or not it
                // failed.
                CloudService.Instance.SetUp();

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                    return;
                }

                // The license check, third-party wiring and unlocking of the inputs happen only in
                // online mode.
                if (!HyperComment.Instance.offlineMode)
                {
                    model.CheckLicense((result, key) =>
                    {
                        isBind = result;
                        view.SwtichLicenseMode(result, key);
                        model.SetThirdPartyLogin(view, googleLogin, appleLogin, ischoolLogin);
                        // A deep-link login is started only once the providers' callbacks are
                        // wired, or its user would arrive with no one listening.
                        CheckDeepLinkLogin();
                        view.HideLoadingPopup();
                        view.SwitchUserInputs(true);
                    });
                }
                
            });
        });
    }

    private void SyncDataToPage(LoginData loginData)
    {
        view.SyncDataToPage(loginData);
    }

    /// <summary>
    /// Guest login neither locks the inputs nor sets up payment data; it only needs the editor
    /// config before going home.
    /// </summary>
    public void GuestLoginBtnClicked()
    {
        view.ShowLoadingPopup();
        model.GuestLoginBtnClicked();
        view.SetDefaultUserInput();
        model.GetEditorConfig((errorMsg) =>
        {
            view.HideLoadingPopup();
            if (!string.IsNullOrEmpty(errorMsg))
            {
                view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                return;
            }

            model.ToHomePage();
        });
    }

    public void LoginBtnClicked(string account, string password, bool is_remember_password, int serverLocationIndex)
    {
        view.ShowLoadingPopup();
        view.SetDefaultUserInput();
        view.SwitchUserInputs(false);

        // Any pending third-party request is cleared before the password login is sent.
        model.ClearThirdPartyRequest();

        // The fifth argument false asks for a normal login; ForceLogin passes true. The callback
        // is async, so payment setup finishes before the editor config request starts.
        model.LoginBtnClicked(account, password, is_remember_password, serverLocationIndex, false, async (LoginModel.LoginResult loginResult) =>
        {
            if (loginResult == LoginModel.LoginResult.Success)
            {
                User.Instance.userData.password = password;
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);

                model.GetEditorConfig((errorMsg) =>
                {
                    view.HideLoadingPopup();
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                        return;
                    }

                    model.ToHomePage();
                });
            }
            else if(loginResult == LoginModel.LoginResult.SessionInvalid)
            {
                view.SwitchUserInputs(true);
                view.HideLoadingPopup();
                view.ShowUserErrorFeedBack(loginResult);
                // "normal" marks the retry as a password login; ThirdPartyForceLogin passes the
                // provider type instead.
                view.ShowForceLoginAlarm("normal");
            }
            else
            {
                view.SwitchUserInputs(true);
                view.HideLoadingPopup();
                view.ShowUserErrorFeedBack(loginResult);
            }
        });
    }

    /// <summary>
    /// Hides the loading popup when the config request returns, although it does not show the popup
    /// itself.
    /// </summary>
    public void GhostLoginBtnClicked(string account)
    {
        model.GhostLoginBtnClicked(account, async () =>
        {
            await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
            model.GetEditorConfig((errorMsg) =>
            {
                view.HideLoadingPopup();
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                    return;
                }

                model.ToHomePage();
            });
        });
    }

    public void QuitBtnClicked()
    {
        model.QuitBtnClicked();
    }

    public void BindLicenseBtnClicked()
    {
        view.SwitchUserInputs(false);
        view.ClearLicenseErrorLabel();
        view.SwitchLicenseInput(false);
        // isBind chooses the action: a bound license is unbound, otherwise the typed key is bound.
        if (isBind)
        {
            // The callbacks handle, in order, success, failure with a popup, and an outcome that
            // only restores the inputs and leaves the license field locked.
            model.UnbindLicenseBtnClicked(() =>
            {
                isBind = false;
                view.SwtichLicenseMode(false, "");
                view.SwitchUserInputs(true);
                view.SwitchLicenseInput(true);
                PopupView.ShowSimpleAlarmPopup("Msg/UnbinedLicenseSuccess", "Generic/TitleNormal");
            }, () => {
                view.SwitchLicenseInput(false);
                view.SwitchUserInputs(true);
                PopupView.ShowSimpleAlarmPopup("Msg/UnbinedLicenseFailed");
            }, () =>
            {
                view.SwitchLicenseInput(false);
                view.SwitchUserInputs(true);
            });
        }
        else
        {
            model.BindLicenseBtnClicked(view.licenseInputField.text, () =>
            {
                isBind = true;
                // The key is read before the field is overwritten with the masked text.
                string key = view.licenseInputField.text;

                // Masks the key for display. A key starting ABCD and ending WXYZ shows as
                // ABCD****-****-****-****-********WXYZ, while the full key goes to
                // SwtichLicenseMode. Both Substring calls need at least four characters.
                string firstFour_key = key.Substring(0, 4);
                string endFour_key = key.Substring(key.Length - 4);
                string obs_key = firstFour_key + "****-****-****-****-********" + endFour_key;

                view.licenseInputField.text = obs_key;
                view.SwtichLicenseMode(true, key);
                view.SwitchUserInputs(true);
                PopupView.ShowSimpleAlarmPopup("Msg/BinedLicenseSuccess", "Generic/TitleNormal");
            },
            (string errorMsg) =>
            {
                view.SetLicenseErrorLabel(errorMsg);
                view.SetErrorLicenseInputField();
                view.SwitchUserInputs(true);
                view.SwitchLicenseInput(true);
            });
        }
    }

    /// <summary>
    /// Same flow as LoginBtnClicked, but with the force flag true and without clearing third-party
    /// requests.
    /// </summary>
    public void ForceLogin(string account, string password, bool is_remember_password, int serverLocationIndex)
    {
        view.ShowLoadingPopup();
        view.SetDefaultUserInput();
        view.SwitchUserInputs(false);

        model.LoginBtnClicked(account, password, is_remember_password, serverLocationIndex, true, async (LoginModel.LoginResult loginResult) =>
        {
            if (loginResult == LoginModel.LoginResult.Success)
            {
                User.Instance.userData.password = password;

                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                model.GetEditorConfig((errorMsg) =>
                {
                    view.HideLoadingPopup();
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                        return;
                    }

                    model.ToHomePage();
                });
            }
            else if (loginResult == LoginModel.LoginResult.SessionInvalid)
            {
                view.SwitchUserInputs(true);
                view.HideLoadingPopup();
                view.ShowUserErrorFeedBack(loginResult);
                view.ShowForceLoginAlarm("normal");
            }
            else
            {
                view.SwitchUserInputs(true);
                view.HideLoadingPopup();
                view.ShowUserErrorFeedBack(loginResult);
            }
        });
    }

    public void ThirdPartyForceLogin(string partyName)
    {
        // The success path matches the password logins. The error callback receives the provider
        // type along with the result.
        model.ThirdPartyForceLogin(partyName, async () =>
        {
            await DataHelper.Instance.SetupPaymentData(User.Instance.ID);

            model.GetEditorConfig((errorMsg) =>
            {
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    view.SetLicenseErrorLabel("Msg/ErrorReceiveEditorConfig");
                    return;
                }

                model.ToHomePage();
            });
            }, (string type, LoginModel.LoginResult errorMsg) =>
            {
                // A duplicate session reopens the force-login popup for the same provider type;
                // any other result shows inline feedback.
                if (errorMsg == LoginModel.LoginResult.SessionInvalid)
                {
                    view.ShowForceLoginAlarm(type);
                    return;
                }

                view.ShowUserErrorFeedBack(errorMsg);
            });
    }

    public void ForgetPasswordBtnClicked()
    {
        model.ForgetPasswordBtnClicked();
    }

    public void RegisterBtnClicked()
    {
        model.RegisterBtnClicked();
    }

    public void RemoveExistExternalPopup()
    {
        model.RemoveExistExternalPopup();
    }

    public void SwitchLoadingIcon(bool flag)
    {
        if (flag)
        {
            view.ShowLoadingPopup();
        }
        else
        {
            view.HideLoadingPopup();
        }
    }

    public void CheckDeepLinkLogin()
    {
        model.CheckDeepLinkLogin();
    }

    /// <summary>
    /// Only the model is released here.
    /// </summary>
    public override void Dispose()
    {
        model.Dispose();
    }
}
