/*
 * Polls a web API for sensor readings and passes each result to an IOTItem view. Init adds the
 * IOTItem to the same GameObject, and Go starts SendCmdRepeatedly only for brandType 0. Every
 * updateRate seconds that loop cancels any unfinished Request coroutine and starts a new one.
 * Request builds its URL with UrlComposer and its headers from IOTMapper, pairing the per-brand
 * names by index with inputURLParaList and inputHeaderList, then calls back with the parsed body
 * or an error object. Bake writes the configuration under the same keys Setup reads back, and
 * Dispose stops both coroutines and tears down the view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Garmetor.Data;
using Garmetor.Module;
using System;
using Newtonsoft.Json.Linq;
using System.Text;

public class IOT : ModuleBase
{
    public string subjectName = "IOT";
    public string domain = ValvovexServer.Or("https://iot-api.example") + "/Prod";
    public string setupJson;
    public int brandType;
    public int sensorType;
    /// <summary>
    /// Values paired by index with IOTMapper.sensorUrlParaArray[brandType]; the list needs at least
    /// as many entries as that row, which is two for brand 0.
    /// </summary>
    public List<string> inputURLParaList = new List<string>();
    /// <summary>
    /// Header values paired by index with IOTMapper.sensorHeaderArray[brandType], whose rows each
    /// hold one header name.
    /// </summary>
    public List<string> inputHeaderList = new List<string>();
    /// <summary>
    /// Seconds between polls, also used, truncated to whole seconds, as the request timeout.
    /// </summary>
    public float updateRate;
    public string targetMarkID;
    public IOTItem iotItem;

    Coroutine APISender;

    /// <summary>
    /// Holds the request in flight; Request sets it back to null once a response is handled, so the
    /// next poll skips stopping it.
    /// </summary>
    Coroutine RequestContainer;

    public override void Init()
    {
        if (iotItem == null)
        {
            iotItem = gameObject.AddComponent<IOTItem>();
            iotItem.Setup(this);
        }
    }

    public void SwitchModule()
    {
        if (iotItem == null)
            return;

        iotItem.SwitchModule();
    }

    public void SwitchView()
    {
        if (iotItem == null)
            return;

        iotItem.SwitchView();
    }

    public override void Go()
    {
        if (brandType == 0)
        {
            APISender = StartCoroutine(SendCmdRepeatedly((jObject) =>
            {
                if (iotItem == null)
                    return;
                iotItem.UpdateView(jObject);
            }));
        }
    }

    public override void Dispose()
    {
        if (APISender != null)
            StopCoroutine(APISender);
        if (RequestContainer != null)
            StopCoroutine(RequestContainer);
        iotItem.DisposeView();
        iotItem = null;
    }

    public IEnumerator SendCmdRepeatedly(Action<JObject> callback)
    {
        while(true)
        {
            // Cancelling the previous request keeps at most one in flight, so a response slower
            // than updateRate is dropped.
            if (RequestContainer != null)
                StopCoroutine(RequestContainer);
            RequestContainer = StartCoroutine(Request(UrlComposer(),callback));
            yield return new WaitForSeconds(updateRate);
        }
    }

    IEnumerator Request(string url, Action<JObject> callback)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // The cast truncates: an updateRate of 2.7 gives a 2-second timeout, and anything
            // below 1 gives 0, which UnityWebRequest treats as no timeout.
            request.timeout = (int)updateRate;
            for (int i = 0; i < IOTMapper.sensorHeaderArray[brandType].Length; i++)
            {
                request.SetRequestHeader(IOTMapper.sensorHeaderArray[brandType][i], inputHeaderList[i]);
            }

            yield return request.SendWebRequest();
            // Connection failures and HTTP error statuses both land here, so the else branch sees
            // only responses Unity does not count as errors.
            if (request.result != UnityWebRequest.Result.Success)
            {
                JObject msg = new JObject();
                string errMsg = request.error;
                // Both failure paths send an object with only "valvovex_error_msg", so the view has
                // to check for that key before it reads sensor fields.
                msg.Add("valvovex_error_msg", errMsg);
                callback?.Invoke(msg);
                RequestContainer = null;
            }
            else
            {
                if (request.responseCode == 200)
                {
                    // If the body is not a JSON object, Parse throws and neither the callback nor
                    // the reset of RequestContainer runs.
                    JObject json = JObject.Parse(request.downloadHandler.text);
                    callback?.Invoke(json);
                    RequestContainer = null;
                }
                else
                {
                    JObject msg = new JObject();
                    string errMsg = "Http problems, response code: " + request.responseCode.ToString();
                    msg.Add("valvovex_error_msg", errMsg);
                    callback?.Invoke(msg);
                    RequestContainer = null;
                }
            }
        }
    }

    /// <summary>
    /// For brand 0 with domain "D/Prod" and inputURLParaList ["o1","d1"], the loop appends
    /// name/value pairs and yields "D/Prod/organization/o1/devices/d1".
    /// </summary>
    private string UrlComposer()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(domain);
        for (int i = 0; i < IOTMapper.sensorUrlParaArray[brandType].Length; i++)
        {
            stringBuilder.Append("/" + IOTMapper.sensorUrlParaArray[brandType][i]);
            stringBuilder.Append("/" + inputURLParaList[i]);
        }
        return stringBuilder.ToString();
    }

    public override JObject Bake()
    {
        JObject json = new JObject();
        json.Add("name", "iot");
        json.Add("subject_name", subjectName);
        json.Add("brand_type", brandType);
        json.Add("sensor_type", sensorType);
        json.Add("domain", domain);

        JArray para = new JArray();
        foreach (string p in inputURLParaList)
        {
            para.Add(p);
        }
        json.Add("input_url_para_list", para);

        JArray header = new JArray();
        foreach (string h in inputHeaderList)
        {
            header.Add(h);
        }
        json.Add("input_header_list", header);
        json.Add("update_rate", updateRate);


        return json;
    }

    public override void Setup(JObject json)
    {
        // Keys subject_name, brand_type, sensor_type, domain and update_rate must be present or
        // the reads below throw; the two lists are optional and are appended to, not cleared, so a
        // second Setup call duplicates their entries.
        setupJson = json.ToString();
        subjectName = json["subject_name"].ToString().UnicodeToString();
        brandType = (int)json["brand_type"];
        sensorType = (int)json["sensor_type"];
        domain = json["domain"].ToString().UnicodeToString();

        if (json["input_url_para_list"] != null)
        {
            foreach (JToken t in json["input_url_para_list"])
            {
                inputURLParaList.Add((t.ToString()).UnicodeToString());
            }
        }

        if (json["input_header_list"] != null)
        {
            foreach (JToken t in json["input_header_list"])
            {
                inputHeaderList.Add((t.ToString()).UnicodeToString());
            }
        }

        updateRate = (float)json["update_rate"];
    }
}
