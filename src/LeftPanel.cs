/*
 * Runs the left editor panel: it sets up its Hierarchy and ResourceBox children and passes their
 * requests on to the EditMediator. It also slides the panel and its extension window in and out.
 * Setup must run first, because it stores the mediator and rootRect, which Update and most methods
 * use. Buttons and callers only flip closeUpStatus or activeExtInspectorWindow. Update eases the
 * panels toward the matching positions each frame and calls mediator.OnCanvasModeChange while they
 * move.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using System.Linq;

/// <summary>
/// 左側UI，分成Hierarchy與ResourceBox兩個子視窗
/// </summary>
public class LeftPanel : BasicUI
{
    /// <summary>
    /// Read by Update: true slides the extension window to x = 124, false to x = -124.
    /// </summary>
    public bool activeExtInspectorWindow;//啟動面板拓展視窗
    /// <summary>
    /// True means the panel is collapsed to the left by its own width; CloseUp toggles it.
    /// </summary>
    public bool closeUpStatus;
    public ExtentLeftPanel extentLeftPanel;//面板擴展視窗
    private RectTransform rootRect;
    public EditMediator mediator;
    public Hierarchy hierarchy;
    public ResourceBox resourceBox;
    public Button closeupBtn;
    public RectTransform closeupIcon;
    public void Setup(EditMediator _mediator)
    {
        mediator = _mediator;
        hierarchy.Setup(this);
        resourceBox.Setup(this);
        closeupBtn.onClick.AddListener(CloseUp);
        rootRect = gameObject.GetComponent<RectTransform>();
    }

    public ExtentLeftPanel GetExtLeftPanel()
    {
        return extentLeftPanel;
    }

    public void AddObjectToProject(ObjectData data)
    {
        mediator.AddObjectToProject(data);
    }
    public void AddObjectToHierarchy(Engine.Mode mode, Garmetor.Data.ObjectData data, GameObject obj)
    {
        hierarchy.AddObjectToHierarchy(mode, data, obj);
    }
    public void CombineHierarchyDataWithObject(Engine.Mode mode, ObjectData data, GameObject obj)
    {
        hierarchy.CombineHierarchyDataWithObject(mode, data, obj);
    }

    public void RemoveObjectToHierarchy(Engine.EngineTag tag)
    {
        hierarchy.RemoveObjectToHierarchy(tag, true);
    }
    public void RefreshResourceBox(ResourceBox.ResType type = ResourceBox.ResType.All)
    {
        resourceBox.RefreshResourceBox(type);
    }

    /// <summary>
    /// The steps are awaited in order: the skybox is updated, then the scene type is switched, and
    /// OnSceneTypeChange fires only after both finish.
    /// </summary>
    public async void UpdateSkybox(ResourceData data)
    {
        await mediator.UpdateSkybox(data);
        await mediator.SwitchSceneType();
        Engine.EngineStatus.OnSceneTypeChange?.Invoke();
    }

    /// <summary>
    /// UpdateTagetData is called without await; only the scene type switch is awaited before the
    /// event fires.
    /// </summary>
    public async void UpdateTagetData(string target_id)
    {
        mediator.UpdateTagetData(target_id);
        await mediator.SwitchSceneType();
        Engine.EngineStatus.OnSceneTypeChange?.Invoke();
    }
    /// <summary>
    /// Only flips the flag; Update plays the slide and rotates the icon when it arrives.
    /// </summary>
    private void CloseUp()
    {
        closeUpStatus = !closeUpStatus;
    }
    public void ActiveExtInspectorWindow()
    {
        if (extentLeftPanel != null)
        {
            activeExtInspectorWindow = true;
        }
    }
    /// <summary>
    /// Clears both this panel's extension editor and the one the mediator returns before marking
    /// the window closed; nothing happens when extentLeftPanel is unset.
    /// </summary>
    public void DeactiveExtInspectorWindow()
    {
        if (extentLeftPanel != null)
        {
            extentLeftPanel.CleanEditor();
            mediator.GetExtLeftPanel().CleanEditor();
            activeExtInspectorWindow = false;
        }
    }
    public Hierarchy GetHierarchy()
    {
        return hierarchy;
    }
    private void Update()
    {
        // Lerping by deltaTime * 8 covers a fixed share of the remaining gap each frame, about 13%
        // at 60 fps. The panel therefore slows as it nears 0 and snaps once within 10 units. Below
        // 1 unit, this branch stops running.
        if (!closeUpStatus && Vector3.Distance(rootRect.anchoredPosition, Vector3.zero) > 1f)//左側面板未收起
        {
            rootRect.anchoredPosition = Vector3.Lerp(rootRect.anchoredPosition, Vector3.zero, Time.deltaTime * 8f);
            if (Vector3.Distance(rootRect.anchoredPosition, Vector3.zero) < 10f)
            {
                closeupIcon.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                rootRect.anchoredPosition = Vector3.zero;
            }
            mediator.OnCanvasModeChange();
        }
        else if (closeUpStatus && Vector3.Distance(rootRect.anchoredPosition, new Vector3(-rootRect.sizeDelta.x, 0, 0)) > 1f)//左側面板收起
        {
            rootRect.anchoredPosition = Vector3.Lerp(rootRect.anchoredPosition, new Vector3(-rootRect.sizeDelta.x, 0, 0), Time.deltaTime * 8f);
            if (Vector3.Distance(rootRect.anchoredPosition, new Vector3(-rootRect.sizeDelta.x, 0, 0)) < 10f)
            {
                closeupIcon.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                rootRect.anchoredPosition = new Vector3(-rootRect.sizeDelta.x, 0, 0);
            }
            mediator.OnCanvasModeChange();
        }//面板擴展
        // Going to 124, a window at or below 116 (such as the closed -124) is placed at once.
        // Closing lerps from 124 by deltaTime * 6 until x falls to -116, then snaps to -124.
        if (activeExtInspectorWindow && extentLeftPanel.transform.localPosition.x != 124f)
        {
            if (extentLeftPanel.transform.localPosition.x > 116)
            {
                extentLeftPanel.transform.localPosition = Vector2.Lerp(extentLeftPanel.transform.localPosition, new Vector3(124f, 0, 0), Time.deltaTime * 6f);
            }
            else
            {
                extentLeftPanel.transform.localPosition = new Vector3(124f, 0, 0);
            }
            mediator.OnCanvasModeChange();
        }
        else if (!activeExtInspectorWindow && extentLeftPanel.transform.localPosition.x != -124f)
        {
            if (extentLeftPanel.transform.localPosition.x > -116)
            {
                extentLeftPanel.transform.localPosition = Vector2.Lerp(extentLeftPanel.transform.localPosition, new Vector3(-124f, 0, 0), Time.deltaTime * 6f);
            }
            else
            {
                extentLeftPanel.transform.localPosition = new Vector3(-124f, 0, 0);
            }
            mediator.OnCanvasModeChange();
        }
    }

    public void Reset()
    {
        hierarchy.Reset();
    }

    /// <summary>
    /// Children are disposed before the BasicUI base.
    /// </summary>
    public override void Dispose()
    {
        hierarchy.Dispose();
        resourceBox.Dispose();
        base.Dispose();
    }
}
