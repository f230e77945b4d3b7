/*
 * Wraps one Vuplex web view in a Unity component, as either a 3D WebViewPrefab or a canvas-based
 * CanvasWebViewPrefab loaded from Resources. SetUp3D or SetUp2D must run first: it records the
 * kind and URL, creates the prefab once under this object, loads the URL once the view is
 * initialized, and sets a resolution. Nearly every other public method dereferences
 * baseWebViewPrefab and throws a NullReferenceException before setup. Resolutions are stored
 * scaled (×21.6 in 3D, ×0.05 in 2D); GetResolution divides the scale back out.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Vuplex.WebView;

public class WebViewObj : MonoBehaviour
{
    /// <summary>
    /// Raised with true from OnEnable and false from OnDisable, even before any prefab exists.
    /// </summary>
    public Action<bool> OnActiveChanged;

    string url;

    enum WebViewType { w2D, w3D }
    WebViewType webViewType;

    BaseWebViewPrefab baseWebViewPrefab;

    /// <summary>
    /// Re-raises the OnResUpdate events of whichever prefab GeneratePrefab created.
    /// </summary>
    public Action<float> OnResUpdate;

    public bool showController;


    #region default functions

    private void OnDisable()
    {
        // Both checks are needed because Unity can call OnEnable/OnDisable before setup creates
        // the prefab or before its WebView is ready.
        if (baseWebViewPrefab != null && baseWebViewPrefab.WebView != null){
            baseWebViewPrefab.WebView.SetRenderingEnabled(false);
        }
        OnActiveChanged?.Invoke(false);
    }

    private void OnEnable()
    {
        if (baseWebViewPrefab != null && baseWebViewPrefab.WebView != null){
            baseWebViewPrefab.WebView.SetRenderingEnabled(true);
        }
        OnActiveChanged?.Invoke(true);

    }

    public void SetUp3D(string _url, float _resolution)
    {
        webViewType = WebViewType.w3D;
        url = _url;
        GeneratePrefab();
        SetURL(url);
        // -1 selects the 3D default of 720; the value goes straight to UpdateRes without the 21.6
        // scaling that SetResolution applies.
        UpdateRes(_resolution == -1 ? 720f : _resolution);

    }

    public void SetUp2D(string _url, float _resolution)
    {
        webViewType = WebViewType.w2D;
        url = _url;
        GeneratePrefab();
        SetURL(url);
        // -1 selects the 2D default of 1, again unscaled.
        UpdateRes(_resolution == -1 ? 1 : _resolution);
    }

    public async Task WaitUntilInitialized()
    {
        if (baseWebViewPrefab == null){
            return;
        }

        await baseWebViewPrefab.WaitUntilInitialized();
    }

    private void GeneratePrefab()
    {
        // A second setup call keeps the existing prefab and only reloads the URL and resolution.
        if (baseWebViewPrefab != null){
            return;
        }

        if (webViewType == WebViewType.w3D){
            //Instantiate 3d prefab
            baseWebViewPrefab = Instantiate(Resources.Load<GameObject>("WebViewPrefab")).GetComponent<WebViewPrefab>();
            baseWebViewPrefab.transform.SetParent(this.transform);
           ((WebViewPrefab)baseWebViewPrefab).OnResUpdate += (res) =>
            {
                OnResUpdate?.Invoke(res);
            };
            
        }
        else if (webViewType == WebViewType.w2D){
            baseWebViewPrefab = Instantiate(Resources.Load<GameObject>("CanvasWebViewPrefab")).GetComponent<CanvasWebViewPrefab>();
            // Passing false keeps the prefab's local layout values, so it is laid out under this
            // object's RectTransform instead of keeping its world position.
            baseWebViewPrefab.transform.SetParent(this.transform, false);
           ((CanvasWebViewPrefab)baseWebViewPrefab).OnResUpdate += (res) =>
           {
               OnResUpdate?.Invoke(res);
           };
            
        }
    }

    private void UpdateRes(float resolution)
    {
        if(webViewType == WebViewType.w3D){
            ((WebViewPrefab)baseWebViewPrefab).Resolution = resolution;
        }
        else if (webViewType == WebViewType.w2D){
            ((CanvasWebViewPrefab)baseWebViewPrefab).Resolution = resolution;
        }
    }


    #endregion

    #region functions

    public bool IsVideoLayerEnabled(){
        return baseWebViewPrefab.VideoLayerIsEnabled;
    }

    public Material GetMat()
    {
        return baseWebViewPrefab.Material;
    }

    public Material GetVideoMat() {
        return baseWebViewPrefab.VideoMaterial;
    }

    public float GetResolution()
    {
        // Reverses SetResolution's scaling: a stored 3D value of 720 gives about 33.3, and a
        // stored 2D value of 1 gives 20.
        return webViewType == WebViewType.w3D ? ((WebViewPrefab)baseWebViewPrefab).Resolution / 21.6f : ((CanvasWebViewPrefab)baseWebViewPrefab).Resolution / 0.05f;
    }
    public string GetURL()
    {
        return url;
    }

    public void UpdateShader(string shader)
    {
        baseWebViewPrefab.Material.shader = Shader.Find(shader);
    }

    public void ResetMat()
    {
        baseWebViewPrefab.Material.shader = Shader.Find("Garmetor/WebShader");
    }

    public void SetResolution(float _res)
    {
        if(webViewType == WebViewType.w3D){
            // Accepts the change only if scaled area times scaled resolution squared stays below
            // 3682400; otherwise the call does nothing. With scale 1×1, _res 50 gives 1080² =
            // 1166400 (accepted), while _res 100 gives 2160² = 4665600 (ignored).
            if ((transform.localScale.x * transform.localScale.y) * (_res * 21.6f) * (_res * 21.6f) < 3682400f){
                _res *= 21.6f;
                UpdateRes(_res);
                // Marks the transform changed so code polling hasChanged notices the new
                // resolution.
                transform.hasChanged = true;
            }
        }else{
            RectTransform rectTransform = this.GetComponent<RectTransform>();
            // Uses the RectTransform's sizeDelta; for example, a 1920×1080 rect with _res 20 gives
            // 0.05 × 20 = 1, area 2073600, which is accepted.
            if ((rectTransform.sizeDelta.x * rectTransform.sizeDelta.y) * (_res * 0.05f) * (_res * 0.05f) < 3682400f){
                _res *= 0.05f;
                UpdateRes(_res);
                transform.hasChanged = true;
            }
        }
    }

    /// <summary>
    /// async void returns to the caller before the page loads; waiting for initialization ensures
    /// WebView is not null when HomePage is set.
    /// </summary>
    public async void SetURL(string _url)
    {
        await baseWebViewPrefab.WaitUntilInitialized();

        this.url = _url;
        baseWebViewPrefab.WebView.HomePage = this.url;
        baseWebViewPrefab.WebView.LoadUrl(url);
    }

    public void Refresh()
    {
        // Reloads the view's current Url, which may have moved away from the stored home url.
        baseWebViewPrefab.WebView.LoadUrl(baseWebViewPrefab.WebView.Url);
    }

    public void ResetToHome()
    {
        baseWebViewPrefab.WebView.HomePage = this.url;
        baseWebViewPrefab.WebView.LoadUrl(url);
    }

    public void SetControllerActive(bool active)
    {
        baseWebViewPrefab.SetControllerActive(active);
    }

    public void UpdateControllerActive()
    {
        baseWebViewPrefab.UpdateControllerActive();
    }

    public bool GetControllerActive()
    {
        return baseWebViewPrefab.showController;
    }

    public JObject ToJSON()
    {
        JObject json = new JObject();
        json.Add("url", url);
        // Writes the stored, scaled resolution, not the value GetResolution returns.
        json.Add("resolution", webViewType == WebViewType.w3D ? ((WebViewPrefab)baseWebViewPrefab).Resolution : ((CanvasWebViewPrefab)baseWebViewPrefab).Resolution);
        return json;
    }
    #endregion

}
