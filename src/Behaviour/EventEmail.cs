/*
 * Opens the platform's mail handler with a mailto link built from the stored address, subject and
 * body, which are loaded from and written to a JObject. No scene object is needed, so HasTarget
 * always returns true and LinkTarget does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;
using System;

namespace Behaviour
{
    public class EventEmail : EventBase
    {
        public string mailTo = "contact@studio.example";
        public string subject = "Email Subject";
        public string body = "Content";

        public bool HasTarget()
        {
            return true;
        }

        public void Serialized(JObject jObject)
        {
            mailTo = jObject["mail_to"].ToString().UnicodeToString();
            subject = jObject["subject"].ToString().UnicodeToString();
            body = jObject["body"].ToString().UnicodeToString();
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Email.ToString());
            jObject.Add("mail_to", mailTo);
            jObject.Add("subject", subject);
            jObject.Add("body", body);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
        }

        public void Trigger()
        {
            try
            {
                // Subject and body are percent-escaped, while mailTo is inserted as it is. Any
                // exception from OpenURL is rethrown as a BehaviourException tagged with the Email
                // type name.
                Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", mailTo,
                    Uri.EscapeDataString(subject), Uri.EscapeDataString(body)));
            }
            catch
            {
                throw new BehaviourException(BehavType.Email.ToString());
            }
        }
    }
}
