/*
 * Builds a 3D IOT sensor panel from a prefab and feeds it readings. CreateView loads the prefab at
 * the origin with unit scale and hands it to iOTExt.OnAddObj under root. In that callback it keeps
 * the object and its PriroNiaPanel, and passes on the sensor type. UpdateView then parses a shadow
 * document from each incoming JSON message and pushes each reported reading into the matching
 * panel block, so the callback must have run first. DisposeView destroys the created object.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Garmetor;
using Garmetor.Data;

public class PriroNiaView : ModuleView
{
    Transform root;
    GameObject view;

    IOTExt iOTExt;
    PriroNiaPanel panel;
    int sensorType;

    public PriroNiaView(IOTExt _iOTExt, int _sensorType, Transform _root)
    {
        iOTExt = _iOTExt;
        root = _root;
        sensorType = _sensorType;
    }


    public void SetupModule()
    {
        Debug.Log("SetupModule");
    }

    /// <summary>
    /// Because this is async void, callers cannot await it, so view and panel stay unset until the
    /// OnAddObj callback fires.
    /// </summary>
    public async void CreateView()
    {
        ObjectData objectData = DataHelper.Instance.GetPrefabObjectData3D("PriroNiaView", "Prefabs/Page/EditPage/Module/IOT/PriroNiaView");
        objectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj == null)
        {
            LogFile.Instance.WriteLog("Object Create Failed", true);
        }
        iOTExt.OnAddObj(root, obj, objectData, (GameObject callback) =>
        {
            view = obj;
            panel = view.GetComponentInChildren<PriroNiaPanel>();
            panel.sensorType = sensorType;
        });
    }

    public void SwitchView(int type)
    {
        Debug.Log("SwitchView");
    }

    public void UpdateView(JObject jObject)
    {
        // A valvovex_error_msg key means the device is offline. The loading image is shown and the
        // current readings are left as they are.
        if (jObject["valvovex_error_msg"] != null)
        {
            //離線
            panel.SetLoadingImg(true);
            return;
        }
        else
        {
            //恢復正常
            panel.SetLoadingImg(false);
        }

        // data.shadow holds JSON as a string with escaped quotes. Turning \" back into " lets it
        // parse, and readings are then taken from state.reported.reportData.
        JToken reported = JObject.Parse(jObject["data"]?["shadow"].ToString().Replace("\\\"", "\""))["state"]["reported"]["reportData"];
        if (reported["Temperature"] != null)
        {
            panel.UpdateBlockValue<float>(panel.GetIdx("Temperature"), (float)reported["Temperature"]);
        }
        if (reported["Illumination"] != null)
        {
            panel.UpdateBlockValue<int>(panel.GetIdx("Illumination"), (int)reported["Illumination"]);
        }
        // A Light reading is written into the Illumination block. When both keys are present,
        // Light is handled second and so wins.
        if (reported["Light"] != null)
        {
            panel.UpdateBlockValue<int>(panel.GetIdx("Illumination"), (int)reported["Light"]);
        }
        if (reported["TVOC"] != null)
        {
            panel.UpdateBlockValue<int>(panel.GetIdx("TVOC"), (int)reported["TVOC"]);
        }
        if (reported["BatteryLevel"] != null)
        {
            panel.UpdateBlockValue<int>(panel.GetIdx("BatteryLevel"), (int)reported["BatteryLevel"]);
        }
        if (reported["CO2"] != null)
        {
            panel.UpdateBlockValue<int>(panel.GetIdx("CO2"), (int)reported["CO2"]);
        }
        if (reported["Humidity"] != null)
        {
            panel.UpdateBlockValue<float>(panel.GetIdx("Humidity"), (float)reported["Humidity"]);
        }
        if (reported["WaterLevel"] != null)
        {
            panel.UpdateBlockValue<int>(panel.GetIdx("WaterLevel"), (int)reported["WaterLevel"]);
        }
        if (reported["WaterLeakage"] != null)
        {
            panel.UpdateBlockValue<bool>(panel.GetIdx("WaterLeakage"), (bool)reported["WaterLeakage"]);
        }
    }

    public void DisposeView()
    {
        UnityEngine.Object.Destroy(view);
    }
}
