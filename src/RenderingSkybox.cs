/*
 * Manages the scene background and a ground shadow plane through RenderSettings. Init loads the
 * default and camera skybox materials and sets ambient light and reflection. UpdateSkybox cancels
 * the previous skybox's texture, video and pending download, then picks a mode: solid color,
 * camera skybox, downloaded image, streamed YouTube video, or downloaded video file. The video
 * object is static, so every instance shares and reuses it, and currentDownloadingID holds the ID
 * of the one pending download, with -1 meaning none.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Engine;
using Garmetor.Data;

public class RenderingSkybox {

    /// <summary>
    /// Created once, on the first video skybox, and reused after that; Dispose destroys it.
    /// </summary>
    public static GameObject videoSkyboxObj;
    
    

    private Material customSkybox;
    private Material defaultSkybox;
    private Material camSkybox;
    private Texture2D skyboxTexture;
    /// <summary>
    /// Holds -1 when no download is pending.
    /// </summary>
    private int currentDownloadingID = -1;

    public void Init() {
        camSkybox = Resources.Load("Skybox/CamSkybox") as Material;
        defaultSkybox = Resources.Load("Skybox/DefaultSkybox") as Material;
        RenderSettings.skybox = defaultSkybox;
        RenderSettings.subtractiveShadowColor = new Color(107, 122, 160);
        RenderSettings.ambientMode = AmbientMode.Flat;
        RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
        RenderSettings.customReflection = Resources.Load("Skybox/Reflection") as Cubemap;
        RenderSettings.reflectionIntensity = 1f;
        // Flat ambient mode applies this single mid-gray to everything.
        RenderSettings.ambientLight = Color.white / 2f;
        RenderSettings.reflectionBounces = 2;
    }

    public void UpdateSkybox(SceneData.Environment environment) {

        // Releases the previously downloaded texture before a new one can replace it.
        if (skyboxTexture != null) Object.Destroy(skyboxTexture);
        // Stops playback but keeps the object, so a later video can reuse it.
        if (videoSkyboxObj != null) videoSkyboxObj.GetComponent<VideoSkybox>().StopVideo();
        // Cancels an unfinished download so its callback cannot overwrite the newly chosen skybox.
        if (currentDownloadingID != -1) DownloadManager.Instance.CancelTask(currentDownloadingID);

        // Skybox None
        if (string.IsNullOrEmpty(environment.scene_skybox_res_id)) {
            EngineStatus.currentSkyboxMode = SkyboxMode.Color;
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            RenderSettings.skybox = defaultSkybox;
            return;
        }

        // Skybox Camera
        if (environment.scene_skybox_res_id == "camera") {
            EngineStatus.currentSkyboxMode = SkyboxMode.Color;
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            RenderSettings.skybox = camSkybox;
            return;
        }

        // Skybox Texture / Video
        Camera.main.clearFlags = CameraClearFlags.Skybox;
        ResourceData skyboxData = DataStorage.Instance.UserResourceData.GetDataById(environment.scene_skybox_res_id) as ResourceData;
        if (skyboxData != null) {
            // Both of these types take the texture path; every other main_type is treated as
            // video.
            if (skyboxData.main_type == "spherical_image" || skyboxData.main_type == "image") { // 360 / Image
                EngineStatus.currentSkyboxMode = SkyboxMode.Texture;
                currentDownloadingID = DownloadManager.Instance.Download(skyboxData.res_url, DownloadHandler.DownloadType.Texture, (progress) => {}, (errorMsg) => {
                    LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);
                }, (texObj, catchfile)  => {
                    skyboxTexture = texObj as Texture2D;
                    if (customSkybox == null) customSkybox = Resources.Load("Skybox/CustomSkybox") as Material;
                    // The shader is looked up by the name stored in the environment, but a texture
                    // is assigned only for the Skybox/Panoramic shader.
                    customSkybox.shader = Shader.Find(environment.shader);
                    if (environment.shader == "Skybox/Panoramic") customSkybox.SetTexture("_MainTex", skyboxTexture);
                    RenderSettings.skybox = customSkybox;
                    currentDownloadingID = -1;
                }, true);
            } else { // Video
                EngineStatus.currentSkyboxMode = SkyboxMode.Video;
                if (customSkybox == null) customSkybox = Resources.Load("Skybox/CustomSkybox") as Material;
                if (skyboxData.sub_type == "youtube") { // Youtube
                    // On the first video, handlers are chained: once setup completes, the URL
                    // starts; once its download completes, playback starts. Later videos skip
                    // setup and call PlayUrl directly. The shader name is read from
                    // EngineStatus.currentSceneData rather than from the environment argument.
                    if (videoSkyboxObj == null) {
                        videoSkyboxObj = new GameObject("VideoSkybox");
                        videoSkyboxObj.transform.SetParent(MainMono.scriptRoot);
                        videoSkyboxObj.AddComponent<VideoSkybox>();
                        VideoSkybox videoSkybox = videoSkyboxObj.GetComponent<VideoSkybox>(); 
                        videoSkybox.OnSetUpComplete += () => {
                            videoSkybox.PlayUrl(skyboxData.res_url, EngineStatus.currentSceneData.environment.shader);
                        };
                        videoSkybox.downloadCompleteEvent += () => {
                            videoSkybox.PlayVideo();
                        };
                        videoSkybox.Setup(customSkybox, environment.shader);
                    } else {
                        videoSkyboxObj.GetComponent<VideoSkybox>().PlayUrl(skyboxData.res_url, EngineStatus.currentSceneData.environment.shader); 
                    }
                    // Set immediately here, unlike the file path below, which waits for its
                    // download to finish.
                    RenderSettings.skybox = customSkybox;
                } else { // Standard or 360
                    // This download's ID is stored so a later update or Dispose can cancel it.
                    currentDownloadingID = DownloadManager.Instance.Download(skyboxData.res_url, DownloadHandler.DownloadType.File, (progress) => {}, (errorMsg) => {
                        LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);
                    }, (www, catchFile)  => {
                        // Plays from catchFile, the second callback argument, rather than from
                        // res_url.
                        if (videoSkyboxObj == null) {
                            videoSkyboxObj = new GameObject("VideoSkybox");
                            videoSkyboxObj.transform.SetParent(MainMono.scriptRoot);
                            videoSkyboxObj.AddComponent<VideoSkybox>();
                            VideoSkybox videoSkybox = videoSkyboxObj.GetComponent<VideoSkybox>(); 
                            videoSkybox.OnSetUpComplete += () => {
                                videoSkybox.PlayUrl(catchFile, EngineStatus.currentSceneData.environment.shader);
                            };
                            videoSkybox.downloadCompleteEvent += () => {
                                videoSkybox.PlayVideo();
                            };
                            videoSkybox.Setup(customSkybox, environment.shader); 
                        } else {
                            videoSkyboxObj.GetComponent<VideoSkybox>().PlayUrl(catchFile, EngineStatus.currentSceneData.environment.shader); 
                        }
                        RenderSettings.skybox = customSkybox;
                        currentDownloadingID = -1;
                    }, true);
                }
            }
        } else {
            // The resource ID is not found in the user's resources, so the default skybox is shown
            // and the failure is logged.
            RenderSettings.skybox = defaultSkybox;
            LogFile.Instance.WriteLog("Skybox Resource Not Found", true);
        }

    }
    
    private GameObject shadowCastPlaneFront;
    public void ShadowPlane(SceneData sceneData) {
        if (shadowCastPlaneFront != null) Object.Destroy(shadowCastPlaneFront);
        // The plane is rebuilt only when ground shadows are enabled and the scene type is not
        // "vr"; otherwise the old plane is simply removed.
        if (sceneData.environment.ground_shadow && sceneData.info.type != "vr") {
            // primitive plane size = 10x10 and must apply scale *10000
            shadowCastPlaneFront = GameObject.CreatePrimitive(PrimitiveType.Plane);
            shadowCastPlaneFront.name = "ShadowCastPlaneFront";
            shadowCastPlaneFront.GetComponent<MeshRenderer>().material.shader = Shader.Find("Custom/ShadowDrawer"); // we want custom shadow caster i.e. alpha matter
            shadowCastPlaneFront.GetComponent<MeshRenderer>().material.SetColor("_Color", sceneData.environment.ground_shadow_color.AsColor());
            shadowCastPlaneFront.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
            // Removes the plane's collider.
            Object.Destroy(shadowCastPlaneFront.GetComponent<Collider>());
            // Placed 0.001 units below y = 0, facing up.
            shadowCastPlaneFront.transform.position = new Vector3(0, -0.001f, 0);
            shadowCastPlaneFront.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            shadowCastPlaneFront.transform.localScale = new Vector3(10000f, 10000f, 10000f);
        }
    }
    
    /// <summary>
    /// Only swaps the material; video playback and any pending download continue.
    /// </summary>
    public void RemoveSkybox() {
        RenderSettings.skybox = defaultSkybox;
    }

    public void Dispose() {
        RenderSettings.skybox = defaultSkybox;
        if (currentDownloadingID != -1) DownloadManager.Instance.CancelTask(currentDownloadingID);
        // Destroys the shared static video object, so a later video skybox has to create and set
        // it up again.
        if (videoSkyboxObj != null) Object.Destroy(videoSkyboxObj);
        if (skyboxTexture != null) Object.Destroy(skyboxTexture);
        if (shadowCastPlaneFront != null) Object.Destroy(shadowCastPlaneFront);
    }
 
}
