/*
 * Share dialog for one project. Setup points the QR code at the app deeplink for the project's
 * type and id, and fills a viewer link on the fixed domain plus a web link built from webar_url,
 * the user id and the project id. The web and embed buttons are enabled only when the user has
 * WebAR. The copy buttons rebuild these strings instead of reading the fields, and OK and close
 * both just dispose the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Newtonsoft.Json.Linq;

using I2.Loc;

public class ProjectSharePopup : BasicUI
{
    public const string schemeUrlRoot = "https://apps-api.example/Valvovex/deeplink/?url=";
    public const string domain = "https://apps-api.example/Valvovex";
    public Button okBtn;
    public Button closeBtn;

    public InputField viewerInputField;
    public InputField webInputField;
    public Button viewerBtn;
    public Button webBtn;

    public Dropdown sizeDropdown;

    // qrcode
    public QRCodeGenerator qRCodeGenerator;
    public SaveQRCodeBtn saveQRCodeBtn;

    public Button embedShareBtn;

    public ProjectData projectData;

    /// <summary>
    /// Takes the first stored setting, so at least one must be loaded before Setup runs.
    /// </summary>
    private SettingData CurrentSettingData
    {
        get
        {
            return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        }
    }

    public void Setup(ProjectData _projectData)
    {
        projectData = _projectData;

        qRCodeGenerator.SetPath(schemeUrlRoot + "garmetor://valvovex/?openpage=ProjectPlayPage&projectType=" + projectData.proj_type + "&projectId=" + projectData.proj_id, 1);
        saveQRCodeBtn.fileName = projectData.proj_name.UnicodeToString();
        qRCodeGenerator.ChangeSize(2);

        viewerInputField.text = domain + "/deeplink?url=garmetor://valvovex/?openpage=ProjectPlayPage&projectType=" + projectData.proj_type + "&projectId=" + projectData.proj_id;
        webInputField.text = CurrentSettingData.webar_url + "/project-info/" + User.Instance.ID + "/" + projectData.proj_id;
        webBtn.interactable = User.Instance.IsEnableWebAR();
        embedShareBtn.interactable = User.Instance.IsEnableWebAR();

        AddListener();
    }

    private void AddListener()
    {
        okBtn.onClick.AddListener(Cancel);
        closeBtn.onClick.AddListener(Cancel);
        sizeDropdown.onValueChanged.AddListener(ResizeQRCode);
        viewerBtn.onClick.AddListener(() =>
        {
            GUIUtility.systemCopyBuffer = domain + "/deeplink?url=garmetor://valvovex/?openpage=ProjectPlayPage&projectType=" + projectData.proj_type + "&projectId=" + projectData.proj_id;
            PopupView.ShowSimpleAlarmPopup("Msg/CopyUrl");
        });
        webBtn.onClick.AddListener(() =>
        {
            GUIUtility.systemCopyBuffer = CurrentSettingData.webar_url + "/project-info/" + User.Instance.ID + "/" + projectData.proj_id;
            PopupView.ShowSimpleAlarmPopup("Msg/CopyUrl");
        });
        embedShareBtn.onClick.AddListener(() =>
        {
            // Opens on view layer 4 and is given the same project.
            WebXRPopup webXRPopup = UICreator.Instance.CreateView("Popup/WebXRPopup", 4, true) as WebXRPopup;
            webXRPopup.Setup(projectData);
        });
    }

    private void ResizeQRCode(int value)
    {
        // Adding 2 makes option 0 match the initial size 2 set in Setup.
        qRCodeGenerator.ChangeSize(value + 2);
    }

    public void Cancel()
    {
        Dispose();
    }
}
