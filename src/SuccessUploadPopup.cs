/*
 * Shows the popup that follows an upload of the current project. It fills a copyable web link,
 * shows the project's stored permission in a privacy dropdown, and lets the user build a list of
 * invited people when the list option is chosen. Setup must run first, because it creates the item
 * list that UpdateUI, the add-email handler and OnClickOkBtn all use. A dropdown change writes the
 * permission straight into the shared current project data. The invited list is written back, and
 * the project uploaded, only when OK is pressed.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class SuccessUploadPopup : BasicUI
{
    public Text userID;
    public Button okBtn;
    public GameObject webUrlBtn;
    public CopyUrlToClipboard copyUrlToClipboard;
    public DropDownExtension prvacyDropdown;
    public GameObject addEmailRoot;
    public Button addEmailBtn;
    public InputFieldPlus addEmailInputField;
    public GameObject emailList;
    public GameObject spaceObj;
    public RectTransform emailListContentRoot;
    public PrivacyEmailItem privacyEmailItem;
    /// <summary>
    /// Rows currently shown in the email list. A row leaves the list when it raises OnDelete, and
    /// OnClickOkBtn saves whatever remains.
    /// </summary>
    private List<PrivacyEmailItem> privacyEmailItems;
    public Button shareAppBtn;

    public void Setup()
    {
        privacyEmailItems = new List<PrivacyEmailItem>();
        var settingData = DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        // The link is the web AR base URL, then /project-info/, then the user ID, a slash and the
        // project ID.
        copyUrlToClipboard.UpdateInputString(settingData.webar_url + "/project-info/" + User.Instance.ID + "/" + Engine.EngineStatus.currentProjectData.proj_id);
        UpdateUI();
        AddListener();
    }

    private void UpdateUI()
    {
        userID.text = "ID:" + User.Instance.SHAREDID;
        webUrlBtn.SetActive(Engine.EngineStatus.currentProjectData.proj_platform.Contains("web") && User.Instance.IsEnableWebAR());
        // The dropdown index is the stored permission minus one, so permission 3 selects index 2,
        // the option that shows the invited email list. Index 1 shows the share-app button
        // instead.
        prvacyDropdown.value = Engine.EngineStatus.currentProjectData.permission - 1;

        spaceObj.SetActive(prvacyDropdown.value == 1);
        shareAppBtn.gameObject.SetActive(prvacyDropdown.value == 1);

        emailList.SetActive(prvacyDropdown.value == 2);
        addEmailRoot.SetActive(prvacyDropdown.value == 2);

        // Saved invitees are rebuilt only when the list option is active and the project has a
        // saved list.
        if (prvacyDropdown.value == 2 && Engine.EngineStatus.currentProjectData.permission_friend != null)
        {
            foreach (JObject friend in Engine.EngineStatus.currentProjectData.permission_friend)
            {
                GenerateEmailItem(friend);
            }
        }
    }

    private void GenerateEmailItem(JObject jsonData)
    {
        // An entry whose status is "not exist" or "inviting" raises an alert and gets no row.
        if (jsonData["status"].ToString() != "not exist" && jsonData["status"].ToString() != "inviting")
        {
            var item = Instantiate(privacyEmailItem);
            privacyEmailItems.Add(item);
            item.SetUp(jsonData);
            item.transform.SetParent(emailListContentRoot);
            // Keeps the list in step with rows the user deletes, so deleted people are not saved
            // on OK.
            item.OnDelete += (PrivacyEmailItem obj) => { privacyEmailItems.Remove(item); };
        }
        else
        {
            PopupView.ShowSimpleAlarmPopup("Msg/UserNotExist");
        }
    }


    private void AddListener()
    {
        shareAppBtn.onClick.AddListener(() =>
        {
            string domainUrl = "";
            domainUrl = "https://deeplink-api.example/App"; //online
            // Copies a deep link carrying the project type and ID to the system clipboard and then
            // confirms with an alert.
            GUIUtility.systemCopyBuffer = domainUrl + "/deeplink?url=garmetor://valvovex/?openpage=ProjectPlayPage&projectType=" + Engine.EngineStatus.currentProjectData.proj_type +
                "&projectId=" + Engine.EngineStatus.currentProjectData.proj_id;
            PopupView.ShowSimpleAlarmPopup("Msg/CopyUrl");
        });
        addEmailBtn.onClick.AddListener(() =>
        {
            // Empty input is ignored. Text that matches the email pattern goes in the email slot.
            // Any other text is sent in an ID slot with the email slot left empty. Each lookup
            // sends a single entry at index 0.
            if (!string.IsNullOrEmpty(addEmailInputField.text))
            {
                if (new Regex("^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$").IsMatch(addEmailInputField.text))
                {
                    List<int> idxs = new List<int>();
                    idxs.Add(0);
                    List<string> share_ids = new List<string>();
                    share_ids.Add("");
                    List<string> user_ids = new List<string>();
                    user_ids.Add("");
                    List<string> emails = new List<string>();
                    emails.Add(addEmailInputField.text);
                    UpdateInvitedUserData(idxs, share_ids, user_ids, emails);
                }
                else
                {
                    List<int> idxs = new List<int>();
                    idxs.Add(0);
                    List<string> share_ids = new List<string>();
                    share_ids.Add("");
                    List<string> user_ids = new List<string>();
                    user_ids.Add(addEmailInputField.text);
                    List<string> emails = new List<string>();
                    emails.Add("");
                    UpdateInvitedUserData(idxs, share_ids, user_ids, emails);
                }
            }
        });
        prvacyDropdown.onValueChanged.AddListener((int value) =>
        {
            // The permission is stored as the index plus one the moment the dropdown changes, so
            // it is in the shared project data even if OK is never pressed.
            Engine.EngineStatus.currentProjectData.permission = value + 1;

            spaceObj.SetActive(prvacyDropdown.value == 1);
            shareAppBtn.gameObject.SetActive(prvacyDropdown.value == 1);

            emailList.SetActive(prvacyDropdown.value == 2);
            addEmailRoot.SetActive(prvacyDropdown.value == 2);
        });
        okBtn.onClick.AddListener(OnClickOkBtn);
    }

    private async void UpdateInvitedUserData(List<int> idxs, List<string> user_ids, List<string> shared_ids, List<string> emails)
    {
        // A row is added for each entry in data.friend_list of the response, and each one passes
        // the same status check as saved entries.
        JObject friendJson = await APISender.Instance.GetFriend(idxs, user_ids, shared_ids, emails);
        foreach (JObject item in (JArray)friendJson["data"]["friend_list"])
        {
            GenerateEmailItem(item);
        }
    }

    private async void OnClickOkBtn()
    {
        // The saved list is rebuilt from the rows on screen. Any option other than the list option
        // saves it empty.
        Engine.EngineStatus.currentProjectData.permission_friend = new JArray();
        if (prvacyDropdown.value == 2)
        {
            foreach (PrivacyEmailItem item in privacyEmailItems)
            {
                Engine.EngineStatus.currentProjectData.permission_friend.Add(item.GetJSON());
            }
        }

        // The whole current project is sent as a one-element array, and the popup closes only
        // after the call returns.
        await APISender.Instance.UpdateProjects(User.Instance.ID, new JArray() { Engine.EngineStatus.currentProjectData.ToJson() });
        Dispose();
    }
}
