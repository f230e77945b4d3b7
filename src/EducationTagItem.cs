/*
 * Wraps one dropdown. Setup selects a starting index and forwards every later change, with this
 * item, to selectChange; GetValue reads the current index.
 */
using Garmetor.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class EducationTagItem : MonoBehaviour
{
    public Action<EducationTagItem, int> selectChange;
    public Dropdown educationDropdown;
    public DropdownItemHelper helper;

    public void Setup(int idx)
    {
        educationDropdown.value = idx;
        educationDropdown.onValueChanged.AddListener((int value) =>
        {
            selectChange?.Invoke(this, value);
        });
    }


    public int GetValue()
    {
        return educationDropdown.value;
    }
}
