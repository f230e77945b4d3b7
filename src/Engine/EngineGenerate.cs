using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Builds the engine's helpers that are not tied to the view camera: the curve drawer and the
    /// thumbnail camera ("ObjectImageCamera", found by name by ModelImage). Setup must follow the
    /// EngineCamera's, whose GL renderer the curve drawer joins.
    /// </summary>
    public class EngineGenerate
    {
        private EngineMain main;

        private EngineBezierCurve bezierCurve;

        private GameObject objectImageCamera;

        public EngineGenerate Setup(EngineMain _main)
        {
            main = _main;

            bezierCurve = new EngineBezierCurve();
            bezierCurve.SetUp();

            objectImageCamera = new GameObject("ObjectImageCamera");
            objectImageCamera.transform.SetParent(main.transform);
            Camera snapshotCamera = objectImageCamera.AddComponent<Camera>();
            snapshotCamera.clearFlags = CameraClearFlags.SolidColor;
            snapshotCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            // Never renders to the screen; ObjectImageSnapshot renders it on demand.
            snapshotCamera.enabled = false;
            objectImageCamera.AddComponent<ObjectImageSnapshot>();
            return this;
        }

        public void Dispose()
        {
            if (EngineGLRenderer.Instance != null)
            {
                EngineGLRenderer.Instance.Remove(bezierCurve);
            }
            bezierCurve.Dispose();
            main.DestroyObj(objectImageCamera);
        }
    }
}
