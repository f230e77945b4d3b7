/*
 * Turns one object to face another, or to face away from it, when triggered. LinkTarget supplies
 * both objects, and their ids are kept only for the JSON round-trip.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Behaviour
{
    public class EventFacing : EventBase
    {
        public bool isFront = true;
        public string sourceID = "";
        public string towardID = "";

        public GameObject sourceObj;
        public GameObject towardObj;

        public bool HasTarget()
        {
            return sourceObj != null;
        }

        public void Serialized(JObject jObject)
        {
            sourceID = jObject["source_id"].ToString();
            towardID = jObject["toward_id"].ToString();
            isFront = (bool)jObject["is_front"];
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Facing.ToString());
            jObject.Add("is_front", isFront);
            jObject.Add("source_id", sourceID);
            jObject.Add("toward_id", towardID);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            // At least two targets are expected: the first is the object that turns, the second is
            // the object it turns toward or away from.
            sourceObj = _targets[0];
            towardObj = _targets[1];
        }

        public void Trigger()
        {
            if (!sourceObj || !towardObj)
            {
                return;
            }

            // With isFront set, the source's forward axis is pointed at the other object in world
            // space.
            if (isFront)
            {
                sourceObj.transform.LookAt(towardObj.transform);
            }
            else
            {
                // Otherwise the forward axis is set along the vector from the other object to the
                // source, so the source faces away. This vector is computed from local positions
                // and written as a local rotation.
                sourceObj.transform.localRotation = Quaternion.LookRotation(
                    sourceObj.transform.localPosition - towardObj.transform.localPosition);
            }
        }
    }
}
