/*
 * Opens the stored URL with the system handler. When background is set, it instead sends an HTTP
 * GET to the URL and ignores the response body. The url and background values are loaded from and
 * written to a JObject. No scene object is needed, so HasTarget always returns true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;
using System.Threading.Tasks;
using UnityEngine.Networking;
using System.Net.Http;

namespace Behaviour
{
    public class EventURL : EventBase
    {
        public string url = "https://www.arstudio.example";
        public bool background;

        public bool HasTarget()
        {
            return true;
        }

        public void Serialized(JObject jObject)
        {
            url = jObject["url"].ToString().UnicodeToString();
            background = (bool)jObject["background"];
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.URL.ToString());
            jObject.Add("url", url);
            jObject.Add("background", background);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
        }

        /// <summary>
        /// Failures on either path are rethrown as a BehaviourException tagged with the URL type
        /// name. On the background path this happens after the await, by which time the async void
        /// method has already returned to its caller.
        /// </summary>
        public async void Trigger()
        {
            try
            {
                if (background)
                {
                    await SendRequest();
                }
                else
                {
                    Application.OpenURL(url);
                }
            }
            catch
            {
                throw new BehaviourException(BehavType.URL.ToString());
            }
        }

        public async Task SendRequest()
        {
            HttpClient httpClient = new HttpClient();
            var response = await httpClient.GetAsync(url);
            // Any status outside the 2xx range counts as a failure. Exceptions from GetAsync
            // itself also reach Trigger's catch block.
            if (response.IsSuccessStatusCode == false)
            {
                throw new BehaviourException(BehavType.URL.ToString());
            }
            httpClient.Dispose();
        }
    }
}
