/*
 * Lazily created singleton that renders only the skybox into a half-resolution RenderTexture
 * through an extra camera parented to the main camera. The first Instance read subscribes to the
 * engine camera's FOV change event; the camera and texture are made only on the first
 * RenderTexture read, copying the main camera's field of view. Dispose unsubscribes and destroys
 * the camera component.
 */
using UnityEngine;
using Engine;

public class SkyboxCamHelper
{
    public static SkyboxCamHelper Instance
    {
        get
        {
            if (instance == null)
            {
                // Setup runs only when the getter creates the instance; an instance assigned
                // through the setter is not subscribed.
                instance = new SkyboxCamHelper();
                instance.Setup();
            }
            return instance;
        }
        set
        {
            instance = value;
        }
    }
    static SkyboxCamHelper instance;
    public Camera maincam;
    Camera skyboxCam;
    RenderTexture renderTexture;

    public RenderTexture RenderTexture
    {
        get
        {
            // A read after Dispose has destroyed the camera builds a new camera and texture.
            if (skyboxCam == null)
            {
                CreateCam();
            }
            return renderTexture;
        }
        set
        {
            renderTexture = value;
        }
    }

    void Setup()
    {
        AddFovAction();
    }
    void UpdateFOV(float fov)
    {
        // FOV changes before the camera exists are ignored; CreateCam copies the main camera's
        // value instead.
        if (skyboxCam)
            skyboxCam.fieldOfView = fov;
    }

    void ResetRenderTexture(Vector2 vector2)
    {
        renderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 24);
    }

    void CreateCam()
    {
        renderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 24);
        GameObject skyboxCamObject = new GameObject("SkyboxCam");
        skyboxCam = skyboxCamObject.AddComponent<Camera>();
        // A culling mask of 0 draws no objects, and skybox clear flags leave only the sky in the
        // texture.
        skyboxCam.cullingMask = 0;
        skyboxCam.clearFlags = CameraClearFlags.Skybox;
        skyboxCam.nearClipPlane = 0.05f;
        skyboxCam.farClipPlane = 100000;
        skyboxCam.depth = -1;
        skyboxCam.targetTexture = renderTexture;
        GetMainCam();
        skyboxCam.fieldOfView = maincam.fieldOfView;
        Debug.Log(skyboxCam.fieldOfView);
        Debug.Log(maincam.fieldOfView);
        // Parented with zero local position and rotation, the camera follows the main camera's
        // view direction.
        skyboxCamObject.transform.SetParent(maincam.transform);
        skyboxCamObject.transform.localPosition = Vector3.zero;
        skyboxCamObject.transform.localScale = Vector3.zero;
        skyboxCamObject.transform.localEulerAngles = Vector3.zero;
    }

    public void Dispose()
    {
        RemoveFovAction();
        if (skyboxCam)
        {
            GameObject.Destroy(skyboxCam);
        }
    }

    void GetMainCam()
    {
        maincam = Camera.main;
    }
    void AddFovAction()
    {
        EngineCamera.Instance.mouseOrbit.OnFovChange += UpdateFOV;
    }

    void RemoveFovAction()
    {
        EngineCamera.Instance.mouseOrbit.OnFovChange -= UpdateFOV;
    }
}
