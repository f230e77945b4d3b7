/*
 * Edits one URL-opening click action in the inspector. SetUp takes the wrapped click event,
 * extracts its EventURL, fills the two URL fields and the background toggle from it, and wires
 * listeners that write accepted edits back to that same object. The compact field and the detail
 * field mirror each other while typing. Ending an edit in either field runs the same host check
 * before the value is committed. Two buttons show or hide the detail panel, which is clamped on
 * screen a frame later, and the fold state is kept on the InspectorWindow.
 */
using Behaviour;
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityToolbox;

public class OpenWeb : CanFoldEditor
{
    public Action<GameObject> OnDelete;
    public Button detailBtn;
    public Button deleteButton;
    public Button deleteCloseButton;
    public InputFieldPlus urlInputField;
    public InputFieldPlus urlDetailInputField;
    public TogglePlus RunInGroundToggle;

    public GameObject detailRoot;
    /// <summary>
    /// Stays null unless SetUp receives a TriggerClick.ClickEvent whose ev is an EventURL; every
    /// handler below dereferences it.
    /// </summary>
    EventURL eventURL = null;

    public object wrapEvent;
    /// <summary>
    /// Anchored position of the detail panel as first laid out, restored whenever the panel needs
    /// no clamping.
    /// </summary>
    Vector2 initPos;

    InspectorWindow inspectorWindow;
    protected override void Start()
    {
        base.Start();
        // inspectorWindow is null when Unity calls Start before SetUp, so the stored fold state is
        // applied here only if SetUp has already run.
        if (inspectorWindow != null)
            foldToggle.isOn = inspectorWindow.openWeb;
    }

    public void SetUp(InspectorWindow _inspectorWindow, object _wrapEvent)
    {
        inspectorWindow = _inspectorWindow;
        foldToggle.isOn = inspectorWindow.openWeb;

        wrapEvent = _wrapEvent;
        if (wrapEvent is TriggerClick.ClickEvent)
            eventURL = (wrapEvent as TriggerClick.ClickEvent).ev as EventURL;

        // A coroutine cannot be started on an inactive object, so the position is read at once in
        // that case. When the object is active, the read waits one frame so layout has settled.
        if (gameObject.activeInHierarchy)
            StartCoroutine(YieldForUIRefresh(() => initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition));
        else
            initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;

        UpdateUIValuesByObj();
        AddListener();
    }

    protected override void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        // Stores the fold state on the window, where Start and SetUp read it back; this needs
        // SetUp to have set inspectorWindow.
        inspectorWindow.openWeb = b;
    }

    void AddListener()
    {
        detailBtn.onClick.AddListener(DetailBtnClick);
        deleteCloseButton.onClick.AddListener(DetailBtnClick);
        deleteButton.onClick.AddListener(DeleteBtnClick);

        urlInputField.onEndEdit.AddListener((string value) =>
        {
            string s = Regex.Replace(value, @":\d+", "");
            string domain = s.Replace("http://", "").Replace("https://", "").Split('/')[0];
            if (Uri.CheckHostName(domain) == UriHostNameType.Unknown && !string.IsNullOrEmpty(s)
                || s.Contains("deeplink?url"))
            {
                // A rejected entry puts the last accepted url back into both fields and their
                // garmetorText.
                urlInputField.text = eventURL.url;
                urlDetailInputField.text = eventURL.url;
                urlDetailInputField.garmetorText.text = eventURL.url;
                PopupView.ShowSimpleAlarmPopup("Msg/InvalidUrl");
            }
            else
            {
                urlInputField.text = value;
                urlDetailInputField.text = value;
                urlDetailInputField.garmetorText.text = value;
                eventURL.url = value;
            }
        });
        // Typing in the compact field mirrors into the detail field; nothing reaches eventURL
        // until the edit ends.
        urlInputField.onValueChanged.AddListener((string value) =>
        {
            urlDetailInputField.text = value;
        });

        urlDetailInputField.onEndEdit.AddListener((string value) =>
        {
            string s = Regex.Replace(value, @":\d+", "");
            string domain = s.Replace("http://", "").Replace("https://", "").Split('/')[0];

            // Same rule as the compact field's handler, so both entry points accept and reject
            // identical input.
            if (Uri.CheckHostName(domain) == UriHostNameType.Unknown && !string.IsNullOrEmpty(s)
                || s.Contains("deeplink?url"))
            {
                urlInputField.text = eventURL.url;
                urlDetailInputField.text = eventURL.url;
                urlDetailInputField.garmetorText.text = eventURL.url;
                PopupView.ShowSimpleAlarmPopup("Msg/InvalidUrl");
            }
            else
            {
                urlInputField.text = value;
                urlDetailInputField.text = value;
                urlDetailInputField.garmetorText.text = value;
                eventURL.url = value;
            }
        });
        urlDetailInputField.onValueChanged.AddListener((string value) =>
        {
            urlInputField.text = value;
        });
        RunInGroundToggle.onValueChanged.AddListener(RuninBackgroundChange);
    }

    void UpdateUIValuesByObj()
    {
        urlInputField.text = eventURL.url;
        urlDetailInputField.text = eventURL.url;
        urlDetailInputField.garmetorText.text = eventURL.url;
        RunInGroundToggle.isOn = eventURL.background;
    }

    private void RuninBackgroundChange(bool value)
    {
        eventURL.background = value;
    }

    void DeleteBtnClick()
    {
        // The event leaves the shared click trigger before the owner is told and the object is
        // destroyed.
        TriggerBroker.Instance.clickTrigger.RemoveEvent(eventURL);

        OnDelete?.Invoke(gameObject);
        Destroy(gameObject);
    }

    void DetailBtnClick()
    {
        detailRoot.SetActive(!detailRoot.activeSelf);
        StartCoroutine(YieldForUIRefresh(() =>
        {
            RectTransform rtr = detailRoot.GetComponent<RectTransform>();
            // One frame after toggling, a panel whose world y is below its own height is lifted,
            // e.g. y 120 with height 300 moves to y 300; otherwise it returns to initPos.
            if (rtr.position.y < rtr.sizeDelta.y)
            {
                rtr.position = new Vector2(rtr.position.x, rtr.sizeDelta.y);
            }
            else
            {
                rtr.anchoredPosition = initPos;
            }
        }));
    }
    /// <summary>
    /// Defers the callback by one frame so it runs against the layout produced by the preceding
    /// change.
    /// </summary>
    IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;
        callback.Invoke();
    }
}
