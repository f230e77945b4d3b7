/*
 * Drags a floating preview of a UI element rather than the element itself. OnBeginDrag builds the
 * preview through the overridable CreatePreviewObj, and OnDrag keeps it at the pointer. OnEndDrag
 * destroys the preview and any sprite built for it, moves the real element to the pointer when
 * isFreeDrag is set, and raises onEndDrag. It then passes itself to the first hovered object that
 * has a DraggableItemReceiver.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggableItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void DragEvent();
    /// <summary>
    /// Static, so it is shared by every draggable item and its subclasses.
    /// </summary>
    public static DragEvent onBeginDrag;
    public static DragEvent onEndDrag;

    /// <summary>
    /// When true, the real element is left at the drop point; otherwise only the preview moves.
    /// </summary>
    public bool isFreeDrag = false;

    protected RectTransform previewObj;
    /// <summary>
    /// Set only when the preview sprite is built from a texture, and destroyed with the preview.
    /// </summary>
    private Sprite sprite;

    public Graphic previewImageUIObj;


    public void OnBeginDrag(PointerEventData eventData)
    {
        previewObj = CreatePreviewObj();
        onBeginDrag?.Invoke();
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        SetPosToMouse(previewObj);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (previewObj != null)
            DeletePreviewObj(previewObj.gameObject);
        if (isFreeDrag)
            SetPosToMouse(GetComponent<RectTransform>());
        onEndDrag?.Invoke();

        // The first hovered receiver gets the item, and the return keeps any others from receiving
        // it too.
        foreach (GameObject gobj in eventData.hovered)
        {
            if (gobj.GetComponent<DraggableItemReceiver>() != null)
            {
                gobj.GetComponent<DraggableItemReceiver>().Receive(this, eventData);
                return;
            }
        }
    }

    /// <summary>
    /// siftDistance is a fraction of the rect's size: a sizeDelta of (200,100) with (-0.3,0.3)
    /// offsets the rect by (-60,30) pixels from the pointer.
    /// </summary>
    public void SetPosToMouse(RectTransform rectTrans, Vector3 siftDistance = default(Vector3))
    {
        Vector3 _siftDistance = new Vector3(rectTrans.sizeDelta.x * siftDistance.x, rectTrans.sizeDelta.y * siftDistance.y, 0);
        rectTrans.position = Input.mousePosition + _siftDistance;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (eventData.pointerEnter == null || eventData.pointerEnter == gameObject) return;//return if null or self
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnEnterReceiver(DraggableItemReceiver receiver, PointerEventData eventData)
    {
    }

    public void OnExitReceiver(DraggableItemReceiver receiver, PointerEventData eventData)
    {
    }

    protected virtual RectTransform CreatePreviewObj()
    {
        GameObject obj = new GameObject();
        obj.name = "DraggableItemPreviewImage";
        // Placed under the UI root so it draws independently of the source element's layout.
        obj.transform.SetParent(UICreator.Instance.uiRoot);
        Image img = obj.AddComponent<Image>();
        img.type = Image.Type.Sliced;

        if (previewImageUIObj.gameObject.GetComponent<Image>() != null)
        {
            img.sprite = previewImageUIObj.gameObject.GetComponent<Image>().sprite;
        }
        else
        {
            // Without an Image, a sprite is made from the graphic's whole texture with its pivot
            // at the corner.
            Texture2D t = previewImageUIObj.mainTexture as Texture2D;
            sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero);
            img.sprite = sprite;
        }
        // Without raycast blocking, the preview cannot hide receivers from the hovered list under
        // the pointer.
        img.raycastTarget = false;
        RectTransform rect = img.GetComponent<RectTransform>();

        rect.sizeDelta = previewImageUIObj.rectTransform.rect.size;

        // Only Image sources pass on their color, at 0.8 alpha.
        if (previewImageUIObj.GetComponent<Image>() != null)
        {
            img.color = previewImageUIObj.GetComponent<Image>().color;
            Color c = img.color;
            c.a = 0.8f;
            img.color = c;
        }
        return rect;
    }

    private void DeletePreviewObj(GameObject obj)
    {
        if (sprite != null)
        {
            Destroy(sprite);
            sprite = null;
        }
        if (obj != null)
        {
            Destroy(obj);
            obj = null;
        }
    }
}
