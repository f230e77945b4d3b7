/*
 * Coordinates sign-up. Run starts the email and account checks back to back, and each check's
 * callback records its success in a flag. The registration request is sent only from whichever
 * callback finds both flags set. Any failed step reports its error through OnCallback, and a
 * completed registration reports null.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class RegisterHandler
{
    public delegate void CallbackEvent(string error);
    public event CallbackEvent OnCallback;
    public RegisterHandler(string email, string account, string password)
    {
        this.email = email;
        this.account = account;
        this.password = password;
    }

    bool isEmailValid = false;
    bool isAccountValid = false;

    string email;
    string account;
    string password;

    JObject registeJson;
    public void Run(CallbackEvent callback)
    {
        // Run adds to the event rather than replacing it, so each call's callback stays
        // subscribed.
        OnCallback += callback;
        VerifyEmail();
        VerifyAccount();
    }

    void VerifyEmail()
    {
        VerifyEmail subTodoAPI = new VerifyEmail(email);

        subTodoAPI.Run((JObject jsonData, string errorMsg) => {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                isEmailValid = false;
                OnCallback.Invoke(errorMsg);
                return;
            }

            isEmailValid = true;
            CheckInputValid();
        });
    }

    void VerifyAccount()
    {
        VerifyAccount subTodoAPI = new VerifyAccount(account);

        subTodoAPI.Run((JObject jsonData, string errorMsg) => {

            if (!string.IsNullOrEmpty(errorMsg))
            {
                isAccountValid = false;
                OnCallback.Invoke(errorMsg);
                return;
            }

            isAccountValid = true;
            CheckInputValid();
        });
    }


    /// <summary>
    /// Both checks call this on success, but it proceeds only on the second call, because the first
    /// still sees the other flag false.
    /// </summary>
    void CheckInputValid()
    {
        if (!IsInputValid())
        {
            return;
        }

        RegisterByEmail();
    }

    void RegisterByEmail()
    {
        RegisterByEmail subTodoAPI = new RegisterByEmail(email, account, password);

        subTodoAPI.Run((JObject jsonData, string errorMsg) => {

            if (!string.IsNullOrEmpty(errorMsg))
            {
                OnCallback.Invoke(errorMsg);
                return;
            }

            // A null error signals success to the subscribed callbacks.
            CallbackToOther(null);
        });
    }

    bool IsInputValid()
    {
        return isEmailValid && isAccountValid;
    }

    void CallbackToOther(string error = null)
    {
        OnCallback?.Invoke(error);
    }
}
