/*
 * Edits a project's sharing permission and its list of invited users in a working ProjectData,
 * then writes them back to the caller's data. Setup copies the id, type, permission and friend
 * list into that working copy. It then asks the server about each stored friend entry, sets the
 * controls and wires the listeners. The dropdown index is the permission minus one: index 2 shows
 * the email controls and index 0 shows the embed object. Each user the server reports as usable
 * becomes a PrivacyEmailItem row, and UpdateDate rebuilds permission_friend from those rows before
 * copying both permission fields into the caller's data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Garmetor.Data;
using System;
using Garmetor;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

public class PrivacySetting : MonoBehaviour
{
    public ProjectData projectData;
    public DropDownExtension privacyDropDownExtension;
    public InputFieldPlus emailInputFiled;
    public GameObject addEmailBtnRoot;
    public Button addEmailBtn;
    public GameObject emailListRoot;
    public RectTransform emailListContentRoot;
    public PrivacyEmailItem privacyEmailItem;
    /// <summary>
    /// Rows shown in the email list. Setup creates the list, GenerateEmailItem adds to it and each
    /// row's OnDelete removes from it, so UpdateDate serializes exactly these rows.
    /// </summary>
    private List<PrivacyEmailItem> privacyEmailItems;
    public GameObject embedObj;
    public Button viewerShareBtn;
    public Button webShareBtn;
    public Button embedShareBtn;

    /// <summary>
    /// Takes the first entry of the stored setting data, so at least one SettingData must be stored
    /// before a web share link is built.
    /// </summary>
    SettingData CurrentSettingData
    {
        get
        {
            return (DataStorage.Instance.SettingData.GetAllData()[0] as SettingData);
        }
    }

    /// <summary>
    /// privacyEmailItems must exist before CheckFriendData runs, because server replies add rows to
    /// it. UpdateUI and AddListener run after the copy so that they read the copied permission.
    /// </summary>
    public void Setup(ProjectData _projectData)
    {
        projectData = new ProjectData();
        privacyEmailItems = new List<PrivacyEmailItem>();
        projectData.proj_id = _projectData.proj_id;
        projectData.proj_type = _projectData.proj_type;
        // Copies only permission and permission_friend. The friend array is assigned by reference,
        // so both objects hold the same JArray.
        SyncData(ref projectData, _projectData);
        CheckFriendData();
        UpdateUI();
        AddListener();
    }

    void UpdateUI()
    {
        // Permission is 1-based and the dropdown index is 0-based: permission 3 selects index 2,
        // the invite-by-email mode.
        privacyDropDownExtension.value = projectData.permission - 1;
        emailInputFiled.gameObject.SetActive(privacyDropDownExtension.value == 2);
        addEmailBtnRoot.SetActive(privacyDropDownExtension.value == 2);
        emailListRoot.gameObject.SetActive(privacyDropDownExtension.value == 2);
        embedObj.gameObject.SetActive(privacyDropDownExtension.value == 0);
        // All three share buttons need a saved project id; web and embed sharing also need the
        // user's web AR flag.
        viewerShareBtn.interactable = !string.IsNullOrEmpty(projectData.proj_id);
        webShareBtn.interactable = User.Instance.IsEnableWebAR() && !string.IsNullOrEmpty(projectData.proj_id);
        embedShareBtn.interactable = User.Instance.IsEnableWebAR() && !string.IsNullOrEmpty(projectData.proj_id);
    }

    void AddListener()
    {
        privacyDropDownExtension.onValueChanged.AddListener((value) =>
        {
            // Stores the choice back as a 1-based value, so choosing index 0 sets permission 1.
            projectData.permission = value + 1;
            emailInputFiled.gameObject.SetActive(value == 2);
            addEmailBtnRoot.SetActive(value == 2);
            emailListRoot.gameObject.SetActive(privacyDropDownExtension.value == 2);
            embedObj.gameObject.SetActive(privacyDropDownExtension.value == 0);
        });

        addEmailBtn.onClick.AddListener(() =>
        {
            // Text that matches the email pattern is sent in the email slot; any other text is
            // sent in the shared-id slot. Each call sends one entry with index 0 and empty strings
            // in the unused slots.
            if (!string.IsNullOrEmpty(emailInputFiled.text))
            {
                var regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
                if (regex.IsMatch(emailInputFiled.text))
                {
                    UpdateInvitedUserData(new List<int>() { 0 }, new List<string>() { "" }, new List<string>() { "" }, new List<string>() { emailInputFiled.text });
                }
                else
                {
                    UpdateInvitedUserData(new List<int>() { 0 }, new List<string>() { "" }, new List<string>() { emailInputFiled.text }, new List<string>() { "" });
                }
            }
        });
        viewerShareBtn.onClick.AddListener(() =>
        {
            string baseURL = "";
            baseURL = "https://api.example/app";
            // Copies a deep link that carries the project type and id to the clipboard, then shows
            // a localized confirmation.
            GUIUtility.systemCopyBuffer = baseURL + "/deeplink?url=garmetor://valvovex/?openpage=ProjectPlayPage&projectType=" + projectData.proj_type + "&projectId=" + projectData.proj_id;
            PopupView.ShowSimpleAlarmPopup("Msg/CopyUrl", "Generic/TitleNormal"); 
        });
        webShareBtn.onClick.AddListener(() =>
        {
            // The web link joins the configured web AR base url, the current user id and the
            // project id.
            GUIUtility.systemCopyBuffer = CurrentSettingData.webar_url + "/project-info/" + User.Instance.ID + "/" + projectData.proj_id;
            PopupView.ShowSimpleAlarmPopup("Msg/CopyUrl", "Generic/TitleNormal"); 
        });
        embedShareBtn.onClick.AddListener(() =>
        {
            var d = UICreator.Instance.CreateView(@"Popup/WebXRPopup")as WebXRPopup;
            d.Setup(projectData);
        });
    }

    /// <summary>
    /// Turns each stored friend entry into one position across four parallel lists, numbered in
    /// order. "inviting" entries are looked up by email, while "normal" and "delete" entries are
    /// looked up by user_id. Entries with any other status are skipped and get no index, and no
    /// request is sent when nothing qualifies.
    /// </summary>
    void CheckFriendData()
    {
        List<int> idxs = new List<int>();
        List<string> userIds = new List<string>();
        List<string> sharedUserIds = new List<string>();
        List<string> emails = new List<string>();
        if (projectData.permission_friend.Count > 0)
        {
            foreach (JObject icon in projectData.permission_friend)
            {
                switch (icon["status"].ToString())
                {
                    case "inviting":
                        idxs.Add(idxs.Count);
                        userIds.Add("");
                        sharedUserIds.Add("");
                        emails.Add(icon["email"].ToString());
                        break;
                    case "normal":
                        idxs.Add(idxs.Count);
                        userIds.Add(icon["user_id"].ToString());
                        sharedUserIds.Add("");
                        emails.Add("");
                        break;
                    case "delete":
                        idxs.Add(idxs.Count);
                        userIds.Add(icon["user_id"].ToString());
                        sharedUserIds.Add("");
                        emails.Add("");
                        break;

                }
            }
        }
        if (idxs.Count > 0)
        {
            UpdateInvitedUserData(idxs, userIds, sharedUserIds, emails);
        }
    }

    /// <summary>
    /// Sends all entries in one request; position i of each list describes the same user. Each
    /// object in data.friend_list of the reply goes to GenerateEmailItem, which means a reply can
    /// add several rows.
    /// </summary>
    async void UpdateInvitedUserData(List<int> idxs, List<string> user_ids, List<string> shared_ids, List<string> emails)
    {
        JObject userJson = await APISender.Instance.GetFriend(idxs, user_ids, shared_ids, emails);
        var resArray = (JArray)userJson["data"]["friend_list"];

        foreach (JObject jsonData in resArray)
        {
            GenerateEmailItem(jsonData);
        }

    }

    void GenerateEmailItem(JObject jsonData)
    {
        // A status of "not exist" or "inviting" adds no row and shows the user-not-found alert
        // instead. Any other status adds a row under the list content.
        if (jsonData["status"].ToString() != "not exist" && jsonData["status"].ToString() != "inviting")
        {
            PrivacyEmailItem item = Instantiate(privacyEmailItem);
            privacyEmailItems.Add(item);
            item.SetUp(jsonData);
            item.transform.SetParent(emailListContentRoot);
            // Removing the row here keeps UpdateDate from writing a deleted user back.
            item.OnDelete += (obj) =>
            {
                privacyEmailItems.Remove(item);
            };
        }
        else
            PopupView.ShowSimpleAlarmPopup("Msg/UserNotExist");
    }

    /// <summary>
    /// Returns the index of the first option whose text equals content, or options.Count when none
    /// matches. privacyItem is not read. For example, with options A, B, C, the content "B" gives 1
    /// and "Z" gives 3.
    /// </summary>
    public int GetPrivacyIdx(PrivacyItem privacyItem, string content)
    {
        int idx = 0;
        for (; idx < privacyDropDownExtension.options.Count; idx++)
        {
            if (privacyDropDownExtension.options[idx].text == content)
            {
                break;
            }
        }
        return idx;
    }

    void SyncData(ref ProjectData newData, ProjectData data)
    {
        newData.permission = data.permission;
        newData.permission_friend = data.permission_friend;
    }

    /// <summary>
    /// Clears the friend array and refills it from the visible rows only when index 2 is selected;
    /// in other modes it stays empty. Then it copies permission and the array into data.
    /// </summary>
    public void UpdateDate(ref ProjectData data)
    {
        if (projectData.permission_friend == null)
        {
            projectData.permission_friend = new JArray();
        }
        projectData.permission_friend.Clear();
        if (privacyDropDownExtension.value == 2)
        {
            foreach (var item in privacyEmailItems)
            {
                projectData.permission_friend.Add(item.GetJSON());
            }
        }
        SyncData(ref data, projectData);
    }
}
