/*
 * Builds a fresh perspective camera at a fixed pose and tags it MainCamera, so Camera.main (which
 * RenderingSkybox and DrawCameraPortSystem depend on) resolves to it. Dispose destroys its
 * GameObject and requires Init to have run first.
 */
using UnityEngine;

public class RenderingCamera {
    private Camera mainCam;

    public void Init() {
        Color col_skyblue;
        ColorUtility.TryParseHtmlString("#13171E", out col_skyblue);
        
        mainCam = new GameObject("Main Camera").AddComponent<Camera>();
        mainCam.transform.SetParent(null);
        mainCam.transform.position = new Vector3(0f, 2.11f, -4.53f);
        // Pitched 25 degrees downward from a point above and behind the origin, so it looks toward
        // the origin area.
        mainCam.transform.rotation = Quaternion.Euler(25f, 0f, 0f);
        mainCam.transform.localScale = new Vector3(1f, 1f, 1f);
        mainCam.clearFlags = CameraClearFlags.SolidColor;
        mainCam.backgroundColor = col_skyblue;
        mainCam.orthographic = false;
        mainCam.fieldOfView = 60f;
        mainCam.nearClipPlane = 0.05f;
        mainCam.farClipPlane = 100000f;
        // Only objects on the Default layer are rendered.
        mainCam.cullingMask = LayerMask.GetMask("Default");
        // Camera.main looks up this tag, so removing it would break skybox updates and the frustum
        // drawing.
        mainCam.tag = "MainCamera";
        mainCam.gameObject.AddComponent<AudioListener>();
    }

    public void Dispose() {
        // Throws if Init was never called, because mainCam would still be null.
        Object.Destroy(mainCam.gameObject);
    }
}
