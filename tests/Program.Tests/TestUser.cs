using System.Linq;
using System.Net.Http;
using System.Text;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// A user of the stand-in server for the tests. SignIn registers a new account and logs it in
/// through the program's own login classes, as the login page does: LoginModel (record file),
/// get_editor_config, CloudService set up, the device's licence (get_binded_e_lice),
/// LoginModel.LoginBtnClicked → LoginRequest → Login (User and Session set
/// up), DataHelper.SetupPaymentData, then the editor config again for the signed-in user.
/// </summary>
public class TestUser
{
    private static readonly HttpClient http = new HttpClient();

    public string Account;
    public string Password;
    public string Email;
    /// <summary>The login model the sign-in ran through (its record file is loaded).</summary>
    public LoginModel Model;

    /// <summary>
    /// A new account on the stand-in server (regi_usr_by_email), not logged in.
    /// </summary>
    public static TestUser Register(string prefix = "user")
    {
        var user = new TestUser();
        user.Account = TestHost.NewAccount(prefix);
        user.Password = "pw-" + user.Account;
        user.Email = user.Account + "@example.com";
        var data = new JObject
        {
            { "user_id", user.Account },
            { "password", user.Password },
            { "email", user.Email },
            { "name", user.Account }
        };
        var answer = Post("regi_usr_by_email", data);
        Assert.Equal("", (string)answer["error"]);
        Assert.True((bool)answer["data"]["result"]);
        return user;
    }

    /// <summary>
    /// Registers a new user and logs it in; afterwards User.Instance is that user, with its
    /// payment data and the editor config (DataStorage SettingData) loaded.
    /// </summary>
    public static TestUser SignIn(string prefix = "user")
    {
        var user = Register(prefix);
        user.LogIn();
        return user;
    }

    /// <summary>
    /// Logs this (registered) user in as the login page does.
    /// </summary>
    public void LogIn()
    {
        HyperComment.Instance.offlineMode = false;
        Model = new LoginModel();
        bool loaded = false;
        Model.LoadLoginData(d => loaded = true);
        TestHost.RunUntil(() => loaded);
        LoadEditorConfig();
        CloudService.Instance.SetUp();
        bool checkedLicence = false;
        Model.CheckLicense((bound, key) => checkedLicence = true);
        TestHost.RunUntil(() => checkedLicence);

        LoginModel.LoginResult? result = null;
        Model.LoginBtnClicked(Account, Password, true, 0, false, r => result = r);
        TestHost.RunUntil(() => result != null);
        Assert.Equal(LoginModel.LoginResult.Success, result);
        Assert.Equal(Account, User.Instance.ID);

        User.Instance.userData.password = Password;
        TestHost.Await(DataHelper.Instance.SetupPaymentData(User.Instance.ID));
        LoadEditorConfig();
    }

    /// <summary>
    /// get_editor_config through the program's request (LoginModel.GetEditorConfig without its
    /// one-second wait), so DataStorage SettingData holds the server's settings.
    /// </summary>
    public static void LoadEditorConfig()
    {
        bool done = false;
        string error = null;
        new GetEditorConfig().Run((data, e) =>
        {
            error = e;
            done = true;
        });
        TestHost.RunUntil(() => done);
        Assert.True(string.IsNullOrEmpty(error), error);
        Assert.NotEmpty(DataStorage.Instance.SettingData.GetAllData());
    }

    /// <summary>
    /// A resource in the signed-in user's library on the server, as an earlier upload leaves it:
    /// its file one of the server's samples (stubs/Server/Data/files), with the sample preview.
    /// </summary>
    public static void AddResource(string name, string mainType, string subType, string sample)
    {
        string files = TestHost.Server.BaseUrl + "/sample-bucket/Catalogue/";
        Post("add_res", new JObject
        {
            { "user_id", User.Instance.ID }, { "res_name", name }, { "main_type", mainType }, { "sub_type", subType },
            { "res_url", files + sample }, { "snapshot_url", files + "preview.png" }, { "size", "1KB" }
        });
    }

    /// <summary>
    /// Loads the signed-in user's library, sort table and materials as the home page does before
    /// the editor opens; the project list starts empty, as a new user's is.
    /// </summary>
    public static void LoadLibrary()
    {
        DataStorage.Instance.ProjectData.RenewData(true);
        TestHost.Await(DataHelper.Instance.SetupAllUserResource(User.Instance.ID));
        TestHost.Await(DataHelper.Instance.SetupSortData(User.Instance.ID));
        if (!MaterialManager.Instance.isInit)
        {
            TestHost.Await(MaterialManager.Instance.SetUp());
        }
    }

    /// <summary>
    /// A backend command posted straight to the stand-in server (for setting up, not the program).
    /// </summary>
    public static JObject Post(string cmd, JObject data)
    {
        var body = new JObject { { "cid", 1 }, { "ver", "test" }, { "data", data } };
        var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
        var reply = http.PostAsync(TestHost.Server.BaseUrl + "/Valvovex/" + cmd, content).GetAwaiter().GetResult();
        return JObject.Parse(reply.Content.ReadAsStringAsync().GetAwaiter().GetResult());
    }

    /// <summary>
    /// The alarm popup (PopupView) showing the given message (a term is shown translated), once
    /// the program has opened it.
    /// </summary>
    public static AlarmPopup WaitForAlarm(string content)
    {
        string text = content.Contains('/') ? I2.Loc.LocalizationManager.GetTranslation(content, false) : content;
        AlarmPopup alarm = null;
        TestHost.RunUntil(() => (alarm = UnityEngine.Object.FindObjectsOfType<AlarmPopup>().LastOrDefault(a => a.contentText.text == text)) != null);
        return alarm;
    }

    /// <summary>
    /// Closes the views of type T a test left open, and the loading and alarm popups (hot keys
    /// come back on), so later tests start without them.
    /// </summary>
    public static void CloseViews<T>() where T : BasicUI
    {
        foreach (var view in UnityEngine.Object.FindObjectsOfType<T>())
            UnityEngine.Object.Destroy(view.transform.parent.gameObject);
        Loading.Instance.Remove();
        PopupView.RemovePopup();
        PopupView.RemoveSpectialPopup();
        UnityEngine.FramePump.RunFrame();
    }
}
