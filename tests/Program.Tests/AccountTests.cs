/*
 * Drives the login flow end to end against the test server. LoginPage builds the login page as a
 * template object, hands it and the home page to Resources, opens the page through MainMono's
 * state machine and types into it. AccountTests uses those helpers to check the main login paths:
 * password, education, guest, ghost, third-party and deep-link logins. It also covers session
 * takeover, logout, registration and the encrypted remembered-login record. Waits use
 * TestHost.RunUntil on an observable condition rather than a fixed delay, so asynchronous server
 * calls and state switches finish before asserting. Tests that switch a flag on HyperComment or
 * set a provider's signed-in user reset it in finally, so a failing assertion does not leave it
 * set for later tests.
 */
using System.IO;
using Garmetor.Data;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The login page as its prefab gives it (LoginView with its widgets, the sign-in providers and
/// the education login), handed to Resources so LoginState opens it.
/// </summary>
public static class LoginPage
{
    /// <summary>
    /// Builds the login view with every widget and sub-login its code reaches, then returns the
    /// template so a test can adjust it (e.g. add server location options) before Open creates the
    /// live page from it.
    /// </summary>
    public static LoginView SetPrefab()
    {
        HomePage.SetPopupPrefabs();
        var holder = new GameObject("LoginPagePrefab");
        // The holder is inactive and kept across scene loads, so the view under it serves only as
        // a template, not as a page that runs.
        holder.SetActive(false);
        Object.DontDestroyOnLoad(holder);
        var view = HomePage.Child<LoginView>(holder.transform);
        // These texts get Localize components because the tests read their Term to learn which
        // message or label the page chose.
        foreach (var text in new[] { view.userErrorText, view.licenseErrorText, view.licenseInputFieldText_Placeholder, view.licenseButtonText })
            text.gameObject.AddComponent<Localize>();
        // Each input field gets the colour handler with an image entry, the same setup Colored
        // gives the education fields below.
        foreach (var field in new[] { view.accountInputField, view.passwordInputField, view.licenseInputField })
            Colored(field);
        // A child with an Image under the licence field stands in for the frame the prefab gives
        // it.
        var frame = new GameObject("frame", typeof(RectTransform));
        frame.transform.SetParent(view.licenseInputField.transform);
        frame.AddComponent<Image>();
        view.rememberPassword.image = view.ToggleFrame;
        // The Google, Apple and school-portal logins sit under the view, and the education login
        // manager carries its own EducationLogin, error text and coloured fields.
        view.googleLogin = HomePage.Child<GoogleLogin>(view.transform);
        view.appleLogin = HomePage.Child<AppleLogin>(view.transform);
        view.ischoolLogin = HomePage.Child<ISchoolLogin>(view.transform);
        var edu = HomePage.Child<EducationLoginManager>(view.transform);
        edu.educationLogin = HomePage.Child<EducationLogin>(edu.transform);
        edu.userErrorText.gameObject.AddComponent<Localize>();
        Colored(edu.accountInputField);
        Colored(edu.passwordInputField);
        view.educationLoginManager = edu;
        Resources.SetPrefab("Page/LoginPage/LoginPage", view.gameObject);
        return view;
    }

    /// <summary>
    /// The home page the login ends on, handed to Resources as its prefab.
    /// </summary>
    private static bool homeSet;

    /// <summary>
    /// Builds the home page once per run; later calls return at once, so every test can call this
    /// without piling up copies.
    /// </summary>
    public static void SetHomePrefab()
    {
        if (homeSet)
            return;
        homeSet = true;
        var home = HomePage.Build();
        // The page's parent is deactivated and kept across loads, so the built home page is only a
        // template for HomeState to load.
        home.transform.parent.gameObject.SetActive(false);
        Object.DontDestroyOnLoad(home.transform.parent.gameObject);
        Resources.SetPrefab("Page/HomePage/HomePage", home.gameObject);
    }

    /// <summary>
    /// Types the account and password and presses Login.
    /// </summary>
    public static void LogIn(LoginView view, string account, string password)
    {
        view.accountInputField.text = account;
        view.passwordInputField.text = password;
        // Tests then watch loginBtn.interactable to tell whether a request went out: it turns off
        // while a login is in flight and back on after a refusal.
        view.loginBtn.onClick.Invoke();
    }

    public static void WaitForHome()
    {
        // Requiring the mediator too makes the wait end only once the home state has its page set
        // up, not merely on the state switch.
        TestHost.RunUntil(() => MainMono.Instance.currentState is HomeState && MainMono.Instance.currentState.basicMediator != null);
    }

    private static void Colored(InputField field)
    {
        // One UIColorSetting whose UIItem is a new Image on the field's own object.
        var handler = field.gameObject.AddComponent<UIColorHandler>();
        handler.UIItemList.Add(new UIColorHandler.UIColorSetting { UIItem = field.gameObject.AddComponent<Image>() });
    }

    /// <summary>
    /// Opens the login page through the state machine and waits until it is ready for input.
    /// </summary>
    public static LoginView Open()
    {
        InitPage.Started();
        // Online mode, so the page shows its normal login root; the guest test turns this on to
        // get the offline root instead.
        HyperComment.Instance.offlineMode = false;
        MainMono.Instance.ChangeToLoginPage();
        // The mediator appears once LoginState has created the page from the template.
        TestHost.RunUntil(() => MainMono.Instance.currentState.basicMediator != null);
        var view = Object.FindObjectOfType<LoginView>();
        Assert.NotNull(view);
        // The page may still be loading its record and config; typing starts only after the button
        // becomes interactable.
        TestHost.RunUntil(() => view.loginBtn.interactable);
        return view;
    }
}

/// <summary>
/// Each test registers or signs in its own account made from a prefix. NewAccount gives a fresh id
/// on each call even for the same prefix, so tests never share an account on the server.
/// </summary>
public class AccountTests : ProgramTest
{
    [Fact]
    public void LoggingInOnTheLoginPageSetsUpUserPlanAndConfigAndOpensTheHomePage()
    {
        var user = TestUser.Register("login");
        var view = LoginPage.Open();
        LoginPage.SetHomePrefab();
        // With remember on, the login writes account and password into the encrypted record that
        // the last assertions decrypt.
        view.rememberPassword.isOn = true;
        LoginPage.LogIn(view, user.Account, user.Password);
        // The button turns off at once because the request is in flight.
        Assert.False(view.loginBtn.interactable);
        LoginPage.WaitForHome();

        Assert.Equal(user.Account, User.Instance.ID);
        Assert.Equal(user.Email, User.Instance.userData.email);
        Assert.Equal(user.Password, User.Instance.userData.password);
        Assert.False(string.IsNullOrEmpty(Session.GetSessionKey()));
        Assert.Equal("Free", User.Instance.GetPaymentData().user_type);
        // The settings config loaded at login points the register URL at the test server.
        Assert.Equal(TestHost.Server.BaseUrl + "/account/register", (DataStorage.Instance.SettingData.GetAllData()[0] as SettingData).REGISTER_URL);
        var record = Newtonsoft.Json.Linq.JObject.Parse(ValvovexEncryption.DecrypContentFromFile(SettingData.LOGIN_DATA_PATH));
        Assert.Equal(user.Account, (string)record["account"]);
        Assert.Equal(user.Password, (string)record["password"]);
    }

    [Fact]
    public void LoginRefusesEmptyFieldsAndWrongPasswordsAndOffersAForcedLoginOverAnotherSession()
    {
        var user = TestUser.Register("twice");
        var view = LoginPage.Open();
        LoginPage.SetHomePrefab();

        // An empty password sends nothing.
        LoginPage.LogIn(view, user.Account, "");
        Assert.True(view.loginBtn.interactable);

        // A wrong password ends with the account-mismatch message, the button enabled again and no
        // user logged in.
        LoginPage.LogIn(view, user.Account, "wrong");
        TestHost.RunUntil(() => view.userErrorText.GetComponent<Localize>().Term == "Msg/AccountMatchError");
        Assert.True(view.loginBtn.interactable);
        Assert.NotEqual(user.Account, User.Instance.ID);

        // The account is in use elsewhere: the page offers to log in anyway.
        var other = new Newtonsoft.Json.Linq.JObject { { "user_id", user.Account }, { "password", user.Password }, { "session_key", "" } };
        // An empty error field means the server accepted the direct login, so the account now has
        // a session that is not the page's.
        Assert.Equal("", (string)TestUser.Post("login", other)["error"]);
        LoginPage.LogIn(view, user.Account, user.Password);
        // The page shows the session-invalid message and opens an alarm whose first button forces
        // the login over the other session.
        var alarm = TestUser.WaitForAlarm("Msg/AccountRequrstForceLogin");
        Assert.Equal("Msg/AccountSessionInvalid", view.userErrorText.GetComponent<Localize>().Term);
        alarm.firstBtn.onClick.Invoke();
        LoginPage.WaitForHome();
        Assert.Equal(user.Account, User.Instance.ID);
    }

    /// <summary>
    /// Encrypts the text into the login record file and pumps frames until the completion callback
    /// fires, since the write finishes later.
    /// </summary>
    private static void WriteRecord(string text)
    {
        bool written = false;
        ValvovexEncryption.EncrypContentAsFile(SettingData.LOGIN_DATA_PATH, text, () => written = true);
        TestHost.RunUntil(() => written);
    }

    [Fact]
    public void TheLoginPageRestoresTheRememberedAccountAndLoadsConfigAndLicence()
    {
        InitPage.Started();
        var account = TestHost.NewAccount("remembered");
        // Remember is off, server location is 1, and there are education fields; the page should
        // copy each into its widgets.
        WriteRecord(new Newtonsoft.Json.Linq.JObject
        {
            { "account", account }, { "password", "secret" }, { "is_remember_password", false },
            { "server_location", 1 }, { "vr_mode", false }, { "edu_school", "s1" }, { "edu_account", "e1" }, { "edu_password", "" }
        }.ToString());
        // Two server options are added to the template so that stored location 1 is a valid choice
        // for the dropdown to restore.
        LoginPage.SetPrefab().serverlocation.options.AddRange(new[] { new Dropdown.OptionData("Asia"), new Dropdown.OptionData("Europe") });
        var view = LoginPage.Open();

        Assert.Equal(account, view.accountInputField.text);
        Assert.Equal("secret", view.passwordInputField.text);
        // The record's remember flag is restored as stored, even though the password field is
        // filled.
        Assert.False(view.rememberPassword.isOn);
        Assert.Equal(1, view.serverlocation.value);
        Assert.Equal("e1", view.educationLoginManager.accountInputField.text);
        var setting = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        Assert.Equal(TestHost.Server.BaseUrl + "/account/register", setting.REGISTER_URL);
        // No licence is bound to this device: the key can be typed and the button binds.
        Assert.Equal("", User.Instance.GetLicenseKey());
        Assert.True(view.licenseInputField.interactable);
        Assert.Equal("LoginPage/LicenseBind", view.licenseButtonText.GetComponent<Localize>().Term);
    }

    [Fact]
    public void ADamagedLoginRecordIsReplacedByAnEmptyOne()
    {
        InitPage.Started();
        Directory.CreateDirectory(Path.GetDirectoryName(SettingData.LOGIN_DATA_PATH));
        // Plain text that is not an encrypted record, so decrypting and parsing it fails when the
        // page loads it.
        File.WriteAllText(SettingData.LOGIN_DATA_PATH, "not a record");
        var view = LoginPage.Open();
        // The page falls back to an empty login entry with remember on, and it rewrites the file
        // as a valid encrypted record with an empty account.
        Assert.Equal("", (DataStorage.Instance.LoginData.GetAllData()[0] as LoginData).account);
        Assert.True(view.rememberPassword.isOn);
        var record = Newtonsoft.Json.Linq.JObject.Parse(ValvovexEncryption.DecrypContentFromFile(SettingData.LOGIN_DATA_PATH));
        Assert.Equal("", (string)record["account"]);
    }

    /// <summary>
    /// Builds the head bar's user info panel under a new RectTransform object, with the
    /// LocalizationParamsManager it uses, and sets it up with a null argument.
    /// </summary>
    private static UserInfoRoot NewUserInfoRoot()
    {
        var root = HomePage.Child<UserInfoRoot>(new GameObject("HeadBar", typeof(RectTransform)).transform);
        root.localizationParamsManager = root.gameObject.AddComponent<LocalizationParamsManager>();
        root.Setup(null);
        return root;
    }

    /// <summary>
    /// Asks the server directly whether key is still a live session for the account; the answer is
    /// data.result of the reply.
    /// </summary>
    private static bool SessionValid(TestUser user, string key)
    {
        var answer = TestHost.Await(APISender.Instance.IsSessionValid(user.Account, key));
        return (bool)answer["data"]["result"];
    }

    [Fact]
    public void AnActionGoesOnWhileTheSessionHoldsAndOffersRetryOrExitOnceItIsTakenOver()
    {
        InitPage.Started();
        var user = TestUser.SignIn("session");
        var root = NewUserInfoRoot();
        // The panel starts hidden, so seeing it active proves the button's action ran while the
        // session held.
        root.root.SetActive(false);
        root.rootBtn.onClick.Invoke();
        TestHost.RunUntil(() => root.root.activeSelf);

        // The same account logs in, forced, elsewhere: this session ends on the server.
        var other = new Newtonsoft.Json.Linq.JObject { { "user_id", user.Account }, { "password", user.Password }, { "session_key", "" }, { "forced_login", true } };
        Assert.Equal("", (string)TestUser.Post("login", other)["error"]);
        // The next click finds the session gone. The alarm offers retry on its first button, the
        // panel keeps its state, and the second button leaves for the login state.
        root.rootBtn.onClick.Invoke();
        var alarm = TestUser.WaitForAlarm("Msg/SessionFaild");
        Assert.Equal("Generic/ButtonRetry", alarm.firstBtnText.GetComponent<Localize>().Term);
        Assert.True(root.root.activeSelf);
        alarm.secondBtn.onClick.Invoke();
        TestHost.RunUntil(() => MainMono.Instance.currentState is LoginState);
    }

    [Fact]
    public void LoggingOutEndsTheServerSessionKeepsTheRememberedAccountAndOpensTheLoginPage()
    {
        InitPage.Started();
        var user = TestUser.SignIn("logout");
        TestHost.Await(MaterialManager.Instance.SetUp());
        // The key is read before logout so the server can be asked afterwards whether it still
        // holds it.
        string key = Session.GetSessionKey();
        Assert.True(SessionValid(user, key));
        var root = NewUserInfoRoot();
        root.logOutBtn.onClick.Invoke();
        TestHost.RunUntil(() => !SessionValid(user, key));
        TestHost.RunUntil(() => MainMono.Instance.currentState is LoginState);
        var record = Newtonsoft.Json.Linq.JObject.Parse(ValvovexEncryption.DecrypContentFromFile(SettingData.LOGIN_DATA_PATH));
        Assert.Equal(user.Account, (string)record["account"]);
        // The record keeps the account for the next login but carries no session key.
        Assert.Null(record["session_key"]);
    }

    [Fact]
    public void RegisterAndForgotPasswordOpenTheSitesPagesInTheBrowser()
    {
        var view = LoginPage.Open();
        // Both pages are addresses under the test server's base URL, read back from the last URL
        // the app asked to open.
        view.registerBtn.onClick.Invoke();
        Assert.Equal(TestHost.Server.BaseUrl + "/account/register", Application.LastOpenedUrl);
        view.forgetPasswordBtn.onClick.Invoke();
        Assert.Equal(TestHost.Server.BaseUrl + "/account/reset-password", Application.LastOpenedUrl);
    }

    /// <summary>
    /// Runs the register handler and pumps frames until its callback replaces the placeholder. Null
    /// means success; any other value is the server's error text.
    /// </summary>
    private static string Register(string email, string account, string password)
    {
        string result = "pending";
        new RegisterHandler(email, account, password).Run(error => result = error);
        TestHost.RunUntil(() => result != "pending");
        return result;
    }

    [Fact]
    public void RegisteringByEmailMakesAnAccountThatCanLogInAndRefusesATakenEmailOrId()
    {
        InitPage.Started();
        var account = TestHost.NewAccount("reg");
        Assert.Null(Register(account + "@example.com", account, "pw1"));
        var user = new TestUser { Account = account, Password = "pw1", Email = account + "@example.com" };
        user.LogIn();
        Assert.Equal(account, User.Instance.ID);

        // The same email with a fresh id is refused with the email-taken message; a fresh email
        // with the taken id gets the id-taken message.
        Assert.Equal("該信箱已註冊過", Register(account + "@example.com", TestHost.NewAccount("reg"), "pw2"));
        Assert.Equal("帳號已存在", Register(TestHost.NewAccount("other") + "@example.com", account, "pw2"));
    }

    [Fact]
    public void AGuestLogsInOfflineWithTheFixedProfileAndNoPlan()
    {
        var view = LoginPage.Open();
        LoginPage.SetHomePrefab();
        // Offline mode is switched on after the first Open, and the page is reopened so it is
        // built with the guest root instead of the normal one.
        HyperComment.Instance.offlineMode = true;
        try
        {
            MainMono.Instance.ChangeToLoginPage();
            TestHost.RunUntil(() => MainMono.Instance.currentState.basicMediator != null);
            view = Object.FindObjectOfType<LoginView>();
            Assert.True(view.OfflineLoginRoot.activeSelf);
            Assert.False(view.NormalLoginRoot.activeSelf);
            view.offlineLoginBtn.onClick.Invoke();
            LoginPage.WaitForHome();
            // The guest profile is fixed: id "guest", no payment data, no saved-project allowance
            // and a default map latitude of 0.
            Assert.Equal("guest", User.Instance.ID);
            Assert.Null(User.Instance.GetPaymentData());
            Assert.Equal(0, User.Instance.GetMaxProjSavedCount());
            Assert.Equal(0f, (float)(DataStorage.Instance.SettingData.GetAllData()[0] as SettingData).default_map_pos["lat"]);
        }
        finally
        {
            HyperComment.Instance.offlineMode = false;
        }
    }

    [Fact]
    public void AGhostLoginOpensAnyAccountsDataWithoutItsPassword()
    {
        var owner = TestUser.Register("ghosted");
        // Gives the account a ProA plan ending 30 days from now, so the ghost login shows it loads
        // the owner's plan.
        TestHost.Server.SetPlan(owner.Account, "ProA", System.DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd"));
        // With ghosting allowed the page shows its ghost button, which logs in the typed account
        // without a password.
        HyperComment.Instance.allowGhost = true;
        try
        {
            var view = LoginPage.Open();
            LoginPage.SetHomePrefab();
            Assert.True(view.ghostLoginBtn.gameObject.activeSelf);
            view.accountInputField.text = owner.Account;
            view.ghostLoginBtn.onClick.Invoke();
            LoginPage.WaitForHome();
            Assert.Equal(owner.Account, User.Instance.ID);
            // The session is the marker "ghost" rather than a key issued by a password login.
            Assert.Equal("ghost", User.Instance.SESSION);
            Assert.Equal("ProA", User.Instance.GetPaymentData().user_type);
        }
        finally
        {
            HyperComment.Instance.allowGhost = false;
        }
    }

    /// <summary>
    /// Hex of the UTF-8 bytes of the Base64 of the password, in the form the direct post below
    /// sends. For example, "ab" gives Base64 "YWI=", whose bytes 59 57 49 3D give "5957493D".
    /// </summary>
    private static string EduPassword(string password)
    {
        return System.BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)))).Replace("-", "");
    }

    [Fact]
    public void ASchoolAccountLogsInWithItsSchoolCodeAsAnEducationUser()
    {
        var view = LoginPage.Open();
        LoginPage.SetHomePrefab();
        var edu = view.educationLoginManager;
        // Switches the page to the education form before its fields are used.
        view.switchEduBtn.onClick.Invoke();
        try
        {
            edu.schoolInputField.text = "no-such-school";
            edu.accountInputField.text = "student01";
            edu.passwordInputField.text = "";
            edu.loginBtn.onClick.Invoke();
            // An empty password sends nothing, so the button stays enabled.
            Assert.True(edu.loginBtn.interactable);

            // Now with a password but an unknown school code, the server answers with the
            // account-mismatch message.
            edu.passwordInputField.text = "student01";
            edu.loginBtn.onClick.Invoke();
            TestHost.RunUntil(() => edu.userErrorText.GetComponent<Localize>().Term == "Msg/AccountMatchError");

            // The account is in use on another computer: confirming logs in anyway.
            var other = new Newtonsoft.Json.Linq.JObject { { "user_id", "student01" }, { "password", EduPassword("student01") }, { "code", "demo-school" }, { "force_login", true } };
            Assert.Equal("", (string)TestUser.Post("Editor/login_edu", other)["error"]);
            // With the real school code, the login finds the session opened by the direct post and
            // offers the forced login.
            edu.schoolInputField.text = "demo-school";
            edu.loginBtn.onClick.Invoke();
            var alarm = TestUser.WaitForAlarm("Msg/AccountRequrstForceLogin");
            Assert.Equal("Msg/AccountSessionInvalid", edu.userErrorText.GetComponent<Localize>().Term);
            alarm.firstBtn.onClick.Invoke();
            LoginPage.WaitForHome();

            Assert.Equal("student01", User.Instance.ID);
            Assert.Equal("education", User.Instance.ACCOUNTTYPE);
            Assert.True(HyperComment.Instance.is_edu);
            Assert.Equal("Free", User.Instance.GetPaymentData().user_type);
            var record = Newtonsoft.Json.Linq.JObject.Parse(ValvovexEncryption.DecrypContentFromFile(SettingData.LOGIN_DATA_PATH));
            // The record keeps the school and account for the education form but is checked for no
            // password.
            Assert.Equal("demo-school", (string)record["edu_school"]);
            Assert.Equal("student01", (string)record["edu_account"]);
        }
        finally
        {
            // The education login sets is_edu, so it is cleared here for later tests.
            HyperComment.Instance.is_edu = false;
        }
    }

    [Fact]
    public void SigningInWithGoogleLogsInTheGoogleAccountAndOffersAForcedLoginOverAnotherSession()
    {
        var view = LoginPage.Open();
        LoginPage.SetHomePrefab();
        string id = TestHost.NewAccount("g");
        var person = new SignIn.SignInUser { Id = id, Name = "Gina " + id, Email = id + "@gmail.example" };
        SignIn.SignInService.SetSignedInUser(SignIn.SignInService.Google, person);
        TestHost.Server.AddThirdPartyToken("google", person.AccessToken, person.Email, person.Name);
        try
        {
            view.googleLogin.btnLogin.onClick.Invoke();
            LoginPage.WaitForHome();
            // Third-party accounts get an id with the provider's prefix rather than the person's
            // own id.
            Assert.StartsWith("google_", User.Instance.ID);
            Assert.Equal(person.Email, User.Instance.userData.email);
            Assert.Equal("Free", User.Instance.GetPaymentData().user_type);
            // The first session key is kept to show the forced second login opens a new session.
            string first = Session.GetSessionKey();

            // Back on the login page, while the account's session is still open elsewhere.
            view = LoginPage.Open();
            view.googleLogin.btnLogin.onClick.Invoke();
            TestUser.WaitForAlarm("Msg/AccountRequrstForceLogin").firstBtn.onClick.Invoke();
            LoginPage.WaitForHome();
            Assert.Equal(person.Email, User.Instance.userData.email);
            Assert.NotEqual(first, Session.GetSessionKey());
        }
        finally
        {
            SignIn.SignInService.SetSignedInUser(SignIn.SignInService.Google, null);
        }
    }

    [Fact]
    public void SigningInWithAppleLogsInTheIdTokensAccountAndIsRefusedWithNobodySignedIn()
    {
        var view = LoginPage.Open();
        LoginPage.SetHomePrefab();
        // With nobody signed in, the button ends in the third-party error alarm, dismissed with
        // its first button.
        view.appleLogin.btnLogin.onClick.Invoke();
        TestUser.WaitForAlarm("Msg/AccountThirdPartyError").firstBtn.onClick.Invoke();

        string id = TestHost.NewAccount("a");
        var person = new SignIn.SignInUser { Id = id, Name = "Abe Lin", FirstName = "Abe", LastName = "Lin", Email = id + "@icloud.example" };
        SignIn.SignInService.SetSignedInUser(SignIn.SignInService.Apple, person);
        try
        {
            view.appleLogin.btnLogin.onClick.Invoke();
            LoginPage.WaitForHome();
            Assert.StartsWith("apple_", User.Instance.ID);
            Assert.Equal(person.Email, User.Instance.userData.email);
            Assert.Equal("Abe Lin", User.Instance.NAME);
        }
        finally
        {
            SignIn.SignInService.SetSignedInUser(SignIn.SignInService.Apple, null);
        }
    }

    [Fact]
    public void ASchoolPortalLinkLogsItsUserInWhenTheLoginPageOpens()
    {
        InitPage.Started();
        string id = TestHost.NewAccount("i");
        var person = new SignIn.SignInUser { Id = id, Name = "Ivy " + id, Email = id + "@ischool.example" };
        SignIn.SignInService.SetSignedInUser(SignIn.SignInService.ISchool, person);
        TestHost.Server.AddThirdPartyToken("ischool", person.AccessToken, person.Email, person.Name);
        try
        {
            // Authorize gives a code for the signed-in portal user, which the link carries as its
            // code value.
            string code = SignIn.SignInService.Authorize(SignIn.SignInService.ISchool, "portal");
            // The link arrives before the page opens. DeepLinkManager keeps a link that finds no
            // handler and gives it to the first handler added.
            ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.ActivateLink("valvovex://login?action=login_ischool&code=" + code);
            LoginPage.SetHomePrefab();
            LoginPage.Open();
            LoginPage.WaitForHome();
            Assert.StartsWith("ischool_", User.Instance.ID);
            Assert.Equal(person.Email, User.Instance.userData.email);
        }
        finally
        {
            SignIn.SignInService.SetSignedInUser(SignIn.SignInService.ISchool, null);
            // The stored deep-link data is renewed so later tests do not start with this link's
            // data.
            DataStorage.Instance.DeepLinkData.RenewData();
        }
    }

    [Fact]
    public void AnOpenIdLinkLogsTheSchoolsUserInWhenTheLoginPageOpens()
    {
        InitPage.Started();
        string guid = System.Guid.NewGuid().ToString("N");
        try
        {
            // A fresh guid per run gives a new OpenID identity. The fullname and email are escaped
            // in the link (%20, %40), and the asserts expect them unescaped.
            ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.ActivateLink("valvovex://login?action=login_openid&fullname=Olga%20Park&gender=F&dob=2001-02-03&email=olga%40school.example&guid=" + guid + "&claimed_id=c1&school_id=demo-school&unit=school");
            LoginPage.SetHomePrefab();
            LoginPage.Open();
            LoginPage.WaitForHome();
            Assert.StartsWith("openid_", User.Instance.ID);
            Assert.Equal("olga@school.example", User.Instance.userData.email);
            Assert.Equal("Olga Park", User.Instance.NAME);

            // The link logs in once: after a logout the login page stays.
            MainMono.Instance.Logout();
            // Waits for the login state and a page ready for input, so the link has its chance to
            // log in again.
            TestHost.RunUntil(() => MainMono.Instance.currentState is LoginState && Object.FindObjectOfType<LoginView>()?.loginBtn.interactable == true);
            // Pumps frames for half a second to give a repeated link login time to happen, then
            // checks that the state is still login and no user is set.
            var end = System.DateTime.UtcNow.AddSeconds(0.5);
            TestHost.RunUntil(() => System.DateTime.UtcNow > end);
            Assert.IsType<LoginState>(MainMono.Instance.currentState);
            Assert.Equal("", User.Instance.ID);
        }
        finally
        {
            DataStorage.Instance.DeepLinkOpenIDData.RenewData();
        }
    }
}
