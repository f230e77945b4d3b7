/*
 * Dropdown that disables chosen options and drops its selection after losing focus. The base
 * Dropdown calls CreateItem once per option as it builds the list. idx counts those calls, and
 * OnPointerClick and OnSubmit reset it to 0 before opening the list, so it matches each option's
 * index. OnDeselect only sets a flag; Update then clears the EventSystem selection if this object
 * is still selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropDownExtension : Dropdown, IDeselectHandler
{
    private bool deselectFlag;
    private int idx;
    /// <summary>
    /// Zero-based option indices; {1} makes the second option non-interactable.
    /// </summary>
    public List<int> disableIdx = new List<int>();




    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        deselectFlag = true;
    }

    private void Update()
    {
        if (deselectFlag)
        {
            // The selection is cleared only when this dropdown still holds it, so other selections
            // made meanwhile are kept.
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null, null);
                deselectFlag = false;
            }
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // Resets before the base opens the list, so the first item created has index 0.
        idx = 0;
        base.OnPointerClick(eventData);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        idx = 0;
        base.OnSubmit(eventData);
    }

    protected override DropdownItem CreateItem(DropdownItem itemTemplate)
    {
        var toggle = base.CreateItem(itemTemplate);
        if (disableIdx.Contains(idx))
        {
            toggle.toggle.interactable = false;
        }

        idx++;
        return toggle;
    }
}
