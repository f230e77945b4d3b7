using System;
using UnityEngine;

/// <summary>
/// The school portal (iSchool) sign-in of the login page, a provider like GoogleLogin: its user
/// arrives through GetUserCallback and ClearRequest drops the request in progress.
/// </summary>
public class ISchoolLogin : MonoBehaviour, IThirdPartyLogin<ThirdPartyUserInfo>
{
    public string partyName => "ischool";

    public event Action<ThirdPartyUserInfo> GetUserCallback;
    public event Action<string> GetUserErrorCallback;

    public void ClearRequest()
    {
        if (ISchoolAuthenticator.IsInitialized)
        {
            ISchoolAuthenticator.Instance.CancelAuthentication();
        }
    }
}
