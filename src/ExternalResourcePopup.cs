/*
 * Hosts the external resource browser: several data sources selected by toggles, a grid of item
 * tiles, a detail page, and search, filter and paging controls. Setup checks the session, disables
 * hotkeys, initialises the current source and binds the controls. Each control shows a loading
 * overlay and then calls the current source's search or paging method. The source calls back into
 * UpdateItemData, which redraws the tiles and removes the overlay. While a source switch is in
 * progress, the switchingResourceSource flag blocks searches and paging until the new source's
 * Init callback has run.
 */
using System;
using System.Collections.Generic;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ExternalResourcePopup : BasicUI
{
    /// <summary>
    /// Parallel to resourceSourceToggle: the toggle at index i selects the source at index i.
    /// </summary>
    public ExternalManager[] resourceSourceArray;
    public ExternalManager currentResourceSource;
    /// <summary>
    /// True from a toggle switch until the new source's Init callback runs.
    /// </summary>
    private bool switchingResourceSource;
    public Toggle[] resourceSourceToggle;

    public ExternalResourceItem[] items;
    public ExternalResourceInfoPage infoPage;

    public GameObject searchNotFoundRoot;
    public GameObject condictionRoot;
    public GameObject resourceListRoot;
    public GameObject resourceInfoRoot;

    public Button closeBtn;

    public Dropdown orderCondictionDropdown;
    public Dropdown categoryCondictionDropdown;
    public InputField keywordInputFild;
    public Button searchBtn;
    public Button clearkeywordInputBtn;
    public Text usageText;
    public Text maxUsageText;

    public Button preBtn;
    public Action OnPrePage;
    public Button nextBtn;
    public Action OnNextPage;
    public Action<string> OnResourceDownloaded;

    /// <summary>
    /// Hotkeys are disabled only after the session check passes; OnCloseBtnClick turns them back
    /// on.
    /// </summary>
    public void Setup()
    {
        CheckLogin(() =>
        {
            HotKey.HotKeyReader.Instance.allowHotKey = false;
            Init();
            AssignAction();
        });
    }

    /// <summary>
    /// Users with ID "guest" or session "ghost" skip the server check. Otherwise the first stored
    /// login record's session key is validated. On failure, the alert offers retry, which calls
    /// this method again, or exit, which goes to the login page and destroys the popup's parent
    /// object.
    /// </summary>
    private async void CheckLogin(System.Action success)
    {
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            if ((bool)(await APISender.Instance.IsSessionValid(User.Instance.ID, (DataStorage.Instance.LoginData.GetAllData()[0] as LoginData).session_key))["data"]["result"])
            {
                success();
            }
            else
            {
                PopupView.ShowAlarmPopup
                (
                   "Msg/SessionFaild", "Generic/TitleWarning",
                   () =>
                   {
                       CheckLogin(success);
                   },
                   "Generic/ButtonRetry",
                   () =>
                   {
                       MainMono.Instance.ChangeToLoginPage();
                       Destroy(gameObject.transform.parent.gameObject);
                   },
                   "Generic/ButtonExit"
                );
            }
        }
        else
        {
            success();
        }
    }

    /// <summary>
    /// Redraws from the current source without rebinding controls; the back-reference is set first
    /// because the source's callbacks redraw through it.
    /// </summary>
    public void UpdateValue()
    {
        currentResourceSource.popup = this;
        currentResourceSource.UpdateCategoryList(categoryCondictionDropdown);
        currentResourceSource.UpdateValue(() =>
        {
            UpdateItemData();
            UpdateSearchStatus();
            UpdateUsageInfo();
        });
    }


    /// <summary>
    /// Runs the same sequence as UpdateValue but asks the source to Init rather than refresh.
    /// </summary>
    private void Init()
    {


        currentResourceSource.popup = this;
        currentResourceSource.UpdateCategoryList(categoryCondictionDropdown);
        currentResourceSource.Init(() =>
        {
            UpdateItemData();
            UpdateSearchStatus();
            UpdateUsageInfo();
        });
    }

    private void AssignAction()
    {
        closeBtn.onClick.AddListener(OnCloseBtnClick);

        foreach (var item in resourceSourceToggle)
        {
            item.onValueChanged.AddListener((value) =>
            {
                if (value)
                {
                    switchingResourceSource = true;
                    // The changed toggle's own index picks the source, which relies on both arrays
                    // sharing the same order.
                    currentResourceSource = resourceSourceArray[Array.IndexOf(resourceSourceToggle, item)];
                    if (currentResourceSource.popup == null)
                    {
                        currentResourceSource.popup = this;
                    }
                    currentResourceSource.UpdateCategoryList(categoryCondictionDropdown);
                    // A switch redraws the search fields and items but not the usage info.
                    currentResourceSource.Init(() =>
                  {
                      UpdateSearchStatus();
                      UpdateItemData();
                      switchingResourceSource = false;
                  });
                }
                else
                {
                    // A toggle turning off closes its own source.
                    resourceSourceArray[Array.IndexOf(resourceSourceToggle, item)].Close();
                }
            });
        }

        keywordInputFild.onEndEdit.AddListener((value) =>
        {
            // onEndEdit also fires when focus is lost, so a search runs only when Return or keypad
            // Enter ended the edit.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (!switchingResourceSource)
                {
                    Loading.Instance.ShowSimple();
                    currentResourceSource.OnSearch(keywordInputFild.text, categoryCondictionDropdown.value, orderCondictionDropdown.value);
                }
            }
        });

        searchBtn.onClick.AddListener(() =>
        {
            if (!switchingResourceSource)
            {
                Loading.Instance.ShowSimple();
                currentResourceSource.OnSearch(keywordInputFild.text, categoryCondictionDropdown.value, orderCondictionDropdown.value);
            }
        });

        clearkeywordInputBtn.onClick.AddListener(() =>
        {
            // Searches again only when the source currently holds a keyword, so clearing an
            // already empty search does not reload.
            if (!switchingResourceSource && !string.IsNullOrEmpty(currentResourceSource.keyword))
            {
                Loading.Instance.ShowSimple();
                keywordInputFild.text = "";
                currentResourceSource.OnSearch(keywordInputFild.text, categoryCondictionDropdown.value, orderCondictionDropdown.value);
            }
        });

        orderCondictionDropdown.onValueChanged.AddListener((value) =>
        {
            if (!switchingResourceSource)
            {
                Loading.Instance.ShowSimple();
                // Changing the order or category clears the keyword, so the new search runs on the
                // filters alone.
                keywordInputFild.text = "";
                currentResourceSource.OnSearch(keywordInputFild.text, categoryCondictionDropdown.value, orderCondictionDropdown.value);
            }
        });
        categoryCondictionDropdown.onValueChanged.AddListener((value) =>
        {
            if (!switchingResourceSource)
            {
                Loading.Instance.ShowSimple();
                keywordInputFild.text = "";
                currentResourceSource.OnSearch(keywordInputFild.text, categoryCondictionDropdown.value, orderCondictionDropdown.value);
            }
        });

        preBtn.onClick.AddListener(() =>
        {
            if (!switchingResourceSource)
            {
                Loading.Instance.ShowSimple();
                currentResourceSource.PrePage();
            }
        });
        nextBtn.onClick.AddListener(() =>
        {
            if (!switchingResourceSource)
            {
                Loading.Instance.ShowSimple();
                currentResourceSource.NextPage();
            }
        });
    }

    /// <summary>
    /// Fills tiles in order from the source's results and blanks the rest; with 12 tiles and 5
    /// results, tiles 0 to 4 show data and tiles 5 to 11 are hidden. The handler is removed before
    /// it is added, so a reused tile never holds it twice. Ends by removing the loading overlay
    /// shown by each search or page action.
    /// </summary>
    public void UpdateItemData()
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (i < currentResourceSource.afterSearchDataList.Count)
            {
                items[i].Init(currentResourceSource.afterSearchDataList[i]);
                items[i].OnCheckInfoClick -= OpenItemInfo;
                items[i].OnCheckInfoClick += OpenItemInfo;
            }
            else
            {
                items[i].Init(null);
            }
        }

        SearchNotFoundResult(currentResourceSource.afterSearchDataList.Count > 0);
        UpdatePageSwitchBtn();
        Loading.Instance.Remove();
    }

    /// <summary>
    /// Pushes the source's stored filters back into the controls. During a toggle switch the flag
    /// is still set here, so change events raised by these assignments do not start searches.
    /// </summary>
    private void UpdateSearchStatus()
    {
        orderCondictionDropdown.value = currentResourceSource.orderIdx;
        categoryCondictionDropdown.value = currentResourceSource.categoryIdx;
        keywordInputFild.text = currentResourceSource.keyword;
    }

    private void UpdatePageSwitchBtn()
    {
        preBtn.interactable = currentResourceSource.hasPrePage;

        nextBtn.interactable = currentResourceSource.hasNextPage;
    }

    public void UpdateUsageInfo()
    {
        usageText.text = User.Instance.GetUsedStorageSizeUnit();
        maxUsageText.text = User.Instance.GetMaxStorageSizeUnit();
    }

    private void SearchNotFoundResult(bool hasResult)
    {
        searchNotFoundRoot.SetActive(!hasResult);
        resourceListRoot.SetActive(hasResult);
    }

    /// <summary>
    /// Locks the source toggles while the detail page is open; CloseInfoPage unlocks them.
    /// </summary>
    public void OpenItemInfo(ExternalResourceData data)
    {
        foreach (var item in resourceSourceToggle)
        {
            item.interactable = false;
        }

        infoPage.Init(data);
        condictionRoot.SetActive(false);
        preBtn.gameObject.SetActive(false);
        nextBtn.gameObject.SetActive(false);
        resourceInfoRoot.SetActive(true);
        resourceListRoot.SetActive(false);
    }

    /// <summary>
    /// Closes any open detail page first, so the toggles are unlocked and the list is restored the
    /// next time the popup opens.
    /// </summary>
    public void OnCloseBtnClick()
    {
        CloseInfoPage();
        HotKey.HotKeyReader.Instance.allowHotKey = true;
        gameObject.SetActive(false);
        HotKey.HotKeyReader.Instance.allowHotKey = true;
    }

    public void CloseInfoPage()
    {
        foreach (var item in resourceSourceToggle)
        {
            item.interactable = true;
        }
        condictionRoot.SetActive(true);
        preBtn.gameObject.SetActive(true);
        nextBtn.gameObject.SetActive(true);
        resourceListRoot.SetActive(true);
        resourceInfoRoot.SetActive(false);
    }

}
