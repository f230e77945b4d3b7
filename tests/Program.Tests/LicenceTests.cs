/*
 * Drives the licence, plan and coupon flows through the program's own models and views against the
 * test host's server, and asserts on the terms shown, the licence file left on disk and the user's
 * state. A static helper fills the user info popup and redeem popup prefabs once. Tests then open
 * the popup through the head bar's button and read localisation parameters back from its texts.
 * Plans and coupons are written into the server directly. RunUntil pumps frames until asynchronous
 * callbacks have landed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Garmetor.Data;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The user info popup (plan usage) and the coupon popup as their prefabs give them.
/// </summary>
public static class PlanPopups
{
    /// <summary>
    /// Cached popup prefab; once it is non-null, SetPrefabs returns early, so the widgets below are
    /// added only once per process.
    /// </summary>
    private static UserInfoPopup popup;

    /// <summary>
    /// Gives the popup prefabs the widgets they reference. InitPage.Started runs before the early
    /// return, so every call gets a started program even when the prefabs are already cached.
    /// </summary>
    public static void SetPrefabs()
    {
        InitPage.Started();
        if (popup != null)
            return;
        popup = TestHost.Prefab<UserInfoPopup>("Popup/UserInfoPopup");
        popup.fixAccountText = HomePage.Child<InputFieldPlus>(popup.transform);
        popup.nameInputField = HomePage.Child<InputFieldPlus>(popup.transform);
        // Both input fields need a Text component before the popup writes into them.
        foreach (var field in new[] { popup.fixAccountText, popup.nameInputField })
            field.textComponent = HomePage.Child<Text>(field.transform);
        popup.jobDropDown = HomePage.Child<DropDownExtension>(popup.transform);
        popup.jobDropDown.gameObject.AddComponent<LocalizeDropdown>();
        popup.locationDropDown = HomePage.Child<DropDownExtension>(popup.transform);
        popup.qRCodeGenerator = HomePage.Child<QRCodeGenerator>(popup.transform);
        popup.qRCodeGenerator.sourceIcon = new Texture2D(64, 64);
        // Checked first so the object ends up with a single RawImage, however many times the setup
        // runs against a fresh prefab.
        if (popup.qRCodeGenerator.GetComponent<RawImage>() == null)
            popup.qRCodeGenerator.gameObject.AddComponent<RawImage>();
        popup.saveQRCodeBtn = HomePage.SaveQRCodeButton(popup.transform);
        popup.saveQRCodeBtn.gameObject.AddComponent<Button>();
        // Each of these four texts gets a LocalizationParamsManager for Param to read from and a
        // Localize whose Term the tests compare.
        foreach (var text in new[] { popup.expireDateText, popup.proj_publish, popup.targetNum, popup.MPointNum })
        {
            text.gameObject.AddComponent<Localize>();
            text.gameObject.AddComponent<LocalizationParamsManager>();
        }
        // Each usage bar gets an Image and a fixed nonzero size of 100 by 10.
        foreach (var bar in new[] { popup.proj_publish_Bar, popup.storage_Bar, popup.targetNum_Bar })
        {
            bar.gameObject.AddComponent<Image>();
            bar.sizeDelta = new Vector2(100, 10);
        }

        // The frame is an Image so that Redeem can compare its colour with errorColor after an
        // empty code.
        var redeem = TestHost.Prefab<RedeemCode>("Popup/RedeemCode");
        redeem.frame = redeem.gameObject.AddComponent<Image>();
    }

    /// <summary>
    /// Opens the user info popup from the home page's user menu, as its button does.
    /// </summary>
    public static UserInfoPopup Open()
    {
        // Builds a head bar root on a fresh RectTransform object, sets it up with null and clicks
        // its user info button. The last popup that FindObjectsOfType returns is taken as the one
        // just opened.
        SetPrefabs();
        var root = HomePage.Child<UserInfoRoot>(new GameObject("HeadBar", typeof(RectTransform)).transform);
        root.localizationParamsManager = root.gameObject.AddComponent<LocalizationParamsManager>();
        root.Setup(null);
        root.userInfoBtn.onClick.Invoke();
        return UnityEngine.Object.FindObjectsOfType<UserInfoPopup>().Last();
    }

    /// <summary>
    /// Uses Last, so a parameter set again under the same name wins over earlier values; Last
    /// throws InvalidOperationException when no parameter has that name.
    /// </summary>
    public static string Param(Text text, string name)
    {
        return text.GetComponent<LocalizationParamsManager>()._Params.Last(p => p.Name == name).Value;
    }
}

public class LicenceTests : ProgramTest
{
    [Fact]
    public void ReadingTheDeviceLicenceFindsNoneBoundAndRemovesAStaleLicenceFile()
    {
        InitPage.Started();
        // The directory is created first so that a stale file can be written for CheckLicense to
        // find and delete.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingData.LICENSE_FILE_PATH));
        File.WriteAllText(SettingData.LICENSE_FILE_PATH, "old licence");
        // Stays null until the callback runs, which is what RunUntil waits for.
        bool? bound = null;
        string key = null;
        new LoginModel().CheckLicense((b, k) => { bound = b; key = k; });
        TestHost.RunUntil(() => bound != null);
        Assert.False(bound);
        Assert.Equal("", key);
        Assert.False(File.Exists(SettingData.LICENSE_FILE_PATH));
        Assert.Equal("", User.Instance.GetLicenseKey());
        Assert.False(User.Instance.GetLicenseAvailable());
    }

    [Fact]
    public void BindingAKeyTheServerDoesNotKnowShowsWhyAndLeavesTheKeyEditable()
    {
        var view = LoginPage.Open();
        view.licenseInputField.text = "ABCD-EFGH-IJKL-MNOP";
        view.bindLicenseBtn.onClick.Invoke();
        // Checked straight after the click, before any frame runs, while the bind request is still
        // outstanding.
        Assert.False(view.loginBtn.interactable);
        TestHost.RunUntil(() => view.licenseErrorText.GetComponent<Localize>().Term == "Msg/LicenseKeyNotExist");
        Assert.True(view.licenseInputField.interactable);
        Assert.True(view.loginBtn.interactable);
        Assert.Equal("LoginPage/LicenseBind", view.licenseButtonText.GetComponent<Localize>().Term);
        Assert.Equal("", User.Instance.GetLicenseKey());
    }

    [Fact]
    public void UnbindingAsksForTheKeyAndKeepsTheLicenceWhenTheServerRefuses()
    {
        InitPage.Started();
        // Registers the unbind popup prefab that UnbindLicenseBtnClicked opens.
        TestHost.Prefab<UnbinedPopup>("Popup/UnbinedPopup");
        Directory.CreateDirectory(Path.GetDirectoryName(SettingData.LICENSE_FILE_PATH));
        File.WriteAllText(SettingData.LICENSE_FILE_PATH, "bound licence");
        var model = new LoginModel();
        string outcome = null;
        // Each callback writes its own label, so the assertions below tell success, failure and
        // cancellation apart.
        model.UnbindLicenseBtnClicked(() => outcome = "unbound", () => outcome = "failed", () => outcome = "cancelled");
        var popup = UnityEngine.Object.FindObjectsOfType<UnbinedPopup>().Last();

        // OK with the key field empty runs none of the callbacks.
        popup.okBtn.onClick.Invoke();
        Assert.Null(outcome);
        popup.license.text = "ABCD-EFGH-IJKL-MNOP";
        popup.okBtn.onClick.Invoke();
        TestHost.RunUntil(() => outcome != null);
        Assert.Equal("failed", outcome);
        // A refused unbind leaves the licence file in place.
        Assert.True(File.Exists(SettingData.LICENSE_FILE_PATH));

        outcome = null;
        model.UnbindLicenseBtnClicked(() => outcome = "unbound", () => outcome = "failed", () => outcome = "cancelled");
        // One frame runs before the search so that the popup opened by the second call can be
        // found.
        FramePump.RunFrame();
        UnityEngine.Object.FindObjectsOfType<UnbinedPopup>().Last().cancelBtn.onClick.Invoke();
        Assert.Equal("cancelled", outcome);
        // Removes the file this test wrote so that later tests start without one.
        File.Delete(SettingData.LICENSE_FILE_PATH);
    }

    [Fact]
    public void ThePlansQuotasFollowThePlanUntilItExpires()
    {
        var user = TestUser.SignIn("plan");
        // A freshly signed-in test user starts on the Free plan: 3 saved projects, no object
        // behaviours and 30 plan points.
        Assert.Equal(UserType.Free, User.Instance.GetUserType());
        Assert.Equal(3, User.Instance.GetMaxProjSavedCount());
        Assert.False(User.Instance.IsEnableObjBehav());
        Assert.Equal(30, User.Instance.GetPlanPointRemaining());

        // The expiry is sent as yyyy-MM-dd HH:mm:ss, ten days ahead; SetupPaymentData reloads the
        // plan so the ProA quotas apply.
        TestHost.Server.SetPlan(user.Account, "ProA", DateTime.Now.AddDays(10).ToString("yyyy-MM-dd HH:mm:ss"));
        TestHost.Await(DataHelper.Instance.SetupPaymentData(user.Account));
        Assert.Equal(UserType.ProA, User.Instance.GetUserType());
        Assert.Equal(30, User.Instance.GetMaxProjSavedCount());
        Assert.Equal(50, User.Instance.GetMaxTargetsUsage());
        Assert.True(User.Instance.IsEnableObjBehav());
        Assert.True(User.Instance.IsEnableWebAR());
        Assert.Equal(300, User.Instance.GetPlanPointRemaining());
        Assert.True(User.Instance.GetCurrentExpiredDate() > DateTime.Now.AddDays(9));

        // With an expiry one day in the past, the same plan falls back to the Free quotas.
        TestHost.Server.SetPlan(user.Account, "ProA", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
        TestHost.Await(DataHelper.Instance.SetupPaymentData(user.Account));
        Assert.Equal(UserType.Free, User.Instance.GetUserType());
        Assert.Equal(3, User.Instance.GetMaxProjSavedCount());
    }

    [Fact]
    public void TheUserInfoPopupShowsThePlansUsageAndOpensTheUpgradeAndAnalysisPages()
    {
        var user = TestUser.SignIn("usage");
        // The extra hour keeps more than ten whole days remaining while the test runs, and the
        // popup shows 10.
        TestHost.Server.SetPlan(user.Account, "ProA", DateTime.Now.AddDays(10).AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
        TestHost.Await(DataHelper.Instance.SetupPaymentData(user.Account));
        var popup = PlanPopups.Open();

        Assert.Equal("Payment/ProjectDaysExpired", popup.expireDateText.GetComponent<Localize>().Term);
        Assert.Equal("10", PlanPopups.Param(popup.expireDateText, "value"));
        Assert.Equal("0", PlanPopups.Param(popup.proj_publish, "valueNow"));
        Assert.Equal("10", PlanPopups.Param(popup.proj_publish, "valueMax"));
        Assert.Equal("50", PlanPopups.Param(popup.targetNum, "valueMax"));
        Assert.Equal("300", PlanPopups.Param(popup.MPointNum, "value"));
        Assert.EndsWith("5 GB", popup.storage.text);

        // The first setting record holds both URLs that the two buttons open.
        var setting = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        popup.upgradeBtn.onClick.Invoke();
        Assert.Equal(setting.SUBSCRIPTION_URL, Application.LastOpenedUrl);
        popup.analysisBtn.onClick.Invoke();
        Assert.Equal(setting.ANALYSIS_URL, Application.LastOpenedUrl);
        // Makes sure the two clicks above really opened different pages.
        Assert.NotEqual(setting.SUBSCRIPTION_URL, setting.ANALYSIS_URL);
        TestUser.CloseViews<UserInfoPopup>();
    }

    /// <summary>
    /// Opens the redeem popup from the user info popup, types the code and presses OK. An empty
    /// code sends nothing, so it reports only whether the frame took errorColor. Any other code
    /// waits for an alarm with the expected term, presses its first button and runs a frame.
    /// </summary>
    private static string Redeem(UserInfoPopup popup, string code, string answer)
    {
        popup.redeemBtn.onClick.Invoke();
        var redeem = UnityEngine.Object.FindObjectsOfType<RedeemCode>().Last();
        redeem.redeemCode.text = code;
        redeem.okBtn.onClick.Invoke();
        if (code == "")
            return redeem.frame.color == redeem.errorColor ? "marked" : "not marked";
        TestUser.WaitForAlarm(answer).firstBtn.onClick.Invoke();
        FramePump.RunFrame();
        return answer;
    }

    [Fact]
    public void RedeemingACouponAddsItsPointsOnceAndNamesWhyAnotherCodeIsRefused()
    {
        var user = TestUser.SignIn("coupon");
        // Random suffixes keep each run's coupons apart from those left on the server by earlier
        // runs.
        string code = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string used = "U" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string old = "E" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestHost.Server.AddCoupon(code, "point", 50, "", 5);
        // used is added with 0 as its last argument, and old with yesterday's date; the server
        // answers them with CouponNoMore and CouponExpired below.
        TestHost.Server.AddCoupon(used, "point", 10, "", 0);
        TestHost.Server.AddCoupon(old, "point", 10, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), 5);
        var popup = PlanPopups.Open();

        Assert.Equal("marked", Redeem(popup, "", null));
        Redeem(popup, code, "TTM/RedeemSuccess");
        // The shown points combine the ProA plan's 300? No: the Free plan's 30 plus the coupon's
        // 50 give 80, while the user's own remaining points are just the 50.
        TestHost.RunUntil(() => PlanPopups.Param(popup.MPointNum, "value") == "80");
        Assert.Equal(50, User.Instance.GetUserPointRemaining());
        // Redeeming the same code a second time is refused as already used.
        Redeem(popup, code, "TTM/CouponUsed");
        Redeem(popup, used, "TTM/CouponNoMore");
        Redeem(popup, old, "TTM/CouponExpired");
        Redeem(popup, "nothing", "TTM/CouponNotExist");
        TestUser.CloseViews<RedeemCode>();
        TestUser.CloseViews<UserInfoPopup>();

        // A server run on its own takes no coupon (nor plan) over HTTP: only a test's own call.
        string data = Path.Combine(Path.GetTempPath(), "valvovex-" + code);
        // Starts the server in its own process on port 0 with a fresh data folder; its first
        // output line carries the address it listens on.
        using (var server = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Server.dll"), "--port", "0", "--data", data }) { RedirectStandardInput = true, RedirectStandardOutput = true }))
        {
            string site = Regex.Match(server.StandardOutput.ReadLine(), @"http://\S+").Value;
            // Posting a coupon over HTTP to the standalone server must not succeed.
            var answer = new HttpClient().PostAsync(site + "/Admin/add_coupon", new StringContent("{\"code\":\"" + code + "\",\"coupon_type\":\"point\",\"points\":50}")).Result;
            Assert.False(answer.IsSuccessStatusCode);
            // Closes standard input and waits for the process to exit before the using block
            // disposes it.
            server.StandardInput.Close();
            server.WaitForExit();
        }
    }
}
