using System;
using PolyToolkit;
using PolyToolkitInternal;
using UnityEngine;

/// <summary>
/// Handles authenticating with Google's oauth2 identity provider, through Poly Toolkit's
/// OAuth2Identity.
/// </summary>
public class GoogleAuthenticator : MonoBehaviour
{
    /// <summary>
    /// Set only by Initialize. The Instance getter asserts it is non-null.
    /// </summary>
    private static GoogleAuthenticator instance;

    /// <summary>
    /// Singleton... must have call Initialize().
    /// </summary>
    public static GoogleAuthenticator Instance
    {
        get
        {
            PolyUtils.AssertNotNull(instance,
                "Can't access GoogleAuthenticator.Instance before calling GoogleAuthenticator.Initialize");
            return instance;
        }
    }

    public static bool IsInitialized
    {
        get { return instance != null; }
    }

    private OAuth2Identity oauth2Identity;

    /// <summary>
    /// True if we're waiting on an authentication request to complete.
    /// </summary>
    public bool IsAuthenticating
    {
        get { return oauth2Identity.WaitingOnAuthorization; }
    }

    /// <summary>
    /// The most recent AccessToken used for authentication. Null if never authenticated.
    /// </summary>
    public string AccessToken
    {
        get { return oauth2Identity.AccessToken; }
    }

    public string RefreshToken
    {
        get { return oauth2Identity.RefreshToken; }
    }

    /// <summary>
    /// Id, name, email and picture of the signed-in user. Null if not authenticated.
    /// </summary>
    public string UserId
    {
        get { return oauth2Identity.Profile == null ? null : oauth2Identity.Profile.id; }
    }

    public string UserName
    {
        get { return oauth2Identity.Profile == null ? null : oauth2Identity.Profile.name; }
    }

    public string UserEmail
    {
        get { return oauth2Identity.Profile == null ? null : oauth2Identity.Profile.email; }
    }

    public string UserIconUrl
    {
        get { return oauth2Identity.Profile == null ? null : oauth2Identity.Profile.iconUrl; }
    }

    public static void Initialize(PolyAuthConfig config)
    {
        // A second Initialize trips this assertion. Callers check IsInitialized first.
        PolyUtils.AssertTrue(instance == null, "GoogleAuthenticator.Initialize called twice.");
        var go = PolyInternalUtils.CreateSingletonGameObject("Google Authenticator");
        instance = go.AddComponent<GoogleAuthenticator>();
        instance.oauth2Identity = go.AddComponent<OAuth2Identity>();
        instance.oauth2Identity.Setup("google", config.clientId);
    }

    /// <summary>
    /// Begins authentication process.
    /// </summary>
    /// <param name="immediate">whether the user is asked to sign in when no saved sign-in is
    /// accepted</param>
    /// <param name="callback">Function to call once it completes</param>
    public void Authenticate(bool immediate, Action<PolyStatus> callback)
    {
        oauth2Identity.Login(() =>
        {
            callback(PolyStatus.Success());
        }, () =>
        {
            callback(PolyStatus.Error("Authentication failed."));
        }, immediate);
    }

    /// <summary>
    /// Cancels an authentication currently in progress; its callback is not called.
    /// </summary>
    public void CancelAuthentication()
    {
        oauth2Identity.CancelLogin();
    }
}
