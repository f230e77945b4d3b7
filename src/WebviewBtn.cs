/*
 * Runs one browser navigation action on a Vuplex web view, either from a UI Button click wired in
 * Start or from OnMouseDown when the object's collider is clicked. Back and Forward first await
 * whether the view can move in that direction, then navigate. Refresh reloads the current Url and
 * Home loads HomePage.
 */
using UnityEngine;
using Vuplex;
using Vuplex.WebView;
using UnityEngine.UI;

public class WebviewBtn : MonoBehaviour
{
    public enum ActionType { Back, Forward, Refresh, Home };

    public Button button;
    public BaseWebViewPrefab baseWebViewPrefab;
    public ActionType actionType;

    void Start()
    {
        if (button != null)
        {
            // An async lambda, so the click handler returns at once and navigation happens after
            // the awaited check completes.
            button.onClick.AddListener(async () =>
            {
                if (actionType == ActionType.Back && await baseWebViewPrefab.WebView.CanGoBack())
                {
                    baseWebViewPrefab.WebView.GoBack();
                }
                if (actionType == ActionType.Forward && await baseWebViewPrefab.WebView.CanGoForward())
                {
                    baseWebViewPrefab.WebView.GoForward();
                }
                if (actionType == ActionType.Refresh)
                {
                    baseWebViewPrefab.WebView.LoadUrl(baseWebViewPrefab.WebView.Url);
                }
                if (actionType == ActionType.Home)
                {
                    baseWebViewPrefab.WebView.LoadUrl(baseWebViewPrefab.WebView.HomePage);
                }
            });
        }
    }

    /// <summary>
    /// The same actions as the button listener; since actionType holds one value, only the matching
    /// branch runs.
    /// </summary>
    async void OnMouseDown()
    {
        if (actionType == ActionType.Back && await baseWebViewPrefab.WebView.CanGoBack())
        {
            baseWebViewPrefab.WebView.GoBack();
        }
        if (actionType == ActionType.Forward && await baseWebViewPrefab.WebView.CanGoForward())
        {
            baseWebViewPrefab.WebView.GoForward();
        }
        if (actionType == ActionType.Refresh)
        {
            baseWebViewPrefab.WebView.LoadUrl(baseWebViewPrefab.WebView.Url);
        }
        if (actionType == ActionType.Home)
        {
            baseWebViewPrefab.WebView.LoadUrl(baseWebViewPrefab.WebView.HomePage);
        }
    }
}
