/// <summary>
/// The school portal (iSchool) sign-in of the login page, a provider like GoogleLogin: its user
/// arrives through GetUserCallback and ClearRequest drops the request in progress.
/// </summary>
public interface ISchoolLogin : IThirdPartyLogin<ThirdPartyUserInfo>
{
    void ClearRequest();
}
