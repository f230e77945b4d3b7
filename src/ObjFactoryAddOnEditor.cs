/*
 * Applies per-type finishing steps to an object after the attribute modifiers have run on it.
 * AddOn switches on the resource's main type to a video, curve, camera or web view handler,
 * skipping them for objects whose ObjTag marks them missing, and then puts the whole hierarchy on
 * the Default layer. The video handler treats YouTube-style URLs, which may rewrite stored
 * transform and type data, apart from other sources, which link a movie player to 2D rect changes.
 */
using UnityEngine;
using Vuplex.WebView;
using Newtonsoft.Json.Linq;

public class ObjFactoryAddOnEditor : IObjFactoryAddOn
{
    public void AddOn(GameObject gameObject, Garmetor.Data.ObjectData objectData)
    {
        //若為異常物件則忽略其他設定
        if (!gameObject.GetComponent<ObjTag>().isMissing)
        {
            // Main types not listed here get no extra step.
            switch (objectData.resourceData.main_type)
            {
                case "video":
                    Pharse_Video(gameObject, objectData);
                    break;
                case "curve":
                    Pharse_Curve(gameObject);
                    break;
                case "camera":
                    Pharse_Camera(gameObject);
                    break;
                case "webview":
                    Pharse_WebView(gameObject);
                    break;
            }
        }

        // The layer is set even for missing objects.
        Pharse_Layer(gameObject, "Default");
    }

    //遞迴設定所有子物件的layer
    private void Pharse_Layer(GameObject obj, string layerName)
    {
        // Depth-first: each child call repeats the assignment for its own children, so every
        // descendant ends on the same layer.
        obj.layer = LayerMask.NameToLayer(layerName);
        foreach (Transform child in obj.transform)
        {
            Pharse_Layer(child.gameObject, layerName);
        }
    }

    private void Pharse_Video(GameObject gameObject, Garmetor.Data.ObjectData objectData)
    {
        // Any of the three substrings sends the object down the web view path; every other URL is
        // handled as a file played by MoviePlayerItem.
        if (objectData.resourceData.res_url.Contains("youtu.be/") || //youtu.be/
            objectData.resourceData.res_url.Contains("www.youtube") || //www.youtube.com/
            objectData.resourceData.res_url.Contains("youtube.com/embed/")) //www.youtube.com/embed/
        {
            //Loop修改
            if (objectData.typeAttr["is_loop"] != null)
            {
                // Only 3D objects are repositioned. Both the stored data and the live transform
                // are updated, so the adjusted values are what get saved later.
                if (objectData.generalAttr.obj_type == "3d")
                {
                    // Video Size設定 先以寬度比例做基準 => 貼圖比例16:9
                    Vector3 pos = objectData.transformAttr.transform[0].AsVec3();
                    Vector3 scl = objectData.transformAttr.transform[2].AsVec3();
                    //如果youtube來源比例不是16:9的話
                    pos.y -= 0.046f * scl.y;
                    scl.y *= 0.666f;
                    objectData.transformAttr.transform[2] = scl.AsString();
                    gameObject.transform.localScale = objectData.transformAttr.transform[2].AsVec3();
                    
                    objectData.transformAttr.transform[0] = pos.AsString();
                    gameObject.transform.position = objectData.transformAttr.transform[0].AsVec3();
                }
                
                var isShowController = false;
                // A missing or true show_controller both give true; only an explicit false hides
                // the controller.
                if (objectData.typeAttr["show_controller"] == null || (bool)objectData.typeAttr["show_controller"] == true)
                    isShowController = true;
                
                // typeAttr is replaced wholesale, which drops is_loop, so a later pass over the
                // same data skips the transform adjustment above.
                objectData.typeAttr = new Newtonsoft.Json.Linq.JObject
                {
                    {"show_controller", isShowController}
                };
            }
            // Runs for every YouTube-style URL, whether or not is_loop was present.
            gameObject.GetComponentInChildren<DefaultPointerInputDetector>().enabled = false;
        }
        else
        {
            // The player is expected on the first child of the object.
            MoviePlayerItem player = gameObject.transform.GetChild(0).GetComponent<MoviePlayerItem>();
            //2D視訊拉伸時同步
            if (objectData.generalAttr.obj_type == "2d")
            {
                //重置前因為size被重設為0 會導致資料被覆蓋 因此最後做
                RectTransformBroker rectBroker = gameObject.AddComponent<RectTransformBroker>();
                // The handler keeps the player sized to the rect on every later size change, not
                // only the first.
                rectBroker.onRectChanged += () => {
                    player.Resize2D(gameObject.GetComponent<RectTransform>().sizeDelta);
                };
            }

            //decoder的部分需要設定否則VR會有問題
            player.rawImage.raycastTarget = false;
        }
    }

    private void Pharse_Camera(GameObject gameObject)
    {
        // Registers this object as the engine's camera; its renderers are visible only while the
        // view aspect is third person.
        gameObject.AddComponent<DrawCameraPortSystem>();
        Engine.EngineObject.cameraObj = gameObject;
        foreach (var mr in gameObject.GetComponentsInChildren<Renderer>())
        {
            mr.enabled = Engine.EngineStatus.currentViewAspect== Engine.ViewAspect.Third;
        }
    }

    private void Pharse_Curve(GameObject gameObject)
    {
        Engine.EngineBezierCellGroup engineBezierCellGroup = gameObject.AddComponent<Engine.EngineBezierCellGroup>();
        //被隱藏的物件不會執行AddComponent的Awake，因而不會被歸類在EngineStatus.curveDic。所以執行完也要隱藏
        gameObject.SetActive(true);
        engineBezierCellGroup.SetUp(gameObject.GetComponent<BezierCurve>());
        // The enabled flag follows the stored active value, because the object was forced active
        // above.
        engineBezierCellGroup.isEnable = gameObject.GetComponent<ObjTag>().objectData.generalAttr.active;
    }

    private void Pharse_WebView(GameObject gameObject)
    {
        gameObject.GetComponentInChildren<DefaultPointerInputDetector>().enabled = false;
    }
}
