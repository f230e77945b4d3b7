/*
 * Turns the scene's behaviour JSON into event objects registered on the shared TriggerBroker, and
 * writes those registrations back out. Create reads each element's behav_type to build and fill an
 * event and links it to scene objects by object id through LinkTargets. It then reads trigger_type
 * to add the event to the click, gyro or time trigger. Save walks the three triggers in that order
 * and rebuilds the JSON array in the scene data. Reset clears every registration by replacing the
 * triggers.
 */
using Behaviour;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An Exception subtype with the three usual constructors and nothing else added.
/// </summary>
public class BehaviourException : Exception
{
    public BehaviourException() { }
    public BehaviourException(string message) : base(message) { }
    public BehaviourException(string message, Exception inner) : base(message, inner) { }
}

public class BehaviourFactory
{
    /// <summary>
    /// Each element goes through two guarded stages: building the event, then registering it with a
    /// trigger. A failure in either stage drops only that element, and the loop carries on with the
    /// rest.
    /// </summary>
    public static void Create(JArray behavArray, List<ObjectCatch> objectCatchs)
    {
        // Each element must be a JObject or the cast throws. A bad behaviour is skipped and logged
        // by type name; an unknown behav_type leaves eventBase null, and that behaviour is skipped
        // before the trigger step.
        foreach (JObject jObject in behavArray)
        {
            EventBase eventBase = null;
            try
            {
                // A missing behav_type fails before eventBase is set, so the catch skips that
                // element without logging anything.
                switch (jObject["behav_type"].ToString())
                {
                    case "Animation":
                        eventBase = new EventAnimation();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "URL":
                        eventBase = new EventURL();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "Dialing":
                        eventBase = new EventDial();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "Email":
                        eventBase = new EventEmail();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "Media":
                        // Media and Display take the trigger object id in their constructor, using
                        // an empty string when the key is absent.
                        eventBase = new EventMedia(jObject["trigger_obj_id"] == null ? "" : jObject["trigger_obj_id"].ToString());
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "Display":
                        eventBase = new EventDisplay(jObject["trigger_obj_id"] == null ? "" : jObject["trigger_obj_id"].ToString());
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    // Scenes and Skybox are built without LinkTargets, so no scene objects are
                    // attached to them.
                    case "Scenes":
                        eventBase = new EventScene();
                        eventBase.Serialized(jObject);
                        break;
                    case "Skybox":
                        eventBase = new EventSkybox();
                        eventBase.Serialized(jObject);
                        break;
                    case "Facing":
                        eventBase = new EventFacing();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "TTS":
                        eventBase = new EventTTS();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                    case "Transparent":
                        eventBase = new EventTransparent();
                        eventBase.Serialized(jObject);
                        LinkTargets(objectCatchs, eventBase);
                        break;
                }
            }
            catch
            {
                if (eventBase != null)
                {
                    Debug.LogError("Behaviour Error : " + eventBase.GetType().Name);
                    eventBase = null;
                }
                continue;
            }

            if (eventBase == null)
            {
                continue;
            }

            try
            {
                // An unrecognised trigger_type matches no case, so the event is built but never
                // registered, and nothing is logged.
                switch (jObject["trigger_type"].ToString())
                {
                    case "Click":
                        // Click needs trigger_obj_id and a boolean delay; if either is missing,
                        // the read throws, the catch below logs it and the event is dropped.
                        TriggerBroker.Instance.clickTrigger.AddEvent(jObject["trigger_obj_id"].ToString(), (bool)jObject["delay"], eventBase);
                        break;
                    case "Gyro":
                        // Vectors are stored as "x,y,z" text, so "0,90,0" becomes (0, 90, 0). A
                        // part that fails to parse stays 0, while fewer than three parts throws
                        // and drops the event.
                        string[] startVec = jObject["trigger_start_vec"].ToString().Split(',');
                        string[] endVec = jObject["trigger_end_vec"].ToString().Split(',');
                        float startX = 0;
                        float startY = 0;
                        float startZ = 0;
                        float endX = 0;
                        float endY = 0;
                        float endZ = 0;

                        float.TryParse(startVec[0], out startX);
                        float.TryParse(startVec[1], out startY);
                        float.TryParse(startVec[2], out startZ);

                        float.TryParse(endVec[0], out endX);
                        float.TryParse(endVec[1], out endY);
                        float.TryParse(endVec[2], out endZ);
                        TriggerBroker.Instance.gyroTrigger.AddEvent(new Vector3(startX, startY, startZ), new Vector3(endX, endY, endZ), eventBase);
                        break;
                    case "Time":
                        // Start and end times are read as whole numbers.
                        TriggerBroker.Instance.timeTrigger.AddEvent((int)jObject["trigger_start_time"], (int)jObject["trigger_end_time"], eventBase);
                        break;
                }
            }
            catch
            {
                if (eventBase != null)
                {
                    Debug.LogError("Trigger Error : " + eventBase.GetType().Name);
                    eventBase = null;
                }
            }

        }
    }

