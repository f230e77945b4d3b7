/*
 * Builds the edit page and keeps its layout in step each frame. Setup creates the left, right,
 * head and scene panels and the 2D root through UICreator, adds an engine object and passes all of
 * them to a new EditMediator. The mediator is then handed to the setup callback. Update reads the
 * RectTransforms cached in Setup to fit the scene, 2D and 3D views between the side panels, and it
 * also handles the shift+enter and tab keys. Blockly workspaces are rebuilt and shown or hidden
 * through subscriptions to the mediator's streams.
 */
using System.Xml;
using UBlockly.UGUI;
using UniRx;
using UnityEngine;
using UToolbox;

public class EditView : BasicUI
{
    private EditMediator mediator;
    private LeftPanel leftPanel;
    private RightPanel rightPanel;
    private ScenePanel scenePanel;
    private HeadPanel headPanel;
    private Engine.EngineMain engineMain;
    private Root2D root2D;
    private RectTransform leftRect;
    private RectTransform rightRect;
    private RectTransform sceneRect;
    private RectTransform sceneRootRect;
    private RectTransform view2DRect;
    private RectTransform view3DRect;
    private RectTransform view2DMaskOffsetRect;

    public override void Setup(System.Action<BasicMediator> OnSetup, System.Action OnDispose)
    {
        base.Setup(OnSetup, OnDispose);
        leftPanel = UICreator.Instance.CreateView("Page/EditPage/LeftPanel", 2, true) as LeftPanel;
        rightPanel = UICreator.Instance.CreateView("Page/EditPage/RightPanel", 1, true) as RightPanel;
        root2D = UICreator.Instance.CreateView("Page/EditPage/Root2D", ViewLayer.PageLayer, true) as Root2D;
        scenePanel = UICreator.Instance.CreateView("Page/EditPage/ScenePanel", 2, true) as ScenePanel;
        headPanel = UICreator.Instance.CreateView("Page/EditPage/HeadPanel", 3, true) as HeadPanel;
        engineMain = new GameObject("Engine").AddComponent<Engine.EngineMain>();
        mediator = new EditMediator();
        mediator.Setup(leftPanel, rightPanel, headPanel, root2D, scenePanel, engineMain);

        // This subscribes to the mediator's streams, so it must run after the mediator is created
        // and set up.
        SetupBlocklyBinding();
        
        // The child indices follow the prefab hierarchy: child 0 of root2D is the 3D view, child 1
        // is the 2D view, and child 1 of that is the mask; reordering the prefab breaks these
        // lookups.
        sceneRect = scenePanel.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
        view2DRect = root2D.transform.GetChild(1).gameObject.GetComponent<RectTransform>();
        view3DRect = root2D.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
        view2DMaskOffsetRect = root2D.transform.GetChild(1).GetChild(1).gameObject.GetComponent<RectTransform>();
        sceneRootRect = sceneRect.transform.parent.gameObject.GetComponent<RectTransform>();
        leftRect = leftPanel.gameObject.GetComponent<RectTransform>();
        rightRect = rightPanel.gameObject.GetComponent<RectTransform>();
        engineMain.AssignGizmoAllignmentObj(rightRect);
        OnSetupComplete.Invoke(mediator);
    }

