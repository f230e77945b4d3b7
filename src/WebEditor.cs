/*
 * Edits a WebViewObj found under the first selected object: a slider sets its resolution and a
 * button applies the URL typed into the field. The editor subscribes to the view's OnResUpdate so
 * resolution changes made elsewhere reach the slider, and unsubscribes in OnDestroy.
 */
using UnityEngine.UI;
using System;
using UnityEngine;

public class WebEditor : CanFoldEditor
{
    public GameObject target;
    public WebViewObj webViewObj;
    public InputFieldPlus urlInputField;
    public Slider resolutionSlider;
    public Button urlBtn;

    protected override void Start()
    {
        base.Start();
        GetTargetObj();

        // UI setup and listeners are skipped entirely when no selection or web view is found.
        if (target != null && webViewObj != null)
        {
            InitUI();
            AssignAction();
        }
    }

    private void GetTargetObj()
    {
        target = Engine.EngineSelection.Objects[0];

        if (target)
        {
            webViewObj = target.GetComponentInChildren<WebViewObj>();
            if (webViewObj != null)
                webViewObj.OnResUpdate += UpdateRes;
        }
    }

    private void InitUI()
    {
        resolutionSlider.value = webViewObj.GetResolution();
        urlInputField.text = webViewObj.GetURL();
    }

    private void AssignAction()
    {
        resolutionSlider.onValueChanged.AddListener(value =>
        {
            webViewObj.SetResolution(value);
            // The slider is reset to the resolution the web view reports after the change, not
            // left at the dragged value.
            resolutionSlider.value = webViewObj.GetResolution();
        });

        urlBtn.onClick.AddListener(() =>
        {
            // 檢查網址是否有效
            if ((Uri.CheckHostName(urlInputField.text.Replace("http://", "").Replace("https://", "").Split('/')[0])
                     == UriHostNameType.Unknown && !string.IsNullOrEmpty(urlInputField.text)) ||
                !urlInputField.text.Contains("."))
            {
                urlInputField.text = webViewObj.GetURL();
                return;
            }
            
            // Text containing any of these fragments is also refused and reverted; otherwise the
            // full text, scheme included, is passed to SetURL.
            if(urlInputField.text.Contains("testwebxr.vendor.example") ||
               urlInputField.text.Contains("url=studioapp://viewer") ||
               urlInputField.text.Contains("deeplink?url") ||
               urlInputField.text.Contains("webxr.vendor.example") ||
               urlInputField.text.Contains("webxr.studio.example")||
               urlInputField.text.Contains("studio.example"))
            {
                urlInputField.text = webViewObj.GetURL();
                return; 
            }
            
            webViewObj.SetURL(urlInputField.text);
        });
    }

    /// <summary>
    /// The reported value is ignored, and the slider reads the resolution back from the web view.
    /// </summary>
    private void UpdateRes(float res)
    {
        resolutionSlider.value = webViewObj.GetResolution();
    }

    void OnDestroy()
    {
        base.OnDestroy();
        if (webViewObj != null)
            webViewObj.OnResUpdate -= UpdateRes;
    }
}
