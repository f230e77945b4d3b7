/*
 * Drag behavior for a material card. The preview is an instance of the MaterialItemDragSample
 * prefab, sized like the card and filled with the preview graphic and the card's material name.
 * The preview is kept up and to the left of the pointer.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggableItemMaterialCard : DraggableItem
{
    public MaterialItemDragSample sample;

    public ProjectData projectData;
    public Text materialName;

    public void Setup(ProjectData _projectData)
    {
        projectData = _projectData;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // Offsets the preview by 30% of its size, left and up, from the pointer.
        SetPosToMouse(previewObj, new Vector3(-0.3f, 0.3f, 0));

    }

    protected override RectTransform CreatePreviewObj()
    {
        MaterialItemDragSample obj = GameObject.Instantiate(sample);
        obj.name = "DraggableItemPreviewImage";
        // The preview's parent depends on the current state: the home page under HomeState, and
        // the edit page in any other state.
        obj.transform.gameObject.transform.SetParent(MainMono.Instance.currentState.GetType() == typeof(HomeState) ? GameObject.Find("Page/HomePage/HomePage").transform : GameObject.Find("Page/EditPage/EditPage").transform);



        RectTransform rect = obj.transform.gameObject.GetComponent<RectTransform>();
        rect.sizeDelta = GetComponent<RectTransform>().sizeDelta;



        obj.Setup(previewImageUIObj, materialName.text);

        return rect;
    }

}
