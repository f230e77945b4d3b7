using SignIn;

/// <summary>
/// Sign-in at DrareLix. Its accounts sign out there instead of through the backend's logout.
/// </summary>
public class DrareLixAuthenticator
{
    public static DrareLixAuthenticator Instance { get; } = new DrareLixAuthenticator();

    public void SignOut()
    {
        SignInService.SignOut(SignInService.DrareLix);
    }
}
