/*
 * Represents one material slot in a list. It shows the mesh name and forwards clicks and pointer
 * enter/exit to its callbacks with the slot's current material id. It also accepts a dropped
 * material item that replaces the material in that slot.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MaterialOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Action<string> onClick;
    public Action<string> onHover;
    public Action onExit;
    public Text title;
    public Button toggle;
    public DraggableItemReceiver draggableItemReceiver;

    public MaterialManager.ModelMaterialCookie modelMaterialCookie;
    public Material material;

    public void Setup(MaterialManager.ModelMaterialCookie _modelMaterialCookie, Material _material, string meshName)
    {
        modelMaterialCookie = _modelMaterialCookie;
        material = _material;
        title.text = meshName;

        toggle.onClick.AddListener(() =>
        {
            onClick?.Invoke(modelMaterialCookie.applyData.id);
        });

        draggableItemReceiver.OnReceivedUI += (DraggableItem raw) =>
        {
            MaterialItem materialItem = raw.gameObject.GetComponent<MaterialItem>();

            // sharedMaterials is copied, edited at primitiveIndex and assigned back, because
            // changing the returned array alone does not update the renderer. The cookie is then
            // updated so later clicks and hovers report the new material id.
            Material target = MaterialSerializer.GenerateMaterial(materialItem.materialData);
            Material[] srcMaterials = modelMaterialCookie.renderer.sharedMaterials;
            srcMaterials[modelMaterialCookie.primitiveIndex] = target;
            modelMaterialCookie.renderer.sharedMaterials = srcMaterials;

            modelMaterialCookie.applyData = materialItem.materialData;
            modelMaterialCookie.material = target;
        };
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        onHover?.Invoke(modelMaterialCookie.applyData.id);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        onExit?.Invoke();
    }
}
