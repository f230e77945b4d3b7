/*
 * Right-hand inspector panel. Setup wires the inspector, extended inspector and size dropdown to
 * the mediator, shows 2D or 3D controls for the current view mode, and registers handlers that
 * write EngineStatus, EngineTools and EngineMain. Canvas-mode toggles set EngineStatus.CanvasMode,
 * and the OnCanvasModeChange event pushes the mode back onto the toggles and cursor. Each frame
 * Update slides the panel between open and collapsed positions and slides the extended inspector
 * in or out, widening the panel to match and notifying the mediator while anything moves. Dispose
 * removes the event subscriptions and disposes the child panels.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 属性栏
/// </summary>
public class RightPanel : BasicUI
{
    /// <summary>
    /// True means collapsed; Update moves the panel toward that state.
    /// </summary>
    public bool closeUpStatus;
    /// <summary>
    /// Drives the extended inspector slide in Update.
    /// </summary>
    public bool activeExtInspectorWindow;
    public EditMediator mediator;
    /// <summary>
    /// Assigned in Setup; Update uses it and mediator every frame.
    /// </summary>
    private RectTransform rootRect;
    /// <summary>
    /// Resized in step with rootRect in Update.
    /// </summary>
    public RectTransform offsetRect;
    public InspectorWindow inspectorWindow; //属性面板组件

    public ExtentInspector extentInspector;

    public Button closeupBtn; //属性面板 合并/展开按钮
    public RectTransform closeupIcon;

    public Toggle elementToggle; //属性面板页签切换
    public Toggle behaveToggle;

    public PanelSizeSetting panelSizeSetting;

    public Button viewModeBtn; //控制器 视图模式 按钮
    public Button focusBtn; //控制器 聚焦 按钮
    public Button homeBtn; //控制器 回到原点 按钮

    public GameObject viewAspectGameObject;
    public Button viewAspectBtn;
    public Toggle pivotRotationToggle; //局部/全局 轴变换切换
    public List<GameObject> root2d;
    public List<GameObject> root3d;

    public GameObject viewAspectRoot;
    public Text viewModeText;
    public Toggle selectToggle; //画布控件 画布模式switch按钮
    public Toggle dragToggle; //画布控件 物体指针 按钮
    public Toggle rotateToggle; //画布控件 视角指针 按钮
    public Image viewAspectImg;

    public Sprite thirdTex; //|个人视角,第三人称|
    public Sprite firstTex;

    public void Setup(EditMediator editMediator)
    {
        mediator = editMediator;
        inspectorWindow.Setup(editMediator);

        extentInspector.Setup(editMediator.GetExtLeftPanel(), inspectorWindow);
        panelSizeSetting.Setup();
        closeupBtn.onClick.AddListener(CloseUp); //注册 合并/展开按钮 事件

        rootRect = gameObject.GetComponent<RectTransform>();

        // Sets the initial visibility only; the view mode button handler repeats it on each
        // switch.
        foreach (var item in root3d)
        {
            item.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
        }

        foreach (var item in root2d)
        {
            item.SetActive(EngineStatus.CurrentViewMode == Mode.Mode2D);
        }

        // The view aspect switch is shown only in 3D mode for a "vr" scene.
        viewAspectRoot.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D && EngineStatus.currentSceneData.info.type == "vr");

        viewAspectImg.sprite = EngineStatus.currentViewAspect == ViewAspect.Third ? thirdTex : firstTex;

        pivotRotationToggle.isOn = EngineTools.PivotRotation == EnginePivotRotation.global;

        EngineStatus.OnSceneTypeChange += SwitchScene;
        AddListener();
    }

    /// <summary>
    /// Runs on scene type changes and re-applies the 3D plus "vr" rule to the aspect control.
    /// </summary>
    public void SwitchScene()
    {
        viewAspectGameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D && EngineStatus.currentSceneData.info.type == "vr");
    }

    //注册绑定按钮事件
    private void AddListener()
    {
        // Either page toggle sets the edit mode from its own state, so one turning off still
        // yields the matching mode, then the inspector is refreshed.
        elementToggle.onValueChanged.AddListener((bool isOn) =>
       {
           EngineStatus.currentEditMode = isOn ? EditMode.Element : EditMode.Behaviour;
           inspectorWindow.RefreshInspector(false);
       });

        behaveToggle.onValueChanged.AddListener((bool isOn) =>
       {
           EngineStatus.currentEditMode = isOn ? EditMode.Behaviour : EditMode.Element;
           inspectorWindow.RefreshInspector(false);
       });

        viewModeBtn.onClick.AddListener(() =>
       {
           // Flips between 2D and 3D, clears the selection with a new empty list, then updates the
           // label and both control groups.
           EngineStatus.CurrentViewMode = EngineStatus.CurrentViewMode == Mode.Mode3D ? Mode.Mode2D : Mode.Mode3D;
           EngineSelection.Objects = new List<GameObject>();
           viewModeText.text = EngineStatus.CurrentViewMode == Mode.Mode3D ? "3D" : "2D";
           foreach (var item in root3d)
           {
               item.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
           }

           foreach (var item in root2d)
           {
               item.SetActive(EngineStatus.CurrentViewMode == Mode.Mode2D);
           }

           viewAspectGameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D && EngineStatus.currentSceneData.info.type == "vr");
       });
        focusBtn.onClick.AddListener(() =>
       {
           EngineMain.Instance.FocusObject();
       });
        homeBtn.onClick.AddListener(() =>
       {
           EngineMain.Instance.HomePosition();
       });
        pivotRotationToggle.onValueChanged.AddListener((bool value) =>
        {
            if (value)
            {
                EngineTools.PivotRotation = EnginePivotRotation.global;
            }
            else
            {
                EngineTools.PivotRotation = EnginePivotRotation.local;
            }

        });
        viewAspectBtn.onClick.AddListener(() =>
        {
            // Flips first and third person, applies it through EngineMain, then updates the icon.
            EngineStatus.currentViewAspect = EngineStatus.currentViewAspect == ViewAspect.Third ? ViewAspect.First : ViewAspect.Third;
            EngineMain.Instance.ViewAspect();
            viewAspectImg.sprite = EngineStatus.currentViewAspect == ViewAspect.Third ? thirdTex : firstTex;
        });
        // Only switching a toggle on changes the mode: 0 select, 1 drag, 2 rotate.
        selectToggle.onValueChanged.AddListener((bool value) =>
       {
           if (value)
           {
               SetObjectControlMode(0);
           }

       });
        dragToggle.onValueChanged.AddListener((bool value) =>
       {
           if (value)
           {
               SetObjectControlMode(1);
           }

       });
        rotateToggle.onValueChanged.AddListener((bool value) =>
       {
           if (value)
           {
               SetObjectControlMode(2);
           }

       });
        // Unsubscribed in Dispose.
        EngineStatus.OnCanvasModeChange += CanvasModeChange;
    }

    public void SetControllerActive(bool active)
    {
        viewModeBtn.gameObject.SetActive(active);
        // The size dropdown is visible only in 2D and when controllers are active; the
        // non-short-circuit & gives the same result for bools.
        panelSizeSetting.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode2D & active); //2D 模式下，绘制按钮可见性
    }

    /// <summary>
    /// Values other than 0, 1 or 2 leave the mode unchanged.
    /// </summary>
    private void SetObjectControlMode(int mode)
    {
        if (mode == 0)
        {
            EngineStatus.CanvasMode = EngineCanvasMode.selectMode;
        }
        else if (mode == 1)
        {
            EngineStatus.CanvasMode = EngineCanvasMode.dragMode;
        }
        else if (mode == 2)
        {
            EngineStatus.CanvasMode = EngineCanvasMode.rotateMode;
        }
    }

    /// <summary>
    /// Mirrors the engine mode by turning exactly one toggle on and choosing the matching cursor;
    /// other modes change nothing.
    /// </summary>
    private void CanvasModeChange(EngineCanvasMode canvasMode)
    {
        if (canvasMode == EngineCanvasMode.selectMode)
        {
            selectToggle.isOn = true;
            dragToggle.isOn = false;
            rotateToggle.isOn = false;
            CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
        }
        else if (canvasMode == EngineCanvasMode.dragMode)
        {
            selectToggle.isOn = false;
            dragToggle.isOn = true;
            rotateToggle.isOn = false;
            CursorHelper.SetCursorUI(CursorHelper.CursorType.move);
        }
        else if (canvasMode == EngineCanvasMode.rotateMode)
        {
            selectToggle.isOn = false;
            dragToggle.isOn = false;
            rotateToggle.isOn = true;
            CursorHelper.SetCursorUI(CursorHelper.CursorType.eye);
        }
    }

    public void ActiveExtInspectorWindow()
    {
        if (extentInspector != null)
        {
            activeExtInspectorWindow = true;
            extentInspector.SynObject();
        }
    }

    /// <summary>
    /// Re-enables the behaviour tab; Update then slides the extended inspector back.
    /// </summary>
    public void DeactiveExtInspectorWindow()
    {
        if (extentInspector != null)
        {
            activeExtInspectorWindow = false;
            behaveToggle.interactable = true;
        }
    }

    public ExtentInspector GetExtRightPanel()
    {
        return extentInspector;
    }
    //收合/打开
    private void CloseUp()
    {
        // Only flips the target state; Update animates the move.
        closeUpStatus = !closeUpStatus; //状态取反
    }

    void Update()
    {
        // Open target is (0,0) and collapsed target is (width − 46, 0). Each frame covers
        // deltaTime × 8 of the remaining gap, snapping and rotating the icon once within 10 units;
        // nothing moves while within 1 unit.
        if (!closeUpStatus && Vector3.Distance(rootRect.anchoredPosition, Vector3.zero) > 1)
        {
            rootRect.anchoredPosition = Vector3.Lerp(rootRect.anchoredPosition, Vector3.zero, Time.deltaTime * 8);
            if (Vector3.Distance(rootRect.anchoredPosition, Vector3.zero) < 10)
            {
                closeupIcon.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                rootRect.anchoredPosition = Vector3.zero;
            }

            mediator.OnCanvasModeChange();
        }
        else if (closeUpStatus && Vector3.Distance(rootRect.anchoredPosition, new Vector3(rootRect.sizeDelta.x - 46f, 0, 0)) > 1)
        {
            rootRect.anchoredPosition = Vector3.Lerp(rootRect.anchoredPosition, new Vector3(rootRect.sizeDelta.x - 46f, 0, 0), Time.deltaTime * 8);
            if (Vector3.Distance(rootRect.anchoredPosition, new Vector3(rootRect.sizeDelta.x - 46f, 0, 0)) < 10)
            {
                closeupIcon.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                rootRect.anchoredPosition = new Vector3(rootRect.sizeDelta.x - 46f, 0, 0);
            }

            mediator.OnCanvasModeChange();
        }

        // When active, the extended inspector eases toward x = −260 and snaps there once past
        // −252; when inactive it eases toward 0 and snaps once at or above −8.
        if (activeExtInspectorWindow && extentInspector.transform.localPosition.x != 252f)
        {
            if (extentInspector.gameObject.transform.localPosition.x > -252)
            {
                extentInspector.gameObject.transform.localPosition = Vector2.Lerp(extentInspector.gameObject.transform.localPosition, new Vector3(-260f, 0, 0), Time.deltaTime * 6);
            }
            else
            {
                extentInspector.gameObject.transform.localPosition = new Vector3(-260f, 0, 0);
            }

            mediator.OnCanvasModeChange();
        }
        else if (!activeExtInspectorWindow && extentInspector.transform.localPosition.x != -8f)
        {
            if (extentInspector.gameObject.transform.localPosition.x < -8)
            {
                extentInspector.gameObject.transform.localPosition = Vector2.Lerp(extentInspector.gameObject.transform.localPosition, new Vector3(0, 0, 0), Time.deltaTime * 6);
            }
            else
            {
                extentInspector.gameObject.transform.localPosition = new Vector3(0, 0, 0);
            }

            mediator.OnCanvasModeChange();
        }

        // Panel width grows as the extended inspector moves left: x = 0 gives 306, x = −260 gives
        // 566.
        rootRect.sizeDelta = new Vector2(306 - extentInspector.gameObject.transform.localPosition.x, rootRect.sizeDelta.y);
        offsetRect.sizeDelta = new Vector2(306 - extentInspector.gameObject.transform.localPosition.x, offsetRect.sizeDelta.y);
    }

    /// <summary>
    /// Event subscriptions and child panels are released before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
        EngineStatus.OnSceneTypeChange -= SwitchScene;
        EngineStatus.OnCanvasModeChange -= CanvasModeChange;
        inspectorWindow.Dispose();
        panelSizeSetting.Dispose();
        base.Dispose();
    }
}
