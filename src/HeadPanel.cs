/*
 * Runs the editor's header bar, and Setup must run before any click or Update reaches it, because
 * every handler works through the EditMediator that Setup stores. Setup connects the menu items,
 * buttons and project-name field to that mediator and to static EngineStatus events. Creating,
 * opening, leaving, publishing, saving and exporting a project all go through the mediator, with
 * loading overlays and alarm popups around the asynchronous steps. The Blockly buttons are exposed
 * as click streams, and three BehaviorSubjects push interactable and visibility state back into
 * those buttons. A flag set by the inspector-window methods is read every frame to slide an
 * extension panel down or back up. Dispose detaches the EngineStatus handlers and the new, open
 * and publish menu handlers before base disposal.
 */
using Engine;
using HotKey;
using I2.Loc;
using Garmetor;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class HeadPanel : BasicUI
{
    /// <summary>
    /// Slid by Update between local y 0 and -80; the Active/Deactive methods only set the flag
    /// below and never move it directly.
    /// </summary>
    public RectTransform extentHeadPanel;
    public MenuBar menuBar;
    /// <summary>
    /// Read by Update every frame: true makes the panel ease toward y -80, false toward y 0.
    /// </summary>
    bool activeExtInspectorWindow = false;

    /// <summary>
    /// Assigned in Setup; Update, the button handlers and Dispose all dereference it, so Setup must
    /// have run first.
    /// </summary>
    EditMediator mediator;
    public InputFieldPlus projectNameInputFieldPlus;

    public Button homeButton;
    public Button publishButton;
    public Button saveButton;
    public Button exportButton;
    public Button extentCloseBtn;
    public Button saveRootBtn;
    public GameObject saveRoot;

    public Button btnBlocklySwitch;
    public Button btnPlayBlockly;
    public Button btnStopBlockly;

    /// <summary>
    /// Built in SetupBlocklyUI, so these stay null until Setup runs and subscribers must attach
    /// after that.
    /// </summary>
    public IObservable<Unit> ToggleBlocklyClick { get; private set; }
    public IObservable<Unit> PlayBlocklyClick { get; private set; }
    public IObservable<Unit> StopBlocklyClick { get; private set; }


    /// <summary>
    /// Attaches every listener once; calling it again would add each listener and event handler a
    /// second time. The mediator is stored first because the method-group subscriptions below bind
    /// to that instance.
    /// </summary>
    public void Setup(EditMediator _mediator)
    {
        mediator = _mediator;
        SetupBlocklyUI();
        menuBar.Setup();
        menuBar.OnNewFileBtn += NewProject;
        menuBar.OnOpenFileBtn += OpenProject;
        // The handler is bound to the mediator instance present now; assigning a different
        // mediator later does not rebind it.
        menuBar.OnSaveFileBtn += mediator.OutputProject;
        menuBar.OnPublishFileBtn += mediator.PublishProject;

        // Each edit pushes the new name to the mediator and then raises the static name-change
        // event for its listeners.
        projectNameInputFieldPlus.onValueChanged.AddListener((value) =>
        {
            mediator.UpdateProjectName(value);
            EngineStatus.OnPtojectNameChange?.Invoke();
        });

        // Leaving needs confirmation, and only the OK callback does the cleanup; it awaits the
        // cache removal, so analytics and project teardown start only after that removal finishes.
        homeButton.onClick.AddListener(() =>
        {
            PopupView.ShowAlarmPopup("Msg/EditExitWarning", "Generic/TitleWarning", async () =>
            {
                await MaterialManager.Instance.RemoveCatch(EngineStatus.currentProjectData, false);

                // 上報Analytics
                if (mediator.hasSaved)
                {
                    // Analytics are sent only when the mediator reports a save; the cast to int
                    // truncates lastSaveTimer, so 12.9 is logged as 12.
                    APISender.Instance.AddProjectLog(User.Instance.ID, EngineStatus.currentProjectData.proj_id,
                        EngineStatus.currentProjectData.proj_type, (int)mediator.lastSaveTimer);

                    // Walks every object of every scene without stopping at the first match, so
                    // the cost grows with the total object count; the result only records whether
                    // any object has res_id "WebView".
                    bool hasWebView = false;
                    foreach (SceneData sceneData in EngineStatus.currentProjectData.scenes)
                    {
                        foreach (ObjectData objectData in sceneData.objs)
                        {
                            if (objectData.res_id == "WebView")
                            {
                                hasWebView = true;
                            }
                        }
                    }
                    // The extra analytics record is created only when at least one such object was
                    // found.
                    if (hasWebView)
                    {
                        APISender.Instance.CreateDataAnalytics(User.Instance.ID, User.Instance.NAME,
                           EngineStatus.currentProjectData.proj_id,
                           EngineStatus.currentProjectData.proj_name, EngineStatus.currentProjectData.proj_type,
                           ProjectFactoryHelper.GetProjectAnalyticsData(EngineStatus.currentProjectData));
                    }

                }

                // The project is removed before the editor modes are reset to select, move and
                // third-person view, so the next project starts from these defaults.
                mediator.RemoveProject(null);
                EngineStatus.CanvasMode = EngineCanvasMode.selectMode;
                EngineStatus.MouseMode = MouseMode.moveMode;
                EngineStatus.currentViewAspect = ViewAspect.Third;
                MainMono.Instance.ChangeToHomePage();
            }, "Generic/ButtonOk", "Generic/ButtonCancel");
        });

        // Publish, save and export each hide the saveRoot dropdown before calling the mediator, so
        // the dropdown closes whichever action is picked.
        publishButton.onClick.AddListener(() =>
        {
            saveRoot.SetActive(false);
            mediator.PublishProject();
        });

        saveButton.onClick.AddListener(() =>
        {
            saveRoot.SetActive(false);
            mediator.UploadProject();
        });

        exportButton.onClick.AddListener(() =>
        {
            saveRoot.SetActive(false);
            mediator.OutputProject();
        });

        saveRootBtn.onClick.AddListener(() =>
        {
            // Toggles the dropdown from its own current active state.
            saveRoot.SetActive(!saveRoot.activeSelf);
        });

        extentCloseBtn.onClick.AddListener(OnCloseExpandExtendPanel);

        // These are static events, so the subscriptions outlive this panel unless Dispose removes
        // them.
        EngineStatus.OnPtojectNameChange += UpdateProjectName;
        EngineStatus.OnModeChange += OnObjectTypeSwitch;
    }

    /// <summary>
    /// Reads EngineStatus.CurrentViewMode instead of the argument, and makes the three Blockly
    /// buttons interactable only in 3D; IsBlocklyEnabled also drives interactable on the same
    /// buttons, so whichever updates last decides the state.
    /// </summary>
    public void OnObjectTypeSwitch(Mode mode)
    {
        btnBlocklySwitch.interactable = EngineStatus.CurrentViewMode == Mode.Mode3D;
        btnPlayBlockly.interactable = EngineStatus.CurrentViewMode == Mode.Mode3D;
        btnStopBlockly.interactable = EngineStatus.CurrentViewMode == Mode.Mode3D;
    }

    /// <summary>
    /// A BehaviorSubject hands its current value to each new subscriber, so at subscription the
    /// Blockly buttons start non-interactable, play is shown and stop is hidden.
    /// </summary>
    public BehaviorSubject<bool> IsBlocklyEnabled { get; private set; } = new BehaviorSubject<bool>(false);
    public BehaviorSubject<bool> IsBtnPlayBlockShow { get; private set; } = new BehaviorSubject<bool>(true);
    public BehaviorSubject<bool> IsBtnStopBlockShow { get; private set; } = new BehaviorSubject<bool>(false);

    /// <summary>
    /// AddTo(this) ties each subscription to this component, so UniRx disposes them when its
    /// GameObject is destroyed.
    /// </summary>
    private void SetupBlocklyUI()
    {
        ToggleBlocklyClick = btnBlocklySwitch.OnClickAsObservable();
        PlayBlocklyClick = btnPlayBlockly.OnClickAsObservable();
        StopBlocklyClick = btnStopBlockly.OnClickAsObservable();

        IsBlocklyEnabled.SubscribeToInteractable(btnBlocklySwitch).AddTo(this);
        IsBlocklyEnabled.SubscribeToInteractable(btnPlayBlockly).AddTo(this);
        IsBlocklyEnabled.SubscribeToInteractable(btnStopBlockly).AddTo(this);

        IsBtnPlayBlockShow.SubscribeToShow(btnPlayBlockly).AddTo(this);
        IsBtnStopBlockShow.SubscribeToShow(btnStopBlockly).AddTo(this);
    }

    private void UpdateProjectName()
    {
        // Runs on the static name-change event and converts the stored name with UnicodeToString,
        // the same conversion used after new and open.
        projectNameInputFieldPlus.text = EngineStatus.currentProjectData.proj_name.UnicodeToString();
    }

    /// <summary>
    /// As async void, callers cannot await it, so every failure is handled here. It removes the
    /// current project before loading, so a failed attempt leaves no project open.
    /// </summary>
    async public void NewProject()
    {

        mediator.RemoveProject(null);
        try
        {
            Loading.Instance.Modify(100f, "正在烤土司", 0f);
            ProjectData projectData = DataHelper.Instance.GetNewProjectData("ar_slam");
            await mediator.OpenProject(projectData);
            projectNameInputFieldPlus.text = projectData.proj_name.UnicodeToString();
            // The overlay is removed on success here, and each catch below removes it as well, so
            // it is cleared on both paths.
            Loading.Instance.Remove();
        }
        catch (SettingDataException e)
        {
            Loading.Instance.Remove();
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            // The first button does nothing; retry runs NewProject again from the top, removing
            // the project and reshowing the overlay.
            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                NewProject();
            });
        }
        catch (PaymentDataException e)
        {
            Loading.Instance.Remove();
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                NewProject();
            });
        }
        catch (UserResourceException e)
        {
            Loading.Instance.Remove();
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                NewProject();
            });
        }
        catch (Exception e)
        {
            Loading.Instance.Remove();
            LogFile.Instance.WriteLog(e.Message, true);
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                NewProject();
            });
        }
    }

    /// <summary>
    /// Refreshes every DataHelper dataset for the current user in this order before the file
    /// dialog. These awaits sit outside any try, so the dialog opens only after all of them
    /// complete.
    /// </summary>
    async public void OpenProject()
    {
        mediator.RemoveProject(null);
        DataHelper.Instance.RenewData();
        DataHelper.Instance.GetUserData(User.Instance.ID);
        await DataHelper.Instance.SetupSettingData(User.Instance.ID);
        await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
        await DataHelper.Instance.SetupAllUserResource(User.Instance.ID);
        await DataHelper.Instance.GetOnlineResource();
        await DataHelper.Instance.SetupSortData(User.Instance.ID);

        // The overlay is shown before the dialog, and each dialog outcome below removes it,
        // including the final callback that takes no arguments.
        Loading.Instance.Show(10f, LocalizationManager.GetTranslation("Msg/GetUserResources"), 0f);

        // The callbacks passed are, in order, the selected paths, an error string, and a
        // no-argument callback that only clears the overlay.
        new FileBrowser(SettingData.EXTENSION_MAKARFILE, false, "", "").OpenFilePanel((string[] path) =>
        {
            try
            {
                // Only the first selected path is used; an empty array throws here and ends in the
                // general catch, which logs it.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(path[0]);
                long size = fileInfo.Length;
                long usedSize = User.Instance.GetUsedStorageSize();
                long maxSize = User.Instance.GetMaxStorageSize();

                // Example: 900 used, maximum 1000, file 150 gives 1050 > 1000, so the file is
                // rejected; a total exactly equal to the maximum is accepted.
                if (usedSize + size > maxSize)
                {
                    Loading.Instance.Remove();
                    PopupView.ShowSimpleAlarmPopup("Resource/OverFileSize");
                    return;
                }

                // Exceptions the reader throws synchronously reach the catches below. Errors
                // reported through its error callback get an OK-only popup. Failures in the async
                // success callback need its own try, because the outer try may already have
                // returned.
                ValvovexFile.ValvovexFileReader.ReadFileFromMakr(path[0], (string describe, float progress) =>
                {

                },
                async (ProjectData projectData) =>
                {
                    try
                    {
                        Debug.Log(projectData.ToJson());
                        Loading.Instance.Modify(80f, "正在烤土司", 0f);
                        // The current user's ID is written onto the loaded data before it is
                        // opened.
                        projectData.user_id = User.Instance.ID;
                        Loading.Instance.Modify(100f, "正在擦餐桌", 0f);
                        await mediator.OpenProject(projectData);
                        projectNameInputFieldPlus.text = projectData.proj_name.UnicodeToString();
                        Loading.Instance.Remove();
                    }
                    catch (Exception openEx)
                    {
                        Loading.Instance.Remove();
                        LogFile.Instance.WriteLog(openEx.Message, true);
                        PopupView.ShowSimpleAlarmPopup(openEx.Message);
                    }
                }, (string errorMsg) =>
                {
                    Loading.Instance.Remove();
                    AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                    JObject param = new JObject();
                    param.Add("title", "Generic/TitleError");
                    param.Add("content", errorMsg);
                    param.Add("firstBtn", "");
                    param.Add("secondBtn", "Generic/ButtonOk");

                    alarmPopup.Setup(param, () =>
                    {
                    }, () =>
                    {
                    });
                });
            }
            catch (ValvovexFileException e)
            {
                Loading.Instance.Remove();
                AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                JObject param = new JObject();
                param.Add("title", "Generic/TitleError");
                param.Add("content", e.Message);
                param.Add("firstBtn", "");
                param.Add("secondBtn", "Generic/ButtonOk");

                alarmPopup.Setup(param, () =>
                {
                }, () =>
                {
                });
            }
            catch (SettingDataException e)
            {
                Loading.Instance.Remove();
                AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                JObject param = new JObject();
                param.Add("title", "Generic/TitleError");
                param.Add("content", e.Message);
                param.Add("firstBtn", "");
                param.Add("secondBtn", "Generic/ButtonOk");

                alarmPopup.Setup(param, () =>
                {
                }, () =>
                {
                });
            }
            catch (PaymentDataException e)
            {
                Loading.Instance.Remove();
                AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                JObject param = new JObject();
                param.Add("title", "Generic/TitleError");
                param.Add("content", e.Message);
                param.Add("firstBtn", "");
                param.Add("secondBtn", "Generic/ButtonOk");

                alarmPopup.Setup(param, () =>
                {
                }, () =>
                {
                });
            }
            catch (UserResourceException e)
            {
                Loading.Instance.Remove();
                AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                JObject param = new JObject();
                param.Add("title", "Generic/TitleError");
                param.Add("content", e.Message);
                param.Add("firstBtn", "");
                param.Add("secondBtn", "Generic/ButtonOk");

                alarmPopup.Setup(param, () =>
                {
                }, () =>
                {
                });
            }
            catch (Exception e)
            {
                Loading.Instance.Remove();
                LogFile.Instance.WriteLog(e.Message, true);
                AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
                JObject param = new JObject();
                param.Add("title", "Generic/TitleError");
                param.Add("content", e.Message);
                param.Add("firstBtn", "");
                param.Add("secondBtn", "Generic/ButtonOk");

                alarmPopup.Setup(param, () =>
                {
                }, () =>
                {
                });
            }
        }, (string error) =>
        {
            Loading.Instance.Remove();
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", error);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonOk");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
            });
        }, () =>
        {
            Loading.Instance.Remove();
        });
    }

    /// <summary>
    /// Runs the same data-loading order as OpenProject, but for fixed account and project strings,
    /// then opens that project from DataStorage. The as cast gives null when the stored item is not
    /// ProjectData, and that failure reaches the general catch. Each retry reruns the whole method.
    /// </summary>
    async private void GetProjectData()
    {
        try
        {
            DataHelper.Instance.RenewData();
            DataHelper.Instance.GetUserData("sampleaccount");
            await DataHelper.Instance.SetupSettingData("sampleaccount");
            await DataHelper.Instance.SetupPaymentData("sampleaccount");
            await DataHelper.Instance.SetupAllUserResource("sampleaccount");
            await DataHelper.Instance.GetOnlineResource();
            await DataHelper.Instance.SetupSortData("sampleaccount");
            await DataHelper.Instance.GetProjectScene("sampleaccount", "78165c582675bccf2feae190c620bd08");
            ProjectData projectData = DataStorage.Instance.ProjectData.GetDataById("78165c582675bccf2feae190c620bd08") as ProjectData;
            await mediator.OpenProject(projectData);
            projectNameInputFieldPlus.text = projectData.proj_name.UnicodeToString();
        }
        catch (SettingDataException e)
        {
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                GetProjectData();
            });
        }
        catch (PaymentDataException e)
        {
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                GetProjectData();
            });
        }
        catch (UserResourceException e)
        {
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                GetProjectData();
            });
        }
        catch (Exception e)
        {
            LogFile.Instance.WriteLog(e.Message, true);
            AlarmPopup alarmPopup = UICreator.Instance.CreateView("Popup/AlarmPopup", ViewLayer.PopupLayer, true) as AlarmPopup;
            JObject param = new JObject();
            param.Add("title", "Generic/TitleError");
            param.Add("content", e.Message);
            param.Add("firstBtn", "");
            param.Add("secondBtn", "Generic/ButtonRetry");

            alarmPopup.Setup(param, () =>
            {
            }, () =>
            {
                GetProjectData();
            });
        }
    }

    public void ActiveExtInspectorWindow()
    {
        // Only sets the flag that Update animates; when extentHeadPanel is unassigned, the flag is
        // left unchanged.
        if (extentHeadPanel != null)
        {
            activeExtInspectorWindow = true;
        }
    }

    public void DeactiveExtInspectorWindow()
    {
        if (extentHeadPanel != null)
        {
            activeExtInspectorWindow = false;
        }
    }

    /// <summary>
    /// Runs when the extension panel's close button is clicked. It turns off the quiz hotkey mode,
    /// closes all three mediator inspector windows, makes objects selectable again, and then clears
    /// the selection and undo history.
    /// </summary>
    void OnCloseExpandExtendPanel()
    {
        HotKeyReader.Instance.usingQuiz = false;
        mediator.DeactiveExtInspectorWindowLeft();
        mediator.DeactiveExtInspectorWindowRight();
        mediator.DeactiveExtInspectorWindowHead();
        if (EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            foreach (EngineTag engineTag in EngineObject.objects)
            {
                // Camera objects are skipped; every other object gets selection and its first
                // renderer's collider turned back on.
                if (engineTag.GetComponent<ObjTag>().mainType != "camera")
                {
                    // Quiz objects additionally get their first renderer made visible again.
                    if (engineTag.GetComponent<ObjTag>().subType == "quiz")
                    {
                        engineTag.GetComponent<EngineTag>().renderers[0].enabled = true;
                    }

                    // The collider is taken from the first renderer's GameObject, only when the
                    // object has at least one renderer.
                    if (engineTag.GetComponent<EngineTag>().renderers.Count > 0)
                    {
                        engineTag.GetComponent<EngineTag>().renderers[0].gameObject.GetComponent<Collider>().enabled = true;
                    }
                    engineTag.GetComponent<EngineTag>().canSelect = true;
                }
            }
        }
        else if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            foreach (EngineTag engineTag in EngineObject.objects)
            {
                engineTag.GetComponent<EngineTag>().canSelect = true;
            }
        }

        // Starts a fresh empty selection and resets undo history, so no undo step recorded before
        // the panel closed can be replayed.
        EngineSelection.Objects = new List<GameObject>();
        EngineUndo.Instance.Renew();
    }

    /// <summary>
    /// Eases with t = deltaTime * 6: at 60 fps t is 0.1, so y goes 0, -8, -15.2 and so on, and once
    /// it passes -78 it snaps to -80 instead of approaching forever. Vector2.Lerp clamps t to 1, so
    /// any frame longer than about 0.167 s jumps straight to the target, and z is written back as
    /// 0.
    /// </summary>
    void Update()
    {
        if (activeExtInspectorWindow)
        {
            if (extentHeadPanel.transform.localPosition.y > -78)
            {
                extentHeadPanel.transform.localPosition = Vector2.Lerp(extentHeadPanel.transform.localPosition, new Vector3(0f, -80f, 0f), Time.deltaTime * 6f);
            }
            else
            {
                extentHeadPanel.transform.localPosition = new Vector3(0, -80, 0);
            }
        }
        else
        {
            // Mirrors the slide-down case: eases toward 0 and snaps once y rises above -2.
            if (extentHeadPanel.transform.localPosition.y < -2)
            {
                extentHeadPanel.transform.localPosition = Vector2.Lerp(extentHeadPanel.transform.localPosition, new Vector3(0f, 0f, 0f), Time.deltaTime * 6f);
            }
            else
            {
                extentHeadPanel.transform.localPosition = new Vector3(0, 0, 0);
            }
        }

        // Adds the frame's seconds to the mediator's timer on every frame this component updates,
        // whichever way the panel is moving.
        mediator.openTimer += Time.deltaTime;
    }

    /// <summary>
    /// Removes the handlers Setup placed on static and menu-bar events, then runs base disposal
    /// last.
    /// </summary>
    public override void Dispose()
    {
        EngineStatus.OnModeChange -= OnObjectTypeSwitch;
        EngineStatus.OnPtojectNameChange -= UpdateProjectName;
        menuBar.OnNewFileBtn -= NewProject;
        menuBar.OnOpenFileBtn -= OpenProject;
        menuBar.OnPublishFileBtn -= mediator.PublishProject;
        base.Dispose();
    }
}
