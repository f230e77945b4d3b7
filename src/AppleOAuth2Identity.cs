using System;
using System.Collections;
using SignIn;
using UnityEngine;

/// <summary>
/// Signs in with Apple's oauth2 identity provider and keeps the code, the tokens and the profile.
/// The refresh token is kept in PlayerPrefs so that a later sign-in needs no prompt.
/// </summary>
public class AppleOAuth2Identity : MonoBehaviour
{
    public class UserInfo
    {
        public string firstName;
        public string lastName;
        public string email;
    }

    const string PLAYER_PREF_REFRESH_KEY = "_PTOAuthRefreshKey_apple";

    private string clientId;

    /// <summary>
    /// The wait for the answer of the sign-in page; null when nothing is pending.
    /// </summary>
    private Coroutine listener;

    public bool LoggedIn
    {
        get { return AccessToken != null; }
    }

    public bool WaitingOnAuthorization
    {
        get { return listener != null; }
    }

    public string auth_Code { get; private set; }

    public string AccessToken { get; private set; }

    public string RefreshToken { get; private set; }

    public string id_token { get; private set; }

    public UserInfo Profile { get; private set; }

    /// <summary>
    /// teamId, keyId and privateKey sign the client secret of the token request; the sign-in
    /// service used here takes the code alone.
    /// </summary>
    public void Setup(string clientId, string teamId, string keyId, string privateKey)
    {
        this.clientId = clientId;
    }

    /// <summary>
    /// Signs in with the saved refresh token, else (when interactive) asks the user on Apple's
    /// sign-in page. The callbacks come on a later frame.
    /// </summary>
    public void Login(Action onSuccess, Action onFailure, bool interactive)
    {
        StopHttpListener();
        listener = StartCoroutine(DoLogin(onSuccess, onFailure, interactive));
    }

    private IEnumerator DoLogin(Action onSuccess, Action onFailure, bool interactive)
    {
        yield return null;
        listener = null;

        string code = null;
        SignInTokens tokens = null;
        string saved = PlayerPrefs.GetString(PLAYER_PREF_REFRESH_KEY, "");
        if (saved != "")
        {
            tokens = SignInService.Refresh(SignInService.Apple, clientId, saved);
        }
        if (tokens == null && interactive)
        {
            code = SignInService.Authorize(SignInService.Apple, clientId);
            tokens = SignInService.RedeemCode(SignInService.Apple, code);
        }
        Finish(tokens, code, onSuccess, onFailure);
    }

    /// <summary>
    /// Signs in with tokens kept from an earlier sign-in: fresh tokens (and id token) are asked for
    /// with the refresh token.
    /// </summary>
    public void LoginWithTokens(Action onSuccess, Action onFailure, string accessToken, string refreshToken)
    {
        StopHttpListener();
        Finish(SignInService.Refresh(SignInService.Apple, clientId, refreshToken), null, onSuccess, onFailure);
    }

    private void Finish(SignInTokens tokens, string code, Action onSuccess, Action onFailure)
    {
        SignInUser user = tokens == null ? null : SignInService.GetUser(SignInService.Apple, tokens.AccessToken);
        if (user == null)
        {
            onFailure();
            return;
        }

        auth_Code = code;
        AccessToken = tokens.AccessToken;
        RefreshToken = tokens.RefreshToken;
        id_token = tokens.IdToken;
        Profile = new UserInfo { firstName = user.FirstName, lastName = user.LastName, email = user.Email };
        PlayerPrefs.SetString(PLAYER_PREF_REFRESH_KEY, RefreshToken);
        onSuccess();
    }

    /// <summary>
    /// Stops waiting for the sign-in page's answer; a pending Login then never calls back.
    /// </summary>
    public void StopHttpListener()
    {
        if (listener != null)
        {
            StopCoroutine(listener);
            listener = null;
        }
    }

    public void CancelLogin()
    {
        StopHttpListener();
    }

    public void Logout()
    {
        StopHttpListener();
        auth_Code = null;
        AccessToken = null;
        RefreshToken = null;
        id_token = null;
        Profile = null;
        PlayerPrefs.DeleteKey(PLAYER_PREF_REFRESH_KEY);
    }
}
