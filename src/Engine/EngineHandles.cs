using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Immediate-mode GL drawing of the ground grid. Line positions are computed here; putting them
    /// on screen is the renderer's.
    /// </summary>
    public static class EngineHandles
    {
        /// <summary>
        /// Cells are 1 unit; every tenth line is drawn stronger.
        /// </summary>
        private const float CellSize = 1f;
        private const int MajorEvery = 10;
        private const int HalfLineCount = 100;

        private static Material lineMaterial;

        /// <summary>
        /// The far plane the view camera keeps while the grid is drawn: the same reach the
        /// rendering camera is built with, so the grid's far lines and the 10000-wide shadow plane
        /// both stay in view.
        /// </summary>
        public static float GetGridFarPlane()
        {
            return 100000f;
        }

        /// <summary>
        /// Draws the y = offset.y plane grid around (offset.x, offset.z). The higher the camera
        /// (camOffset), the fainter the thin lines, so from far away only the major lines remain:
        /// thin lines fade out between height 10 and 60.
        /// </summary>
        public static void DrawGrid(Vector3 offset, float camOffset)
        {
            if (lineMaterial == null)
            {
                lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            }

            float height = Mathf.Abs(camOffset - offset.y);
            float minorAlpha = Mathf.Clamp01(1f - (height - 10f) / 50f) * 0.15f;
            Color minorColor = new Color(1f, 1f, 1f, minorAlpha);
            Color majorColor = new Color(1f, 1f, 1f, 0.3f);
            float extent = HalfLineCount * CellSize;

            lineMaterial.SetPass(0);
            GL.PushMatrix();
            GL.MultMatrix(Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one));
            GL.Begin(GL.LINES);
            for (int i = -HalfLineCount; i <= HalfLineCount; i++)
            {
                bool major = i % MajorEvery == 0;
                if (!major && minorAlpha <= 0f)
                {
                    continue;
                }
                GL.Color(major ? majorColor : minorColor);
                float p = i * CellSize;
                GL.Vertex3(p, 0f, -extent);
                GL.Vertex3(p, 0f, extent);
                GL.Vertex3(-extent, 0f, p);
                GL.Vertex3(extent, 0f, p);
            }
            GL.End();
            GL.PopMatrix();
        }
    }
}
