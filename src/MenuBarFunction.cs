/*
 * Handles menu bar commands. It tracks whether the menu is open through the view's trigger and
 * release events. Most commands release that state, open a popup or a URL, and hide the logic
 * editor. Most of them run only after the main object confirms the user is still logged in. The
 * online resource window is reused once it exists rather than created again.
 */
using HotKey;
using Garmetor.Data;
using UBlockly;
using UBlockly.UGUI;
using UnityEngine;
using UnityEngine.UI;

public class MenuBarFunction
{

    public enum MenuBarState
    {
        triggered,
        release,
    }
    public ExternalResourcePopup externalResourcePopup;

    /// <summary>
    /// Layer indices passed to CreateView: ordinary popups use 5 and the online resource window
    /// uses 6.
    /// </summary>
    private const int UiCanvasLayer = 5;
    private const int WindowLayer = 6;

    MenuBarState menuBarState = MenuBarState.release;

    public MenuBarFunction(MenuBar view)
    {
        view.OnTrigger += SetShowState;
        view.OnRelease += SetReleaseState;

    }

    public bool IsOpen()
    {
        return menuBarState == MenuBarState.triggered;
    }

    public void SetShowState()
    {
        menuBarState = MenuBarState.triggered;
    }
    public void SetReleaseState()
    {
        menuBarState = MenuBarState.release;
    }

    public void OnAboutBtn()
    {
        // Set before the view is created; commands that check the login set it only inside the
        // callback, so the menu stays triggered until the check calls back.
        menuBarState = MenuBarState.release;
        UICreator.Instance.CreateView("Popup/AboutValvovex", UiCanvasLayer, true);
        CloseLogicEditor();
    }

    public void OnPreferenceBtn()
    {
        menuBarState = MenuBarState.release;

        (UICreator.Instance.CreateView("Popup/PreferencePopup", UiCanvasLayer, true) as PreferencePopup).Setup();

        CloseLogicEditor();
    }

    public void OnEndBtn()
    {
        // Only after the login check does it renew three stored data sets, reset the user and
        // quit; the logic editor is not hidden.
        CheckStillLogIn(() =>
        {
            DataStorage.Instance.ProjectData.RenewData(true);
            DataStorage.Instance.UserResourceData.RenewData(false);
            DataStorage.Instance.OnlineResource.RenewData(true);
            User.Instance.Reset();
            menuBarState = MenuBarState.release;
            MainMono.Instance.QuitApplication();
        });
    }


    public void OnWindowMyResourceBtn()
    {
        CheckStillLogIn(() =>
        {
            menuBarState = MenuBarState.release;
            (UICreator.Instance.CreateView("Popup/ResourcePopup", UiCanvasLayer, true) as ResourcePopup).Setup();
        });
        // Runs outside the callback, so the editor is hidden whether or not the login check calls
        // back.
        CloseLogicEditor();
    }

    public void OnWindowOnlineResourceBtn()
    {
        CheckStillLogIn(() =>
        {
            menuBarState = MenuBarState.release;
            // Reuse order is the cached field first, then the root stored on UICreator; only when
            // both are missing is a new window created and its transform recorded as that root.
            if (externalResourcePopup == null)
            {

                var root = UICreator.Instance.externalResourceRoot;
                if (root == null)
                {
                    externalResourcePopup = UICreator.Instance.CreateView("Popup/ExternalResourcePopup", WindowLayer, true) as ExternalResourcePopup;
                    externalResourcePopup.Setup();
                    UICreator.Instance.externalResourceRoot = externalResourcePopup.transform;
                }
                else
                {
                    externalResourcePopup = root.gameObject.GetComponent<ExternalResourcePopup>();
                    externalResourcePopup.gameObject.SetActive(true);
                    // Moving it to the last sibling draws it above its sibling UI elements.
                    externalResourcePopup.transform.SetAsLastSibling();
                }

            }
            else
            {
                externalResourcePopup.gameObject.SetActive(true);
                externalResourcePopup.transform.SetAsLastSibling();
            }
        });

        CloseLogicEditor();
    }

    public void OnWindowTargetBtn()
    {
        CheckStillLogIn(() =>
        {
            menuBarState = MenuBarState.release;
            (UICreator.Instance.CreateView("Popup/TargetPopup", UiCanvasLayer, true) as TargetPopup).Setup();
        });
        CloseLogicEditor();
    }

    public void OnWindowMaterialBtn()
    {
        // The material popup is kept in a static field; if one exists it is reopened instead of
        // creating another.
        CheckStillLogIn(async () =>
        {
            menuBarState = MenuBarState.release;
            if (MaterialPopup.popup == null)
            {
                await (UICreator.Instance.CreateView("Popup/MaterialPopup/MaterialPopup", UiCanvasLayer, true) as MaterialPopup).Setup();
            }
            else
            {
                MaterialPopup.popup.OnOpen();
            }
        });
        CloseLogicEditor();
    }



    /// <summary>
    /// Opens without a login check.
    /// </summary>
    public void OnProjectSettingBtn()
    {
        menuBarState = MenuBarState.release;

        (UICreator.Instance.CreateView("Popup/ProjectInfoPopup", UiCanvasLayer, true) as ProjectInfoPopup).Setup(false);
        CloseLogicEditor();
    }


    public void OnHelpFAQBtn()
    {
        CheckStillLogIn(() =>
            {
                menuBarState = MenuBarState.release;
                UICreator.Instance.CreateView("Popup/FAQ", UiCanvasLayer, true);
            });
        CloseLogicEditor();
    }

    /// <summary>
    /// Opens the forum URL from the first settings record without a login check and leaves the
    /// logic editor as it is.
    /// </summary>
    public void OnHelpForumBtn()
    {
        menuBarState = MenuBarState.release;
        Application.OpenURL(((SettingData)DataStorage.Instance.SettingData.GetAllData()[0]).FORUM_URL);
    }

    private void CloseLogicEditor()
    {
        BlocklyUI.userLastEditorStatus = BlocklyEditorState.Hide;
        BlocklyUI.UpdateEditorState(BlocklyEditorState.Hide);
    }

    void CheckStillLogIn(System.Action callback)
    {
        MainMono.Instance.CheckStillLogIn(callback);
    }


    /// <summary>
    /// True only when the current state's type is exactly EditState; a subclass would not match.
    /// </summary>
    bool IsEditStatue()
    {
        return MainMono.Instance.currentState.GetType() == typeof(EditState);
    }
}
