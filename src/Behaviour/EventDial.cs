using Behaviour;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Behaviour
{
    public class EventDial : EventBase
    {
        public string phoneNumber = "+886987654321";

        public bool HasTarget()
        {
            return true;
        }

        public void Serialized(JObject jObject)
        {
            phoneNumber = StringExtension.UnicodeToString(jObject["phone"].ToString());
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Dialing.ToString());
            jObject.Add("phone", phoneNumber);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            //no target at all;

        }

        public void Trigger()
        {
            try {
                Application.OpenURL("tel:" + phoneNumber);
            } catch {
                throw new BehaviourException(BehavType.Dialing.ToString());
            }
        }

       
    }
}
