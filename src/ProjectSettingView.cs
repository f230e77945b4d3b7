using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using I2.Loc;

/// <summary>
/// Editor for a project's published settings. OK writes every sub-setting into projectData and
/// uploads it without its scenes.
/// </summary>
public class ProjectSettingView : BasicUI
{
    // website(apps) change qrcode url start
    public const string schemeUrlRoot = "https://apps-api.example/Valvovex/deeplink/?url=";
    // website(apps) change qrcode url end

    public ProjectData projectData;

    public Button okBtn;
    public Button cancelBtn;
    public Button closeBtn;

    // qrcode
    public QRCodeGenerator qRCodeGenerator;
    public SaveQRCodeBtn saveQRCodeBtn;
    public Dropdown sizeDropdown;

    public ProfileSetting profileSetting;

    // website tag setting start
    public CategorySetting categorySetting;
    // website tag setting end

    // website add location start
    public GPSSetting gpsSetting;
    // website add location end

    // // website add private setting start
    public PrivacySetting privacySetting;
    // // website add private setting end

    public TagSetting tagSetting;

    public TargetSetting targetSetting;

    public void Setup(ProjectData _projectData)
    {
        projectData = _projectData;
        // website no allow to change project type start
        projectData.proj_type = _projectData.proj_type;
        // website no allow to change project type end

        profileSetting.Setup(projectData);

        // website tag setting start
        categorySetting.Setup(projectData);
        // website tag setting end

        // website add location start
        gpsSetting.Setup(projectData);
        // website add location end

        // // website add private setting start
        privacySetting.Setup(projectData);
        // // website add private setting end

        tagSetting.Setup(projectData);

        targetSetting.gameObject.SetActive(projectData.proj_type == "ar" ||
            projectData.proj_type == "mix");

        if (projectData.proj_type == "ar" ||
            projectData.proj_type == "mix")
        {
            targetSetting.Setup(projectData, false);
        }

        AddListener();

        // The QR code holds an app deep link wrapped in the web redirect URL, so a phone without
        // the app still reaches a page.
        qRCodeGenerator.SetPath(schemeUrlRoot + "garmetor://valvovex/?openpage=ProjectPlayPage&projectType=" + projectData.proj_type + "&projectId=" + projectData.proj_id, 1);
        saveQRCodeBtn.fileName = projectData.proj_name.UnicodeToString();
    }

    private void AddListener()
    {
        cancelBtn.onClick.AddListener(OnClose);
        closeBtn.onClick.AddListener(OnClose);
        okBtn.onClick.AddListener(OnOK);

        sizeDropdown.onValueChanged.AddListener(ResizeQRCode);
    }

    private void ResizeQRCode(int value)
    {
        // Dropdown index 0 maps to QR size 1.
        qRCodeGenerator.ChangeSize(value + 1);
    }

    /// <summary>
    /// Dispose only runs after the upload is awaited; if UpdateProjects throws, the popup stays
    /// open and OnUpdate is not raised.
    /// </summary>
    private async void OnOK()
    {
        profileSetting.UpdateDate(ref projectData);

        // website tag setting start
        categorySetting.UpdateDate(ref projectData);
        // website tag setting end

        // website add location start
        gpsSetting.UpdateDate(ref projectData);
        // website add location end

        // // website add private setting start
        privacySetting.UpdateDate(ref projectData);
        // // website add private setting end

        tagSetting.UpdateDate(ref projectData);

        if (projectData.proj_type == "ar" ||
            projectData.proj_type == "mix")
        {
            targetSetting.UpdateDate(ref projectData);
        }

        // website(apps) add device platform
        projectData.proj_platform = new List<string>() { "app", "web" };
        // Millisecond UTC timestamp with a literal Z, for example 2000-01-02T03:04:05.006Z.
        projectData.last_update_date = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        projectData.editor_license_key = User.Instance.GetLicenseKey();
        JObject jObject = projectData.ToJson();
        // Scenes are removed so this update sends project metadata only.
        jObject.Remove("scenes");
        JArray projectArrJson = new JArray() { jObject };


        await APISender.Instance.UpdateProjects(User.Instance.ID, projectArrJson);
        DataStorage.Instance.ProjectData.OnUpdate?.Invoke();

        Dispose();
    }

    private void OnClose()
    {
        Dispose();
    }
}
