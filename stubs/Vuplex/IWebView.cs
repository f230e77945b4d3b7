// Stand-in for Vuplex WebView (Vuplex.WebView): the web view a prefab holds. No browser runs:
// it keeps the URL it is told to load, its history and its rendering switch, and draws nothing.
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        /// <summary>
        /// The URL of the current page; null before anything was loaded.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// The address the Home action goes back to.
        /// </summary>
        string HomePage { get; set; }

        void LoadUrl(string url);

        Task<bool> CanGoBack();

        Task<bool> CanGoForward();

        void GoBack();

        void GoForward();

        void SetRenderingEnabled(bool enabled);
    }
}
