/*
 * Command channel: SetUp, then SendCommand, which awaits a JObject reply, then Dispose.
 */
using System.Threading.Tasks;
using Garmetor;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

interface IWebService
{
    void SetUp();
    Task<JObject> SendCommand(string cmd, JObject data);
    void Dispose();
}
