/*
 * Shows showContent only while a DraggableItem is dragged over the receiver. Start hides it and
 * subscribes to the receiver's on and off delegates, and OnDestroy unsubscribes. Update also hides
 * it once the pointer leaves the receiver's rectangle, even if no off event arrived.
 */
using UnityEngine;
public class DraggableItemShowContent : MonoBehaviour
{

    public DraggableItemReceiver receiver;

    public GameObject showContent;

    private void Start()
    {
        ShowOffContent();
        receiver.onDragOnEvent += ShowOnContent;
        receiver.onDragOffEvent += ShowOffContent;
    }

    private void OnDestroy()
    {
        receiver.onDragOnEvent -= ShowOnContent;
        receiver.onDragOffEvent -= ShowOffContent;
    }

    private void ShowOnContent()
    {
        showContent.gameObject.SetActive(true);
    }

    private void ShowOffContent()
    {
        showContent.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (showContent.gameObject.activeSelf)
        {
            // Uses the screen pointer position against the receiver's rect without a camera.
            if (!RectTransformUtility.RectangleContainsScreenPoint(receiver.gameObject.GetComponent<RectTransform>(), Input.mousePosition))
            {
                showContent.gameObject.SetActive(false);
            }
        }
    }
}
