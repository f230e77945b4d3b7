/*
 * Represents the scene root entry in the hierarchy panel. Setup creates an engine object for the
 * scene, wraps it in a layer-0 HierarchyItemData, and keeps its label, texture and object name in
 * step with the current scene type through SwitchScene. Pointer handlers give it hover colours and
 * the same single, multiple and range selection modes as ordinary rows, with selection undo
 * records. These handlers return while data is null, since Setup assigns it only after the
 * asynchronous object creation finishes.
 */
using Engine;
using Garmetor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HierarchySceneItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public Hierarchy hierarchy;

    public Hierarchy.HierarchyItemData data;
    public Text sceneTypeText;
    public Image selectImage;
    public Color normalColor;
    public Color hoverColor;
    public Color selectColor;
    public RawImage rawImage;
    public List<Texture> textures;

    /// <summary>
    /// async void, so callers cannot await it. Everything after the Create await runs later, and
    /// data stays null until then.
    /// </summary>
    public async void Setup()
    {
        EngineStatus.OnSceneTypeChange += SwitchScene;

        // Same colour setup as hierarchy rows; the alpha of 0 makes an unselected scene row
        // transparent.
        ColorUtility.TryParseHtmlString(ColorMap.Grey1, out normalColor);
        normalColor.a = 0;
        ColorUtility.TryParseHtmlString(ColorMap.Blue5, out hoverColor);
        ColorUtility.TryParseHtmlString(ColorMap.Blue3, out selectColor);

        // 建立根節點
        ResourceData resourceData = new ResourceData()
        {
            res_id = "scene",
            main_type = "scene",
            res_name = "scene",
        };
        // Builds an empty 3D object at the origin with no rotation and unit scale, described by a
        // resource whose id, type and name are all "scene".
        ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(resourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        EngineObject.AddEngineTag(obj, objectData, ObjectType.Type3D);
        // Has no ObjectData reference, only the depth and the GameObject, which is what selection
        // and colouring use.
        data = new Hierarchy.HierarchyItemData()
        {
            layer = 0,
            obj = obj,
        };
        // Subscribed only after data exists, so SelectUpdate can read data.obj without a null
        // check.
        EngineSelection.OnSelectChange += SelectUpdate;

        // Applies the current scene type once at startup; later changes arrive through
        // OnSceneTypeChange.
        SwitchScene();
    }

    void SelectUpdate(List<GameObject> preObject, List<GameObject> newObject)
    {
        if (!newObject.Contains(data.obj))
        {
            selectImage.color = normalColor;
        }
        else
        {
            selectImage.color = selectColor;
        }
    }

    /// <summary>
    /// Builds a fresh scene object like Setup, but reuses the existing data, so Setup must have
    /// finished first.
    /// </summary>
    public async void AddSceneObj()
    {
        ResourceData resourceData = new ResourceData()
        {
            res_id = "scene",
            main_type = "scene",
            res_name = "scene",
        };
        ObjectData objectData = DataHelper.Instance.GetEmptyObjectData3D(resourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        EngineObject.AddEngineTag(obj, objectData, ObjectType.Type3D);
        // Replaces the object referenced by data; the ObjTag name and GameObject name then follow
        // the current label text.
        data.obj = obj;
        data.obj.GetComponent<ObjTag>().objectData.generalAttr.obj_name = sceneTypeText.text;
        data.obj.name = sceneTypeText.text;
        // 將場景移動至第一個
        data.obj.transform.SetAsFirstSibling();
    }

    public void SwitchScene()
    {
        // Maps the scene type to a label and textures[0] to textures[3]. AR, MR and hand types
        // also force the third-person view aspect. An unknown type leaves the label, texture and
        // aspect unchanged.
        switch (EngineStatus.currentSceneData.info.type)
        {
            case "ar":
                sceneTypeText.text = "AR 場景";
                rawImage.texture = textures[0];
                EngineStatus.currentViewAspect = ViewAspect.Third;
                break;
            case "ar_slam":
                sceneTypeText.text = "MR 場景";
                rawImage.texture = textures[1];
                EngineStatus.currentViewAspect = ViewAspect.Third;
                break;
            case "vr":
                sceneTypeText.text = "VR 場景";
                rawImage.texture = textures[2];
                // The VR case leaves currentViewAspect as it was.
                break;
            case "hand":
                sceneTypeText.text = "手部辨識場景";
                rawImage.texture = textures[3];
                EngineStatus.currentViewAspect = ViewAspect.Third;
                break;
        }
        // Renaming applies only once a scene object exists, and the object is moved to the first
        // sibling position each time.
        if(data.obj != null)
        {
            data.obj.GetComponent<ObjTag>().objectData.generalAttr.obj_name = sceneTypeText.text;
            data.obj.name = sceneTypeText.text;
            // 將場景移動至第一個
            data.obj.transform.SetAsFirstSibling();
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Skips hover colouring until Setup has finished creating data.
        if (data == null)
        {
            return;
        }
        if (!EngineSelection.Objects.Contains(data.obj))
        {
            selectImage.color = hoverColor;
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (data == null)
        {
            return;
        }
        if (!EngineSelection.Objects.Contains(data.obj))
        {
            selectImage.color = normalColor;
        }
        else
        {
            selectImage.color = selectColor;
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (data == null)
        {
            return;
        }

        // Unlike ordinary rows, single mode here replaces the selection right on press, and there
        // is no canSelect check or drag handling.
        if (EngineStatus.SelectMode == EngineSelectMode.single)
        {
            List<GameObject> temp = new List<GameObject>();
            temp.Add(data.obj);
            if (EngineSelection.Objects != temp)
            {
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
            }
            EngineSelection.Objects = temp;
        }
        else if (EngineStatus.SelectMode == EngineSelectMode.multiple)
        {
            if (!EngineSelection.Objects.Contains(data.obj))
            {
                List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
                temp.Add(data.obj);
                if (EngineSelection.Objects != temp)
                {
                    EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
                }
                EngineSelection.Objects = temp;
            }
            else
            {
                List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
                temp.Remove(data.obj);
                if (EngineSelection.Objects != temp)
                {
                    EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
                }
                EngineSelection.Objects = temp;

            }
        }
        else if (EngineStatus.SelectMode == EngineSelectMode.range)
        {
            // Same range search as hierarchy rows. If this data is not in the current view's list,
            // selfId stays -1 and the selection copy is assigned unchanged.
            int selfId = -1;
            int selectId = -1;
            List<Hierarchy.HierarchyItemData> hierarchyItemDatas = EngineStatus.CurrentViewMode == Mode.Mode3D ? hierarchy.hierarchyItemDatas3D : hierarchy.hierarchyItemDatas2D;
            List<GameObject> temp = new List<GameObject>(EngineSelection.Objects);
            foreach (var itemData in hierarchyItemDatas)
            {
                if (itemData == data)
                {
                    selfId = hierarchyItemDatas.IndexOf(data);
                    if (!EngineSelection.Objects.Contains(data.obj) && !temp.Contains(data.obj))
                    {
                        temp.Add(data.obj);
                    }
                }
                else
                {
                    if (selfId == -1 || selectId == -1)
                    {
                        if (EngineSelection.Objects.Contains(itemData.obj))
                        {
                            selectId = hierarchyItemDatas.IndexOf(itemData);
                        }
                    }
                }
                if (selfId != -1 && selectId != -1)
                {
                    break;
                }
            }
            if (selfId != -1 && selectId != -1)
            {
                int start = selfId < selectId ? selfId : selectId;
                int end = selectId < selfId ? selfId : selectId;
                IEnumerable<Hierarchy.HierarchyItemData> hierarchyItemRange1 = hierarchyItemDatas.GetRange(start, end - start);
                foreach (var selectItemData in hierarchyItemRange1)
                {
                    if (!EngineSelection.Objects.Contains(selectItemData.obj) && !temp.Contains(selectItemData.obj))
                    {
                        temp.Add(selectItemData.obj);
                    }
                }
            }
            // Writes the names of the current selection, before the change, to the Unity console.
            foreach (var tmp in EngineSelection.Objects)
            {
                Debug.Log(tmp.name);
            }
            if (EngineSelection.Objects != temp)
            {
                EngineUndoHelper.RecordSelection(EngineSelection.Objects, temp);
            }
            EngineSelection.Objects = temp;
        }
    }

    /// <summary>
    /// Unsubscribes both static events so a destroyed scene item is no longer called.
    /// </summary>
    private void OnDestroy()
    {
        EngineStatus.OnSceneTypeChange -= SwitchScene;
        EngineSelection.OnSelectChange -= SelectUpdate;
    }
}
