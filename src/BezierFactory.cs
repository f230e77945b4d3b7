/*
 * Converts between scene JSON and BezierFollower components. Create reads each entry of a JSON
 * array, finds the curve object and the moving object among the loaded ObjectCatch entries by
 * obj_id, and attaches a configured follower to the moving object. Save walks the engine's object
 * list and writes one entry per follower into SceneData.bezier. Both methods use the same keys, so
 * an array written by Save can be read back by Create.
 */
using System.Collections.Generic;
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BezierFactory
{
    public static List<BezierFollower> Create(JArray beizerArray, List<ObjectCatch> objectCatchs)
    {
        List<BezierFollower> bezierFollowerList = new List<BezierFollower>();

        foreach (JObject bezier in beizerArray)
        {
            BezierCurve bezierCurve = null;
            // On a JObject a missing key gives null here, and ToString then throws, so every entry
            // needs bezier_id.
            string bezierId = bezier["bezier_id"].ToString();

            // The loop does not stop at the first match, so if several objects share the id the
            // last one's curve is used.
            foreach (ObjectCatch item in objectCatchs)
            {
                if (item.objectData.generalAttr.obj_id == bezierId)
                {
                    bezierCurve = item.gameObject.GetComponent<BezierCurve>();
                }
            }
            // An entry whose curve object is not found is skipped and adds no follower.
            if (bezierCurve != null)
            {
                foreach (ObjectCatch item in objectCatchs)
                {
                    // Every object with the matching obj_id gets its own follower, so duplicate
                    // ids yield several followers from one entry.
                    if (item.objectData.generalAttr.obj_id == bezier["obj_id"].ToString())
                    {
                        BezierFollower bezierFollower = item.gameObject.AddComponent<BezierFollower>();

                        // shift_position, shift_rotation and period are required; the three
                        // optional keys below keep the follower's defaults (Direct, no loop, null
                        // trigger id) when absent.
                        bezierFollower.shiftPos = bezier["shift_position"].ToString().AsVec3();
                        bezierFollower.shiftRotate = bezier["shift_rotation"].ToString().AsQuat();
                        bezierFollower.period = (float)bezier["period"];
                        if (bezier["trigger_type"] != null)
                        {
                            // Parsing ignores case, so "click" and "Click" both give
                            // TriggerType.Click; an unknown name throws.
                            bezierFollower.triggerType = (BezierFollower.TriggerType)System.Enum.Parse(typeof(BezierFollower.TriggerType), bezier["trigger_type"].ToString(), true);
                        }
                        if (bezier["loop"] != null)
                        {
                            bezierFollower.loop = (bool)bezier["loop"];
                        }
                        if (bezier["trigger_id"] != null)
                        {
                            bezierFollower.triggerID = bezier["trigger_id"].ToString();
                        }
                        // SetUp links the curve and subscribes to its OnDelete so the follower
                        // removes itself when the curve is deleted.
                        bezierFollower.SetUp(bezierCurve);

                        bezierFollowerList.Add(bezierFollower);
                    }
                }
            }
        }

        return bezierFollowerList;

    }

    public static void Save(SceneData data)
    {
        JArray bezierArray = new JArray();

        // Objects without a follower add nothing, so data.bezier becomes an empty array when no
        // object follows a curve.
        foreach (var tag in Engine.EngineObject.objects)
        {
            if (tag.GetComponent<BezierFollower>() != null)
            {
                var bizerFollower = tag.GetComponent<BezierFollower>();

                JObject bezierData;
                {
                    bezierData = new JObject();
                    // Both the curve object and this object need an ObjTag, or this lookup throws.
                    bezierData.Add("bezier_id", bizerFollower.bezierCurve.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id);
                    bezierData.Add("obj_id", tag.GetComponent<ObjTag>().objectData.generalAttr.obj_id);
                    bezierData.Add("shift_position", bizerFollower.shiftPos.AsString());
                    bezierData.Add("shift_rotation", bizerFollower.shiftRotate.AsString());
                    bezierData.Add("period", bizerFollower.period);
                    // Stored as the enum name, which Create parses back case-insensitively.
                    bezierData.Add("trigger_type", bizerFollower.triggerType.ToString());
                    bezierData.Add("loop", bizerFollower.loop);
                    bezierData.Add("trigger_id", bizerFollower.triggerID);
                }
                bezierArray.Add(bezierData);
            }
        }

        // Replaces whatever array data.bezier held before.
        data.bezier = bezierArray;
    }
}
