/*
 * A menu-bar entry that highlights on hover and shows or hides its dropdown content together with
 * its owning MenuBar. setup stores the bar and subscribes to the bar's release event and to theme
 * init; OnDestroy unsubscribes both. setup must run before any pointer event, because the handlers
 * dereference MenuBar. A click opens a menu only while the bar is closed; while it is open,
 * hovering switches menus through OnOpenUI. isActive gates hovering, opening and closing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HotKey;
using System;
using I2.Loc;

public class MenuBarItem : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public ColorMap.ThemeColor hoverColorMap = ColorMap.ThemeColor.Blue4;
    public GameObject content;

    public Action<MenuBarItem> OnOpenUI;

    MenuBar MenuBar;
    /// <summary>
    /// Read from ColorMapper if present, otherwise from the Image, and read again on every theme
    /// init.
    /// </summary>
    Color defalutColor;
    Color hoverColor;
    public bool isActive;

    public void setup(MenuBar _MenuBar)
    {
        MenuBar = _MenuBar;
        MenuBar.OnRelease += SetCloseUI;

        Theme.Oninit += InitColor;
        isActive = true;
        InitColor();
    }

    private void InitColor()
    {
        if (GetComponent<ColorMapper>() != null)
        {
            defalutColor = GetComponent<ColorMapper>().GetDefaultColor();
        }
        else
        {
            defalutColor = GetComponent<Image>().color;
        }

        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(hoverColorMap), out hoverColor);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A click acts only while the bar is closed. While it is open, hovering does the
        // switching.
        if (!MenuBar.IsOpen())
        {

            OnOpenUI?.Invoke(this);
        }
    }

    public void SwitchButtonActive(bool active)
    {
        isActive = active;
        // The color is reset and the content hidden whatever the new value is.
        gameObject.GetComponent<Image>().color = defalutColor;
        content.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isActive) return;
        // Siblings are painted with this entry's default color and this entry with its hover
        // color, so only one entry is highlighted.
        foreach (var item in MenuBar.menuItemsList)
        {
            if (item != this)
            {
                item.gameObject.GetComponent<Image>().color = defalutColor;
            }
            else
            {
                item.gameObject.GetComponent<Image>().color = hoverColor;
            }
        }

        if (MenuBar.IsOpen())
        {
            OnOpenUI?.Invoke(this);
        }
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isActive) return;
        // While the bar is open the highlight stays, so the current entry remains marked.
        if (MenuBar.IsOpen())
        {
            return;
        }
        gameObject.GetComponent<Image>().color = defalutColor;
    }

    public void SetOpenUI()
    {
        if (!isActive) return;
        content.SetActive(true);
    }

    public void SetCloseUI()
    {
        if (!isActive) return;
        gameObject.GetComponent<Image>().color = defalutColor;
        content.SetActive(false);
    }

    private void OnDestroy()
    {
        MenuBar.OnRelease -= SetCloseUI;
        Theme.Oninit -= InitColor;
    }
}
