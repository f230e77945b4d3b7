/*
 * Draws the frustum of sceneCamera with immediate-mode GL calls: translucent quads fill the near
 * and/or far clip planes, and lines trace the four side edges and both plane outlines. Start
 * resolves the camera, sets both colors and builds the material, and OnRenderObject needs that
 * material, so Start must have run first unless a material was assigned beforehand. On every
 * render pass OnRenderObject asks GetCorners for fresh corner arrays, so moving the camera or
 * changing its field of view shows up at once. The frustum is drawn only while the main camera is
 * rendering.
 */
using UnityEngine;

public class DrawCameraPortSystem : MonoBehaviour {
        
    public Camera sceneCamera;
    public Vector3[] farClipPlaneCorners;
    public Vector3[] nearClipPlaneCorners;
    public Material material;
    public Color lineColor;
    public Color boxColor;

    void Start () {
        if (sceneCamera == null) {
            sceneCamera = gameObject.GetComponent<Camera>();
        }
                
        // Both colors are overwritten here, so values set in the Inspector never survive Start.
        // The two colors share an RGB value, but the box color has a very low alpha, so the filled
        // planes stay faint behind the opaque lines.
        ColorUtility.TryParseHtmlString("#CECECEFF", out lineColor);
        ColorUtility.TryParseHtmlString("#CECECE14", out boxColor);                

        CreateLineMaterial();
    }

    void CreateLineMaterial() {
        // The Unity object bool check keeps a material that is already assigned and builds one
        // only when none exists.
        if (!material) {
            // Unity has a built-in shader that is useful for drawing
            // simple colored things.
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            material = new Material(shader);
            // The generated material is kept out of the hierarchy and is not saved with the scene.
            material.hideFlags = HideFlags.HideAndDontSave;
            // Turn on alpha blending
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Turn backface culling off
            material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            // Turn off depth writes
            material.SetInt("_ZWrite", 0);
        }
    }

    /// <summary>
    /// Chooses which clip plane or planes get a filled quad; the edge lines are drawn for both
    /// planes in every state.
    /// </summary>
    public enum DrawState {
        DrawFarClipPlane,
        DrawNearClipPlane,
        DrawAll
    }

    public DrawState drawState;

    // 呼叫Render Buffer時會觸發，因此不需於其它地方執行。
    private bool isDrawActivate = true;

