using UnityEngine;
using Newtonsoft.Json.Linq;
using System;

internal class Utils
{
    public static JObject JSONParse(string jsondata)
    {
        // Every occurrence of the text null is quoted, including occurrences inside other strings,
        // so JSON null values come back as the string "null".
        jsondata = jsondata.Replace("null", "\"null\"");
        JObject data = JObject.Parse(jsondata);
        return data;
    }
}
