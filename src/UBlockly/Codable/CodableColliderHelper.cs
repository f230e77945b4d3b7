using System;
using UnityEngine;

namespace UBlockly.Codable
{
    /// <summary>
    /// Turns clicks on the object and other objects entering it into script events. onClick gets
    /// this object's codable; onTriggerEnter gets the codable of the object that came in.
    /// </summary>
    public class CodableColliderHelper : MonoBehaviour
    {
        public Action<ICodable> onClick;

        public Action<ICodable> onTriggerEnter;

        private ICodable codable;

        /// <summary>
        /// Trigger events need a rigidbody on one side; a kinematic one without gravity keeps the
        /// object where the author put it. BlocklyFactory removes it with this helper.
        /// </summary>
        public void Setup()
        {
            codable = GetComponent<ICodable>();
            if (GetComponent<Rigidbody>() == null)
            {
                Rigidbody body = gameObject.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.useGravity = false;
            }
        }

        private void OnMouseUpAsButton()
        {
            onClick?.Invoke(codable);
        }

        private void OnTriggerEnter(Collider other)
        {
            ICodable otherCodable = other.GetComponentInParent<ICodable>();
            if (otherCodable != null)
            {
                onTriggerEnter?.Invoke(otherCodable);
            }
        }
    }
}
