/*
 * Keeps a private project copy whose category list is edited through a dropdown and written back
 * on request. Setup must run first: it copies the category list, selects the matching dropdown
 * entry and attaches the change listener. UpdateDate later copies the list into the caller's data.
 * Dropdown indices map one to one onto categoryArray.
 */
using Garmetor.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using System;

public class CategorySetting : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the empty placeholder, which the listener never stores. For example, a category
    /// of "Music" maps to index 13.
    /// </summary>
    string[] categoryArray =  {
                "",
                "Animal",
                "Architecture",
                "ArtDesign",
                "Educate",
                "Entertainment",
                "Equipment",
                "Exhibition",
                "Fashion",
                "Life",
                "Makeup",
                "Marketing",
                "Medical",
                "Music",
                "NaturalScience",
                "ParentChild",
                "Photography",
                "SpaceScience",
                "Traffic"
            };

    public Garmetor.Data.ProjectData projectData;
    public DropDownExtension categoryDropdown;

    public void Setup(Garmetor.Data.ProjectData _projectData)
    {
        projectData = new Garmetor.Data.ProjectData();
        SyncData(ref projectData, _projectData);
        UpdateUI();
        AddListener();

    }

    private void UpdateUI()
    {
        if(projectData.category.Count > 0)
        {
            categoryDropdown.value = categoryArray.ToList().IndexOf(projectData.category[0]);
            categoryDropdown.disableIdx.Add(0);
        }
        if (projectData.category.Count > 0)
        {
            categoryDropdown.value = categoryArray.ToList().IndexOf(projectData.category[0]);
        }
    }


    private void AddListener()
    {
        categoryDropdown.onValueChanged.AddListener((int value) =>
        {
            if(value != 0)
            {
                // A new single-item list replaces the shared one, so the caller's list stays
                // untouched until UpdateDate copies this one over.
                projectData.category = new List<string>() { categoryArray[value] };
                if(categoryDropdown.disableIdx.Count == 0)
                {
                    categoryDropdown.disableIdx.Add(0);
                }
            }
        });
    }

    /// <summary>
    /// Assigns the list reference, not a copy, so both objects hold the same list.
    /// </summary>
    private void SyncData(ref Garmetor.Data.ProjectData newData, Garmetor.Data.ProjectData data)
    {
        newData.category = data.category;
    }

    public void UpdateDate(ref Garmetor.Data.ProjectData data)
    {
        SyncData(ref data, projectData);
    }
}