    // Will be called after all regular rendering is done
    void OnRenderObject() {
        if (!isDrawActivate) return;

        // OnRenderObject runs for every camera that renders, including the Scene view. Without
        // this check the frustum would be drawn into each of those views as well.
        if (Camera.current != Camera.main) return;
                
        // Recomputed on every draw from sceneCamera's current transform, field of view, aspect and
        // clip distances.
        farClipPlaneCorners = GetCorners(sceneCamera.farClipPlane);
        nearClipPlaneCorners = GetCorners(sceneCamera.nearClipPlane);

        // Apply the line material
        material.SetPass(0);

        // No ortho or identity matrix is loaded, so the vertices below are world positions
        // projected through the matrices of the camera currently rendering.
        GL.PushMatrix();
        GL.Begin(GL.QUADS);

        // Draw A/B/C/D
        switch (drawState) {
            case DrawState.DrawFarClipPlane:
                GL.Color(boxColor);
                // Corners go in the order 0, 1, 3, 2 (top-left, top-right, bottom-right,
                // bottom-left), which walks the rectangle's perimeter. The order 0, 1, 2, 3 would
                // cross the diagonal and produce a twisted quad.
                GL.Vertex3(farClipPlaneCorners[0].x, farClipPlaneCorners[0].y, farClipPlaneCorners[0].z);
                GL.Vertex3(farClipPlaneCorners[1].x, farClipPlaneCorners[1].y, farClipPlaneCorners[1].z);
                GL.Vertex3(farClipPlaneCorners[3].x, farClipPlaneCorners[3].y, farClipPlaneCorners[3].z);
                GL.Vertex3(farClipPlaneCorners[2].x, farClipPlaneCorners[2].y, farClipPlaneCorners[2].z);
                break;
            case DrawState.DrawNearClipPlane:
                GL.Color(boxColor);
                GL.Vertex3(nearClipPlaneCorners[0].x, nearClipPlaneCorners[0].y, nearClipPlaneCorners[0].z);
                GL.Vertex3(nearClipPlaneCorners[1].x, nearClipPlaneCorners[1].y, nearClipPlaneCorners[1].z);
                GL.Vertex3(nearClipPlaneCorners[3].x, nearClipPlaneCorners[3].y, nearClipPlaneCorners[3].z);
                GL.Vertex3(nearClipPlaneCorners[2].x, nearClipPlaneCorners[2].y, nearClipPlaneCorners[2].z);
                break;
                case DrawState.DrawAll:
                GL.Color(boxColor);
                GL.Vertex3(farClipPlaneCorners[0].x, farClipPlaneCorners[0].y, farClipPlaneCorners[0].z);
                GL.Vertex3(farClipPlaneCorners[1].x, farClipPlaneCorners[1].y, farClipPlaneCorners[1].z);
                GL.Vertex3(farClipPlaneCorners[3].x, farClipPlaneCorners[3].y, farClipPlaneCorners[3].z);
                GL.Vertex3(farClipPlaneCorners[2].x, farClipPlaneCorners[2].y, farClipPlaneCorners[2].z);
                // Both quads are submitted inside the same GL.QUADS batch, and each group of four
                // vertices forms one quad.
                GL.Color(boxColor);
                GL.Vertex3(nearClipPlaneCorners[0].x, nearClipPlaneCorners[0].y, nearClipPlaneCorners[0].z);
                GL.Vertex3(nearClipPlaneCorners[1].x, nearClipPlaneCorners[1].y, nearClipPlaneCorners[1].z);
                GL.Vertex3(nearClipPlaneCorners[3].x, nearClipPlaneCorners[3].y, nearClipPlaneCorners[3].z);
                GL.Vertex3(nearClipPlaneCorners[2].x, nearClipPlaneCorners[2].y, nearClipPlaneCorners[2].z);
                break;
        }

        GL.End();
        // Lines take vertex pairs: 4 side edges plus 4 far-plane edges plus 4 near-plane edges
        // make 24 vertices and 12 segments.
        GL.Begin(GL.LINES);                

        // Draw Near-Far
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[0]);
        GL.Vertex(farClipPlaneCorners[0]);
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[1]);
        GL.Vertex(farClipPlaneCorners[1]);
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[2]);
        GL.Vertex(farClipPlaneCorners[2]);
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[3]);
        GL.Vertex(farClipPlaneCorners[3]);

        // Draw Far-Far
        GL.Color(lineColor);
        // The outline follows the same 0, 1, 3, 2 perimeter as the quads and closes back to corner
        // 0.
        GL.Vertex(farClipPlaneCorners[0]);
        GL.Vertex(farClipPlaneCorners[1]);
        GL.Color(lineColor);
        GL.Vertex(farClipPlaneCorners[1]);
        GL.Vertex(farClipPlaneCorners[3]);
        GL.Color(lineColor);
        GL.Vertex(farClipPlaneCorners[3]);
        GL.Vertex(farClipPlaneCorners[2]);
        GL.Color(lineColor);
        GL.Vertex(farClipPlaneCorners[2]);
        GL.Vertex(farClipPlaneCorners[0]);

        // Draw ## 
        GL.Color(lineColor);
        // Outline of the near plane, in the same corner order as the far plane.
        GL.Vertex(nearClipPlaneCorners[0]);
        GL.Vertex(nearClipPlaneCorners[1]);
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[1]);
        GL.Vertex(nearClipPlaneCorners[3]);
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[3]);
        GL.Vertex(nearClipPlaneCorners[2]);
        GL.Color(lineColor);
        GL.Vertex(nearClipPlaneCorners[2]);
        GL.Vertex(nearClipPlaneCorners[0]);

        GL.End();
        // Restores the matrices saved by PushMatrix, so later rendering is unaffected.
        GL.PopMatrix();
    }
  
    /// <summary>
    /// Returns the world-space corners of the view rectangle at the given distance along the
    /// camera's forward axis. Index 0 is top-left, 1 is top-right, 2 is bottom-left and 3 is
    /// bottom-right, seen from the camera. The math assumes a perspective camera; fieldOfView is
    /// the vertical angle.
    /// </summary>
    Vector3[] GetCorners(float distance) {

        Vector3[] corners = new Vector3[4];

        // Half of the vertical field of view, in radians. For example, 60 degrees becomes 30
        // degrees, which is about 0.5236 rad.
        float fov = sceneCamera.fieldOfView * 0.5f * Mathf.Deg2Rad;
        float aspect = sceneCamera.aspect;

        // The results are half-extents measured from the rectangle's center. At distance 10 with a
        // 60-degree fov, height = 10 × tan 30° ≈ 5.77, and with a 16:9 aspect width ≈ 10.26.
        float height = distance * Mathf.Tan(fov);
        float width = height * aspect;

        // A
        corners[0] = sceneCamera.transform.position - (sceneCamera.transform.right * width);
        corners[0] += sceneCamera.transform.up * height;
        corners[0] += sceneCamera.transform.forward * distance;

        // B
        corners[1]  = sceneCamera.transform.position + (sceneCamera.transform.right * width);
        corners[1] += sceneCamera.transform.up * height;
        corners[1] += sceneCamera.transform.forward * distance;

        // C
        corners[2]  = sceneCamera.transform.position - (sceneCamera.transform.right * width);
        corners[2] -= sceneCamera.transform.up * height;
        corners[2] += sceneCamera.transform.forward * distance;

        //D
        corners[3]  = sceneCamera.transform.position + (sceneCamera.transform.right * width);
        corners[3] -= sceneCamera.transform.up * height;
        corners[3] += sceneCamera.transform.forward * distance;

        return corners;
    }

}
