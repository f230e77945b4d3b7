/*
 * Connects a preferences view with PreferenceModel. Setup subscribes this class's handlers to the
 * view's events, which are passed by ref so the caller's own delegate variables change, and pushes
 * the stored values back to the view through the public On* callbacks. PreferenceData is read once
 * from model.GetFile and held in memory. Each change handler updates it, applies the value through
 * the model and saves it, showing the save-failure alarm when SaveFile does not return "success".
 * The outbound callbacks should be assigned before Setup, because Setup calls UpdateResolutionUI
 * and UpdateView right away.
 */
using System;
using Garmetor.Data;

public class PreferenceMediator
{
    public Action<int> OnLanguageChange;
    public Action<int> OnThemeChange;
    public Action<int> OnGeneratePositionChange;
    public Action<int> OnAxisChange;
    public Action<int> OnVrModeChange;
    public Action<bool> OnSendLogChange;
    public Action<int> OnQuallityChange;
    public Action<int> OnResolutionChange;
    /// <summary>
    /// Receives the model's resolution table. Setup adds the view's getResolutionList delegate to
    /// it, but only after its own UpdateResolutionUI call.
    /// </summary>
    public Action<int[,]> GetResolutionList;
    public Action<int> OnScreenModeChange;
    /// <summary>
    /// Must be assigned before OK, close or cancel fire, because ClosePopup invokes it without a
    /// null check.
    /// </summary>
    public Action OnClosePopup;

    private PreferenceModel model;
    private PreferenceData data;

    /// <summary>
    /// Order matters: the data is loaded before the view is filled, and the view is filled before
    /// the handlers are attached, so filling the view here cannot trigger them. The resolution-list
    /// subscription runs the other way from the rest, adding the caller's delegate to this class's
    /// GetResolutionList.
    /// </summary>
    public void Setup(ref Action onGeneralToggleClick,
        ref Action onUserToggleClick,
        ref Action onGraphicToggleClick,
        ref Action onHotkeyToggleClick,
        ref Action<int> onLanguageChange,
        ref Action<int> onThemeChange,
        ref Action<int> onGeneratePositionChange,
        ref Action<int> onAxisChange,
        ref Action<int> onVrModeChange,
        ref Action<bool> onSendLogChange,
        ref Action<int> onQuallityChange,
        ref Action<int> onResolutionChange,
        ref Action<int[,]> getResolutionList,
        ref Action<int> onScreenModeChange,
        ref Action onOKClick,
        ref Action onCloseClick,
        ref Action onCancelClick)
    {
        InitModel();

        UpdateResolutionUI();
        UpdateView();

        onGeneralToggleClick += UpdateView;
        onUserToggleClick += UpdateView;
        onGraphicToggleClick += UpdateView;
        onHotkeyToggleClick += UpdateView;
        onLanguageChange += LanguageChange;
        onThemeChange += ThemeChange;
        onGeneratePositionChange += GeneratePositionChange;
        onAxisChange += AxisChange;
        onVrModeChange += VrModeChange;
        onSendLogChange += SendLogChange;
        onQuallityChange += QuallityChange;
        // These lambdas read data at call time, so a resolution change is applied with the current
        // screen mode, and a screen mode change with the current resolution.
        onResolutionChange += (value) => ResolutionChange(value, data.screen_mode_type);
        GetResolutionList += getResolutionList;
        onScreenModeChange += (value) => ScreenModeChange(value, data.resolution_type);
        onOKClick += OkBtnClick;
        onCloseClick += ClosePopup;
        onCancelClick += ClosePopup;
    }

    private void InitModel()
    {
        model = new PreferenceModel();
        data = model.GetFile();
    }

