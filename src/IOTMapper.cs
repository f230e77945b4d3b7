using UnityEngine;

/// <summary>
/// Lookup tables with one row per brand, and brandType is the row index. Each row of a per-brand
/// table must line up with the IOT lists it is paired with.
/// </summary>
[System.Serializable]
public class IOTMapper
{
    //第一層 為IOT分類
    public static string[] brandTypeArray = new string[]
    {
        "感測品牌A",
        "展示品牌B"
    };

    //第二層 為Brand Type 的URL 需要寫入的變數
    public static string[][] sensorUrlParaArray = new string[][]
    {
        new string[]{"organization","devices"},   //需要兩個URL參數
        new string[]{"帳號","密碼"}
    };

    //第二層 為 SensorType的 Header 需要寫入的變數
    public static string[][] sensorHeaderArray = new string[][]
    {
        new string[]{"userid"},
        new string[]{"神秘資料"}
    };

    //第二層 為 SensorType
    public static string[][] sensorTypeArray = new string[][]
    {
        new string[]{"NS300-EA3", "NS500-TH", "NS500-WLS", "NS330-PSU", "NS500-WQ8", "NS730-SV", "NS700-EA4", "NS700-SW3", "NS700-LLS" },
        new string[]{"Deep123","Deep456","Deep789"}
    };

    //第三層 為 Sensor Data ，IOT內容
    public static string[][] sensorDataArray = new string[][]
    {
        new string[]{"Battery Level","Temperature","Humidity","Illumination","CO2","TVOC", "Water Level"},
        new string[]{"糖","香料","美好的味道"}
    };
}
