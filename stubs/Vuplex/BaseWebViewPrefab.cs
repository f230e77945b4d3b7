// Stand-in for Vuplex WebView (Vuplex.WebView): the prefab component that owns a web view. It
// initializes on its first frame (Start), holds its resolution, material and controller switch,
// and draws nothing.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public abstract class BaseWebViewPrefab : MonoBehaviour
    {
        readonly TaskCompletionSource<bool> initialized = new TaskCompletionSource<bool>();
        float resolution;
        Material material;

        /// <summary>
        /// Whether the play/back/forward controller bar is shown; UpdateControllerActive applies it.
        /// </summary>
        public bool showController;

        /// <summary>
        /// Raised with the new value each time Resolution changes.
        /// </summary>
        public event Action<float> OnResUpdate;

        /// <summary>
        /// Null until the prefab has initialized.
        /// </summary>
        public IWebView WebView { get; private set; }

        /// <summary>
        /// No separate video layer is made, so there is no video material either.
        /// </summary>
        public bool VideoLayerIsEnabled
        {
            get { return false; }
        }

        public Material VideoMaterial
        {
            get { return null; }
        }

        public Material Material
        {
            get
            {
                if (material == null)
                {
                    material = new Material(Shader.Find("Garmetor/WebShader"));
                }
                return material;
            }
        }

        /// <summary>
        /// Pixels per unit (3D prefab) or page scale (canvas prefab); only held.
        /// </summary>
        public float Resolution
        {
            get { return resolution; }
            set
            {
                resolution = value;
                OnResUpdate?.Invoke(value);
            }
        }

        public Task WaitUntilInitialized()
        {
            return initialized.Task;
        }

        public void SetControllerActive(bool active)
        {
            showController = active;
        }

        /// <summary>
        /// Shows or hides the controller bar as showController says; there is no bar to draw.
        /// </summary>
        public void UpdateControllerActive()
        {
        }

        protected virtual void Awake()
        {
            // The prefab carries its pointer input detector on the same object.
            if (GetComponentInChildren<DefaultPointerInputDetector>() == null)
            {
                gameObject.AddComponent<DefaultPointerInputDetector>();
            }
        }

        protected virtual void Start()
        {
            if (WebView == null)
            {
                WebView = new HistoryWebView();
                initialized.TrySetResult(true);
            }
        }
    }
}
