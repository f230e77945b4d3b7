using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Behaviour
{
    public class EventAnimation : EventBase
    {
        public string objID      = "";
        public GameObject target ;
        public string uid        = "";
        public bool loop         = true;
        public bool reset        = true;

      

        IAnime iAnime;

        //as long as there is any target EX Obj_X/Anim_Y
        public bool HasTarget()
        {
            return target != null;
        }
        public void Serialized(JObject jObject)
        {
            objID = jObject["obj_id"].ToString();
            uid = jObject["uid"].ToString();
            loop = (bool)jObject["loop"];
            reset = (bool)jObject["reset"];
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Animation.ToString());
            jObject.Add("obj_id", objID);
            jObject.Add("uid", uid);
            jObject.Add("loop", loop);
            jObject.Add("reset", reset);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            //this will be  1 target 
            target = _targets[0];
            iAnime = _targets[0].GetComponent<IAnime>();

        }
        public void Trigger()
        {
            if (iAnime != null)
            {
                iAnime.Play(uid, loop, reset);
            }

        }

    }
}
