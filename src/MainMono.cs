/*
 * Application entry object that owns the page state machine, drives it every frame and hooks
 * Unity's quit and log events. Start publishes Instance, builds the UICreator and enters
 * InitState, and the Change methods close any open MaterialPopup before switching. Logout and Quit
 * read the first stored LoginData to end the server session, then rewrite the login file without a
 * session key. Quit decides per state whether closing proceeds, and confirmQuit lets a confirmed
 * quit from the edit page pass on its second call.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Garmetor.Data;
using Engine;

public class MainMono : MonoBehaviour
{
    private StateMachine stateMachine = new StateMachine();

    /// <summary>
    /// Reflects the state the machine last entered. Quit compares its exact type with GetType, so
    /// subclasses of these states would not match.
    /// </summary>
    public StateBase currentState
    {
        get
        {
            return stateMachine.nowState;
        }
    }

    public static MainMono Instance;

    public static Transform scriptRoot;

    // 防止關閉程式時呼叫兩次
    private bool confirmQuit = false;

    private DebugFrame debugFrame;

    private void Start()
    {
        // Instance is assigned before the UICreator and InitState are created, so anything reached
        // through MainMono.Instance during that setup finds this object.
        Instance = this;
        this.InitCoreScript();
        stateMachine.SetState(new InitState(stateMachine), StateMachine.State.InitState);

        if (HyperComment.Instance.debugMode && debugFrame == null)
        {
            debugFrame = UICreator.Instance.CreateView("Popup/DebugFrame", 7, true) as DebugFrame;
        }
    }

    private void InitCoreScript()
    {
        scriptRoot = this.transform.parent;

        UICreator creator = new GameObject("UICreator").AddComponent<UICreator>();
        creator.SetUp();
        creator.transform.SetParent(scriptRoot);

        // Quit can veto closing by returning false. LogCallback receives every logged message and
        // filters it down to errors and exceptions.
        Application.wantsToQuit += Quit;
        Application.logMessageReceived += LogCallback;
    }

    private void Update()
    {
        stateMachine.UpdateState();
    }

    public void ChangeToInitPage()
    {
        stateMachine.SetState(new InitState(stateMachine), StateMachine.State.InitState);
    }

    public void ChangeToLoginPage()
    {
        if (MaterialPopup.popup != null)
        {
            MaterialPopup.popup.OnClose();
        }

        // Only the switch to the login page also disposes the download manager.
        DownloadManagerController.Instance.Dispose();
        stateMachine.SetState(new LoginState(stateMachine), StateMachine.State.LoginState);
    }

    public void ChangeToHomePage()
    {
        if (MaterialPopup.popup != null)
        {
            MaterialPopup.popup.OnClose();
        }

        stateMachine.SetState(new HomeState(stateMachine), StateMachine.State.HomeState);
    }

    public void ChangeToEditPage()
    {
        if (MaterialPopup.popup != null)
        {
            MaterialPopup.popup.OnClose();
        }

        stateMachine.SetState(new EditState(stateMachine), StateMachine.State.EditState);
    }

    public void Logout()
    {
        if (TextToModel.Instance != null)
        {
            TextToModel.Instance.Dispose();
        }
        if (UICreator.Instance.externalResourceRoot != null) { GameObject.Destroy(UICreator.Instance.externalResourceRoot.parent.gameObject); }
        // Guests and the "ghost" session skip the server logout and leave the local login file
        // untouched.
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            // Index 0 assumes at least one LoginData entry is stored, so an empty list throws
            // here.
            LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
            APISender.Instance.Logout(User.Instance.ID, loginData.session_key);

            ClearLocalSession();
        }

        Instance.ChangeToLoginPage();
    }

    /// <summary>
    /// 當偵聽到未捕獲的例外時會被呼叫
    /// </summary>
    /// <param name="condition"> 例外的訊息</param>
    /// <param name="stackTrace"> 呼叫堆疊</param>
    /// <param name="type"> 例外的類別</param>
    private void LogCallback(string condition, string stackTrace, LogType type)
    {
        if (HyperComment.Instance.debugMode)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                // In debug mode every error or exception opens its own popup. The log is only
                // written and mailed if the user confirms.
                PopupView.ShowErrorPopup(
                    "系統發生未預期之錯誤\n請點選確定協助傳送錯誤訊息並關閉，或取消繼續使用",
                    () =>
                    {
                        LogFile.Instance.WriteLog("-------------------------", false);
                        LogFile.Instance.WriteLog("3.5.4.0", true);
                        LogFile.Instance.WriteLog(condition, true);
                        LogFile.Instance.WriteLog(stackTrace.ToString(), true);
                        LogFile.Instance.WriteLog("-------------------------", false);
                        // The loading overlay stays until SendEmail calls back, which it does
                        // whether or not the send succeeds.
                        Loading.Instance.ShowSimple();
                        LogFile.Instance.SendEmail(() => {
                            Loading.Instance.Remove();
                        });
                    });
            }
        }
        else
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                if (LogFile.Instance.autoSendLog)
                {
                    // Because the flag is cleared first, only the first error after autoSendLog is
                    // enabled is mailed. Later errors are ignored until the flag is set again.
                    LogFile.Instance.autoSendLog = false;
                    LogFile.Instance.WriteLog("-------------------------", false);
                    LogFile.Instance.WriteLog("3.5.4.0", true);
                    LogFile.Instance.WriteLog(condition, true);
                    LogFile.Instance.WriteLog(stackTrace.ToString(), true);
                    LogFile.Instance.WriteLog("-------------------------", false);
                    LogFile.Instance.SendEmail(() => { });
                }
            }
        }
    }

    /// <summary>
    /// 關閉程式
    /// </summary>
    public void QuitApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// 程式強制關閉前被呼叫
    /// </summary>
    /// <returns>回傳TRUE關閉程式，RETURN FALSE取消關閉執行</returns>
    private bool Quit()
    {
        //不在編輯畫面或是沒有確認框時
        if ((this.currentState.GetType() == typeof(LoginState) ||
           this.currentState.GetType() == typeof(InitState)))
        {
            // On the login and init pages, closing proceeds at once with no server logout.
            UniversalDragDrop.DragDrop.DisableDragDrop();
            return true;
        }

        //在編輯狀態
        //  1. 強制關閉用(UNITY_EDITOR or Control + F4 )
        //  2. 視窗按X 會跳出提示訊息
        else if (this.currentState.GetType() == typeof(EditState) && confirmQuit == false)
        {
            // Usage is logged only when the project has been saved. The int cast truncates
            // lastSaveTimer, so 12.9 becomes 12.
            if (((EditMediator)currentState.basicMediator).hasSaved)
            {
                APISender.Instance.AddProjectLog(User.Instance.ID, EngineStatus.currentProjectData.proj_id, EngineStatus.currentProjectData.proj_type, (int)((EditMediator)currentState.basicMediator).lastSaveTimer);
                bool isWebViewProject = false;
                // A project counts as a web-view project if any object in any scene has res_id
                // "WebView". The loops keep scanning after a match.
                foreach (SceneData scene in EngineStatus.currentProjectData.scenes)
                {
                    foreach (ObjectData obj in scene.objs)
                    {
                        if (obj.res_id == "WebView")
                        {
                            isWebViewProject = true;
                        }
                    }
                }

                if (isWebViewProject)
                {
                    APISender.Instance.CreateDataAnalytics(User.Instance.ID, User.Instance.NAME, EngineStatus.currentProjectData.proj_id, EngineStatus.currentProjectData.proj_name, EngineStatus.currentProjectData.proj_type, ProjectFactoryHelper.GetProjectAnalyticsData(EngineStatus.currentProjectData));
                }
            }

            PopupView.ShowWantsToQuitPopup(
                LocalizeTableEditor.QuitConfirm,
                LocalizeTableEditor.TitleWarning,
                () =>
                {
                    LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
                    APISender.Instance.Logout(User.Instance.ID, loginData.session_key);

                    // confirmQuit is set before Application.Quit, so Quit runs again, skips this
                    // branch and falls through to the final logout path.
                    confirmQuit = true;
                    Application.Quit();
                },
                LocalizeTableEditor.ButtonExit,
                () => { },
                LocalizeTableEditor.ButtonCancel);
            return false;
        }

        //不是編輯狀態
        //  1. UNITY_EDITOR or Control + F4 ( 強制關閉用 )
        //  2. 沒有視窗所以誰實做都一樣了
        //  3. 視窗按X 沒有提示訊息
        UniversalDragDrop.DragDrop.DisableDragDrop();
        // Reached from the home page, or from the edit page once confirmQuit is true. It ends the
        // server session, rewrites the login file and quits.
        LoginData logout_loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
        APISender.Instance.Logout(User.Instance.ID, logout_loginData.session_key);
        ClearLocalSession();
        confirmQuit = true;
        Application.Quit();
        return true;
    }

    public void CheckStillLogIn(Action callback)
    {
        // The callback runs at once with no login check.
        callback.Invoke();
    }

    private void ClearLocalSession()
    {
        LoginData loginData = DataStorage.Instance.LoginData.GetAllData()[0] as LoginData;
        JObject root = new JObject();
        root.Add("account", loginData.account);
        root.Add("password", loginData.password);
        root.Add("is_remember_password", loginData.is_remember_password);
        root.Add("server_location", loginData.server_location);
        root.Add("license", loginData.license);
        // vr_mode comes from the current simulateCamera setting, not from the stored LoginData.
        root.Add("vr_mode", HyperComment.Instance.simulateCamera);
        string content = root.ToString();

        // The written JSON has no session_key entry, so the saved session is dropped while the
        // account and settings are kept.
        ValvovexEncryption.EncrypContentAsFile(loginData.filePath, content, () => { });
    }
}
