/*
 * Shows, hides and recolors a list of Graphics to match the state of this object: normal, hover,
 * selected or disabled. State comes from pointer events, from a sibling Toggle's value changes,
 * from SetUIStatus, and from polling the Selectable's interactable flag in Update. The flags
 * isHovered, isPressed and isOn are shared by all these handlers, and every repaint goes through
 * ChangeAllItemColor. OnEnable caches the sibling components before they are read; Start maps
 * theme colors and repeats that whenever Theme.Oninit fires.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static ColorMap;

public class UIColorHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler
{

    /// <summary>
    /// None is handled the same as Normal by both SetUIStatus and ChangeAllItemColor.
    /// </summary>
    public enum UIStatus
    {
        None = -1,
        Normal = 0,
        Hover,
        Selected,
        Disable
    }

    /// <summary>
    /// One Graphic's look in each of the four states. When a state's active flag is false, the
    /// Graphic's GameObject is deactivated in that state instead of recolored.
    /// </summary>
    [System.Serializable]
    public class UIColorSetting
    {
        public Graphic UIItem;
        public bool normalActive = true;
        public ThemeColor normalColorType;
        public Color normalColor = Color.white;
        public bool hoverActive = true;
        public ThemeColor hoverColorType;
        public Color hoverColor = Color.white;
        public bool selectedActive = true;
        public ThemeColor selectedColorType;
        public Color selectedColor = Color.white;
        public bool disableActive = true;
        public ThemeColor disableColorType;
        public Color disableColor = Color.white;
    }

    /// <summary>
    /// Painted in list order by ChangeAllItemColor.
    /// </summary>
    [HideInInspector]
    public List<UIColorSetting> UIItemList = new List<UIColorSetting>();

    /// <summary>
    /// When true, a release over the object switches or reflects the selected state instead of only
    /// ending the press. MappingColor sets it whenever a Toggle is present.
    /// </summary>
    public bool canToggle = false;
    private bool isHovered = false;
    /// <summary>
    /// Stays true from pointer down until pointer up, even after the pointer leaves, so re-entering
    /// while held shows Selected.
    /// </summary>
    public bool isPressed = false;
    /// <summary>
    /// Selected state used by IsSelected when no Toggle exists; otherwise kept in step with the
    /// Toggle by OnToggleChanged.
    /// </summary>
    public bool isOn = false;


    //Toggle 방식과 OnPointer~ 방식 분리 요청들어옴. isInteractable처리하면 IsSelected를 거쳐 OnPointerEnter/Exit/Up/Down 이벤트와 충돌
    private Toggle tg;
    private Dropdown drpd;
    private Selectable touchHnd;
    /// <summary>
    /// Last interactable value seen by Update. It starts true, so the first frame counts as a
    /// change only if the Selectable starts non-interactable.
    /// </summary>
    private bool prevInteractable = true;

    #region 초기 option 설정
    //인스펙터 뷰에서 Editor로 작업한 색상(direct hexa)가 프로젝트 전체에서 공통으로 작업한 색상(ThemeColor)을 사용하도록 Mapping
    public bool IsInteractable()
    {
        // Without a Selectable the object counts as non-interactable, so ResetColor then changes
        // nothing.
        if (touchHnd == null)
            return false;
        return touchHnd.interactable;
    }
    /// <summary>
    /// For each state whose theme type is not None, takes RGB from the theme's color code but keeps
    /// the alpha set in the inspector; for example, alpha 0.5 stays 0.5 under any theme. It then
    /// syncs isOn from the Toggle and paints Selected or Normal.
    /// </summary>
    public void MappingColor()
    {
        foreach (var item in UIItemList)
        {
            Color tempColor = Color.white;
            if (item.normalColorType != ThemeColor.None)
            {
                ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(item.normalColorType), out tempColor);
                tempColor.a = item.normalColor.a;
                item.normalColor = tempColor;
            }
            if (item.hoverColorType != ThemeColor.None)
            {
                ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(item.hoverColorType), out tempColor);
                tempColor.a = item.hoverColor.a;
                item.hoverColor = tempColor;
            }
            if (item.selectedColorType != ThemeColor.None)
            {
                ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(item.selectedColorType), out tempColor);
                tempColor.a = item.selectedColor.a;
                item.selectedColor = tempColor;
            }
            if (item.disableColorType != ThemeColor.None)
            {
                ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(item.disableColorType), out tempColor);
                tempColor.a = item.disableColor.a;
                item.disableColor = tempColor;
            }
        }

        // Only a Toggle turns toggle behaviour on and copies its value; both branches then paint
        // from IsSelected.
        if (tg != null)
        {
            canToggle = true;
            isOn = tg.isOn;

            if (IsSelected())
                ChangeAllItemColor(UIStatus.Selected);
            else
                ChangeAllItemColor(UIStatus.Normal);
        }
        else
        {
            if (IsSelected())
                ChangeAllItemColor(UIStatus.Selected);
            else
                ChangeAllItemColor(UIStatus.Normal);
        }
    }
    public void ResetColor()
    {
        // Only assigns the normal color and never activates or hides objects; items whose normal
        // state is inactive are left alone.
        foreach (var item in UIItemList)
        {
            if (item.normalActive && IsInteractable())
                item.UIItem.color = item.normalColor;
        }
    }
    #endregion

    public bool IsSelected()
    {
        // A Toggle's value takes priority over the local isOn.
        if (tg != null)
            return tg.isOn;

        return isOn;
    }

    /// <summary>
    /// Forces a state from outside. Normal, None and Disable clear every flag and the Toggle; Hover
    /// only sets hover and clears press. Setting tg.isOn can also raise OnToggleChanged, which
    /// repaints before the final paint below.
    /// </summary>
    public void SetUIStatus(UIStatus status)
    {
        switch (status)
        {
            case UIStatus.None:
            case UIStatus.Normal:
                if (tg != null)
                    tg.isOn = false;
                isHovered = false;
                isPressed = false;
                isOn = false;
                break;
            case UIStatus.Hover:
                isHovered = true;
                isPressed = false;
                break;
            case UIStatus.Selected:
                if (tg != null)
                    tg.isOn = true;
                isOn = true;
                break;
            case UIStatus.Disable:
                if (tg != null)
                    tg.isOn = false;
                isHovered = false;
                isPressed = false;
                isOn = false;
                // Turning interactable off here is also picked up by the next Update, which paints
                // Disable again.
                if (touchHnd != null)
                    touchHnd.interactable = false;
                break;
            default:
                break;
        }

        ChangeAllItemColor(status);
    }

    void OnEnable()
    {
        // Must run first because tg is read just below.
        InitProps();

        // Added on each enable and removed on each disable, so only one registration is active at
        // a time.
        if (tg != null)
            tg.onValueChanged.AddListener(OnToggleChanged);

        // On the first enable, Start has not run yet, so canToggle still holds its inspector
        // value.
        if(!canToggle)
            ResetColor();
    }

    void OnDisable()
    {
        if (tg != null)
            tg.onValueChanged.RemoveListener(OnToggleChanged);
    }
    private void Start()
    {
        // MappingColor overwrites the stored colors in place; a later theme event remaps them,
        // again keeping each alpha.
        MappingColor();
        Theme.Oninit += MappingColor;
    }


    private void Update()
    {
        // Interactable has no change event, so it is polled, and a repaint happens only on the
        // frame it changes.
        if (IsInteractableUpdated())
        {
            if (IsInteractable())
            {
                if (IsSelected())
                    ChangeAllItemColor(UIStatus.Selected);
                else
                    ChangeAllItemColor(UIStatus.Normal);
            }
            else
            {
                ChangeAllItemColor(UIStatus.Disable);
            }
        }
    }

    #region 
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Pointer movement over an open dropdown list is ignored so that it does not change this
        // object's colors.
        if (drpd != null && IsHoverOnDrpdOptions(eventData))
            return;

        if (touchHnd && !touchHnd.interactable) // dropdown use another handle
            return;

        isHovered = true;
        // Order of precedence: selected or pressed shows Selected; otherwise Hover. Without toggle
        // behaviour isOn is not checked here.
        if (canToggle)
        {
            if (IsSelected())
            {
                ChangeAllItemColor(UIStatus.Selected);
                return;
            }
            else if (isPressed)
            {
                ChangeAllItemColor(UIStatus.Selected);
                return;
            }
            ChangeAllItemColor(UIStatus.Hover);
            return;
        }

        if (isPressed)
        {
            ChangeAllItemColor(UIStatus.Selected);
            return;
        }

        ChangeAllItemColor(UIStatus.Hover);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (drpd != null && IsHoverOnDrpdOptions(eventData))
            return;

        if (touchHnd && !touchHnd.interactable)
            return;

        isHovered = false;
        // A selected toggle keeps its Selected look when the pointer leaves; everything else
        // returns to Normal.
        if (canToggle)
        {
            if (IsSelected())
            {
                ChangeAllItemColor(UIStatus.Selected);
                return;
            }
            ChangeAllItemColor(UIStatus.Normal);
            return;
        }

        ChangeAllItemColor(UIStatus.Normal);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (touchHnd && !touchHnd.interactable)
            return;

        isPressed = false;
        // Without toggle behaviour a release only ends the press: Hover if still over the object,
        // otherwise Normal.
        if (!canToggle)
        {
            if (isHovered)
            {
                ChangeAllItemColor(UIStatus.Hover);
                return;
            }
            ChangeAllItemColor(UIStatus.Normal);
            return;
        }

        // A release outside the object leaves the last paint as it is.
        if (isHovered)
        {
            // With a Toggle the value is changed by the Toggle itself, and its change arrives
            // through OnToggleChanged, which repaints.
            if (tg == null)
                isOn = !isOn;

            if (IsSelected())
            {
                ChangeAllItemColor(UIStatus.Selected);
                return;
            }
            ChangeAllItemColor(UIStatus.Normal);
        }

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (touchHnd && !touchHnd.interactable)
            return;

        // Any press shows Selected while held, whether or not the object toggles.
        isPressed = true;
        ChangeAllItemColor(UIStatus.Selected);
    }
    #endregion


    //최초 컨포넌트 탐색 시간 단축
    void InitProps()
    {
        // Each lookup runs only while its field is still null, so later enables skip the search.
        if (touchHnd == null)
            touchHnd = GetComponent<Selectable>();

        if (tg == null)
            tg = GetComponent<Toggle>();

        if (drpd == null)
            drpd = GetComponent<Dropdown>();
    }

    //외부에서 Hnd의 컨포넌트 값으로 Color 변화 감지 하고 변화시켜주기
    bool IsInteractableUpdated()
    {
        // Also stores the new value, so a change is reported on one call only.
        if (touchHnd == null)
            return false;
        if (prevInteractable != touchHnd.interactable)
        {
            prevInteractable = touchHnd.interactable;
            return true;
        }

        return false;
    }

    #region 색상 변경 적용 관련
    /// <summary>
    /// Applies the same per-state rules as ChangeAllItemColor to one item; idx must be a valid
    /// index in UIItemList.
    /// </summary>
    void ChangeItemColorWithIdx(int idx, UIStatus status)
    {
        if (status == UIStatus.None || status == UIStatus.Normal)
        {
            if (!UIItemList[idx].normalActive)
            {
                UIItemList[idx].UIItem.gameObject.SetActive(false);
                return;
            }
            else
            {
                UIItemList[idx].UIItem.gameObject.SetActive(true);
                UIItemList[idx].UIItem.color = UIItemList[idx].normalColor;
            }
        }
        else if (status == UIStatus.Hover)
        {
            if (!UIItemList[idx].hoverActive)
            {
                UIItemList[idx].UIItem.gameObject.SetActive(false);
                return;
            }
            else
            {
                UIItemList[idx].UIItem.gameObject.SetActive(true);
                UIItemList[idx].UIItem.color = UIItemList[idx].hoverColor;
            }
        }
        else if (status == UIStatus.Selected)
        {
            if (!UIItemList[idx].selectedActive)
            {
                UIItemList[idx].UIItem.gameObject.SetActive(false);
                return;
            }
            else
            {
                UIItemList[idx].UIItem.gameObject.SetActive(true);
                UIItemList[idx].UIItem.color = UIItemList[idx].selectedColor;
            }
        }
        else if (status == UIStatus.Disable)
        {
            if (!UIItemList[idx].disableActive)
            {
                UIItemList[idx].UIItem.gameObject.SetActive(false);
                return;
            }
            else
            {
                UIItemList[idx].UIItem.gameObject.SetActive(true);
                UIItemList[idx].UIItem.color = UIItemList[idx].disableColor;
            }
        }
    }

    void ChangeAllItemColor(UIStatus status)
    {
        // Example: an icon with hoverActive false is hidden on hover and shown again on Normal.
        for (int i = 0; i < UIItemList.Count; i++)
        {
            if (status == UIStatus.None || status == UIStatus.Normal)
            {
                if (!UIItemList[i].normalActive)
                {
                    UIItemList[i].UIItem.gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    // An exception while applying the normal state is caught and only the object's
                    // name is logged, so the loop goes on to the next item.
                    try
                    {
                        UIItemList[i].UIItem.gameObject.SetActive(true);
                        UIItemList[i].UIItem.color = UIItemList[i].normalColor;
                    }
                    catch
                    {
                        Debug.Log(gameObject.name);
                    }
                }
            }
            else if (status == UIStatus.Hover)
            {
                if (!UIItemList[i].hoverActive)
                {
                    UIItemList[i].UIItem.gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    UIItemList[i].UIItem.gameObject.SetActive(true);
                    UIItemList[i].UIItem.color = UIItemList[i].hoverColor;
                }
            }
            else if (status == UIStatus.Selected)
            {
                if (!UIItemList[i].selectedActive)
                {
                    UIItemList[i].UIItem.gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    UIItemList[i].UIItem.gameObject.SetActive(true);
                    UIItemList[i].UIItem.color = UIItemList[i].selectedColor;
                }
            }
            else if (status == UIStatus.Disable)
            {
                if (!UIItemList[i].disableActive)
                {
                    UIItemList[i].UIItem.gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    UIItemList[i].UIItem.gameObject.SetActive(true);
                    UIItemList[i].UIItem.color = UIItemList[i].disableColor;
                }
            }
        }
    }
    #endregion

    //hide Dropdown의 option 이벤트 => hover, pin down 위치 분리
    bool IsHoverOnDrpdOptions(PointerEventData eventData)
    {
        // Matches the open list by its GameObject name; null entries in the hovered list are
        // skipped.
        foreach (var go in eventData.hovered)
        {
            if (go == null) continue;
            if (go.name == "Dropdown List")
                return true;
        }
        return false;
    }

    //toggle on/off change 처리
    void OnToggleChanged(bool val)
    {
        // Returns early when isOn already holds the new value, so an unchanged value does not
        // repaint.
        if (isOn == val)
            return;

        isOn = val;

        if (isOn)
            ChangeAllItemColor(UIStatus.Selected);
        else
            ChangeAllItemColor(UIStatus.Normal);
    }

    private void OnDestroy()
    {
        // Removes the subscription made in Start, so the theme event no longer calls this handler
        // after it is destroyed.
        Theme.Oninit -= MappingColor;
    }
}
