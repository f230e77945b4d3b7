/*
 * Asks an IScene component on the linked object to switch to the stored scene id. The id is the
 * only value loaded from and written to the JObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;

namespace Behaviour
{
    public class EventScene : EventBase
    {
        public string sceneID = "";

        public IScene iScene;

        public bool HasTarget()
        {
            return iScene != null;
        }

        public void Serialized(JObject jObject)
        {
            sceneID = jObject["scene_id"].ToString();
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Scenes.ToString());
            jObject.Add("scene_id", sceneID);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            // GetComponent looks only on the first target itself, not its children, so iScene
            // stays null if the component is elsewhere.
            iScene = _targets[0].GetComponent<IScene>();
        }

        public void Trigger()
        {
            // Trigger does not check iScene, so LinkTarget must have found a component first;
            // HasTarget reports whether it did.
            iScene.Switch(sceneID);
        }
    }
}
