/*
 * Holds an in-memory list of records of one UnitData-derived type. It fills the list from JSON or
 * from objects, finds records by a reflected id, and turns records back into JSON. Mutating
 * methods raise OnUpdate after a change, once per call even for batches. The InsertData,
 * RemoveDatas and RenewData overloads that take a flag can suppress it. GetAllData returns the
 * live list, so anyone holding it sees later edits and sees it emptied by RenewData, which then
 * swaps in a different list.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataAgent
{
    /// <summary>
    /// Created by the constructor and replaced outright by both RenewData overloads, so list
    /// references taken earlier stop tracking this agent.
    /// </summary>
    System.Collections.Generic.List<UnitData> dataList;
    Type dataType;

    public System.Action OnUpdate;

    public DataAgent(Type inputDataType) {
        // Only a UnitData subclass is accepted; for any other type the constructor returns before
        // either field is set.
        if (!inputDataType.IsSubclassOf(typeof(UnitData))) {
            return;
        } else {
            dataType = inputDataType;
        }
        dataList = new System.Collections.Generic.List<UnitData>();
    }

    public UnitData AddData(JObject dataJson) {
        var json = dataJson.ToString();
        // dataType picks the concrete class, so the record comes back as that subclass even though
        // it is typed as UnitData.
        var data = JsonConvert.DeserializeObject(json, dataType) as UnitData;
        dataList.Add(data);
        OnUpdate?.Invoke();
        return data;
    }

    public void AddDatas(JArray dataJsons)
    {
        foreach (var json in dataJsons) {
            var data = JsonConvert.DeserializeObject((json as JObject).ToString(), dataType) as UnitData;
            dataList.Add(data);
        }
        OnUpdate?.Invoke();
    }

    /// <summary>
    /// Entries already present by Contains are skipped, so repeats inside inputDatas are also added
    /// only once.
    /// </summary>
    public void AddDatas(System.Collections.Generic.List<UnitData> inputDatas) {
        foreach(UnitData data in inputDatas) {
            if (!dataList.Contains(data)) {
                dataList.Add(data);
            }
        }
        OnUpdate?.Invoke();
    }

    public void AddData(UnitData inputData) {
        dataList.Add(inputData);
        OnUpdate?.Invoke();
    }

    public void InsertData(int index, UnitData inputData, bool invokeUpdate = true) {
        dataList.Insert(index, inputData);
        if (invokeUpdate) { OnUpdate?.Invoke(); }
    }

    /// <summary>
    /// Reads the first public field of each record by reflection and compares its string form with
    /// dataId; a record whose first field holds "a1" matches dataId "a1". If a record's first field
    /// name lacks "id" in any letter case, the scan stops there and returns null. An empty list or
    /// no match also gives null.
    /// </summary>
    public UnitData GetDataById(string dataId) {
        for (int i = 0; i < dataList.Count; ++i) {
            if (dataList[i].GetType().GetFields()[0].Name.ToLower().Contains("id") == false) {
                return null;
            }
            if (dataList[i].GetType().GetFields()[0].GetValue(dataList[i]) != null &&
                dataList[i].GetType().GetFields()[0].GetValue(dataList[i]).ToString() == dataId) {
                return dataList[i];
            }
        }
        return null;
    }

    public JObject GetDataJsonFormat(string dataId) {
        UnitData data = GetDataById(dataId);
        if (data == null) {
            return null;
        }
        return ParseFromValueToJson(data);
    }

    public System.Collections.Generic.List<UnitData> GetAllData() {
        return dataList;
    }

    /// <summary>
    /// Each record is keyed by its id, read as GetDataById reads it (the first public field).
    /// </summary>
    public JObject GetAllDataJsonFormat() {
        JObject retJson = new JObject();
        foreach (UnitData d in dataList) {
            retJson[Convert.ToString(d.GetType().GetFields()[0].GetValue(d))] = ParseFromValueToJson(d);
        }
        return retJson;
    }

    /// <summary>
    /// An unknown id gives null, which is not in the list, so nothing is removed and OnUpdate is
    /// not raised.
    /// </summary>
    public void RemoveData(string dataId) {
        var removeData = GetDataById(dataId);
        if (dataList.Contains(removeData)) {
            dataList.Remove(removeData);
            OnUpdate?.Invoke();
        }
    }

    public void RemoveDatas(System.Collections.Generic.List<UnitData> inputDatas, bool invokeUpdate = true) {
        foreach (UnitData data in inputDatas) {
            if (dataList.Contains(data)) {
                dataList.Remove(data);
            }
        }
        if (invokeUpdate) {
            OnUpdate?.Invoke();
        }
    }

    public void RemoveData(UnitData inputData) {
        if (dataList.Contains(inputData)) {
            dataList.Remove(inputData);
            OnUpdate?.Invoke();
        }
    }

    public void RenewData(bool invokeUpdate = true) {
        if (dataList != null) {
            // Clearing before replacing empties the list for anyone who got it from GetAllData.
            dataList.Clear();
            dataList = new System.Collections.Generic.List<UnitData>();
            if (invokeUpdate) { OnUpdate?.Invoke(); }
        }
    }

    public void RenewData(System.Collections.Generic.List<UnitData> inputDatas) {
        if (dataList != null) {
            dataList.Clear();
            // inputDatas is kept by reference, not copied, so later edits to it show up here.
            dataList = inputDatas;
            OnUpdate?.Invoke();
        }
    }

    public int DataCount() {
        return dataList.Count;
    }

    JObject ParseFromValueToJson(UnitData inputData) {
        // Round-trips through the serializer's string output, so fields appear as JsonConvert
        // writes them for the record's runtime type.
        return JObject.Parse(JsonConvert.SerializeObject(inputData));
    }
}
