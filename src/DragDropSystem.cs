/*
 * Reorders UI items in a horizontal scroll view by dragging them. When a drag begins, an empty
 * placeholder sized from the item's LayoutElement takes the item's old slot, and the item is
 * lifted one level up the hierarchy so layout stops positioning it. During the drag the item
 * follows the pointer, and the placeholder moves before the first child lying to the right of the
 * item. While this instance drags, Update steps the ScrollRect toward whichever edge zone the
 * pointer is in. When the drag ends, the item takes the placeholder's parent and index, onDragEnd
 * is raised and the placeholder is destroyed.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.EventSystems;



public class DragDropSystem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler

{





    /// <summary>
    /// Seconds the pointer must stay in an edge zone before each scroll step; timerf counts up
    /// toward it.
    /// </summary>
    public float timert = 0.2f;

    /// <summary>
    /// Raised at the end of a drag with the placeholder's sibling index, read after the item has
    /// been inserted.
    /// </summary>
    public System.Action<int> onDragEnd;



    /// <summary>
    /// Container the placeholder moves into during the drag and where the item lands; OnEndDrag
    /// writes the final parent back here.
    /// </summary>
    public Transform parentToGoTo;

    /// <summary>
    /// Copy of parentToGoTo taken at drag start; OnDrag moves the placeholder into it.
    /// </summary>
    Transform placeholderParent;

    /// <summary>
    /// Its ScrollRect is stepped by Update, and the pointer is converted into its local space.
    /// </summary>
    public RectTransform scrollViewRectTransform;

    public GameObject item;

    GameObject placeholder;



    public int newSiblingIndex;



    /// <summary>
    /// Width, in the scroll view's local units, of the zone at each edge that triggers scrolling.
    /// </summary>
    public float range = 30f;





    /// <summary>
    /// Static, so it is shared by every instance; it is true while any item is being dragged.
    /// </summary>
    public static bool BeginBool;

    // True only while this instance is being dragged; Update runs the edge scrolling for it alone.
    bool isDragging;



    /// <summary>
    /// Pointer in scroll view local space, written by OnDrag and compared by Update against half
    /// the view's width on each side of its pivot.
    /// </summary>
    public Vector2 scrollpos;



    public Vector3 initPos = Vector3.zero;

    public Vector3 initMousePos = Vector3.zero;



    public int childCount;

    /// <summary>
    /// One child's share of the normalized scroll range; for example, 5 children gives 0.2 per
    /// step.
    /// </summary>
    public float count;

    public float timerf;


    public void OnBeginDrag(PointerEventData eventData)
    {
        BeginBool = true;

        isDragging = true;



        placeholder = new GameObject();

        // Placed under the item's current parent so the layout keeps a gap where the item was.
        placeholder.transform.SetParent(item.transform.parent);

        LayoutElement le = placeholder.AddComponent<LayoutElement>();
        // Adding LayoutElement gives the new object a RectTransform, which is sized here to the
        // item's preferred size.
        placeholder.transform.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(item.GetComponent<LayoutElement>().preferredWidth, item.GetComponent<LayoutElement>().preferredHeight);

        le.preferredHeight = item.GetComponent<LayoutElement>().preferredHeight;

        le.preferredWidth = item.GetComponent<LayoutElement>().preferredWidth;

        le.flexibleHeight = 0;

        le.flexibleWidth = 0;














        // Same index as the item, so the row looks unchanged when the item is lifted out.
        placeholder.transform.SetSiblingIndex(item.transform.GetSiblingIndex());



        placeholderParent = parentToGoTo;



        // Moving the item to its grandparent takes it out of the layout group, so it can move
        // freely while the placeholder holds its slot.
        item.transform.SetParent(item.transform.parent.parent);


        // Raycasts pass through the dragged object to whatever lies under the pointer.
        GetComponent<CanvasGroup>().blocksRaycasts = false;




        childCount = scrollViewRectTransform.GetComponent<ScrollRect>().content.childCount;



        count = 1f / childCount;





        // Start positions let OnDrag keep the offset between the pointer and the item.
        initPos = item.transform.position;

        initMousePos = Input.mousePosition;

    }



    public void OnDrag(PointerEventData eventData)
    {



        RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollViewRectTransform, eventData.position, eventData.pressEventCamera, out scrollpos);




        /////// Preserve Offset //////////////////////////////////////////////////
        item.transform.position = initPos + Input.mousePosition - initMousePos;




        // The placeholder starts under the item's old parent and switches to placeholderParent on
        // the first drag event.
        if (placeholder.transform.parent != placeholderParent)

            placeholder.transform.SetParent(placeholderParent);




        // Used as-is when the item lies to the right of every child, which puts the placeholder
        // last.
        newSiblingIndex = placeholderParent.childCount;



        for (int i = 0; i < placeholderParent.childCount; i++)

        {



            // Children are scanned left to right, and the first one whose x is greater than the
            // item's x marks the insertion point.
            if (item.transform.position.x < placeholderParent.GetChild(i).position.x)

            {



                newSiblingIndex = i;



                // The placeholder is itself a child, so when it sits before the match the index
                // shifts down. For example, with the placeholder at 1 and a match at child 4,
                // removing it makes child 4 become 3.
                if (placeholder.transform.GetSiblingIndex() < newSiblingIndex)

                    newSiblingIndex--;





                break;

            }

        }



        placeholder.transform.SetSiblingIndex(newSiblingIndex);

    }





    private void Update()

    {

        // isDragging limits scrolling to the instance actually being dragged.
        if (BeginBool && isDragging)

        {



            // Right edge zone: for a view 800 wide with range 30, this triggers when scrollpos.x
            // is greater than 370.
            if (scrollpos.x > (scrollViewRectTransform.sizeDelta.x / 2f) - range)
            {

                timerf += Time.deltaTime;


                // At the end already, the position is held at 1 and the timer restarts instead of
                // stepping further.
                if (scrollViewRectTransform.GetComponent<ScrollRect>().horizontalNormalizedPosition >= 1 && timerf >= timert)
                {

                    timerf = 0f;

                    scrollViewRectTransform.GetComponent<ScrollRect>().horizontalNormalizedPosition = 1;

                    return;

                }
                else if (timerf >= timert)
                {

                    timerf = 0f;

                    scrollViewRectTransform.GetComponent<ScrollRect>().horizontalNormalizedPosition += count;

                    return;

                }

            }
            else if (scrollpos.x < -(scrollViewRectTransform.sizeDelta.x / 2f) + range)
            {

                timerf += Time.deltaTime;


                if (scrollViewRectTransform.GetComponent<ScrollRect>().horizontalNormalizedPosition <= 0 && timerf >= timert)
                {

                    timerf = 0f;

                    scrollViewRectTransform.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;

                    return;

                }
                else if (timerf >= timert)
                {

                    timerf = 0f;

                    scrollViewRectTransform.GetComponent<ScrollRect>().horizontalNormalizedPosition -= count;

                }



            }




        }

    }





    public void OnEndDrag(PointerEventData eventData)
    {
        parentToGoTo = placeholderParent;



        // The item is added to the target parent first, then moved to the placeholder's index
        // while the placeholder is still a child.
        item.transform.SetParent(parentToGoTo);

        item.transform.SetSiblingIndex(placeholder.transform.GetSiblingIndex());



        onDragEnd?.Invoke(placeholder.transform.GetSiblingIndex());





        GetComponent<CanvasGroup>().blocksRaycasts = true;



        // Removes the gap; the item now fills that slot.
        Destroy(placeholder);



        // Clearing both flags stops Update from scrolling.
        BeginBool = false;

        isDragging = false;

    }



}
