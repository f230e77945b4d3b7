/*
 * Builds paired before and after undo entries and hands them to EngineUndo.Instance.Record; each
 * entry is a JSON object holding an Action name and a Value. Undo and Redo take the list
 * EngineUndo returns. They apply its Modify entries directly to the scene object whose obj_id
 * matches target_id. They then pass the whole list, including kinds they do not apply, to
 * OnUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Newtonsoft.Json.Linq;

public class EngineUndoHelper
{
    /// <summary>
    /// Holds one object's JSON state from before and after an edit, which the Record methods wrap
    /// as the Value of each entry.
    /// </summary>
    public class ModifyCatch
    {
        public GameObject obj;
        public JObject preJSON;
        public JObject aftJSON;
    }

    /// <summary>
    /// Raised after a non-null Undo or Redo result has been processed, with every returned entry of
    /// every Action kind.
    /// </summary>
    public static Action<List<JToken>> OnUpdate;

    public static void RecordModify(List<ModifyCatch> modifyCatches)
    {
        List<JToken> pres = new List<JToken>();
        foreach (ModifyCatch modifyCatch in modifyCatches)
        {
            // Writes target_id into the caller's own preJSON, and JObject.Add throws if that key
            // already exists, so a given ModifyCatch can pass through this method only once. Undo
            // and Redo later use this id to find the object.
            modifyCatch.preJSON.Add("target_id", modifyCatch.obj.GetComponent<ObjTag>().objectData.generalAttr.obj_id);
            JObject item = new JObject { { "Action", "Modify" }, { "Value", modifyCatch.preJSON } };
            pres.Add(item);
        }

        List<JToken> afts = new List<JToken>();
        foreach (ModifyCatch modifyCatch in modifyCatches)
        {
            modifyCatch.aftJSON.Add("target_id", modifyCatch.obj.GetComponent<ObjTag>().objectData.generalAttr.obj_id);
            JObject item = new JObject { { "Action", "Modify" }, { "Value", modifyCatch.aftJSON } };
            afts.Add(item);
        }

        // Both lists follow the order of modifyCatches, with one Modify entry per object on each
        // side, so an empty input records two empty lists.
        EngineUndo.Instance.Record(pres, afts);
    }

    public static void RecordReorder(JObject preJSON, JObject aftJSON)
    {
        JObject perItem = new JObject { { "Action", "Reorder" }, { "Value", preJSON } };
        JObject aftItem = new JObject { { "Action", "Reorder" }, { "Value", aftJSON } };

        EngineUndo.Instance.Record(new List<JToken> { perItem }, new List<JToken> { aftItem });
    }

    public static void RecordExist(ModifyCatch modifyCatche)
    {
        List<JToken> pres = new List<JToken>();
        JObject preItem = new JObject { { "Action", "Exist" }, { "Value", modifyCatche.preJSON } };
        pres.Add(preItem);

        List<JToken> afts = new List<JToken>();
        JObject aftItem = new JObject { { "Action", "Exist" }, { "Value", modifyCatche.aftJSON } };
        afts.Add(aftItem);

        EngineUndo.Instance.Record(pres, afts);
    }

    public static void RecordSelection(List<GameObject> preObjs, List<GameObject> aftObjs)
    {
        JArray preArr = new JArray();
        JArray aftArr = new JArray();

        foreach (GameObject go in preObjs)
        {
            // A selection entry stores only the obj_id values in an array, so an empty list
            // records an empty selection.
            preArr.Add(go.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id);
        }
        foreach (GameObject go in aftObjs)
        {
            aftArr.Add(go.GetComponent<EngineTag>().ObjectData.generalAttr.obj_id);
        }

        JObject perItem = new JObject { { "Action", "Selection" }, { "Value", preArr } };
        JObject aftItem = new JObject { { "Action", "Selection" }, { "Value", aftArr } };

        EngineUndo.Instance.Record(new List<JToken> { perItem }, new List<JToken> { aftItem });
    }

    public static void RecordReplace(ModifyCatch modifyCatche)
    {
        List<JToken> pres = new List<JToken>();
        JObject preItem = new JObject { { "Action", "Replace" }, { "Value", modifyCatche.preJSON } };
        pres.Add(preItem);

        List<JToken> afts = new List<JToken>();
        JObject aftItem = new JObject { { "Action", "Replace" }, { "Value", modifyCatche.aftJSON } };
        afts.Add(aftItem);

        EngineUndo.Instance.Record(pres, afts);
    }

    public static void Undo()
    {
        List<JToken> jtokens = EngineUndo.Instance.Undo();
        if (jtokens != null)
        {
            foreach (JToken jToken in jtokens)
            {
                // Only Modify entries are applied here; every other Action is left to OnUpdate
                // subscribers.
                if (jToken["Action"].ToString() == "Modify")
                {
                    string id = jToken["Value"]["target_id"].ToString();
                    GameObject obj = null;
                    // The scan has no break, so if two tags share an id the last one in
                    // EngineObject.objects wins; if none matches, the entry is skipped without any
                    // message.
                    foreach (EngineTag engineTag in EngineObject.objects)
                    {
                        if (engineTag.ObjectData.generalAttr.obj_id == id)
                            obj = engineTag.gameObject;
                    }
                    if (obj != null)
                    {
                        // The Value passed on still contains target_id alongside the recorded
                        // fields.
                        ObjModifyer.Modify(obj, (JObject)jToken["Value"]);
                    }
                }
            }
            OnUpdate?.Invoke(jtokens);
        }
    }

    /// <summary>
    /// Mirrors Undo, but applies the entries returned by EngineUndo.Instance.Redo instead.
    /// </summary>
    public static void Redo()
    {
        List<JToken> jtokens = EngineUndo.Instance.Redo();
        if (jtokens != null)
        {
            foreach (JToken jToken in jtokens)
            {
                if (jToken["Action"].ToString() == "Modify")
                {
                    string id = jToken["Value"]["target_id"].ToString();
                    GameObject obj = null;
                    foreach (EngineTag engineTag in EngineObject.objects)
                    {
                        if (engineTag.ObjectData.generalAttr.obj_id == id)
                            obj = engineTag.gameObject;
                    }
                    if (obj != null)
                    {
                        ObjModifyer.Modify(obj, (JObject)jToken["Value"]);
                    }
                }
            }
            OnUpdate?.Invoke(jtokens);
        }
    }
}
