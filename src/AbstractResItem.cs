/*
 * Lets the user drag a light, text, curve or web view entry out of the resource box and place it,
 * passing each pointer and drag event on to the shared ResourceBox. In 2D view mode, only Text and
 * WebView entries respond. A drag sets the box's dragging flag, shows a preview image and moves it
 * with the mouse. Over the main window in 3D, it also turns on the plane projector. Releasing the
 * pointer removes the preview, hides the projector and creates the object only when the hovered
 * window fits the view mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AbstractResItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum AbstractResType
    {
        Light,
        Text,
        Curve,
        WebView
    }
    public AbstractResType abstractResType;
    public ResourceBox resourceBox;
    public Texture2D texture;

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // In 2D mode, Light and Curve entries ignore the event; the same guard opens every
        // handler, so those entries never start a drag there.
        if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode2D && (AbstractResType.Text != abstractResType && abstractResType != AbstractResType.WebView))
            return;
        resourceBox.DeletePreviewObj();
        // The projector lives on the ResourceBox, so every item shares it; whichever handler first
        // finds it null creates it and binds it to the main camera.
        if (resourceBox.planProjector == null)
        {
            resourceBox.planProjector = resourceBox.gameObject.AddComponent<PlanProjector>();
            resourceBox.planProjector.Setup(Camera.main);
        }
        resourceBox.planProjector.Active(false);
        // Main window with 3D, or UGUI window with 2D, creates the object; any other pairing, such
        // as dropping onto the UGUI window in 3D, creates nothing.
        if (Engine.EngineStatus.CurrentHoverWindow == Engine.Window.Main && Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
        {
            resourceBox.CreateAbsObj(abstractResType);
        }
        else if (Engine.EngineStatus.CurrentHoverWindow == Engine.Window.UGUI && Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode2D)
        {
            resourceBox.CreateAbsObj(abstractResType);
        }
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode2D && (AbstractResType.Text != abstractResType && abstractResType != AbstractResType.WebView))
            return;
        resourceBox.isDragingItem = true;
        resourceBox.CreatePreviewImage(texture);
        // The projector is only made in 3D here; in 2D, OnDrag never activates it, so it is not
        // needed.
        if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D && resourceBox.planProjector == null)
        {
            resourceBox.planProjector = resourceBox.gameObject.AddComponent<PlanProjector>();
            resourceBox.planProjector.Setup(Camera.main);
            resourceBox.planProjector.Active(false);
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode2D && (AbstractResType.Text != abstractResType && abstractResType != AbstractResType.WebView))
            return;
        resourceBox.SetPosToMouse();
        // Shown only when the object projector option is on and the pointer is over the main 3D
        // window; OnPointerUp hides it again.
        if (HyperComment.Instance.objectProjector && Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D && Engine.EngineStatus.CurrentHoverWindow == Engine.Window.Main)//生成平面範圍
        {
            resourceBox.planProjector.Active(true);
        }
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode2D && (AbstractResType.Text != abstractResType && abstractResType != AbstractResType.WebView))
            return;
        resourceBox.DeselectItem();
        resourceBox.isDragingItem = false;
    }
}
