// Stand-in for Vuplex WebView (Vuplex.WebView): the web view behind the prefabs, a history of the
// URLs it was told to load; nothing is fetched or drawn.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    internal class HistoryWebView : IWebView
    {
        readonly List<string> history = new List<string>();
        int current = -1;

        public string Url
        {
            get { return current < 0 ? null : history[current]; }
        }

        public string HomePage { get; set; }

        public bool RenderingEnabled { get; private set; } = true;

        /// <summary>
        /// The page becomes the newest entry of the history; pages ahead of the current one are
        /// dropped, as a browser does.
        /// </summary>
        public void LoadUrl(string url)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            current = history.Count - 1;
        }

        public Task<bool> CanGoBack()
        {
            return Task.FromResult(current > 0);
        }

        public Task<bool> CanGoForward()
        {
            return Task.FromResult(current < history.Count - 1);
        }

        public void GoBack()
        {
            if (current > 0)
            {
                current--;
            }
        }

        public void GoForward()
        {
            if (current < history.Count - 1)
            {
                current++;
            }
        }

        public void SetRenderingEnabled(bool enabled)
        {
            RenderingEnabled = enabled;
        }
    }
}
