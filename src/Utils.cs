using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

internal class Utils
{
    public static JObject JSONParse(string jsondata)
    {
        JObject data = JObject.Parse(jsondata);
        // Every JSON null value is replaced after parsing, so JSON null values come back as the
        // string "null".
        foreach (JValue value in data.Descendants().OfType<JValue>().Where(t => t.Type == JTokenType.Null).ToList())
        {
            value.Replace(new JValue("null"));
        }
        return data;
    }
}
