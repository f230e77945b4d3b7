using System;
using System.Collections;
using SignIn;
using UnityEngine;

/// <summary>
/// Handles authenticating with the school portal (iSchool): the code the portal hands over in a
/// deep link is redeemed for tokens and the user's profile.
/// </summary>
public class ISchoolAuthenticator : MonoBehaviour
{
    /// <summary>
    /// Set only by Initialize. The Instance getter throws while it is null.
    /// </summary>
    private static ISchoolAuthenticator instance;

    public static ISchoolAuthenticator Instance
    {
        get
        {
            if (instance == null)
            {
                throw new InvalidOperationException("Can't access ISchoolAuthenticator.Instance before calling ISchoolAuthenticator.Initialize");
            }
            return instance;
        }
    }

    public static bool IsInitialized
    {
        get { return instance != null; }
    }

    private Coroutine pending;
    private SignInUser profile;

    /// <summary>
    /// True if we're waiting on the portal to answer.
    /// </summary>
    public bool IsAuthenticating
    {
        get { return pending != null; }
    }

    public string AccessToken { get; private set; }

    public string RefreshToken { get; private set; }

    public string UserId
    {
        get { return profile == null ? null : profile.Id; }
    }

    public string UserName
    {
        get { return profile == null ? null : profile.Name; }
    }

    public string UserEmail
    {
        get { return profile == null ? null : profile.Email; }
    }

    public string UserIconUrl
    {
        get { return profile == null ? null : profile.IconUrl; }
    }

    public static void Initialize()
    {
        var go = new GameObject("ISchool Authenticator");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<ISchoolAuthenticator>();
    }

    /// <summary>
    /// Redeems the portal's code. The callbacks come on a later frame.
    /// </summary>
    public void Authenticate(string code, Action onSuccess, Action<string> onFailure)
    {
        CancelAuthentication();
        pending = StartCoroutine(DoAuthenticate(code, onSuccess, onFailure));
    }

    private IEnumerator DoAuthenticate(string code, Action onSuccess, Action<string> onFailure)
    {
        yield return null;
        pending = null;

        SignInTokens tokens = SignInService.RedeemCode(SignInService.ISchool, code);
        SignInUser user = tokens == null ? null : SignInService.GetUser(SignInService.ISchool, tokens.AccessToken);
        if (user == null)
        {
            onFailure("Authentication failed.");
            yield break;
        }

        AccessToken = tokens.AccessToken;
        RefreshToken = tokens.RefreshToken;
        profile = user;
        onSuccess();
    }

    /// <summary>
    /// Cancels an authentication in progress; its callbacks are not called.
    /// </summary>
    public void CancelAuthentication()
    {
        if (pending != null)
        {
            StopCoroutine(pending);
            pending = null;
        }
    }

    /// <summary>
    /// Forgets the tokens and the profile.
    /// </summary>
    public void SignOut()
    {
        CancelAuthentication();
        AccessToken = null;
        RefreshToken = null;
        profile = null;
    }
}
