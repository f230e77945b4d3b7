using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// The editor's picture of a light: a small pickable box at the light, and while the light is
    /// selected its reach drawn as GL lines (three rings for a point light, a cone for a spot
    /// light, parallel rays for a directional light).
    /// </summary>
    public class EngineLightGizmo : MonoBehaviour, IGL
    {
        private const int CircleSegments = 32;

        private const float TwoPi = (float)(Math.PI * 2);

        private Light lightCom;

        private bool isShow;

        private Material lineMaterial;

        /// <summary>
        /// Pairs of points in the light's local space, one pair per line.
        /// </summary>
        private readonly List<Vector3> lines = new List<Vector3>();

        public void Setup(GameObject lightObj)
        {
            lightCom = lightObj.GetComponentInChildren<Light>();
            // A light has no renderer, so this box is what clicks and focus find.
            if (lightObj.GetComponent<Collider>() == null)
            {
                lightObj.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            }
            ChangeLightType(true);
            if (EngineGLRenderer.Instance != null)
            {
                EngineGLRenderer.Instance.Add(this);
            }
        }

        /// <summary>
        /// Rebuilds the shape from the light's current type, range and spot angle; call it after
        /// changing any of them. show false hides the shape.
        /// </summary>
        public void ChangeLightType(bool show)
        {
            isShow = show;
            lines.Clear();
            switch (lightCom.type)
            {
                case LightType.Point:
                    AddCircle(Vector3.zero, Vector3.right, Vector3.up, lightCom.range);
                    AddCircle(Vector3.zero, Vector3.up, Vector3.forward, lightCom.range);
                    AddCircle(Vector3.zero, Vector3.right, Vector3.forward, lightCom.range);
                    break;
                case LightType.Spot:
                    float radius = lightCom.range * Mathf.Tan(lightCom.spotAngle * 0.5f * Mathf.Deg2Rad);
                    Vector3 end = Vector3.forward * lightCom.range;
                    AddCircle(end, Vector3.right, Vector3.up, radius);
                    AddLine(Vector3.zero, end + Vector3.right * radius);
                    AddLine(Vector3.zero, end - Vector3.right * radius);
                    AddLine(Vector3.zero, end + Vector3.up * radius);
                    AddLine(Vector3.zero, end - Vector3.up * radius);
                    break;
                default:
                    // Directional: a ring of rays along the light's forward axis.
                    AddCircle(Vector3.zero, Vector3.right, Vector3.up, 0.5f);
                    for (int i = 0; i < 8; i++)
                    {
                        float angle = i * TwoPi / 8;
                        Vector3 start = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * 0.5f;
                        AddLine(start, start + Vector3.forward * 2f);
                    }
                    break;
            }
        }

        private void AddLine(Vector3 a, Vector3 b)
        {
            lines.Add(a);
            lines.Add(b);
        }

        private void AddCircle(Vector3 center, Vector3 axisA, Vector3 axisB, float radius)
        {
            for (int i = 0; i < CircleSegments; i++)
            {
                float a0 = i * TwoPi / CircleSegments;
                float a1 = (i + 1) * TwoPi / CircleSegments;
                AddLine(center + (axisA * Mathf.Cos(a0) + axisB * Mathf.Sin(a0)) * radius,
                    center + (axisA * Mathf.Cos(a1) + axisB * Mathf.Sin(a1)) * radius);
            }
        }

        void IGL.Draw(int cullingMask)
        {
            if (!isShow || !EngineStatus.showLightIcon || !EngineSelection.Objects.Contains(gameObject))
            {
                return;
            }
            if (lineMaterial == null)
            {
                lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            }
            lineMaterial.SetPass(0);
            GL.PushMatrix();
            // Position and rotation only: the light's reach does not scale with the object.
            GL.MultMatrix(Matrix4x4.TRS(lightCom.transform.position, lightCom.transform.rotation, Vector3.one));
            GL.Begin(GL.LINES);
            GL.Color(new Color(1f, 0.92f, 0.4f, 0.8f));
            for (int i = 0; i < lines.Count; i++)
            {
                GL.Vertex(lines[i]);
            }
            GL.End();
            GL.PopMatrix();
        }

        private void OnDestroy()
        {
            if (EngineGLRenderer.Instance != null)
            {
                EngineGLRenderer.Instance.Remove(this);
            }
        }
    }
}
