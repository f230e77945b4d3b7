/*
 * Draws all registered Bezier cell groups in immediate mode, after SetUp has registered it with
 * EngineGLRenderer. Each Draw goes through the enabled groups three times: first one line strip
 * through each curve's sampled points, then a cube at every control point, highlighted for
 * selected cells, and last, for selected groups only, a short line from each sampled point to its
 * normal point. Groups add and remove themselves through AddGroup and DelGroup. GetScreenScale is
 * a standalone helper for sizing things in pixels.
 */
using Garmetor.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    public class EngineBezierCurve : IGL
    {
        /// <summary>
        /// Set by SetUp and cleared by Dispose; groups check it for null before unregistering.
        /// </summary>
        private static EngineBezierCurve instance;
        public static EngineBezierCurve Instance
        {
            get { return EngineBezierCurve.instance; }
        }

        private Mesh selectionCube;
        private Mesh hoverSelectionCube;

        private List<EngineBezierCellGroup> groups;

        private Material CurveMaterial;
        private Material NormalMaterial;
        private Material HovereMaterial;

        private Color curveColor;
        private Color normalColor;
        private Color hoverColor;
        public void SetUp()
        {
            if (instance != null)
                Debug.LogWarning("Another instance of GLLinesRenderer aleready exist");
            instance = this;
            curveColor = Color.white;
            hoverColor = Color.yellow;

            // The parsed hex colour replaces the white assigned above.
            ColorUtility.TryParseHtmlString("#578CFB", out curveColor);

            groups = new List<EngineBezierCellGroup>();

            // Each material uses the Unlit/Color shader with its own _Color, and SetPass binds it
            // before each GL or mesh draw.
            CurveMaterial = new Material(Shader.Find("Unlit/Color")) { enableInstancing = true };
            CurveMaterial.SetColor("_Color", curveColor);

            normalColor = Color.white;
            ColorUtility.TryParseHtmlString("#CDEA5E", out normalColor);
            NormalMaterial = new Material(Shader.Find("Unlit/Color")) { enableInstancing = true };
            NormalMaterial.SetColor("_Color", normalColor);

            HovereMaterial = new Material(Shader.Find("Unlit/Color")) { enableInstancing = true };
            HovereMaterial.SetColor("_Color", hoverColor);

            hoverSelectionCube = EngineGraphics.CreateCubeMesh(curveColor, Vector3.zero, 0.7f, 0.2f, 0.2f, 0.2f);
            selectionCube = EngineGraphics.CreateCubeMesh(curveColor, Vector3.zero, 0.7f, 0.2f, 0.2f, 0.2f);

            EngineGLRenderer.Instance.Add(this);
        }
        public void AddGroup(EngineBezierCellGroup group)
        {
            groups.Add(group);
        }
        public void DelGroup(EngineBezierCellGroup group)
        {
            groups.Remove(group);
        }
        public void Draw(int cullingMask)
        {
            DrawWireDisc(Vector3.zero, Quaternion.identity, Vector3.one);
        }
        /// <summary>
        /// Draw passes identity position, rotation and scale, so mtx is the identity and points are
        /// drawn as stored.
        /// </summary>
        void DrawWireDisc(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Matrix4x4 m44 = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            Matrix4x4 mtx = Matrix4x4.TRS(position, Quaternion.identity, scale);

            for (int i = 0; i < groups.Count; i++)
            {
                if (!groups[i].isEnable)
                    continue;

                CurveMaterial.SetPass(0);
                GL.PushMatrix();
                GL.MultMatrix(mtx);

                GL.Begin(GL.LINE_STRIP);
                GL.Color(curveColor);


                // All cells' points go into one strip; a cyclic curve includes every cell's
                // points, an open curve leaves out the last cell's.
                if (groups[i].bezierCurve.isCycle)
                {
                    for (int j = 0; j < groups[i].cells.Count; j++)
                    {
                        for (int k = 0; k < groups[i].bezierCurve.cells[j].pointsToNext.Count; k++)
                        {
                            GL.Vertex(groups[i].bezierCurve.cells[j].pointsToNext[k]);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < groups[i].cells.Count - 1; j++)
                    {
                        for (int k = 0; k < groups[i].bezierCurve.cells[j].pointsToNext.Count; k++)
                        {
                            GL.Vertex(groups[i].bezierCurve.cells[j].pointsToNext[k]);
                        }
                    }
                }

                GL.End();

                GL.PopMatrix();
            }

            for (int i = 0; i < groups.Count; i++)
            {
                if (!groups[i].isEnable)
                    continue;

                // Selected cells use the yellow HovereMaterial; every cube is drawn at scale 0.3
                // with the cell's position and rotation.
                for (int j = 0; j < groups[i].cells.Count; j++)
                {
                    if (groups[i].cells[j].isSelect)
                    {
                        HovereMaterial.SetPass(0);
                        Graphics.DrawMeshNow(selectionCube, Matrix4x4.TRS(groups[i].cells[j].transform.position, groups[i].cells[j].transform.rotation, Vector3.one * 0.3f));
                    }
                    else
                    {
                        CurveMaterial.SetPass(0);
                        Graphics.DrawMeshNow(selectionCube, Matrix4x4.TRS(groups[i].cells[j].transform.position, groups[i].cells[j].transform.rotation, Vector3.one * 0.3f));
                    }
                }
            }
            // Each normal is its own two-vertex strip from a sampled point to normalVector at the
            // same index, so normalVector needs at least as many entries as pointsToNext.
            for (int i = 0; i < groups.Count; i++)
            {
                if (!groups[i].isEnable)
                    continue;

                if (!groups[i].isSelect)
                    continue;

                if (groups[i].bezierCurve.isCycle)
                {
                    for (int j = 0; j < groups[i].cells.Count; j++)
                    {
                        for (int k = 0; k < groups[i].bezierCurve.cells[j].pointsToNext.Count; k++)
                        {
                            NormalMaterial.SetPass(0);
                            GL.PushMatrix();
                            GL.MultMatrix(mtx);
                            GL.Begin(GL.LINE_STRIP);
                            GL.Color(normalColor);
                            GL.Vertex(groups[i].bezierCurve.cells[j].pointsToNext[k]);
                            GL.Vertex(groups[i].bezierCurve.cells[j].normalVector[k]);
                            GL.End();
                            GL.PopMatrix();
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < groups[i].cells.Count - 1; j++)
                    {
                        for (int k = 0; k < groups[i].bezierCurve.cells[j].pointsToNext.Count; k++)
                        {
                            NormalMaterial.SetPass(0);
                            GL.PushMatrix();
                            GL.MultMatrix(mtx);
                            GL.Begin(GL.LINE_STRIP);
                            GL.Color(normalColor);
                            GL.Vertex(groups[i].bezierCurve.cells[j].pointsToNext[k]);
                            GL.Vertex(groups[i].bezierCurve.cells[j].normalVector[k]);
                            GL.End();
                            GL.PopMatrix();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns world units per pixel at position, times 90. Orthographic: view height
        /// 2·orthographicSize over pixel height; e.g. size 5 on a 1000-pixel view gives 10/1000·90
        /// = 0.9. Perspective: the frustum height at the point's depth along the camera's forward
        /// axis, over pixel height.
        /// </summary>
        public static float GetScreenScale(Vector3 position, Camera camera)
        {
            float height = camera.pixelHeight;
            if (camera.orthographic)
            {
                return camera.orthographicSize * 2f / height * 90f;
            }
            var t = camera.transform;
            var distance = Vector3.Dot(position - t.position, t.forward);
            var scale = 2.0f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / height * 90f;
            return scale;
        }

        /// <summary>
        /// Clears only the static instance, so Instance returns null afterwards.
        /// </summary>
        public void Dispose()
        {
            instance = null;
        }
    }
}