    private void Update()
    {
        // The left edge is the right edge of the left panel, its position plus its width; with x 0
        // and width 300 the scene starts at 300.
        sceneRect.offsetMin = new Vector2(leftRect.anchoredPosition.x + leftRect.sizeDelta.x, 0);
        // The extra 46 lets the scene run further under the right panel than the 2D and 3D views
        // do; with x 0 and width 400 this gives -354 here against -400 for the views.
        sceneRect.offsetMax = new Vector2(
            rightRect.anchoredPosition.x - rightRect.sizeDelta.x + 46f, 0);
        //2D视图,即sceneRect可见区域受标题栏120高度内容影响,应裁去固定高度
        view2DRect.offsetMin = new Vector2(leftRect.anchoredPosition.x + leftRect.sizeDelta.x,
            120 + sceneRootRect.anchoredPosition.y);
        view2DRect.offsetMax = new Vector2(rightRect.anchoredPosition.x - rightRect.sizeDelta.x, view2DRect.offsetMax.y);
        view3DRect.offsetMin = new Vector2(leftRect.anchoredPosition.x + leftRect.sizeDelta.x,
            120 + sceneRootRect.anchoredPosition.y);
        // The 3D view reuses the 2D view's top offset, so both views keep the same top edge.
        view3DRect.offsetMax = new Vector2(rightRect.anchoredPosition.x - rightRect.sizeDelta.x, view2DRect.offsetMax.y);
        // The mask inset shrinks as the scene root moves up; with y 40 the bottom offset is 40.
        view2DMaskOffsetRect.offsetMin = new Vector2(view2DMaskOffsetRect.offsetMin.x, 60 - sceneRootRect.anchoredPosition.y / 2);
        // The top offset mirrors the bottom one, so the mask is inset equally from both edges.
        view2DMaskOffsetRect.offsetMax = new Vector2(view2DMaskOffsetRect.offsetMax.x, -view2DMaskOffsetRect.offsetMin.y);

        //shift+enter 缩放2D编辑窗口,方便编辑日志
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Return))
        {
            leftPanel.closeUpStatus = !leftPanel.closeUpStatus;
            // The right panel always follows the left panel, but the scene panel follows only
            // while no extended inspector window is open.
            rightPanel.closeUpStatus = leftPanel.closeUpStatus;
            if (!leftPanel.activeExtInspectorWindow)
            {
                scenePanel.closeUpStatus = leftPanel.closeUpStatus;
            }
        }
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
            {
                // Tab moves focus to the selectable below the current one, using UI navigation.
                UnityEngine.UI.Selectable next = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>().FindSelectableOnDown();

                
                if (next != null)
                {
                    
                    UnityEngine.UI.InputField inputfield = next.GetComponent<UnityEngine.UI.InputField>();
                    if (inputfield != null)
                        inputfield.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));  //if it's an input field, also set the text caret

                    // Selection is set after the click, so the chosen field also becomes the
                    // selected object.
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(next.gameObject, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
                }

            }
        }
    }

    /// <summary>
    /// 绑定工作区数据(读取和渲染)
    /// </summary>
    private void SetupBlocklyBinding()
    {
        // Each new XML destroys the old workspace and builds a new one, then sends false so the
        // new editor starts hidden. AddTo ends the subscription together with this component.
        mediator
            .blocklyXml
            .Do(_ => BlocklyUI.DestroyWorkspace())
            .SelectMany(GenerateBlocklyView)
            .Select(_ => false)
            .Subscribe(BlocklyUI.ToggleView)
            .AddTo(this);
        // A second stream then shows or hides the editor directly.
        mediator
            .isBlocklyEditorShow
            .Subscribe(BlocklyUI.ToggleView)
            .AddTo(this);
    }

    /// <summary>
    /// 动态生成积木编辑器
    /// </summary>
    /// <param name="xmlNode"></param>
    /// <returns></returns>
    private System.IObservable<Unit> GenerateBlocklyView(XmlNode xmlNode)
    {
        // This runs synchronously on subscribe and emits a single value before completing, so
        // SelectMany produces one item for each XML.
        return Observable.Create<Unit>(observer =>
        {
            var view = BlocklyUI.CreateWorkspaceView(MonoSingleton<BlocklyCanvas>.Instance.canvas);
            var engineWindow = view.gameObject.AddComponent<Engine.EngineWindow>();
            //默认情况下不开启畸形积木检测
            engineWindow.useAlgorithmDetect = false;
            engineWindow.windowType = Engine.Window.Blockly;
            // A null node leaves the new workspace empty.
            if (xmlNode != null)
            {
                BlocklyUI.LoadLogic(xmlNode);
            }

            view.transform.localScale = Vector3.one;
            // Zero offsets make the view fill its parent canvas.
            view.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            view.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
            return Disposable.Empty;
        });
    }

    public override void Dispose()
    {
        // The mediator is disposed before the base view.
        mediator.Dispose();
        base.Dispose();
    }
}
