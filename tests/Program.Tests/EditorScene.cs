using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Engine;
using Garmetor.Data;
using UnityEngine;

/// <summary>
/// The edit page as its prefabs give it: the page and its five panels (with the panels' own parts
/// and the item templates their lists copy) and the engine's gizmo root, handed to Resources; the
/// editor is then entered through MainMono.ChangeToEditPage → EditState → EditView → EditMediator.
/// </summary>
public static class EditorScene
{
    static bool prefabsSet;
    static readonly Assembly program = typeof(EditMediator).Assembly;

    /// <summary>
    /// Gives each empty widget field its widget and each empty part of the program's own (a panel's
    /// hierarchy, resource box, inspector …) a child holding it, filled the same way; lists and
    /// arrays start empty, as Unity deserialises them. Fields pointing up the tree stay empty.
    /// </summary>
    public static void Fill(Component view, int depth = 0)
    {
        // On a page every object is a UI object, with a RectTransform.
        foreach (FieldInfo field in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.FieldType == typeof(GameObject) && field.GetValue(view) as GameObject == null)
            {
                GameObject child = new GameObject(field.Name, typeof(RectTransform));
                child.transform.SetParent(view.transform);
                field.SetValue(view, child);
            }
            else if (field.FieldType == typeof(GameObject) && !(((GameObject)field.GetValue(view)).transform is RectTransform))
            {
                ((GameObject)field.GetValue(view)).AddComponent<RectTransform>();
            }
        }
        MainScene.FillWidgets(view);
        // An input field shows its text in a Text child.
        foreach (FieldInfo field in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(view) is UnityEngine.UI.InputField input && input.textComponent == null)
            {
                GameObject text = new GameObject("Text", typeof(RectTransform));
                text.transform.SetParent(input.transform);
                input.textComponent = text.AddComponent<UnityEngine.UI.Text>();
            }
        }
        // A scroll view holds its viewport and content.
        foreach (UnityEngine.UI.ScrollRect scroll in view.GetComponentsInChildren<UnityEngine.UI.ScrollRect>(true))
        {
            if (scroll.content == null)
            {
                scroll.viewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
                scroll.viewport.SetParent(scroll.transform);
                scroll.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
                scroll.content.SetParent(scroll.viewport);
            }
        }
        foreach (FieldInfo field in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type type = field.FieldType;
            object value = field.GetValue(view);
            if (value != null && type.Assembly == program && type.IsClass && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // A serialisable group of widgets (e.g. a panel's root and content) gets its widgets.
                FillGroup(value, view.transform);
                continue;
            }
            if (value != null && !(value is UnityEngine.Object o && o == null))
            {
                continue;
            }
            if (type.IsArray)
            {
                field.SetValue(view, Array.CreateInstance(type.GetElementType(), 0));
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                Type item = type.GetGenericArguments()[0];
                // Art lists (icons by type) hold an entry for every kind; the art itself is blank.
                for (int i = 0; (item == typeof(Sprite) || item == typeof(Texture)) && i < 20; i++)
                {
                    list.Add(null);
                }
                field.SetValue(view, list);
            }
            else if (type.Assembly == program && typeof(Component).IsAssignableFrom(type) && Ancestor(view.transform.parent, type) != null)
            {
                // A part that names the part holding it (a row its list, a list its panel).
                field.SetValue(view, Ancestor(view.transform.parent, type));
            }
            else if (depth < 3 && type.Assembly == program && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                && !typeof(BasicUI).IsAssignableFrom(type))
            {
                GameObject child = new GameObject(field.Name, typeof(RectTransform));
                child.transform.SetParent(view.transform);
                Component part = child.AddComponent(type);
                field.SetValue(view, part);
                if (part is UnityEngine.UI.InputField input)
                {
                    GameObject text = new GameObject("Text", typeof(RectTransform));
                    text.transform.SetParent(child.transform);
                    input.textComponent = text.AddComponent<UnityEngine.UI.Text>();
                }
                Fill(part, depth + 1);
                if (part is InfinityScroll)
                {
                    Fill(child.GetComponent<UnityEngine.UI.ScrollRect>(), depth + 1);
                }
            }
        }
    }

    static UnityEngine.UI.Button[] Buttons(Transform parent, int count)
    {
        UnityEngine.UI.Button[] buttons = new UnityEngine.UI.Button[count];
        for (int i = 0; i < count; i++)
        {
            GameObject button = new GameObject("Button" + i, typeof(RectTransform));
            button.transform.SetParent(parent);
            buttons[i] = button.AddComponent<UnityEngine.UI.Button>();
        }
        return buttons;
    }

    static Component Ancestor(Transform from, Type type)
    {
        for (Transform t = from; t != null; t = t.parent)
        {
            if (t.GetComponent(type) != null)
            {
                return t.GetComponent(type);
            }
        }
        return null;
    }

    static void FillGroup(object group, Transform parent)
    {
        foreach (FieldInfo field in group.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type type = field.FieldType;
            if (field.GetValue(group) == null && typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Component).Assembly && !type.IsAbstract)
            {
                GameObject child = new GameObject(field.Name, typeof(RectTransform));
                child.transform.SetParent(parent);
                field.SetValue(group, type == typeof(Transform) || type == typeof(RectTransform) ? child.GetComponent(type) : child.AddComponent(type));
            }
        }
    }

    /// <summary>
    /// A template object holding T (filled), under parent, inactive as a prefab sample is.
    /// </summary>
    public static GameObject Template<T>(Transform parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(parent);
        Fill(go.AddComponent<T>());
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Gives the object children up to a Text at the index the code reads its label from.
    /// </summary>
    public static UnityEngine.UI.Text Labelled(Transform parent, int index)
    {
        while (parent.childCount < index)
        {
            new GameObject("Part", typeof(RectTransform)).transform.SetParent(parent);
        }
        GameObject label = new GameObject("Label", typeof(RectTransform));
        label.transform.SetParent(parent);
        label.transform.SetSiblingIndex(index);
        return label.AddComponent<UnityEngine.UI.Text>();
    }

    static T Panel<T>(string path) where T : Component
    {
        T view = TestHost.Prefab<T>("Page/EditPage/" + path);
        Fill(view);
        return view;
    }

    public static void SetPrefabs()
    {
        HomePage.SetPopupPrefabs();
        if (prefabsSet)
        {
            return;
        }
        prefabsSet = true;
        TestHost.Prefab<EditView>("Page/EditPage/EditPage");

        LeftPanel left = Panel<LeftPanel>("LeftPanel");
        left.hierarchy.infinityScroll3D.itemTemplate = Template<HierarchyItem>(left.hierarchy.transform);
        left.hierarchy.infinityScroll3D.itemTemplate.GetComponent<HierarchyItem>().mode = Mode.Mode3D;
        left.hierarchy.infinityScroll2D.itemTemplate = Template<HierarchyItem>(left.hierarchy.transform);
        left.hierarchy.infinityScroll2D.itemTemplate.GetComponent<HierarchyItem>().mode = Mode.Mode2D;
        left.resourceBox.infinityScrollResource.itemTemplate = Template<ResourceItem>(left.resourceBox.transform);
        foreach (UnityEngine.UI.Button button in new[] { left.resourceBox.pathItemManager.patchRoot, left.resourceBox.pathItemManager.patchItem })
        {
            // The folder's name is the button's third child.
            Labelled(button.transform, 2);
        }
        left.resourceBox.infinityScrollTarget.itemTemplate = Template<TargetItem>(left.resourceBox.transform);

        RightPanel right = Panel<RightPanel>("RightPanel");
        // The size list's chosen and default rows are the list's own choice: the prefab has none.
        UnityEngine.Object.DestroyImmediate(right.panelSizeSetting.currentItem.gameObject);
        UnityEngine.Object.DestroyImmediate(right.panelSizeSetting.defaulItem.gameObject);
        right.panelSizeSetting.currentItem = right.panelSizeSetting.defaulItem = null;
        // The inspector's editor prefabs, in the order of its EditorTypes.
        Type[] editors =
        {
            typeof(TransformEditor3D), typeof(TransformEditor2D), typeof(MaterialEditor), typeof(MaterialEditor2D), typeof(GifEditor),
            typeof(TextObjEditor), typeof(AnimationEditor), typeof(LightEditor), typeof(AudioEditor), typeof(CameraEditor),
            typeof(CurveEditor), typeof(CurveCellEditor), typeof(QuizEditor), typeof(QuizOrderSettingEditor), typeof(PointCardEditor),
            typeof(PointEditor), typeof(ScratchCardEditor), typeof(SwitchScene), typeof(SwitchSkybox), typeof(PhoneCall),
            typeof(SendEmail), typeof(OpenWeb), typeof(AnimationSwitch), typeof(Transparent), null,
            typeof(DisplayObj), typeof(TTS), typeof(Facing), typeof(SpecifyTime), typeof(Gyro),
            typeof(SceneEditor), typeof(BlocklyEditor), typeof(MovieEditor), typeof(WebEditor)
        };
        // The editors are listed in the scroll view's content, which the inspector clears.
        right.inspectorWindow.panel = right.inspectorWindow.scrollView.content;
        // Prefabs of their own, outside the panel, kept asleep as prefab assets are.
        GameObject assets = new GameObject("EditorPrefabs");
        assets.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(assets);
        foreach (Type editor in editors)
        {
            GameObject go = new GameObject(editor == null ? "PlayMusic" : editor.Name, typeof(RectTransform));
            go.transform.SetParent(assets.transform);
            if (editor != null)
            {
                Fill(go.AddComponent(editor));
            }
            right.inspectorWindow.prefabEditor.Add(go);
        }
        // The material panel takes the camera's outline passes from EngineMain when it starts: its
        // prefab holds none.
        MaterialEditor materialPanel = right.inspectorWindow.prefabEditor[2].GetComponent<MaterialEditor>();
        UnityEngine.Object.DestroyImmediate(materialPanel.outlineEffect.gameObject);
        UnityEngine.Object.DestroyImmediate(materialPanel.outlineEffectMaterial.gameObject);
        materialPanel.outlineEffect = null;
        materialPanel.outlineEffectMaterial = null;
        // The camera's panel (VRCam) is the CameraEditor: VRCamEditor, with the same widgets, has
        // only empty methods. Its play button shows an image.
        CameraEditor cameraPanel = right.inspectorWindow.prefabEditor[9].GetComponent<CameraEditor>();
        cameraPanel.playBtn.targetGraphic = cameraPanel.playBtn.gameObject.AddComponent<UnityEngine.UI.Image>();
        // The transform editor's six fine-adjust buttons.
        TransformEditor3D transform3D = right.inspectorWindow.prefabEditor[0].GetComponent<TransformEditor3D>();
        transform3D.adjustButton = Buttons(transform3D.transform, 6);
        TransformEditor2D transform2D = right.inspectorWindow.prefabEditor[1].GetComponent<TransformEditor2D>();
        transform2D.adjustButton = Buttons(transform2D.transform, 4);
        Panel<HeadPanel>("HeadPanel");

        ScenePanel scenes = Panel<ScenePanel>("ScenePanel");
        // EditView reads the scene area as the panel's first child.
        scenes.sceneRoot.transform.SetSiblingIndex(0);
        scenes.sceneItemTemplate = Template<SceneItem>(scenes.transform);

        Root2D root2D = Panel<Root2D>("Root2D");
        root2D.obj2DRoot = new GameObject("obj2DRoot", typeof(RectTransform));
        root2D.obj2DRoot.transform.SetParent(root2D.transform);
        // EditView reads the 3D view as child 0, the 2D view as child 1 and its mask as child 1 of that.
        root2D.mainArea.transform.SetSiblingIndex(0);
        root2D.root.transform.SetSiblingIndex(1);
        new GameObject("Background", typeof(RectTransform)).transform.SetParent(root2D.root.transform);
        new GameObject("Mask", typeof(RectTransform)).transform.SetParent(root2D.root.transform);

        TestHost.Prefab<EngineHUD>("Prefabs/Utility/ObjectControllRoot");
        TestHost.Prefab<SuccessSavePopup>("Popup/SuccessSavePopup");
        Fill(TestHost.Prefab<PublishProjectPopup>("Popup/PublishProjectPopup"));
        SelectPopup select = TestHost.Prefab<SelectPopup>("Popup/SelectPopup");
        Fill(select);
        // The picker's list has no row sample: a row is picked by its index, as a tap on it gives.
        Labelled(select.pathItemManager.patchRoot.transform, 2);
        Labelled(select.pathItemManager.patchItem.transform, 2);
        SuccessUploadPopup upload = TestHost.Prefab<SuccessUploadPopup>("Popup/SuccessUploadPopup");
        Fill(upload);
        // The privacy choices: private, public, invited users.
        upload.prvacyDropdown.options = new List<UnityEngine.UI.Dropdown.OptionData>
        {
            new UnityEngine.UI.Dropdown.OptionData("Private"), new UnityEngine.UI.Dropdown.OptionData("Public"), new UnityEngine.UI.Dropdown.OptionData("Invited")
        };
    }

    /// <summary>
    /// Opens the editor on the project as the home page does (EngineStatus.currentProjectData,
    /// then MainMono.ChangeToEditPage) and runs frames until its first scene is built; gives the
    /// page's mediator. The state machine the test found is put back by Close.
    /// </summary>
    public static EditMediator Open(ProjectData project)
    {
        SetPrefabs();
        TestHost.RunUntil(() => MainMono.Instance != null);
        // A singleton of the main scene that the host's MainScene does not create yet.
        if (HotKey.HotKeyReader.Instance == null)
        {
            new GameObject("HotKeyReader").AddComponent<HotKey.HotKeyReader>().transform.SetParent(MainMono.scriptRoot);
        }
        EngineStatus.currentProjectData = project;
        EngineStatus.currentSceneData = project.scenes[0];
        saved = Machine.GetValue(MainMono.Instance);
        // The editor is entered on a state machine of its own; Close puts back the one the test
        // found, with its state as it was.
        Machine.SetValue(MainMono.Instance, new StateMachine());
        // Popups left by earlier jobs are closed, as a page change leaves none.
        Loading.Instance.Remove();
        foreach (BasicUI popup in UnityEngine.Object.FindObjectsOfType<AlarmPopup>().Cast<BasicUI>().Concat(UnityEngine.Object.FindObjectsOfType<LoadingPopup>()))
        {
            UnityEngine.Object.Destroy(popup.transform.parent.gameObject);
        }
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        TestHost.RunUntil(() => true);
        Loading.Instance.Show(30, "", 0);
        MainMono.Instance.ChangeToEditPage();
        try
        {
            TestHost.RunUntil(() => MainMono.Instance.currentState.basicMediator != null && Loaded(), 10);
        }
        catch
        {
            // An editor that did not open is closed all the same, so the next test starts clean.
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
            throw;
        }
        return (EditMediator)MainMono.Instance.currentState.basicMediator;
    }

    /// <summary>
    /// Whether the loading popup the job showed is gone (the job has finished).
    /// </summary>
    public static bool Loaded()
    {
        return UnityEngine.Object.FindObjectOfType<LoadingPopup>() == null;
    }

    static readonly FieldInfo Machine = typeof(MainMono).GetField("stateMachine", BindingFlags.Instance | BindingFlags.NonPublic);
    static object saved;

    public static void Close()
    {
        // A job that left the editor (e.g. for the home page) has disposed it already; the page
        // it went to may have none under the stand-in.
        try
        {
            MainMono.Instance.currentState.StateDispose();
        }
        catch (NullReferenceException) when (!(MainMono.Instance.currentState is EditState))
        {
        }
        finally
        {
            Machine.SetValue(MainMono.Instance, saved);
            Loading.Instance.Remove();
            PopupView.RemovePopup();
            TestHost.RunUntil(() => true);
        }
    }
}
