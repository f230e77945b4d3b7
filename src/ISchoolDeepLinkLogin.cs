/*
 * Redeems a school portal deep-link code and reports the result through two events. Authorize
 * creates the shared ISchoolAuthenticator on first use, then hands it the code; on success the
 * authenticator's tokens and profile are copied into a ThirdPartyUserInfo, and on failure the
 * message is logged and passed on.
 */
using System;
using UnityEngine;

/// <summary>
/// School portal (iSchool) login from a deep link: the code in the link is redeemed through
/// ISchoolAuthenticator and the user goes to GetUserCallback.
/// </summary>
public class ISchoolDeepLinkLogin : IThirdPartyLogin<ThirdPartyUserInfo>
{
    public string partyName => "ischool";

    public event Action<ThirdPartyUserInfo> GetUserCallback;
    public event Action<string> GetUserErrorCallback;

    public void Authorize(string code)
    {
        if (!ISchoolAuthenticator.IsInitialized)
        {
            ISchoolAuthenticator.Initialize();
        }

        // Authenticate cancels any pending request first, so a newer link's code replaces an older
        // one and the older one's callbacks never run.
        ISchoolAuthenticator.Instance.Authenticate(code, RequestSuccessHandler, RequestFailHandler);
    }

    private void RequestSuccessHandler()
    {
        // The authenticator stores the tokens and profile before calling this handler, so these
        // reads return the user just redeemed.
        ThirdPartyUserInfo userInfo = new ThirdPartyUserInfo
        {
            userId = ISchoolAuthenticator.Instance.UserId,
            userName = ISchoolAuthenticator.Instance.UserName,
            userEmail = ISchoolAuthenticator.Instance.UserEmail,
            userIconUrl = ISchoolAuthenticator.Instance.UserIconUrl,
            accessToken = ISchoolAuthenticator.Instance.AccessToken,
            refreshToken = ISchoolAuthenticator.Instance.RefreshToken,
            thirdParty = partyName
        };
        GetUserCallback?.Invoke(userInfo);
    }

    private void RequestFailHandler(string msg)
    {
        Debug.LogWarning(msg);
        GetUserErrorCallback?.Invoke(msg);
    }
}
