/*
 * Value type holding a third-party user's id, name, email, icon URL, access and refresh tokens,
 * and party name.
 */
using UniRx;
using System.Security.Cryptography;

public struct ThirdPartyUserInfo
{
    public string userId;
    public string userName;
    public string userEmail;
    public string userIconUrl;
    public string accessToken;
    public string refreshToken;
    public string thirdParty;

    /// <summary>
    /// This resets all seven fields to an empty string rather than null. Because the struct is a
    /// value type, it must be called on the stored variable, not on a copy.
    /// </summary>
    public void Clear()
    {
        userId = string.Empty;
        userName = string.Empty;
        userEmail = string.Empty;
        userIconUrl = string.Empty;
        accessToken = string.Empty;
        refreshToken = string.Empty;
        thirdParty = string.Empty;
    }
}
