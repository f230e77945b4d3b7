/*
 * Drag behavior for a project card. The preview is an instance of ProjectItemDragSample, always
 * parented to the home page and sized like the card. It shows the project name and last update
 * date from projectData.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggableItemProjectCard : DraggableItem
{
    public ProjectItemDragSample sample;

    public ProjectData projectData;

    public void Setup(ProjectData _projectData)
    {
        projectData = _projectData;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // Same offset as the material card, left and up by 30% of the preview's size.
        SetPosToMouse(previewObj, new Vector3(-0.3f, 0.3f, 0));

    }

    protected override RectTransform CreatePreviewObj()
    {
        ProjectItemDragSample obj = GameObject.Instantiate(sample);
        obj.name = "DraggableItemPreviewImage";
        obj.transform.gameObject.transform.SetParent(GameObject.Find("Page/HomePage/HomePage").transform);



        RectTransform rect = obj.transform.gameObject.GetComponent<RectTransform>();
        rect.sizeDelta = GetComponent<RectTransform>().sizeDelta;






        // projectData must be set through Setup before a drag starts, because its fields are read
        // here.
        obj.Setup(previewImageUIObj, projectData.proj_name, projectData.last_update_date);

        return rect;
    }
}
