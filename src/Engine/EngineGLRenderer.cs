using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Sits on the scene camera and draws every registered IGL after the camera has rendered, so
    /// grid lines and curves appear on top of the scene.
    /// </summary>
    public class EngineGLRenderer : MonoBehaviour
    {
        private static EngineGLRenderer instance;

        /// <summary>
        /// Null until a renderer is set up, so IGL owners that start earlier must check it.
        /// </summary>
        public static EngineGLRenderer Instance
        {
            get { return instance; }
        }

        private readonly List<IGL> renderers = new List<IGL>();

        private Camera mcamera;

        public void SetUp(Camera _mcamera)
        {
            mcamera = _mcamera;
            instance = this;
        }

        /// <summary>
        /// Adding the same object twice is ignored, so it is never drawn twice a frame.
        /// </summary>
        public void Add(IGL gl)
        {
            if (!renderers.Contains(gl))
            {
                renderers.Add(gl);
            }
        }

        public void Remove(IGL gl)
        {
            renderers.Remove(gl);
        }

        private void OnPostRender()
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].Draw(mcamera.cullingMask);
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
