using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Sits on the scene camera and keeps the outlines to draw this frame. Drawing them is the
    /// renderer's.
    /// </summary>
    public class OutlineEffect : MonoBehaviour
    {
        private static OutlineEffect instance;

        public static OutlineEffect Instance
        {
            get { return instance; }
        }

        public Color lineColor = new Color(1f, 0.6f, 0f, 1f);

        public float lineThickness = 2f;

        private readonly List<Outline> outlines = new List<Outline>();

        public List<Outline> Outlines
        {
            get { return outlines; }
        }

        private void Awake()
        {
            instance = this;
            // Outlines enabled before the effect existed are picked up here.
            foreach (Outline outline in FindObjectsOfType<Outline>())
            {
                if (outline.enabled)
                {
                    AddOutline(outline);
                }
            }
        }

        public void AddOutline(Outline outline)
        {
            if (!outlines.Contains(outline))
            {
                outlines.Add(outline);
            }
        }

        public void RemoveOutline(Outline outline)
        {
            outlines.Remove(outline);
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
