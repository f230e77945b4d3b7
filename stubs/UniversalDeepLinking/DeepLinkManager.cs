// Stand-in for Universal Deep Linking (ImaginationOverflow.UniversalDeepLinking): LinkActivation and
// DeepLinkManager.Instance.LinkActivated. The OS hand-over of a link is the host's: a driver or test
// calls DeepLinkManager.Instance.ActivateLink(url).
using System;
using System.Collections.Generic;

namespace ImaginationOverflow.UniversalDeepLinking
{
    /// <summary>An activated link: the whole URI and its query, values as they stand in the link (not unescaped).</summary>
    public class LinkActivation
    {
        public LinkActivation(string uri, string rawQueryString, Dictionary<string, string> queryString)
        {
            Uri = uri;
            RawQueryString = rawQueryString;
            QueryString = queryString;
        }

        public string Uri { get; private set; }

        public string RawQueryString { get; private set; }

        public Dictionary<string, string> QueryString { get; private set; }
    }

    public delegate void LinkActivationHandler(LinkActivation s);

    public class DeepLinkManager
    {
        public static DeepLinkManager Instance { get; } = new DeepLinkManager();

        readonly object gate = new object();
        LinkActivationHandler linkActivated;
        LinkActivation pending;

        DeepLinkManager()
        {
        }

        /// <summary>
        /// Handlers of activated links. A link activated while nobody listened (the one the
        /// program was started with) goes to the first handler added.
        /// </summary>
        public event LinkActivationHandler LinkActivated
        {
            add
            {
                LinkActivation waiting;
                lock (gate)
                {
                    linkActivated += value;
                    waiting = pending;
                    pending = null;
                }
                if (waiting != null)
                {
                    value(waiting);
                }
            }
            remove
            {
                lock (gate)
                {
                    linkActivated -= value;
                }
            }
        }

        /// <summary>Not part of the package: the host hands over a link (e.g. "app://open?action=x&amp;code=1").</summary>
        public void ActivateLink(string url)
        {
            var queryStart = url.IndexOf('?');
            var rawQuery = queryStart < 0 ? string.Empty : url.Substring(queryStart + 1);
            var fragment = rawQuery.IndexOf('#');
            if (fragment >= 0)
            {
                rawQuery = rawQuery.Substring(0, fragment);
            }
            var query = new Dictionary<string, string>();
            foreach (var pair in rawQuery.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                if (equals < 0)
                {
                    query[pair] = string.Empty;
                }
                else
                {
                    query[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
            }
            var activation = new LinkActivation(url, rawQuery, query);
            LinkActivationHandler handlers;
            lock (gate)
            {
                handlers = linkActivated;
                if (handlers == null)
                {
                    pending = activation;
                }
            }
            handlers?.Invoke(activation);
        }
    }
}
