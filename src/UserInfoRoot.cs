/*
 * Runs the user menu in the home view. Setup shows the user's name and shared id and wires the
 * buttons. The menu toggle waits for a server session check, except for guest or "ghost" sessions.
 * The user-info popup refreshes the shown details and the home cover after edits. Logout resets
 * the main page tab and disposes material state before leaving. A press outside the panel and its
 * button closes the panel.
 */
using I2.Loc;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UserInfoRoot : MonoBehaviour
{
    public HomeView homeView;
    public LocalizationParamsManager localizationParamsManager;
    public Button rootBtn;
    public GameObject root;
    public Button userInfoBtn;
    public Button logOutBtn;

    public Text userName;
    public Text userID;

    public void Setup(HomeView _homeView)
    {
        homeView = _homeView;
        // The localized text's "Name" parameter is given the shared id, not the display name.
        localizationParamsManager.SetParameterValue("Name", User.Instance.SHAREDID);

        // Names stored in unicode-escape form are decoded; any other name is shown as is.
        userName.text = StringExtension.ContainsUnicodeFormat(User.Instance.userData.name)
            ? User.Instance.userData.name.UnicodeToString()
            : User.Instance.userData.name;

        userID.text = User.Instance.SHAREDID;

        AddListener();
    }

    //未登入仍可以使用(測試環境)
    async void CheckLogin(System.Action success)
    {
        // A guest ID or a "ghost" session skips the server check and runs the action directly.
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            // The session key comes from the first stored login entry. data.result must be a
            // boolean in the response.
            JObject result = await APISender.Instance.IsSessionValid(User.Instance.ID, (DataStorage.Instance.LoginData.GetAllData()[0] as LoginData).session_key);
            if ((bool)result["data"]["result"])
            {
                success();
            }
            else
            {
                // Retry calls CheckLogin again with the same action, so it can repeat until the
                // check passes. Exit goes to the login page.
                PopupView.ShowAlarmPopup("Msg/SessionFaild", "Generic/TitleWarning", () => { CheckLogin(success); }, "Generic/ButtonRetry", () =>
                {
                    MainMono.Instance.ChangeToLoginPage();
                }, "Generic/ButtonExit");
            }
        }
        else
        {
            success();
        }
        
    }

    void AddListener()
    {
        // The panel toggles only after the session check has passed.
        rootBtn.onClick.AddListener(()=> CheckLogin(() => { root.SetActive(!root.activeSelf); }));

        userInfoBtn.onClick.AddListener(() =>
        {
            UserInfoPopup userInfoPopup = UICreator.Instance.CreateView("Popup/UserInfoPopup", 2, true) as UserInfoPopup;
            userInfoPopup.Setup();
            // Repeats the field updates from Setup so the edits show without reopening the menu.
            userInfoPopup.OnUpdate += () =>
            {
                localizationParamsManager.SetParameterValue("Name", User.Instance.SHAREDID);
                userName.text = StringExtension.ContainsUnicodeFormat(User.Instance.userData.name)
                            ? User.Instance.userData.name.UnicodeToString()
                            : User.Instance.userData.name;
                userID.text = User.Instance.SHAREDID;
            };
            userInfoPopup.OnCoverUpdate += () =>
            {
                homeView.UpdateCover();
            };

        });
        logOutBtn.onClick.AddListener(() =>
        {
            //重置顯示的案子頁面
            SettingData.mainpageTab = 0;
            // Material data is disposed here, and an open MaterialPopup too, before MainMono logs
            // out.
            MaterialManager.Instance.Dispose();
            if (MaterialPopup.popup != null)
            {
                MaterialPopup.popup.Dispose();
            }
            MainMono.Instance.Logout();
        });
    }

    private void Update()
    {
        // rootBtn is excluded because the press would otherwise close the panel, and the button's
        // own click toggle would then reopen it.
        if (Input.GetMouseButtonDown(0) && root.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(root.GetComponent<RectTransform>(), Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(rootBtn.GetComponent<RectTransform>(), Input.mousePosition))
        {
            root.SetActive(false);
        }
    }
}
