/*
 * Logs the user out as soon as it is constructed. When the user id starts with "ischool" in any
 * letter case, it signs out of ISchoolAuthenticator first.
 */
using Newtonsoft.Json.Linq;
using System;

public class LogoutRequest
{
    public Action logoutCallback;

    public LogoutRequest( Action logoutCallback = null)
    {
        if (IsIschoolUser())
        {
            ISchoolAuthenticator.Instance.SignOut();
        }

        this.logoutCallback += logoutCallback;
        Logout();
    }

    void Logout()
    {
        // The callback runs on every response regardless of the error, so callers are notified
        // even when the server rejects the logout.
        new Logout().Run((JObject data, string error) =>
        {
            LogoutCallback();
        });
    }

    protected void LogoutCallback()
    {
        if (logoutCallback != null)
        {
            logoutCallback();
        }
    }

    private bool IsIschoolUser()
    {
        return User.Instance.userData.user_id.ToLower().StartsWith("ischool");
    }
}
