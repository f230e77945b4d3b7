/*
 * Shows and edits the signed-in user's profile across three toggle pages: account details, plan
 * usage, and a QR code that links to the user's page. Setup snapshots the shared ID and name, and
 * UpdateUI fills fields and dropdowns from User.Instance before AddListener wires the controls, so
 * filling them does not fire the listeners. Those listeners then write edits straight into
 * User.Instance.userData as the user types or picks. OnOkBtnClicked checks the web domain and
 * sends the data with UpdateUserData, while OnClose puts back the snapshotted name and shared ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Garmetor.Data;

public class UserInfoPopup : BasicUI
{
    /// <summary>
    /// Deep-link scheme for the user-info page. The user ID is appended, and schemeUrlRoot is put
    /// in front to form the QR content.
    /// </summary>
    public static string qrcodeUserPrefix = "garmetor://valvovex/?openpage=UserInfoPage&userid=";
    public const string schemeUrlRoot = "https://deeplink-api.example/App/deeplink/?url=";
    public Action OnCoverUpdate = null;
    public Action OnUpdate = null;
    /// <summary>
    /// Name and shared ID as they were when Setup ran or at the last successful save. OnClose uses
    /// them to undo edits that the input listeners wrote straight into userData.
    /// </summary>
    private string catchName = "";
    private string catchShareID = "";

    public Button uploadHeadPicBtn;
    public RawImage coverRawImage;
    public Text userName;
    public Text userID;
    public Text accountType;
    public Button upgradeBtn;
    public Toggle accountToggle;
    public Toggle usageToggle;
    public Toggle qRCodeToggle;
    public Button analysisBtn;
    public Button redeemBtn;
    public GameObject accountPanelRoot;
    public GameObject usagePanelRoot;
    public GameObject qRCodeRoot;
    public GameObject deleteAccountRoot;

    /// <summary>
    /// Countries sorted by English name. A country's position in the list matches its option index
    /// in the location dropdown, which OnAreaChanged relies on.
    /// </summary>
    public List<CountryData> countryData;

    public struct CountryData
    {
        public string id;
        public string name_en;
    }

    //基本資料
    public InputField accountInputField;
    public GameObject accountWarming;
    public InputFieldPlus fixAccountText;
    public InputFieldPlus nameInputField;
    public DropDownExtension jobDropDown;
    public DropDownExtension locationDropDown;
    public Dropdown sizeDropdown;
    public Button deleteAccountBtn;

    //授權方案
    public Text planText;
    public Text expireDateText;
    public Text proj_publish;
    public RectTransform proj_publish_Bar;
    public Text storage;
    public RectTransform storage_Bar;
    public Text targetNum;
    public RectTransform targetNum_Bar;
    public Text MPointNum;

    //QR Code
    public QRCodeGenerator qRCodeGenerator;
    public SaveQRCodeBtn saveQRCodeBtn;

    public InputField domainInputField;
    public Button cancelBtn;
    public Button closeBtn;
    public Button okBtn;

    public void Setup()
    {
        catchShareID = User.Instance.SHAREDID;
        catchName = User.Instance.NAME;

        UpdateUI();
        AddListener();
    }

    private void AddListener()
    {
        nameInputField.onValueChanged.AddListener((string value) =>
        {
            User.Instance.userData.name = value;

            // Keeps the file name for the saved QR image in step with the edited name.
            saveQRCodeBtn.fileName = User.Instance.NAME.UnicodeToString();
        });
        accountInputField.onValueChanged.AddListener((string value) => { User.Instance.userData.shared_id = value; });
        closeBtn.onClick.AddListener(OnClose);
        cancelBtn.onClick.AddListener(OnClose);
        okBtn.onClick.AddListener(OnOkBtnClicked);
        // Account deletion is offered to every account type except education.
        deleteAccountRoot.gameObject.SetActive(User.Instance.ACCOUNTTYPE != "education");
        deleteAccountBtn.onClick.AddListener(DeleteAccount);
        jobDropDown.onValueChanged.AddListener(OnJobChanged);
        locationDropDown.onValueChanged.AddListener(OnAreaChanged);
        upgradeBtn.onClick.AddListener(() => OnUpgradeButtonClick());
        // All three toggles share one handler, which rereads each toggle rather than using the
        // state passed in.
        accountToggle.onValueChanged.AddListener((bool isOn) => OnPageChange(isOn));
        usageToggle.onValueChanged.AddListener((bool isOn) => OnPageChange(isOn));
        qRCodeToggle.onValueChanged.AddListener((bool isOn) => OnPageChange(isOn));
        sizeDropdown.onValueChanged.AddListener(ResizeQRCode);
        uploadHeadPicBtn.onClick.AddListener(OnUploadHeadPicButtonClick);
        analysisBtn.onClick.AddListener(() =>
        {
            var setting = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
            Application.OpenURL(setting.ANALYSIS_URL);
        });
        redeemBtn.onClick.AddListener(() =>
        {
            var codePopup = UICreator.Instance.CreateView("Popup/RedeemCode", 8, true) as RedeemCode;
            // Only a "point" result reloads payment data and refreshes the point total, which is
            // plan points plus user points.
            codePopup.Setup(async (string result) =>
            {
                if (result == "point")
                {
                    await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                    MPointNum.gameObject.GetComponent<LocalizationParamsManager>().SetParameterValue("value", (User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining()).ToString());
                }
            });
        });
    }

    private void UpdateUI()
    {
        accountType.text = LocalizationManager.GetTranslation("User/Payment/" + User.Instance.GetUserType().ToString().ToLower());
        // update_shared_id decides whether the shared ID can be edited. When it is true the input
        // field and its warning show; when it is false a fixed text shows the ID.
        accountInputField.gameObject.SetActive(User.Instance.userData.update_shared_id);
        accountWarming.SetActive(User.Instance.userData.update_shared_id);
        fixAccountText.gameObject.SetActive(!User.Instance.userData.update_shared_id);
        // A name stored in an escaped Unicode form is converted for display; other names are shown
        // as stored.
        nameInputField.text = User.Instance.userData.name.ContainsUnicodeFormat() ? User.Instance.userData.name.UnicodeToString() : User.Instance.userData.name;
        // Only the first entry of the web_domain array is shown, and OnOkBtnClicked writes back to
        // that same entry.
        domainInputField.text = User.Instance.userData.editor_config["web_domain"][0].ToString();
        userName.text = nameInputField.text;
        userID.text = User.Instance.ID;

        if (!User.Instance.userData.update_shared_id)
        {
            fixAccountText.text = User.Instance.SHAREDID;
        }
        else
        {
            accountInputField.text = User.Instance.SHAREDID;
        }

        coverRawImage.texture = User.Instance.userData.coverTex;

        UpdateUsageUI();

        qRCodeGenerator.SetPath(schemeUrlRoot + qrcodeUserPrefix + User.Instance.ID);
        saveQRCodeBtn.fileName = User.Instance.NAME.UnicodeToString();

        //按鈕選項資料
        SetJobDropdownOptions();
        SetCountryDropdownOptions();
    }

    private void UpdateUsageUI()
    {
        //授權方案
        planText.text = LocalizationManager.GetTranslation("User/Payment/" + User.Instance.GetUserType().ToString().ToLower());
        DateTime expireTime = User.Instance.GetCurrentExpiredDate();
        TimeSpan ts;
        if(expireTime == null || string.IsNullOrEmpty(expireTime.ToString()))
        {
            expireTime = new DateTime();
            ts = new TimeSpan();
        }
        else
        {
            ts = expireTime - DateTime.Now;
        }
        // Remaining time picks the text. No time left gives the expired term, under a day gives
        // hours with one decimal, and otherwise whole days. For example, 30 hours left gives 1
        // day, while 5.5 hours left gives "5.5" hours.
        if (ts.TotalSeconds <= 0)
        {
            expireDateText.gameObject.GetComponent<Localize>().Term = "Payment/ProjectHasExpired";
        }
        else if (DateTime.Now < expireTime && ts.Hours < 24 && ts.Days < 1)
        {
            var val = ts.TotalHours;
            expireDateText.gameObject.GetComponent<Localize>().Term = "Payment/ProjectHoursExpired";
            expireDateText.gameObject.GetComponent<LocalizationParamsManager>().SetParameterValue("value", val.ToString("f1"));
        }
        else
        {
            var val = Math.Abs(ts.Days);
            expireDateText.gameObject.GetComponent<Localize>().Term = "Payment/ProjectDaysExpired";
            expireDateText.gameObject.GetComponent<LocalizationParamsManager>().SetParameterValue("value",val.ToString());
        }
        long currentPublishCount = User.Instance.GetCurrentProjPublishCount();
        long maxPublishCount = User.Instance.GetMaxProjPublishCount();

        // Limited plans show the used and maximum counts; unlimited plans show only the used
        // count.
        if (!User.Instance.IsUnlimitedPublishCount())
        {
            proj_publish.gameObject.GetComponent<Localize>().Term = "Payment/ProjectUsage";
            proj_publish.gameObject.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("valueNow", currentPublishCount.ToString());
            proj_publish.gameObject.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("valueMax", maxPublishCount.ToString());
        }
        else
        {
            proj_publish.gameObject.GetComponent<Localize>().Term = "Payment/ProjectUsageUnlimited";
            proj_publish.gameObject.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("value", currentPublishCount.ToString());
        }
        // Each usage bar turns this red when usage exceeds its maximum.
        var maxColor = new Color32(235, 63, 66, 255);
        // Ratio of used to maximum publishes; for example, 3 of 10 gives 0.3.
        var proj_publish_Per = (float)currentPublishCount / maxPublishCount;
        if (proj_publish_Per > 1)
        {
            proj_publish_Bar.GetComponent<Image>().color = maxColor;
        }

        if (!User.Instance.IsUnlimitedPublishCount())
        {
            // Multiplies the bar's current width by the ratio capped at 1. A ratio of 0.3 keeps
            // 30% of the width and any overuse keeps the full width, so the bar must start at full
            // width.
            proj_publish_Bar.sizeDelta = new Vector2(proj_publish_Bar.sizeDelta.x * Math.Min(1, proj_publish_Per), proj_publish_Bar.sizeDelta.y);
        }
        else
        {
            // Unlimited plans hide the bar by giving it zero size.
            proj_publish_Bar.sizeDelta = new Vector2(0, 0);
        }
        long usedStorageSize = User.Instance.GetUsedStorageSize();
        string usedStorageSizeUnit = User.Instance.GetUsedStorageSizeUnit();
        long maxStorageSize = User.Instance.GetMaxStorageSize();
        string maxStorageSizeUnit = User.Instance.GetMaxStorageSizeUnit();
        // The text uses the unit-formatted strings, while the bar ratio uses the raw sizes.
        storage.text = $"{usedStorageSizeUnit} / {maxStorageSizeUnit}";
        var storage_Per = (float)usedStorageSize / maxStorageSize;
        if (storage_Per > 1)
        {
            storage_Bar.GetComponent<Image>().color = maxColor;
        }
        storage_Bar.sizeDelta = new Vector2(storage_Bar.sizeDelta.x * Math.Min(1, storage_Per), storage_Bar.sizeDelta.y);

        int targetsUsage = User.Instance.GetTargetsUsage();
        int maxTargetsUsage = User.Instance.GetMaxTargetsUsage();
        targetNum.gameObject.GetComponent<Localize>().Term = "Payment/TargetUsage";
        targetNum.gameObject.GetComponent<LocalizationParamsManager>()
            .SetParameterValue("valueNow", targetsUsage.ToString());
        targetNum.gameObject.GetComponent<LocalizationParamsManager>()
            .SetParameterValue("valueMax", maxTargetsUsage.ToString());
        MPointNum.gameObject.GetComponent<LocalizationParamsManager>().SetParameterValue("value", (User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining()).ToString());

        var tagetPerscent = (float)targetsUsage / maxTargetsUsage;
        if (tagetPerscent > 1)
        {
            targetNum_Bar.GetComponent<Image>().color = maxColor;
        }

        // Same width scaling as the publish bar, capped at the full width.
        targetNum_Bar.sizeDelta = new Vector2(targetNum_Bar.sizeDelta.x * Math.Min(1, tagetPerscent), targetNum_Bar.sizeDelta.y);
    }

    private void OnUploadHeadPicButtonClick()
    {
        // The loading indicator stays up until the upload callback finishes, and each path through
        // the callback removes it.
        Loading.Instance.ShowSimple();
        UserReosurce resource = new UserReosurce();
        resource.Upload(MainType.user_cover, "", async errorMsg =>
        {
            // A "cancel" message ends quietly; any other non-empty message is shown and logged.
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
                return;
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                Loading.Instance.Remove();
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg, true);
            }
            else
            {
                try
                {
                    // After a successful upload, the new head_pic URL is downloaded into the cache
                    // folder under a name derived from the URL, then read back to build the
                    // texture.
                    var cachePath = Downloader.GetCacheFilesLocation() +
                                    Downloader.UrlToCacheFileName(User.Instance.userData.head_pic);
                    await Downloader.Instance.DownloadFileAsync(User.Instance.userData.head_pic, cachePath, false);
                    var imageBytes = await FileTools.ReadFile(cachePath);
                    // The 2x2 size is a placeholder that LoadImage replaces with the image's size.
                    // If decoding fails, the cover stays as it was.
                    var sprite = new Texture2D(2, 2);
                    if (sprite.LoadImage(imageBytes))
                    {
                        User.Instance.userData.coverTex = sprite;
                        coverRawImage.texture = User.Instance.userData.coverTex;

                        OnCoverUpdate?.Invoke();
                    }

                    Loading.Instance.Remove();
                }
                catch
                {
                    // A failure during download or decoding only closes the loading indicator; no
                    // message is shown.
                    Loading.Instance.Remove();
                }
            }
        });
    }

    private void SetJobDropdownOptions()
    {
        var relativePath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "SettingData" +
                           Path.DirectorySeparatorChar + "JobTable.json";
        // Reads the job list from StreamingAssets. Each entry, trimmed of spaces and quotes,
        // becomes a localization term under Popup/UserInfo/JobType.
        JArray data = (JArray)JObject.Parse(FileTools.ReadTextFile(relativePath))["Data"];

        var trimChar = new[] { ' ', '"' };
        // Index 0 is the unselected entry, which OnJobChanged ignores, so job terms start at index
        // 1.
        var terms = new List<string>() { "Generic/Unselect" };
        var options = data.Select(item => $"Popup/UserInfo/JobType/{item.ToString().Trim(trimChar)}").ToList();
        terms.AddRange(options);

        var localizeDropdown = jobDropDown.gameObject.GetComponent<LocalizeDropdown>();
        localizeDropdown._Terms = terms;
        localizeDropdown.UpdateLocalization();

        // Selects the job whose English translation equals the stored job, whatever the UI
        // language is. If several terms match, the last one wins.
        for (int i = 0; i < jobDropDown.gameObject.GetComponent<LocalizeDropdown>()._Terms.Count; i++)
        {
            if (LocalizationManager.GetTranslation(
                    jobDropDown.gameObject.GetComponent<LocalizeDropdown>()._Terms[i], true, 0, true, false, null,
                    "English") == User.Instance.userData.job)
            {
                jobDropDown.value = i;
            }
        }
    }

    private void SetCountryDropdownOptions()
    {
        var relativePath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "SettingData" +
                           Path.DirectorySeparatorChar + "CountryTable.json";
        // Builds the country list from the iso and printable_name fields of each entry.
        JArray datas = (JArray)JObject.Parse(FileTools.ReadTextFile(relativePath))["data"];
        countryData = new List<CountryData>();
        foreach (var data in datas)
        {
            CountryData countryData = new CountryData()
            {
                id = data["iso"].ToString(),
                name_en = data["printable_name"].ToString()
            };
            this.countryData.Add(countryData);
        }
        // Sorting happens before the options are added, so dropdown indices follow alphabetical
        // order.
        countryData = this.countryData.OrderBy(item => item.name_en).ToList();

        locationDropDown.AddOptions(this.countryData.Select(item => item.name_en).ToList());
        // Finds the position of the stored home country. When no country matches, the loop ends
        // with index equal to the list count.
        var index = 0;
        for (index = 0; index < countryData.Count; index++)
        {
            if (countryData[index].id == User.Instance.userData.home_country)
            {
                break;
            }
        }
        locationDropDown.value = index;
    }

    private void OnAreaChanged(int index)
    {
        // Indexes the sorted list, so it depends on the dropdown options having been added in that
        // same order.
        User.Instance.userData.home_country = countryData[index].id;
    }

    private void OnJobChanged(int index)
    {
        // The unselected entry leaves the stored job unchanged.
        if (index == 0)
        {
            return;
        }

        var key = jobDropDown.gameObject.GetComponent<LocalizeDropdown>()._Terms[index];
        // Stores the English translation of the chosen term, the same form SetJobDropdownOptions
        // compares against.
        User.Instance.userData.job = LocalizationManager.GetTranslation(key, true, 0, true, false, null, "English");
    }

    private void OnUpgradeButtonClick()
    {
        var setting = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        Application.OpenURL(setting.SUBSCRIPTION_URL);
    }

    private void DeleteAccount()
    {
        // Confirming closes this alert and opens the delete-account popup; cancelling only closes
        // the alert.
        PopupView.ShowAlarmPopup(LocalizationManager.GetTranslation("Msg/DeleteAccountConfirm"),
            "Generic/TitleDeleteAccount",
            () =>
            {
                PopupView.RemovePopup();
                var popup = UICreator.Instance.CreateView("Popup/DeleteAccountPopup", 4, true) as DeleteAccountPopup;
                popup.SetUp();
            },
            "Generic/ButtonOk",
            () => PopupView.RemovePopup(),
            "Generic/ButtonCancel");
    }

    private void OnPageChange(bool isOn)
    {
        accountPanelRoot.SetActive(accountToggle.isOn);
        usagePanelRoot.SetActive(usageToggle.isOn);
        qRCodeRoot.SetActive(qRCodeToggle.isOn);
    }

    private void ResizeQRCode(int value)
    {
        // Dropdown indices start at 0, so option 0 asks the generator for size 1.
        qRCodeGenerator.ChangeSize(value + 1);
    }

    private async void OnOkBtnClicked()
    {
        // The button stays disabled while the request runs and is enabled again on every outcome.
        okBtn.interactable = false;
        Loading.Instance.ShowSimple();
        // An empty domain is saved as localhost. Anything Uri.CheckHostName cannot classify is
        // rejected, except localhost in any letter case.
        string url = string.IsNullOrEmpty(domainInputField.text) ? "localhost" : domainInputField.text;
        if (Uri.CheckHostName(url) == UriHostNameType.Unknown && url.ToLower()!="localhost")
        {
            Loading.Instance.Remove();
            PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorRequestResultFalse");
            okBtn.interactable = true;
            return;
        }


        // The checked domain replaces the first web_domain entry. Name, shared ID, job and country
        // were already written into userData by the listeners.
        User.Instance.userData.editor_config["web_domain"][0] = url;
        var result = await APISender.Instance.UpdateUserData();
        if (result["data"]["result"].ToString() == "success")
        {
            // Once a changed shared ID is saved, update_shared_id is set to false, which UpdateUI
            // turns into the fixed display that cannot be edited.
            if (catchShareID != User.Instance.SHAREDID)
            {
                User.Instance.userData.update_shared_id = false;
                catchShareID = User.Instance.SHAREDID;
            }

            // Refreshing the snapshots keeps a later OnClose from undoing the saved values.
            if (catchName != User.Instance.NAME)
            {
                catchName = User.Instance.NAME;
            }

            Loading.Instance.Remove();
            OnUpdate?.Invoke();
            okBtn.interactable = true;
            Dispose();
        }
        else if (result["data"]["result"].ToString() == "shared_id repeat")
        {
            // This result means the chosen shared ID is already in use. The popup stays open so
            // the user can try another.
            Loading.Instance.Remove();
            PopupView.ShowSimpleAlarmPopup("Msg/UserInfo/DuplicateSharedID");
            okBtn.interactable = true;
        }
        else
        {
            Loading.Instance.Remove();
            PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorRequestResultFalse");
            okBtn.interactable = true;
        }
    }

    public void OnClose()
    {
        // Restores the snapshots to undo unsaved edits, because the input listeners wrote the
        // shared ID and name into userData directly.
        if (catchShareID != User.Instance.SHAREDID)
        {
            User.Instance.userData.shared_id = catchShareID;
        }

        if (catchName != User.Instance.NAME)
        {
            User.Instance.userData.name = catchName;
        }

        if (catchName != User.Instance.NAME)
        {
            catchName = User.Instance.NAME;
        }

        // Closes without sending anything to the server.
        base.Dispose();
    }
}