    /// <summary>
    /// Pushes every stored value to the view, and runs again on each section toggle click. If the
    /// view echoes a value back, the handlers' same-value checks stop it from being saved again.
    /// </summary>
    private void UpdateView()
    {
        OnLanguageChange?.Invoke(data.language_type);
        OnThemeChange?.Invoke(data.theme_type);
        OnAxisChange?.Invoke(data.axis_type);
        OnVrModeChange?.Invoke(data.vr_mode_type);
        OnQuallityChange?.Invoke(data.quallity_type);
        // send_log is stored inverted: 0 means on, so a stored 0 reaches the view as true.
        OnSendLogChange?.Invoke(data.send_log == 0);
        OnScreenModeChange?.Invoke(data.screen_mode_type);
        OnResolutionChange?.Invoke(data.resolution_type);
        OnGeneratePositionChange?.Invoke(data.generate_position_type);
    }

    public void UpdateResolutionUI()
    {
        GetResolutionList?.Invoke(model.GetResolutionList());
    }

    /// <summary>
    /// Shows the loading indicator and lets the model switch language; the callback then downloads
    /// online resources. The finally block removes the indicator even when the download throws, and
    /// only a download that did not throw goes on to refresh an open ExternalResourcePopup. The
    /// file is saved as soon as SetLanguage returns, without waiting for that callback.
    /// </summary>
    private void LanguageChange(int value)
    {
        if (data.language_type == value) { return; }
        data.language_type = value;
        Loading.Instance.ShowSimple();
        model.SetLanguage(value, async () =>
        {
            try
            {
                await model.GetOnlineResource();
            }
            finally
            {
                Loading.Instance.Remove();
            }
            var uiRoot = UICreator.Instance.uiRoot.Find("Popup/ExternalResourcePopup");
            if (uiRoot != null)
            {
                uiRoot.gameObject.GetComponent<ExternalResourcePopup>().UpdateValue();
            }
        });
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void ThemeChange(int value)
    {
        if (data.theme_type == value) { return; }
        data.theme_type = value;
        model.SetTheme(value);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void GeneratePositionChange(int value)
    {
        if (data.generate_position_type == value) { return; }
        data.generate_position_type = value;
        model.SetGeneratePosition(value);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void AxisChange(int value)
    {
        if (data.axis_type == value) { return; }
        data.axis_type = value;
        model.SetAxis(value);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    /// <summary>
    /// In EditState a change is refused, and the stored value is sent back through OnVrModeChange
    /// so the view returns to it. Outside EditState it behaves like the other handlers.
    /// </summary>
    private void VrModeChange(int value)
    {
        if (MainMono.Instance.currentState.GetType() != typeof(EditState))
        {
            if (data.vr_mode_type == value) { return; }
            data.vr_mode_type = value;
            model.SetVrMode(value);
            if (model.SaveFile(data) != "success")
            {
                PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
            }
        }
        else if (data.vr_mode_type != value)
        {
            OnVrModeChange?.Invoke(data.vr_mode_type);
        }
    }

    /// <summary>
    /// Unlike the other handlers it has no same-value check, so every call applies and saves. A
    /// value of true is stored as 0 and false as 1.
    /// </summary>
    private void SendLogChange(bool value)
    {
        data.send_log = value ? 0 : 1;
        model.SetSendLog(value);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void QuallityChange(int value)
    {
        if (data.quallity_type == value) { return; }
        data.quallity_type = value;
        model.SetQuallity(value);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void ResolutionChange(int value, int screenMode)
    {
        if (data.resolution_type == value) { return; }
        data.resolution_type = value;
        model.SetResolution(value, screenMode);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void ScreenModeChange(int value, int resolutionType)
    {
        if (data.screen_mode_type == value) { return; }
        data.screen_mode_type = value;
        model.SetScreenMode(value, resolutionType);
        if (model.SaveFile(data) != "success")
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    /// <summary>
    /// Saves once more. The popup closes only on success; otherwise it stays open and the alarm is
    /// shown.
    /// </summary>
    private void OkBtnClick()
    {
        if (model.SaveFile(data) == "success")
        {
            ClosePopup();
        }
        else
        {
            PopupView.ShowSimpleAlarmPopup("偏好設定儲存失敗");
        }
    }

    private void ClosePopup()
    {
        OnClosePopup();
    }
}
