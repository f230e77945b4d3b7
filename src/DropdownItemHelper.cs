using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Dropdown))]
[DisallowMultipleComponent]
public class DropdownItemHelper : MonoBehaviour, IPointerClickHandler
{
    private Dropdown _dropdown;

    private void Awake()
    {
        _dropdown = GetComponent<Dropdown>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        var canv = GetComponentInChildren<Canvas>();
        if (!canv) return;

        // Passing true includes inactive Toggles.
        var itemsRect = canv.GetComponentsInChildren<Toggle>(true);

        // For example, indexesToDisable {2} makes itemsRect[3] non-interactable.
        for (int i = 1; i < itemsRect.Length; i++)
        {
            // Selectively disable each item. Note: though I based this collection around "indexesToDisable", 
            // Unity Dropdown "options" and Toggle isOn use different base indexes. The "i - 1" is correct, here.
            itemsRect[i].interactable = !indexesToDisable.Contains(i - 1);
        }
    }
    public List<int> indexesToDisable = new List<int>();
}
