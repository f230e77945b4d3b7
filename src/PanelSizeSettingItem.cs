/*
 * Shows one size option: Setup stores the orientation and its size, picks the landscape icon when
 * width exceeds height, shows the decoded title, and routes the delete button and toggle to the
 * OnDelete and OnSelete callbacks the owner assigns.
 */
using System;
using ProjectData = Garmetor.Data.ProjectData;
using UnityEngine;
using UnityEngine.UI;
using Engine;

public class PanelSizeSettingItem : MonoBehaviour
{
    public ProjectData.Orientation orientation;
    /// <summary>
    /// Both callbacks are invoked without null checks, so the owner must assign them before the
    /// buttons are used.
    /// </summary>
    public Action<ProjectData.Orientation> OnDelete;
    public Action<PanelSizeSettingItem, int, int> OnSelete;
    public Sprite portraitSprite;
    public Sprite landscapeSprite;
    public Image orientationIcon;
    public Text ratioText;
    public Toggle toggleBtn;
    public Button deleteBtn;
    private int width;
    private int height;
    public void Setup(ProjectData.Orientation _orientation)
    {
        orientation = _orientation;
        width = orientation.width;
        height = orientation.height;
        orientationIcon.sprite = width > height ? landscapeSprite : portraitSprite;
        ratioText.text = orientation.title.UnicodeToString();
        // Ratio9x16 options cannot be deleted.
        deleteBtn.interactable = !(orientation.type == (int)ProjectData.Orientation.Type.Ratio9x16);
        deleteBtn.onClick.AddListener(() =>
       {
           // The owner is notified before the view is destroyed.
           OnDelete(orientation);
           UnityEngine.Object.Destroy(gameObject);
       });
        toggleBtn.onValueChanged.AddListener((bool value) =>
        {
            // Only switching on selects; switching off is ignored.
            if (value)
            {
                OnSelete(this, width, height);
            }
        });
    }

}