    /// <summary>
    /// Rebuilds data.behav from whatever is registered at the time of the call, so events added to
    /// the triggers after Create are saved too, and removed ones are dropped.
    /// </summary>
    public static void Save(SceneData data)
    {
        JArray jArray = new JArray();
        foreach (TriggerClick.ClickEvent ev in TriggerBroker.Instance.clickTrigger.clickEvents)
        {
            // Skybox events are written only when the current scene's type is "vr"; in other
            // scenes they are left out of the saved array but stay registered.
            if (ev.ev.GetType() == typeof(EventSkybox) && Engine.EngineStatus.currentSceneData.info.type != "vr")
            {
                continue;
            }
            JObject triggerObj = new JObject
            {
                { "trigger_type", "Click" },
                { "trigger_obj_id", ev.objID }
            };
            // Deserialized receives the trigger fields, and the object it returns, carrying the
            // event's own fields as well, is what gets stored.
            triggerObj = ev.ev.Deserialized(triggerObj);
            // delay is added after Deserialized, matching the Click fields that Create reads back.
            triggerObj.Add("delay", ev.delay);
            jArray.Add(triggerObj);
        }

        foreach (TriggerGyro.GyroEvent ev in TriggerBroker.Instance.gyroTrigger.gyroEvents)
        {
            if (ev.ev.GetType() == typeof(EventSkybox) && Engine.EngineStatus.currentSceneData.info.type != "vr")
            {
                continue;
            }
            // Gyro vectors are written as comma-joined components, the format that Create splits,
            // and the object id is left empty.
            JObject triggerObj = new JObject
            {
                { "trigger_type", "Gyro" },
                { "trigger_obj_id", "" },
                { "trigger_start_vec", ev.startVec.x + "," + ev.startVec.y + "," + ev.startVec.z },
                { "trigger_end_vec", ev.endVec.x + "," + ev.endVec.y + "," + ev.endVec.z },
            };
            triggerObj = ev.ev.Deserialized(triggerObj);
            jArray.Add(triggerObj);
        }

        foreach (TriggerTime.TimeEvent ev in TriggerBroker.Instance.timeTrigger.timeEvents)
        {
            if (ev.ev.GetType() == typeof(EventSkybox) && Engine.EngineStatus.currentSceneData.info.type != "vr")
            {
                continue;
            }
            JObject triggerObj = new JObject
            {
                { "trigger_type", "Time"},
                { "trigger_obj_id", ""},
                { "trigger_start_time", ev.startTime},
                { "trigger_end_time", ev.endTime}
            };
            triggerObj = ev.ev.Deserialized(triggerObj);
            jArray.Add(triggerObj);

        }

        data.behav = jArray;
    }

    public static void Reset()
    {
        TriggerBroker.Instance.Reset();
    }

    /// <summary>
    /// Finds scene objects whose obj_id matches the event's id fields and passes them to
    /// LinkTarget. For single-target events, each match makes its own call with a one-item list,
    /// and no match means no call. Other types, such as URL, Dial and Email, are left unlinked.
    /// </summary>
    public static void LinkTargets(List<ObjectCatch> objectCatchs, EventBase eventBase)
    {

        if (eventBase is EventAnimation)
        {
            foreach (ObjectCatch objectCatch in objectCatchs)
            {
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventAnimation).objID)
                {
                    eventBase.LinkTarget(new List<GameObject>() { objectCatch.gameObject });
                }
            }
        }
        else if (eventBase is EventMedia)
        {
            foreach (ObjectCatch objectCatch in objectCatchs)
            {
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventMedia).objID)
                {
                    eventBase.LinkTarget(new List<GameObject>() { objectCatch.gameObject });
                }
            }
        }
        else if (eventBase is EventDisplay)
        {
            foreach (ObjectCatch objectCatch in objectCatchs)
            {
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventDisplay).objID)
                {
                    eventBase.LinkTarget(new List<GameObject>() { objectCatch.gameObject });
                }
            }
        }
        else if (eventBase is EventFacing)
        {
            // Facing always links a two-item list, source first and then toward; an id with no
            // match leaves null in its slot, and with duplicate ids the last match wins.
            GameObject sourceObject = null;
            GameObject towardObject = null;
            foreach (ObjectCatch objectCatch in objectCatchs)
            {
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventFacing).sourceID)
                {
                    sourceObject = objectCatch.gameObject;
                }
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventFacing).towardID)
                {
                    towardObject = objectCatch.gameObject;
                }
            }


            eventBase.LinkTarget(new List<GameObject>() { sourceObject, towardObject });
        }
        else if (eventBase is EventTTS)
        {
            foreach (ObjectCatch objectCatch in objectCatchs)
            {
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventTTS).objID)
                {
                    eventBase.LinkTarget(new List<GameObject>() { objectCatch.gameObject });
                }
            }
        }
        else if (eventBase is EventTransparent)
        {
            foreach (ObjectCatch objectCatch in objectCatchs)
            {
                if (objectCatch.objectData.generalAttr.obj_id == (eventBase as EventTransparent).objID)
                {
                    eventBase.LinkTarget(new List<GameObject>() { objectCatch.gameObject });
                }
            }
        }
    }
}
