/*
 * Creates the editor's scene root and its camera, generation and object-controller parts, then
 * hooks them to an input listener and forwards frame updates and commands to them. Setup must run
 * before any other member, because every forwarding method uses a field that Setup assigns.
 * Dispose tears the parts down, destroys the root and this object, and resets EngineObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine
{
    public class EngineMain : MonoBehaviour
    {

        static EngineMain engineMain;

        /// <summary>
        /// Set only after the three parts are built, so Instance returns null while their Setup
        /// calls run; those calls get this object passed in directly.
        /// </summary>
        static bool isInit;

        EngineCamera eCamera;

        EngineGenerate eGenerate;

        EngineObjController eObjController;

        EngineListener listener;

        public GameObject objRoot;
        public static EngineMain Instance
        {
            get
            {
                return isInit ? engineMain : null;
            }

            private set
            {
                engineMain = value;
            }
        }

        public bool ObjHover
        {
            get
            {
                return eObjController.isHovered;
            }

            private set
            {

            }
        }

        public void Setup()
        {
            EngineStatus.CurrentViewMode = Mode.Mode3D;
            EngineStatus.CurrentHoverWindow = Window.Main;
            EngineStatus.Alignment = false;

            engineMain = this;
            // The root gets a Canvas and is shared through EngineObject.root3D; Dispose destroys
            // it.
            objRoot = new GameObject("SceneRoot");
            EngineObject.root3D = objRoot;
            EngineObject.root3D.AddComponent<Canvas>();

            eCamera = new EngineCamera().Setup(this);
            eGenerate = new EngineGenerate().Setup(this);
            eObjController = new EngineObjController().Setup(this);
            isInit = true;

            // Built after isInit, and it receives the camera and controller parts that are already
            // set up.
            listener = new EngineListener();
            listener.Setup(eCamera, eObjController);
        }

        #region outline
        public OutlineEffectMaterial GetOutlineMat()
        {
            return eCamera.GetOutlineMat();
        }

        public OutlineEffect GetOutlineEffect()
        {
            return eCamera.GetOutlineEffect();
        }
        #endregion


        public void AssignGizmoAllignmentObj(RectTransform rect)
        {
            eCamera.AssignGizmoAllignmentObj(rect);
        }

        /// <summary>
        /// Runs the camera's per-frame work after every Update call of the frame.
        /// </summary>
        private void LateUpdate()
        {
            eCamera.LateUpdate();
        }

        public void DestroyMono(MonoBehaviour obj)
        {
            DestroyImmediate(obj);
            obj = null;
        }

        public void DestroyObj(GameObject obj)
        {
            DestroyImmediate(obj);
        }

        public void FocusObject()
        {
            eCamera.FocusTarget();
        }

        public void HomePosition()
        {
            eCamera.HomePosition();
        }

        public void DeleteObject()
        {
            eObjController.RemoveSelectedObject();
        }

        public void ViewAspect()
        {
            eCamera.ViewAspect();
        }

        /// <summary>
        /// Order: the listener first, then the three parts, then the scene root right away via
        /// DestroyImmediate, then this GameObject at frame end via Destroy, and last a reset of
        /// EngineObject's static state.
        /// </summary>
        public void Dispose()
        {
            listener.Dispose();
            eCamera.Dispose();
            eGenerate.Dispose();
            eObjController.Dispose();

            DestroyObj(objRoot.gameObject);
            Destroy(this.gameObject);
            EngineObject.Reset();
        }

    }
}
