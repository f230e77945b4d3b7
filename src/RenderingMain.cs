/*
 * Owns the skybox, camera and light helpers and forwards calls to them. Init must be called before
 * any other method, because every other method dereferences fields that Init assigns.
 */
using Garmetor.Data;

public class RenderingMain {
    private RenderingSkybox r_skybox;
    private RenderingLight r_Light;
    private RenderingCamera r_Camera;

    public void Init() {
        r_skybox = new RenderingSkybox();
        r_Camera = new RenderingCamera();
        r_Light = new RenderingLight();
        // Initialized in this order: the skybox first, then the camera, then the light.
        r_skybox.Init();
        r_Camera.Init();
        r_Light.Init();
    }

    public void UpdateSkybox(SceneData.Environment environment) {
        // The skybox code uses Camera.main, so the camera created in Init must still exist when
        // this is called.
        r_skybox.UpdateSkybox(environment);
    }
    
    public void ShadowPlane(SceneData sceneData) {
        r_skybox.ShadowPlane(sceneData);
    }
    
    public void RemoveSkybox() {
        r_skybox.RemoveSkybox();
    }

    public void Dispose() {
        r_skybox.Dispose();
        r_Camera.Dispose();
        r_Light.Dispose();
    }
}
