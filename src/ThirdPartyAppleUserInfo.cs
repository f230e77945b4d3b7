/*
 * Value type carrying name, email, authorization code and token strings for one sign-in, plus the
 * party name.
 */
using UniRx;

public struct ThirdPartyAppleUserInfo
{
    public string firstName;
    public string lastName;
    public string email;
    public string authCode;
    public string accessToken;
    public string refreshToken;
    public string idToken;
    public string thirdParty;

    /// <summary>
    /// The struct is a value type, so clearing a copy leaves the original's tokens in place.
    /// </summary>
    public void Clear()
    {
        firstName = "";
        lastName = "";
        email = "";
        authCode = "";
        accessToken = "";
        refreshToken = "";
        idToken = "";
        thirdParty = "";
    }
}
