using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Marks the renderer on this object for the selection outline. While enabled it is listed in
    /// the camera's OutlineEffect, which the renderer reads to draw the outline.
    /// </summary>
    public class Outline : MonoBehaviour
    {
        public Renderer Renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        protected virtual void OnEnable()
        {
            if (OutlineEffect.Instance != null)
            {
                OutlineEffect.Instance.AddOutline(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (OutlineEffect.Instance != null)
            {
                OutlineEffect.Instance.RemoveOutline(this);
            }
        }
    }
}
