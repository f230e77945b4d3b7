/*
 * Runs a top menu bar. Setup creates a MenuBarFunction for the app, window and help actions,
 * forwards file actions to Action fields the owner assigns, and hooks each MenuBarItem so that
 * opening one closes the others. Every button click ends with OnRelease. Setup must run before the
 * first Update, because the mouse check calls into the logic object it creates. OnTrigger and
 * OnRelease are invoked without null checks, so the owner must assign both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuBar : MonoBehaviour
{
    /// <summary>
    /// The file actions are optional: they are invoked with ?. so an unassigned one only closes the
    /// menu.
    /// </summary>
    public Action OnNewFileBtn;
    public Action OnOpenFileBtn;
    public Action OnSaveFileBtn;
    public Action OnPublishFileBtn;
    public Action OnUnpublishFileBtn;

    public Button aboutBtn;
    public Button preferenceBtn;
    public Button endBtn;

    public Button newFileBtn;
    public Button openFileBtn;
    public Button saveFileBtn;
    public Button publishFileBtn;
    public Button unpublishFileBtn;

    public Button projectSettingBtn;
    public Button userResourceBtn;

    public Button materialResourceBtn;
    public Button sceneResourceBtn;
    public Button onlineResourceBtn;

    public Button helpFAQBtn;
    public Button helpForumBtn;

    public Action OnTrigger;
    public Action OnRelease;

    public List<MenuBarItem> menuItemsList = new List<MenuBarItem>();

    MenuBarFunction logic;

    public bool IsOpen()
    {
        return logic.IsOpen();
    }

    public void Setup()
    {
        logic = new MenuBarFunction(this);

        aboutBtn.onClick.AddListener(()=> { logic.OnAboutBtn();  OnRelease(); });
        preferenceBtn.onClick.AddListener(()=> { logic.OnPreferenceBtn(); OnRelease(); });
        endBtn.onClick.AddListener(()=> { logic.OnEndBtn(); OnRelease(); });

        newFileBtn.onClick.AddListener(()=> { OnNewFileBtn?.Invoke();  OnRelease(); });
        openFileBtn.onClick.AddListener(()=> { OnOpenFileBtn?.Invoke(); OnRelease(); });
        saveFileBtn.onClick.AddListener(()=> { OnSaveFileBtn?.Invoke(); OnRelease(); });
        publishFileBtn.onClick.AddListener(()=> { OnPublishFileBtn?.Invoke(); OnRelease(); });
        unpublishFileBtn.onClick.AddListener(()=> { OnUnpublishFileBtn?.Invoke(); OnRelease(); });

        userResourceBtn.onClick.AddListener(()=> { logic.OnWindowMyResourceBtn(); OnRelease(); });
        onlineResourceBtn.onClick.AddListener(()=> { logic.OnWindowOnlineResourceBtn();  OnRelease(); });
        sceneResourceBtn.onClick.AddListener(()=> { logic.OnWindowTargetBtn(); OnRelease(); });
        materialResourceBtn.onClick.AddListener(()=> { logic.OnWindowMaterialBtn(); OnRelease(); });
        projectSettingBtn.onClick.AddListener(()=> { logic.OnProjectSettingBtn();  OnRelease(); });

        helpFAQBtn.onClick.AddListener(()=> { logic.OnHelpFAQBtn(); OnRelease(); });
        helpForumBtn.onClick.AddListener(()=> { logic.OnHelpForumBtn(); OnRelease(); });

        // Each item receives this bar and reports its openings through OpenUI.
        foreach(var item in menuItemsList)
        {
            item.setup(this);
            item.OnOpenUI += OpenUI;
        }
    }

    private void OpenUI(MenuBarItem target)
    {
        // Re-evaluated each time a menu opens, so project settings is clickable only while a
        // project is loaded.
        projectSettingBtn.interactable = Engine.EngineStatus.currentProjectData != null;

        OnTrigger();

        // Only the item that asked to open is opened and every other item is closed, which keeps
        // at most one open.
        foreach (var item in menuItemsList)
        {
            if (item == target)
            {
                item.SetOpenUI();
            }
            else
            {
                item.SetCloseUI();
            }
        }
    }

    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            OnMouseClick();
        }
    }

    private void OnMouseClick()
    {
        if (logic.IsOpen() && EventSystem.current.currentSelectedGameObject == null)
        {
            OnRelease();
        }
    }

    public void SwitchButtonActive(bool active)
    {
        menuItemsList.ForEach((item)=>{ item.SwitchButtonActive(active); });
    }
}
