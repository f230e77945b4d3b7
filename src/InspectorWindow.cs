/*
 * Builds and tears down the editor panels shown in an inspector for the currently selected scene
 * object. Setup subscribes to selection and name-change events. Each selection change clears the
 * panel through CleanEditor and, when something is selected, rebuilds it through CreateEditor.
 * CreateEditor picks editor prefabs from prefabEditor by EditorTypes index, going by the object's
 * ObjTag types and the current edit mode. In element mode it adds property editors; in the other
 * mode it adds behaviour and event editors built from the click events bound to the object. The
 * name field writes renames back with undo records, and Dispose removes what Setup subscribed and
 * clears the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using UnityEngine.UI;
using Behaviour;
using HotKey;
using Garmetor.Data;
using Newtonsoft.Json.Linq;

/// <summary>
/// Setup must run before the window is used, since the event handlers and listeners it wires are
/// what drive every rebuild, and Dispose is its counterpart.
/// </summary>
public class InspectorWindow : MonoBehaviour
{
    public EditMediator editMediator;
    public AddBehavPanel addBehavPanelPrefab;
    public AddEventPanel addEventPanelPrefab;
    /// <summary>
    /// Indexed by casting an EditorTypes value to int, so the list order must match the enum order
    /// exactly. For example, EditorTypes.Material is 2, so prefabEditor[2] must hold the material
    /// editor prefab. WebView is 33, so every enum value is usable only if the list has at least 34
    /// entries.
    /// </summary>
    public List<GameObject> prefabEditor = new List<GameObject>();
    /// <summary>
    /// Every editor and add panel created here is parented under this scroll view's content with
    /// worldPositionStays false, so it takes the content's layout instead of keeping its prefab
    /// world position.
    /// </summary>
    public ScrollRect scrollView;
    /// <summary>
    /// CleanEditor finds old editors by searching this transform's children for CanFoldEditor, so
    /// it clears only editors that sit beneath it and carry that component.
    /// </summary>
    public Transform panel;

    //物件名稱的欄位
    public InputFieldPlus selectObjName;

    //選取的物件
    public GameObject nowSelectObj;

    // editor index
    enum EditorTypes
    {
        Transform,
        RectTransform,
        Material,
        Material2D,
        Gif,
        TextObj,
        Animation,
        Lighting,
        Audio,
        VRCam,
        Bezier,
        BezierCell,
        Quiz,
        QuizOrderSetting,
        PointCard,
        Point,
        Scratch,
        SceneChange,
        SkyboxSwitch,
        PhoneCall,
        SendEmail,
        OpenWeb,
        AnimationSwitch,
        Transparent,
        PlayMusic,
        ShowObject,
        TTS,
        LookAt,
        SpecifyTime,
        Gyro,
        Scene,
        Blockly,
        Movie,
        WebView,
    }

    public Button replaceButton;
    public bool openAnimation = true;
    public bool openDisplay = true;
    public bool openFacing = true;
    public bool openWeb = true;
    public bool openPhone = true;
    public bool openEmail = true;
    public bool openScene = true;
    public bool openSkybox = true;
    public bool openTransparent = true;
    public bool openTTS = true;
    private AddBehavPanel addBehavPanel = null;
    private AddEventPanel addEventPanel = null;
    /// <summary>
    /// Set by OnSelectionChanged and read by CreateEditor. RefreshInspector does not update it, so
    /// a refresh keeps the value from the last selection change.
    /// </summary>
    private bool isMutipleSelect = false;
    /// <summary>
    /// These flags limit the shared event editors to one each per build. CreateEditor clears them
    /// before building, and most are cleared again by the matching editor's OnDelete callback, so
    /// that editor can be created anew.
    /// </summary>
    private bool hasTTSEditor = false;
    private bool hasPlayAnimation = false;
    private bool hasPlayMusicEditor = false;
    private bool hasShowObjectEditor = false;
    private bool hasLookAtEditor = false;

    /// <summary>
    /// The two handlers go on static events that outlive this component, so Dispose must remove
    /// them. OnSelectionChanged also guards against being called on a destroyed window.
    /// </summary>
    public void Setup(EditMediator _editMediator)
    {
        editMediator = _editMediator;

        // for deselected & new object selected
        EngineSelection.OnSelectChange += OnSelectionChanged;

        // for return from Variables panel
        EngineObject.OnNameChanged += OnChangeSelectObjectName;
        // Both the value-changed and the end-edit listener lead to the same rename-with-undo path,
        // and each compares the text with the stored name first.
        this.selectObjName.onValueChanged.AddListener(OnSetSelectObjectName);
        this.selectObjName.onEndEdit.AddListener(OnSetSelectObjectNameEndEdit);

        this.replaceButton.onClick.AddListener(() =>
        {
            OnReplaceObject();
        });
    }

    /// <summary>
    /// Refresh inspector
    /// </summary>
    /// <param name="emptySelectObj"> only use when delete object</param>
    public void RefreshInspector(bool emptySelectObj)
    {
        // With emptySelectObj true, nowSelectObj is cleared, so CreateEditor returns at once and
        // the panel stays empty after CleanEditor. With false, the same object's editors are
        // rebuilt from scratch.
        if (emptySelectObj)
        {
            nowSelectObj = null;
        }

        CleanEditor();
        CreateEditor();
    }

    /// <summary>
    /// 創造在Inspector上編輯物件的editor
    /// </summary>
    private void OnSelectionChanged(List<GameObject> preTargetObjs, List<GameObject> targetObjs)
    {
        // Unity's overloaded equality reports a destroyed component as null, so a handler still
        // subscribed after this window is destroyed returns here instead of touching destroyed UI.
        if (this == null)
        {
            return;
        }

        // Only the count matters here; with two or more targets CreateEditor later shows the
        // shared multiple-selection editor instead of per-object editors.
        isMutipleSelect = targetObjs.Count() > 1;

        // 清空Inspector上的editor
        CleanEditor();

        if (targetObjs.Count > 0)
        {
            // Only the first target drives the name field and the editors. For a multiple
            // selection, the other targets reach the editor only through isMutipleSelect.
            nowSelectObj = targetObjs[0];
        }
        else
        {
            nowSelectObj = null;
        }

        if (nowSelectObj != null)
        {
            // The name can be edited only for objects that are neither the VR camera nor a module
            // or empty item. The field's visibility is set separately by AttachToNameText.
            selectObjName.interactable =
                !IsVRCamera(nowSelectObj) && !IsModuleItem(nowSelectObj);
        }
        else
        {
            selectObjName.interactable = false;
        }

        // 創造editor
        if (nowSelectObj != null)
        {
            CreateEditor();
        }
    }

    /// <summary>
    /// 清除目前正在編輯的editor
    /// </summary>
    public void CleanEditor()
    {
        // Destroy takes effect at the end of the frame, so until then the old editors still exist
        // alongside any that are created in the same call; they are switched off first, so none of
        // them updates for a selection that is gone.
        foreach (var item in panel.GetComponentsInChildren<CanFoldEditor>())
        {
            item.gameObject.SetActive(false);
            Destroy(item.gameObject);
        }

        if (addBehavPanel != null)
        {
            Destroy(addBehavPanel.gameObject);
            addBehavPanel = null;
        }
        if (addEventPanel != null)
        {
            Destroy(addEventPanel.gameObject);
            addEventPanel = null;
        }
        replaceButton.gameObject.SetActive(false);
        selectObjName.gameObject.SetActive(false);
    }

    /// <summary>
    /// 建立可編輯項目的所有editor
    /// </summary>
    private void CreateEditor()
    {
        // Reached with null after RefreshInspector(true) or a deselection, in which case the panel
        // stays as CleanEditor left it.
        if (nowSelectObj == null)
        {
            return;
        }

		// Replacement is allowed only for an object that is not the camera, not the scene, not
		// part of any point card, and only while no quiz is in use. This must be set before
		// AttachToNameText, which shows or hides the button from this value.
		replaceButton.interactable = !IsVRCamera(nowSelectObj) && !IsScene(nowSelectObj) && (IsPointCardItem() == 0) &&  !HotKeyReader.Instance.usingQuiz;

        // clear repeat event
        hasTTSEditor = false;
        // CleanEditor does not reset these flags, so they are cleared here, at the start of every
        // build, before any shared event editor is created.
        hasPlayMusicEditor = false;
        hasShowObjectEditor = false;
        hasLookAtEditor = false;
        hasPlayAnimation = false;

        // 3d
        if (EngineStatus.currentEditMode == EditMode.Element)
        {
            // VRCamera
            if (nowSelectObj.GetComponent<ObjTag>().subType == "camera")
            {
                // This branch tests subType "camera" and adds a plain transform editor first.
                // CreateCameraEditor then adds the VR camera editor only if mainType is also
                // "camera", so an object matching only the subType gets just the transform editor.
                var cameraEditor = Instantiate(prefabEditor[(int)EditorTypes.Transform]);
                cameraEditor.transform.SetParent(scrollView.content, false);
                AttachToNameText();
                CreateCameraEditor();
            }
            else if (nowSelectObj.GetComponent<ObjTag>().mainType == "scene")
            {
                // A scene in element mode gets only the name field and the scene editor; the other
                // property editors below are skipped.
                AttachToNameText();
                CreateSceneEditor();
            }
            else if(isMutipleSelect)
            {
                // Multiple selection skips AttachToNameText, so the name field and replace button
                // stay hidden as CleanEditor left them.
                MutipleObjElementGenerator();
            }
            else
            {
                // Each Create call checks its own condition, so only the editors matching this
                // object appear. Because each new editor is appended as the last child of the
                // content, this call order is also the top-to-bottom display order.
                AttachToNameText();
                CreateTransformEditor();
                CreateRectTransformEditor();
                CreateMaterialEditor();
                CreateMaterial2DEditor();
                CreateAnimationEditor();
                CreateTextEditor();
                CreateLightingEditor();
                CreateGifEditor();
                CreateAudioEditor();
                CreateMovieEditor();
                CreateWebViewEditor();
                CreateBezierEditorEditor();
                CreateBezierCellEditorEditor();
                CreateBlocklyEditor();
                CreateQuizEditorEditor();
                CreatePointCardEditor();
                CreateScratchCardEditor();
                CreatePointEditor();
            }
        }
        else
        {
            // In the event-editing mode every object, scene included, gets the name field before
            // any editor is added.
            AttachToNameText();

            if (nowSelectObj.GetComponent<ObjTag>().mainType == "scene")
            {
                // A scene gets the add-event panel. The time and gyro editors are added only when
                // their trigger already holds at least one event.
                CreateAddEventEditor();
                if (TriggerBroker.Instance.timeTrigger.timeEvents.Count > 0)
                {
                    CreateSpecifyTimeEditor();
                }
                if (TriggerBroker.Instance.gyroTrigger.gyroEvents.Count > 0)
                {
                    CreateGyroEditor();
                }
            }
            else
            {
                // behav editor
                CreateAddBehaviourEditor();
                // event behav editor
                var objId = nowSelectObj.GetComponent<ObjTag>().obj_id;
                // This replaces the broker's shared click-event list, for all objects and not just
                // the selected one, with a filtered copy. Skybox events stay only if their
                // skyboxID resolves to a ResourceData, scene events stay only if they point to a
                // scene other than the current one, and every other event stays only if HasTarget
                // is true. The pruning happens on every rebuild in this mode.
                TriggerBroker.Instance.clickTrigger.clickEvents = TriggerBroker.Instance.clickTrigger.clickEvents.Where(
                    item =>
                {
                    var result = false;
                    if (item.ev is EventSkybox)
                    {
                        // The is-test also yields false when GetDataById returns null, so an
                        // unknown skybox id drops the event.
                        result = DataStorage.Instance.UserResourceData.GetDataById((item.ev as EventSkybox).skyboxID) is ResourceData;
                    }
                    else if (item.ev is EventScene)
                    {
                        // Exclude current scene
                        var toScene = Engine.EngineStatus.currentProjectData.scenes.Where(
                                e => e != EngineStatus.currentSceneData)
                            .ToList();
                        result = false;
                        // Linear search of the other scenes by id. For example, with project
                        // scenes A, B and C and B current, toScene is [A, C], so an event
                        // targeting B or an unknown id is dropped, while one targeting C is kept.
                        for (int i = 0; i < toScene.Count; i++)
                        {
                            if (toScene[i].info.id == (item.ev as EventScene).sceneID)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        result = item.ev.HasTarget();
                    }
                    return result;
                }).ToList();
                
                // Events are sorted into one bucket per kind. The GetType comparisons match exact
                // types only, so an instance of a subclass of one of these event types falls into
                // no bucket.
                var addSceneChangeEvents = new List<object>();
                var addPhoneCallEvents = new List<object>();
                var addSendEmailEvents = new List<object>();
                var addOpenWebEvents = new List<object>();
                var addPlayAnimationEvents = new List<object>();
                var addPlayMusicEvents = new List<object>();
                var addShowObjectEvents = new List<object>();
                var addTTSEvents = new List<object>();
                var addFacingEvents = new List<object>();
                var addSkyboxSwitchEvents = new List<object>();
                var addTransparentEvents = new List<object>();

                foreach (var item in TriggerBroker.Instance.clickTrigger.clickEvents)
                {
                    // Only events bound to the selected object's obj_id are shown. Events of other
                    // objects were still subject to the pruning above.
                    if (item.objID == objId)
                    {
                        if (item.ev.GetType() == typeof(EventScene))
                        {
                            addSceneChangeEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventDial))
                        {
                            addPhoneCallEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventEmail))
                        {
                            addSendEmailEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventURL))
                        {
                            addOpenWebEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventAnimation))
                        {
                            addPlayAnimationEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventMedia))
                        {
                            addPlayMusicEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventDisplay))
                        {
                            addShowObjectEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventTTS))
                        {
                            addTTSEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventFacing))
                        {
                            addFacingEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventSkybox) && EngineStatus.currentSceneData.info.type == "vr")
                        {
                            addSkyboxSwitchEvents.Add(item);
                        }
                        else if (item.ev.GetType() == typeof(EventTransparent))
                        {
                            addTransparentEvents.Add(item);
                        }
                    }
                }

                // Empty buckets create nothing. The calls run after the add-behaviour panel was
                // created, so these editors are appended below it, in the order of these checks.
                if (addSceneChangeEvents.Count > 0)
                {
                    CreateSceneChangeEditor(addSceneChangeEvents);
                }
                if (addPhoneCallEvents.Count > 0)
                {
                    CreatePhoneCallEditor(addPhoneCallEvents);
                }
                if (addSendEmailEvents.Count > 0)
                {
                    CreateSendEmailEditor(addSendEmailEvents);
                }
                if (addOpenWebEvents.Count > 0)
                {
                    CreateOpenWebEditor(addOpenWebEvents);
                }
                if (addPlayAnimationEvents.Count > 0)
                {
                    CreatePlayAnimationEditor(addPlayAnimationEvents);
                }
                if (addPlayMusicEvents.Count > 0)
                {
                    CreatePlayMusicEditor(addPlayMusicEvents);
                }
                if (addShowObjectEvents.Count > 0)
                {
                    CreateShowObjectEditor(addShowObjectEvents);
                }
                if (addTTSEvents.Count > 0)
                {
                    CreateTTSEditor(addTTSEvents);
                }
                if (addFacingEvents.Count > 0)
                {
                    CreateLookAtEditor(addFacingEvents);
                }
                if (addSkyboxSwitchEvents.Count > 0)
                {
                    CreateSkyboxSwitchEditor(addSkyboxSwitchEvents);
                }
                if (addTransparentEvents.Count > 0)
                {
                    CreateTransparentEditor(addTransparentEvents);
                }
            }
        }
    }

    /// <summary>
    /// A multiple selection gets one shared editor chosen by view mode: the 3D transform editor or
    /// the 2D rect transform editor. Any other view mode adds nothing.
    /// </summary>
    private void MutipleObjElementGenerator()
    {
        GameObject inspectorEle;

        if (EngineStatus.CurrentViewMode == Mode.Mode3D)
        {
            inspectorEle = Instantiate(prefabEditor[(int)EditorTypes.Transform]);
        }
        else if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            inspectorEle = Instantiate(prefabEditor[(int)EditorTypes.RectTransform]);
        }
        else
        {
            return;
        }

        inspectorEle.transform.SetParent(scrollView.content, false);
    }

    private void AttachToNameText()
    {
        // Shows the replace button only when CreateEditor has already made it interactable, so the
        // button stays hidden for cameras, scenes, point-card parts or while a quiz is in use. The
        // name field is always shown here and is then filled from the object's stored name and its
        // GameObject name.
        replaceButton.gameObject.SetActive(replaceButton.interactable);
        selectObjName.gameObject.SetActive(true);

        // name is filed data
        selectObjName.text = nowSelectObj.GetComponent<EngineTag>().ObjectData.generalAttr.obj_name.UnicodeToString();

        // object name is # + filedNameID
        selectObjName.SetText(nowSelectObj.name);
    }

    /// <summary>
    /// 建立TransformEditor
    /// </summary>
    public void CreateTransformEditor()
    {
        // Added only for objects whose ObjTag obj_type is "3d"; 2D objects get
        // CreateRectTransformEditor instead.
        if (nowSelectObj.GetComponent<ObjTag>().obj_type == "3d")
        {
            var transformEditor = Instantiate(prefabEditor[(int)EditorTypes.Transform]);
            transformEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// create RectTransformEditor
    /// </summary>
    public void CreateRectTransformEditor()
    {
        // 2D objects other than the "empty" main type get this editor, and it receives a reference
        // back to this window.
        if (nowSelectObj.GetComponent<ObjTag>().obj_type == "2d" && nowSelectObj.GetComponent<ObjTag>().mainType != "empty")
        {
            var editor =
                Instantiate(prefabEditor[(int)EditorTypes.RectTransform]);
            editor.transform.SetParent(scrollView.content, false);
            editor.GetComponent<TransformEditor2D>().inspectorWindow = this;
        }
    }

    /// <summary>
    /// create BezierEditorEditor
    /// </summary>
    public void CreateBezierEditorEditor()
    {
        // Chosen by component presence rather than by ObjTag types, as are the bezier cell and
        // quiz editors below.
        if (nowSelectObj.GetComponent<EngineBezierCellGroup>() != null)
        {
            var editor =
                Instantiate(prefabEditor[(int)EditorTypes.Bezier]);
            editor.transform.SetParent(scrollView.content, false);
        }
    }

    ///<summary>
    ///create BezierCellEditorEditor
    ///</summary>
    public void CreateBezierCellEditorEditor()
    {
        if (nowSelectObj.GetComponent<EngineBezierCell>() != null)
        {
            var editor =
                Instantiate(prefabEditor[(int)EditorTypes.BezierCell]);

            editor.transform.SetParent(scrollView.content, false);
        }
    }

    public void CreateQuizEditorEditor()
    {
        if (nowSelectObj.GetComponent<Quiz>() != null)
        {
            var editor =
                Instantiate(prefabEditor[(int)EditorTypes.Quiz]);

            editor.transform.SetParent(scrollView.content, false);
        }
    }

    public void CreateLightingEditor()
    {
        // Like the audio, video and webview editors below, this one is chosen by matching the
        // ObjTag mainType alone.
        if (nowSelectObj.GetComponent<ObjTag>().mainType == "light")
        {
            var lightingEditor = Instantiate(prefabEditor[(int)EditorTypes.Lighting]);
            lightingEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立CameraEditor
    /// </summary>
    public void CreateCameraEditor()
    {
        // Checks mainType, while CreateEditor chose the camera branch by subType; both must be
        // "camera" for this editor to appear.
        if (nowSelectObj.GetComponent<ObjTag>().mainType == "camera")
        {
            var cameraEditor = Instantiate(prefabEditor[(int)EditorTypes.VRCam]);
            cameraEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立 UI TextEditor
    /// </summary>
    public void CreateTextEditor()
    {
        // Text and button objects get a text editor only if at least one TextObj is found on the
        // object or its children; with none, nothing is added.
        if (nowSelectObj.GetComponent<ObjTag>().mainType == "text" || nowSelectObj.GetComponent<ObjTag>().mainType == "button")
        {
            if (nowSelectObj.GetComponentsInChildren<TextObj>().Length != 0)
            {
                var textEditor = Instantiate(prefabEditor[(int)EditorTypes.TextObj]);
                textEditor.transform.SetParent(scrollView.content, false);
            }
        }
    }

    /// <summary>
    /// 建立 Audio
    /// </summary>
    public void CreateAudioEditor()
    {
        if (nowSelectObj.GetComponent<ObjTag>().mainType == "audio")
        {
            var audioEditor = Instantiate(prefabEditor[(int)EditorTypes.Audio]);
            audioEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立 Movie
    /// </summary>
    public void CreateMovieEditor()
    {
        if (nowSelectObj.GetComponent<ObjTag>().mainType == "video")
        {
            var editor = Instantiate(prefabEditor[(int)EditorTypes.Movie]);
            editor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立 WebView
    /// </summary>
    public void CreateWebViewEditor()
    {
        if (nowSelectObj.GetComponent<ObjTag>().mainType == "webview")
        {
            var editor = Instantiate(prefabEditor[(int)EditorTypes.WebView]);
            editor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立材質編輯器
    /// </summary>
    public void CreateMaterialEditor()
    {
        // Requires a model that is not marked missing and that has at least one renderer listed on
        // its EngineTag, so a model with no renderers gets no material editor.
        if ((nowSelectObj.GetComponent<ObjTag>().mainType == "model") && (nowSelectObj.GetComponent<ObjTag>().isMissing == false) && (nowSelectObj.GetComponent<EngineTag>().renderers.ToArray().Length != 0))
        {
            var materialEditor = Instantiate(prefabEditor[(int)EditorTypes.Material]);
            materialEditor.transform.SetParent(scrollView.content, false);
        }
    }

    public void CreateMaterial2DEditor()
    {
        // Only in the 3D view, and only for non-gif images. Gif images are handled by
        // CreateGifEditor instead.
        if (EngineStatus.CurrentViewMode == Mode.Mode3D
            && nowSelectObj.GetComponent<ObjTag>().mainType == "image" && nowSelectObj.GetComponent<ObjTag>().subType != "gif")
        {
            var material2DEditor = Instantiate(prefabEditor[(int)EditorTypes.Material2D]);
            material2DEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立動畫編輯器
    /// </summary>
    public void CreateAnimationEditor()
    {
        // The null check comes first and short-circuits, so GetClipCount is called only when an
        // animation component exists. A model with zero clips gets no editor.
        if ((nowSelectObj.GetComponent<ObjTag>().mainType == "model") && (nowSelectObj.GetComponent<EngineTag>().animationComponent != null) && (nowSelectObj.GetComponent<EngineTag>().animationComponent.GetClipCount() > 0))
        {
            var animationEditor = Instantiate(prefabEditor[(int)EditorTypes.Animation]);
            animationEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// 建立 gif editor
    /// </summary>
    public void CreateGifEditor()
    {
        if (nowSelectObj.GetComponent<ObjTag>().subType == "gif")
        {
            var gifEditor = Instantiate(prefabEditor[(int)EditorTypes.Gif]);
            gifEditor.transform.SetParent(scrollView.content, false);
        }
    }

    /// <summary>
    /// Unlike the shared editors further down, this creates one editor per scene-change event and
    /// hands each its own wrapped event through SetUp. The phone, email, web, transparency and
    /// skybox builders work the same way.
    /// </summary>
    public void CreateSceneChangeEditor(List<object> wrapEvents)
    {
        foreach (var item in wrapEvents)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.SceneChange]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<SwitchScene>().SetUp(this, item);
        }
    }

    public void CreatePhoneCallEditor(List<object> wrapEvents)
    {
        foreach (var item in wrapEvents)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.PhoneCall]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<PhoneCall>().SetUp(this, item);
        }
    }

    public void CreateSendEmailEditor(List<object> wrapEvents)
    {
        foreach (var item in wrapEvents)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.SendEmail]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<SendEmail>().SetUp(this, item);
        }
    }

    public void CreateBlocklyEditor()
    {
        string mainType = nowSelectObj.GetComponent<ObjTag>().mainType;
        string subType = nowSelectObj.GetComponent<ObjTag>().subType;
        // Blockly is offered only for non-missing 3D objects that are not module or empty items,
        // not the camera, scene, curve, curve cell, webview or youtube types, and only while the
        // editor mediator reports no active extended inspector window.
        if ((nowSelectObj.GetComponent<ObjTag>().isMissing == false) && nowSelectObj.GetComponent<ObjTag>().objectData.generalAttr.obj_type == "3d" && IsModuleItem(nowSelectObj) == false && mainType != "camera" && mainType != "scene" && mainType != "curve" && subType != "youtube" && mainType != "curve_cell" && mainType != "webview" && editMediator.GetActiveExtInspectorWindow() == false)
        {
            var blocklyEditor = Instantiate(prefabEditor[(int)EditorTypes.Blockly]);
            blocklyEditor.transform.SetParent(scrollView.content, false);
        }

    }

    public void CreateOpenWebEditor(List<object> wrapEvents)
    {
        foreach (var item in wrapEvents)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.OpenWeb]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<OpenWeb>().SetUp(this, item);
        }
    }

    public void CreateTransparentEditor(List<object> wrapEvents)
    {
        foreach (var item in wrapEvents)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.Transparent]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<Transparent>().SetUp(this, item);
        }
    }

    public void CreateSkyboxSwitchEditor(List<object> wrapEvents)
    {
        foreach (var item in wrapEvents)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.SkyboxSwitch]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<SwitchSkybox>().SetUp(this, item);
        }
    }

    /// <summary>
    /// Creates a single editor for all of the object's animation events and passes it the whole
    /// list. The flag blocks a second one until its OnDelete callback clears it or the next build
    /// resets it.
    /// </summary>
    public void CreatePlayAnimationEditor(List<object> wrapEvents)
    {
        if (!hasPlayAnimation)
        {
            hasPlayAnimation = true;
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.AnimationSwitch]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<AnimationSwitch>().OnDelete += (GameObject obj) =>
            {
                hasPlayAnimation = false;
            };
            newBehavEditor.GetComponent<AnimationSwitch>().SetUp(this, nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// Unlike the other shared editors, no OnDelete handler is attached here, so the flag stays set
    /// until CreateEditor resets it.
    /// </summary>
    public void CreatePlayMusicEditor(List<object> wrapEvents)
    {
        if (!hasPlayMusicEditor)
        {
            hasPlayMusicEditor = true;
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.PlayMusic]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
        }
    }

    public void CreateShowObjectEditor(List<object> wrapEvents)
    {
        if (!hasShowObjectEditor)
        {
            hasShowObjectEditor = true;
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.ShowObject]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<DisplayObj>().OnDelete += (GameObject obj) =>
            {
                hasShowObjectEditor = false;
            };
            newBehavEditor.GetComponent<DisplayObj>().SetUp(this, nowSelectObj, wrapEvents);
        }
    }

    public void CreateTTSEditor(List<object> wrapEvents)
    {
        if (!hasTTSEditor)
        {
            hasTTSEditor = true;
            var TTSEditor = Instantiate(prefabEditor[(int)EditorTypes.TTS]);
            TTSEditor.transform.SetParent(scrollView.content, false);
            TTSEditor.GetComponent<TTS>().OnDelete += (GameObject obj) =>
            {
                hasTTSEditor = false;
            };
            TTSEditor.GetComponent<TTS>().SetUp(this, nowSelectObj, wrapEvents);
        }
    }

    public void CreateLookAtEditor(List<object> wrapEvents)
    {
        if (!hasLookAtEditor)
        {
            hasLookAtEditor = true;
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.LookAt]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<Facing>().OnDelete += (GameObject obj) =>
            {
                hasLookAtEditor = false;
            };
            newBehavEditor.GetComponent<Facing>().SetUp(this, nowSelectObj, wrapEvents);
        }
    }

    /// <summary>
    /// Clears the whole panel and, when item is not null, shows only the quiz order editor for the
    /// given quiz and question. A null item leaves the panel empty.
    /// </summary>
    public void CreateQuizOrderSetting(Quiz quiz, QuestionTemplate item)
    {
        CleanEditor();
        if (item != null)
        {
            var newBehavEditor = Instantiate(prefabEditor[(int)EditorTypes.QuizOrderSetting]);
            newBehavEditor.transform.SetParent(scrollView.content, false);
            newBehavEditor.GetComponent<QuizOrderSettingEditor>().GetTargetObj(quiz, item);

            if (addBehavPanel != null)
            {
                addBehavPanel.transform.SetAsLastSibling();
            }
        }
    }
    /// <summary>
    /// Always adds the scene editor with no type check; callers must make sure the selection is a
    /// scene.
    /// </summary>
    public void CreateSceneEditor()
    {
        var newEditor = Instantiate(prefabEditor[(int)EditorTypes.Scene]);
        newEditor.transform.SetParent(scrollView.content, false);
        newEditor.GetComponent<SceneEditor>().Setup(this);
    }

    // create point editor
    public void CreatePointEditor()
    {
        // Added only when IsPointCardItem reports the selection as a point (2) of some point card
        // and the object is not marked missing.
        var objType = nowSelectObj.GetComponent<ObjTag>().mainType;
        if ((nowSelectObj.GetComponent<ObjTag>().isMissing == false)
        && (IsPointCardItem() == 2))
        {
            var pointEditor =
                Instantiate(prefabEditor[(int)EditorTypes.Point]);
            pointEditor.transform.SetParent(scrollView.content, false);
        }
    }
    // create point card editor
    public void CreatePointCardEditor()
    {
        var objType = nowSelectObj.GetComponent<ObjTag>().mainType;
        // Point-card modules get this editor along with a reference back to this window;
        // scratch-card modules get the scratch editor below instead.
        if ((nowSelectObj.GetComponent<ObjTag>().isMissing == false)
        && objType == "module" && nowSelectObj.GetComponent<ObjTag>().subType == "point_card")
        {
            var editor =
                Instantiate(prefabEditor[(int)EditorTypes.PointCard]);
            editor.transform.SetParent(scrollView.content, false);
            editor.GetComponent<PointCardEditor>().inspectorWindow = this;
        }
    }
    // create scratch card editor
    public void CreateScratchCardEditor()
    {
        var objType = nowSelectObj.GetComponent<ObjTag>().mainType;
        if ((nowSelectObj.GetComponent<ObjTag>().isMissing == false)
        && objType == "module" && nowSelectObj.GetComponent<ObjTag>().subType == "scratch_card")
        {
            var editor =
                Instantiate(prefabEditor[(int)EditorTypes.Scratch]);
            editor.transform.SetParent(scrollView.content, false);
        }
    }
    /// <summary>
    /// 建立AddBehaviourEditor
    /// </summary>
    public void CreateAddBehaviourEditor()
    {
        // Any existing add panel of either kind is destroyed first, so at most one add panel
        // exists. A new one is created only for objects outside point cards that are neither
        // buttons nor modules. SetAsLastSibling places it last at creation time; editors appended
        // later by CreateEditor end up below it.
        if (addBehavPanel != null)
        {
            Destroy(addBehavPanel.gameObject);
            addBehavPanel = null;
        }
        if (addEventPanel != null)
        {
            Destroy(addEventPanel.gameObject);
            addEventPanel = null;
        }
        if (IsPointCardItem() == 0 && nowSelectObj.GetComponent<ObjTag>().mainType != "button" && nowSelectObj.GetComponent<ObjTag>().mainType != "module")
        {
            addBehavPanel = Instantiate(addBehavPanelPrefab).GetComponent<AddBehavPanel>();
            addBehavPanel.Setup(this, nowSelectObj);
            addBehavPanel.transform.SetParent(scrollView.content, false);
            // A request from the panel to promote a subscription opens the payment popup through
            // CreateSubscriptionPop.
            addBehavPanel.OnPromoteSubscribe += CreateSubscriptionPop;

            addBehavPanel.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Same replace-then-create pattern as the add-behaviour panel, but with no type condition, so
    /// a scene in the event mode always gets the add-event panel.
    /// </summary>
    public void CreateAddEventEditor()
    {
        if (addEventPanel != null)
        {
            Destroy(addEventPanel.gameObject);
            addEventPanel = null;
        }

        if (addBehavPanel != null)
        {
            Destroy(addBehavPanel.gameObject);
            addBehavPanel = null;
        }

        addEventPanel = Instantiate(addEventPanelPrefab).GetComponent<AddEventPanel>();

        addEventPanel.Setup(this, nowSelectObj);
        addEventPanel.transform.SetParent(scrollView.content, false);
        addEventPanel.OnPromoteSubscribe += CreateSubscriptionPop;

        addEventPanel.transform.SetAsLastSibling();
    }

    /// <summary>
    /// SetUp runs before parenting, and the component is returned so a caller can work with the new
    /// time editor directly.
    /// </summary>
    public SpecifyTime CreateSpecifyTimeEditor()
    {
        var newEditor = Instantiate(prefabEditor[(int)EditorTypes.SpecifyTime]);
        newEditor.GetComponent<SpecifyTime>().SetUp(this);
        newEditor.transform.SetParent(scrollView.content, false);
        return newEditor.GetComponent<SpecifyTime>();
    }

    /// <summary>
    /// Same as CreateSpecifyTimeEditor, for the gyro trigger.
    /// </summary>
    public Gyro CreateGyroEditor()
    {
        var newEditor = Instantiate(prefabEditor[(int)EditorTypes.Gyro]);
        newEditor.GetComponent<Gyro>().SetUp(this);
        newEditor.transform.SetParent(scrollView.content, false);
        return newEditor.GetComponent<Gyro>();
    }

    /// <summary>
    /// 0:isNotPointCardItem  1:cardObj  2:pointObj
    /// </summary>
    private int IsPointCardItem()
    {
        // Walks the PointCard components found on the object and its ancestors. For each card it
        // returns 1 if the selection is that card's cardObj, or 2 if it is one of the card's point
        // objects. The first match wins, and with no match, or no card at all, the result is 0.
        if (nowSelectObj.GetComponentsInParent<Garmetor.Module.PointCard>().Length > 0)
        {
            foreach (var item in nowSelectObj.GetComponentsInParent<Garmetor.Module.PointCard>())
            {
                if (item.cardObj == nowSelectObj)
                {
                    return 1;
                }
                else
                {
                    foreach (var pItem in item.points)
                    {
                        if (pItem.pointObj == nowSelectObj)
                        {
                            return 2;
                        }
                    }
                }
            }
        }

        return 0;
    }


    /// <summary>
    /// 替換物件編輯
    /// </summary>
    public void OnReplaceObject()
    {

        // In the 2D view the picker is limited to video, image and text; otherwise an empty filter
        // list is passed. A null selection from the popup does nothing, and the chosen data is
        // cast to ResourceData before the object is replaced within the hierarchy.
        SelectPopup popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        List<string> filterTypes = new List<string>();
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            filterTypes = new List<string>(new string[] { "video", "image", "text" });
        }

        popup.SetUp(filterTypes, null, new List<GameObject>(), (UnitData unitData) =>
        {
            if (unitData == null)
            {
                return;
            }

            EngineReplacement.ReplaceObj(nowSelectObj, unitData as ResourceData, editMediator.GetHierarchy());
        }, (GameObject obj) =>
        {
            return;
        });
    }

    /// <summary>
    /// 如果Variable Panel 改了物件名稱，要反應到Inspector
    /// </summary>
    private void OnChangeSelectObjectName(EngineTag objName)
    {
        // The match is by the selected object's own EngineTag, so only a rename of that object
        // updates this field.
        if ((nowSelectObj != null && objName == nowSelectObj.GetComponent<EngineTag>()))
        {
            selectObjName.text = objName.ObjectData.generalAttr.obj_name;
        }
    }

    /// <summary>
    /// 當Inspector改了物件名稱，要反應到Variable Panel
    /// </summary>
    private void OnSetSelectObjectName(string value)
    {
        // Runs each time the field reports a changed value. The compare skips the write when the
        // text already equals the stored name, and each real change becomes its own undo record.
        var objectData = nowSelectObj.GetComponent<EngineTag>().ObjectData;
        if (value != objectData.generalAttr.obj_name)
        {
            // The snapshot is taken before SetName so the undo record holds the old state, and the
            // after-snapshot is read from the same data once the name is set.
            var pre = objectData.ToJson();
            nowSelectObj.GetComponent<EngineTag>().SetName(value);
            EngineUndoHelper.RecordModify(new List<EngineUndoHelper.ModifyCatch>
            {
                new EngineUndoHelper.ModifyCatch
                {
                    obj = nowSelectObj,
                    preJSON = pre,
                    aftJSON = objectData.ToJson()
                }
            });
        }
    }

    private void OnSetSelectObjectNameEndEdit(string value)
    {
        // When the value-changed path has already applied the name, the compare fails and nothing
        // is recorded. A record is made only if the final text still differs from the stored name.
        var objectData = nowSelectObj.GetComponent<EngineTag>().ObjectData;
        var pre = objectData.ToJson();
        if (value != objectData.generalAttr.obj_name)
        {
            nowSelectObj.GetComponent<EngineTag>().SetName(value);
            EngineUndoHelper.RecordModify(new List<EngineUndoHelper.ModifyCatch>
            {
                new EngineUndoHelper.ModifyCatch
                {
                    obj = nowSelectObj,
                    preJSON = pre,
                    aftJSON = objectData.ToJson()
                }
            });
        }
    }

    /// <summary>
    /// 判斷是否符合分鏡頭VR鏡頭
    /// </summary>
    private bool IsVRCamera(GameObject obj)
    {
        // The camera is recognised by mainType alone.
        if (obj.GetComponent<ObjTag>().mainType == "camera")
        {
            return true;
        }
        return false;
    }

    private bool IsScene(GameObject obj)
    {
        if (obj.GetComponent<ObjTag>().mainType == "scene")
        {
            return true;
        }
        return false;
    }
    private bool IsModuleItem(GameObject obj)
    {
        // Both module and empty objects count as module items, which locks the name field and
        // excludes them from Blockly.
        if (obj.GetComponent<ObjTag>().mainType == "module" || obj.GetComponent<ObjTag>().mainType == "empty")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// active 右側編輯視窗
    /// </summary>
    public void ActiveExtInspectorWindowRight()
    {
        // Plain pass-through to the mediator, so editors holding this window can open the
        // right-side panel without a mediator reference.
        editMediator.ActiveExtInspectorWindowRight();
    }

    /// <summary>
    /// 關閉右側編輯視窗
    /// </summary>
    public void DeactiveExtInspectorWindowRight()
    {
        editMediator.DeactiveExtInspectorWindowRight();
    }

    /// <summary>
    /// 創建付費方案說明彈窗
    /// </summary>
    private void CreateSubscriptionPop()
    {
        // Opens the subscription URL from the first SettingData entry when the subscribe button is
        // pressed, so that data list must hold at least one entry.
        PopupView.ShowAlarmPopup("Payment/SubscriptionPromot", "Generic/TitleNormal",
                () => Application.OpenURL((DataStorage.Instance.SettingData.GetAllData()[0] as SettingData).SUBSCRIPTION_URL),
                "Generic/ButtonSubscription", "Generic/ButtonCancel");
    }

    /// <summary>
    /// Clear
    /// </summary>
    public void Dispose()
    {
        // Resets the edit mode to element before removing exactly the handlers and listeners that
        // Setup added, and then clears the panel.
        EngineStatus.currentEditMode = EditMode.Element;

        EngineSelection.OnSelectChange -= OnSelectionChanged;
        EngineObject.OnNameChanged -= OnChangeSelectObjectName;

        this.selectObjName.onValueChanged.RemoveListener(OnSetSelectObjectName);
        this.selectObjName.onEndEdit.RemoveListener(OnSetSelectObjectNameEndEdit);

        CleanEditor();
    }
}
