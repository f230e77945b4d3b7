// Stand-in for Vuplex WebView (Vuplex.WebView): the world-space and canvas prefabs and the
// pointer input detector they carry.
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// A web view shown on a plane in the 3D scene.
    /// </summary>
    public class WebViewPrefab : BaseWebViewPrefab
    {
    }

    /// <summary>
    /// A web view shown inside a UI canvas.
    /// </summary>
    public class CanvasWebViewPrefab : BaseWebViewPrefab
    {
    }

    /// <summary>
    /// Turns pointer events on the prefab into clicks and scrolls on the page; with no page to
    /// send them to, it only holds its enabled switch.
    /// </summary>
    public class DefaultPointerInputDetector : MonoBehaviour
    {
    }
}
