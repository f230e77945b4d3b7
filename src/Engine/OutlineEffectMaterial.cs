using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// The outline pass of the scene camera. distRenderTexture receives the camera image with the
    /// outlines; it stays null until a renderer fills it, and readers check for that.
    /// </summary>
    public class OutlineEffectMaterial : MonoBehaviour
    {
        private static OutlineEffectMaterial instance;

        public static OutlineEffectMaterial Instance
        {
            get { return instance; }
        }

        public RenderTexture distRenderTexture;

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Outlines only the index-th renderer of target (its EngineTag.renderers order, which is
        /// the order the material list uses) and turns the outline off on the others. An index
        /// outside the list leaves every outline off.
        /// </summary>
        public void EnableRendererIndex(int index, GameObject target)
        {
            List<Renderer> renderers = target.GetComponent<EngineTag>().renderers;
            for (int i = 0; i < renderers.Count; i++)
            {
                OutlineMaterial outline = renderers[i].GetComponent<OutlineMaterial>();
                if (outline != null)
                {
                    outline.enabled = i == index;
                }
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
