/*
 * Asks an ISkybox component on the linked object to switch to the stored skybox id, which is the
 * only field kept in the JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;

namespace Behaviour
{
    public class EventSkybox : EventBase
    {
        public string skyboxID = "";

        public ISkybox iSkybox;

        public bool HasTarget()
        {
            return iSkybox != null;
        }

        public void Serialized(JObject jObject)
        {
            skyboxID = jObject["skybox_id"].ToString();
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Skybox.ToString());
            jObject.Add("skybox_id", skyboxID);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            // Looks only on the first target object, not its children. If the component is not
            // there, iSkybox stays null and HasTarget returns false.
            iSkybox = _targets[0].GetComponent<ISkybox>();
        }

        public void Trigger()
        {
            // Trigger requires a linked ISkybox; callers can check HasTarget before triggering.
            iSkybox.Switch(skyboxID);
        }
    }
}
