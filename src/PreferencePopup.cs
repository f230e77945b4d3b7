/*
 * Drives the preferences popup view. Setup creates a PreferenceMediator, subscribes the popup's
 * setters to its events so the mediator can push values into the dropdowns and toggles, and lets
 * it fill the private Action fields by ref. Only after that are the UI listeners attached, and
 * each one forwards the user's change to those Actions. Hotkeys stay disabled from Setup until
 * OnDestroy, which runs when the mediator raises OnClosePopup, and which also removes every
 * listener.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PreferencePopup : BasicUI
{
    [SerializeField]
    public Button closeBtn;
    [SerializeField]
    public Button cancelBtn;
    [SerializeField]
    public Button okBtn;
    [SerializeField]
    public Toggle generalToggle;
    [SerializeField]
    public GameObject generalContentRoot;
    [SerializeField]
    public DropDownExtension languageDropDown;
    [SerializeField]
    public DropDownExtension themeDropDown;
    [SerializeField]
    public Toggle userToggle;
    [SerializeField]
    public GameObject userContentRoot;
    [SerializeField]
    public DropDownExtension generatePositionDropDown;
    [SerializeField]
    public DropDownExtension axisDropDown;
    [SerializeField]
    public DropDownExtension vrModeDropDown;
    [SerializeField]
    public Toggle sendLogToggle;
    [SerializeField]
    public Toggle graphicToggle;
    [SerializeField]
    public GameObject graphicContentRoot;
    [SerializeField]
    public DropDownExtension quallityDropDown;
    [SerializeField]
    public DropDownExtension resolutionDropDown;
    [SerializeField]
    public DropDownExtension screenModeDropDown;

    [SerializeField]
    public Toggle hotkeyToggle;
    [SerializeField]
    public GameObject hotkeyContentRoot;

    /// <summary>
    /// These Actions are null until mediator.Setup assigns them through ref parameters.
    /// </summary>
    private Action OnGeneralToggleClick;
    private Action OnUserToggleClick;
    private Action OnGraphicToggleClick;
    private Action OnHotkeyToggleClick;
    private Action<int> OnLanguageChange;
    private Action<int> OnThemeChange;
    private Action<int> OnGeneratePositionChange;
    private Action<int> OnAxisChange;
    private Action<int> OnVrModeChange;
    private Action<int> OnQuallityChange;
    private Action<int> OnResolutionChange;
    private Action<int[,]> GetResolutionList;
    private Action<int> OnScreenModeChange;
    private Action<bool> OnSendLogChange;
    private Action OnOKClick;
    private Action OnCancelClick;
    private Action OnCloseClick;

    PreferenceMediator mediator;

    /// <summary>
    /// Must be called once after the popup is created. A second call would create another mediator
    /// and add a second set of listeners.
    /// </summary>
    public void Setup()
    {
        InitMediator();
        AssignAction();
        // Hotkeys stay off while the popup is open; OnDestroy turns them back on.
        HotKey.HotKeyReader.Instance.allowHotKey = false;
    }

    private void InitMediator()
    {
        mediator = new PreferenceMediator();
        // Events are subscribed before mediator.Setup runs, so any event it raises during Setup
        // reaches the controls. Because AssignAction runs later, those initial assignments do not
        // yet fire the forwarding handlers.
        mediator.OnLanguageChange += SetLanguage;
        mediator.OnThemeChange += SetTheme;
        mediator.OnGeneratePositionChange += SetGeneratePosition;
        mediator.OnAxisChange += SetAxis;
        mediator.OnVrModeChange += SetVrMode;
        mediator.OnSendLogChange += SetSendLog;
        mediator.OnQuallityChange += SetQuallity;
        mediator.OnScreenModeChange += SetScreenMode;
        mediator.OnResolutionChange += SetResolution;
        mediator.GetResolutionList += SetResolutionList;
        mediator.OnClosePopup += ClosePopup;
        // Passing by ref lets the mediator store its own handlers directly in these fields.
        mediator.Setup(ref OnGeneralToggleClick, ref OnUserToggleClick, ref OnGraphicToggleClick, ref OnHotkeyToggleClick,
            ref OnLanguageChange, ref OnThemeChange, ref OnGeneratePositionChange, ref OnAxisChange, ref OnVrModeChange, ref OnSendLogChange, ref OnQuallityChange, ref OnResolutionChange, ref GetResolutionList, ref OnScreenModeChange, ref OnOKClick, ref OnCancelClick, ref OnCloseClick);
    }

    /// <summary>
    /// Once these listeners are attached, any value change on a control, including one made by the
    /// Set methods below, is forwarded to the mediator.
    /// </summary>
    private void AssignAction()
    {
        closeBtn.onClick.AddListener(OnClose);
        cancelBtn.onClick.AddListener(OnCancel);
        okBtn.onClick.AddListener(OnOk);
        generalToggle.onValueChanged.AddListener(OnGeneralToggle);
        userToggle.onValueChanged.AddListener(OnUserToggle);
        graphicToggle.onValueChanged.AddListener(OnGraphicToggle);
        hotkeyToggle.onValueChanged.AddListener(OnHotkeyToggle);
        languageDropDown.onValueChanged.AddListener(OnLanguage);
        themeDropDown.onValueChanged.AddListener(OnTheme);
        generatePositionDropDown.onValueChanged.AddListener(OnGeneratePosition);
        axisDropDown.onValueChanged.AddListener(OnAxis);
        vrModeDropDown.onValueChanged.AddListener(OnVrMode);
        sendLogToggle.onValueChanged.AddListener(OnSendLog);
        quallityDropDown.onValueChanged.AddListener(OnQuallity);
        resolutionDropDown.onValueChanged.AddListener(OnResolution);
        screenModeDropDown.onValueChanged.AddListener(OnScreenMode);
    }

    /// <summary>
    /// Shows or hides the tab's content with the toggle state and notifies on both on and off, so
    /// switching tabs in a toggle group produces two notifications.
    /// </summary>
    void OnGeneralToggle(bool value)
    {
        generalContentRoot.SetActive(value);
        OnGeneralToggleClick?.Invoke();
    }

    void OnUserToggle(bool value)
    {
        userContentRoot.SetActive(value);
        OnUserToggleClick?.Invoke();
    }

    void OnGraphicToggle(bool value)
    {
        graphicContentRoot.SetActive(value);
        OnGraphicToggleClick?.Invoke();
    }

    void OnHotkeyToggle(bool value)
    {
        hotkeyContentRoot.SetActive(value);
        OnHotkeyToggleClick?.Invoke();
    }

    void OnLanguage(int value)
    {
        // The language change is delayed by WaitAFrame. If the popup is destroyed or deactivated
        // first, Unity stops the coroutine and the change is dropped.
        StartCoroutine(WaitAFrame(() =>
        {
            OnLanguageChange?.Invoke(value);
        }));
    }

    void OnTheme(int value)
    {
        OnThemeChange?.Invoke(value);
    }

    void OnGeneratePosition(int value)
    {
        OnGeneratePositionChange?.Invoke(value);
    }

    void OnAxis(int value)
    {
        OnAxisChange?.Invoke(value);
    }

    void OnVrMode(int value)
    {
        OnVrModeChange?.Invoke(value);
    }

    void OnSendLog(bool value)
    {
        OnSendLogChange?.Invoke(value);
    }

    void OnQuallity(int value)
    {
        OnQuallityChange?.Invoke(value);
    }

    void OnResolution(int value)
    {
        OnResolutionChange?.Invoke(value);
    }

    void OnScreenMode(int value)
    {
        OnScreenModeChange?.Invoke(value);
    }

    /// <summary>
    /// Called by mediator events to show stored values; after AssignAction, the assignment can echo
    /// back through onValueChanged.
    /// </summary>
    void SetLanguage(int value)
    {
        languageDropDown.value = value;
    }

    void SetTheme(int value)
    {
        themeDropDown.value = value;
    }

    void SetGeneratePosition(int value)
    {
        generatePositionDropDown.value = value;
    }

    void SetAxis(int value)
    {
        axisDropDown.value = value;
    }

    void SetVrMode(int value)
    {
        vrModeDropDown.value = value;
    }

    void SetSendLog(bool value)
    {
        sendLogToggle.isOn = value;
    }

    void SetQuallity(int value)
    {
        quallityDropDown.value = value;
    }

    /// <summary>
    /// Assigns only when the value differs, so an equal value raises no onValueChanged echo.
    /// </summary>
    void SetResolution(int value)
    {
        if (resolutionDropDown.value != value)
            resolutionDropDown.value = value;
    }

    /// <summary>
    /// Rebuilds the options so that dropdown index i matches table row i, with "Free" at index 0.
    /// </summary>
    void SetResolutionList(int[,] value)
    {
        resolutionDropDown.options.Clear();
        Dropdown.OptionData data = new Dropdown.OptionData() { text = "Free" };
        resolutionDropDown.options.Add(data);

        // For an [n,2] table, Length/2 is the row count. For example, 4 rows give Length 8 and add
        // rows 1 to 3 as "W X H".
        for (int i = 1; i < value.Length / 2; i++)
        {
            Dropdown.OptionData dat = new Dropdown.OptionData { text = value[i, 0].ToString() + " X " + value[i, 1].ToString() };
            resolutionDropDown.options.Add(dat);
        }
    }

    void SetScreenMode(int value)
    {
        screenModeDropDown.value = value;
    }

    /// <summary>
    /// Invoked without a null check, so Setup must have run before the button can be used.
    /// </summary>
    void OnCancel()
    {
        OnCancelClick.Invoke();
    }

    void OnClose()
    {
        OnCloseClick.Invoke();
    }

    void OnOk()
    {
        OnOKClick.Invoke();
    }

    /// <summary>
    /// Destroying the object triggers OnDestroy, which removes the listeners and restores hotkeys.
    /// </summary>
    void ClosePopup()
    {
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        closeBtn.onClick.RemoveListener(OnClose);
        cancelBtn.onClick.RemoveListener(OnCancel);
        okBtn.onClick.RemoveListener(OnOk);
        generalToggle.onValueChanged.RemoveListener(OnGeneralToggle);
        userToggle.onValueChanged.RemoveListener(OnUserToggle);
        graphicToggle.onValueChanged.RemoveListener(OnGraphicToggle);
        hotkeyToggle.onValueChanged.RemoveListener(OnHotkeyToggle);
        languageDropDown.onValueChanged.RemoveListener(OnLanguage);
        themeDropDown.onValueChanged.RemoveListener(OnTheme);
        generatePositionDropDown.onValueChanged.RemoveListener(OnGeneratePosition);
        axisDropDown.onValueChanged.RemoveListener(OnAxis);
        vrModeDropDown.onValueChanged.RemoveListener(OnVrMode);
        sendLogToggle.onValueChanged.RemoveListener(OnSendLog);
        quallityDropDown.onValueChanged.RemoveListener(OnQuallity);
        resolutionDropDown.onValueChanged.RemoveListener(OnResolution);
        screenModeDropDown.onValueChanged.RemoveListener(OnScreenMode);
        HotKey.HotKeyReader.Instance.allowHotKey = true;
    }

    /// <summary>
    /// Waits 0.2 seconds of scaled time, which can be more than one frame, before running the
    /// callback.
    /// </summary>
    private IEnumerator WaitAFrame(Action callback)
    {
        yield return new WaitForSeconds(0.2f);
        callback();
    }
}
