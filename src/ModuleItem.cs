/*
 * A draggable module entry in the resource box. SetActive decides whether the module may be used
 * in the current 2D/3D mode and project type, and dims it when not. Dragging an active entry moves
 * a semi-transparent copy of its sprite with the mouse and tells the ResourceBox when the drag
 * starts and ends. Dropping over the main or UGUI window asks the box to add the module, named by
 * this GameObject's name. SetUp must run first, as resourceBox and the colors come from it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModuleItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("模組使用限制")]
    [Tooltip("實驗性功能")]
    public bool previewMode;
    [Space]
    public bool allow3D;
    public bool allow2D;
    [Space]
    public bool allowAR;
    public bool allowVR;
    public bool allowSLAM;
    public bool allowHAND;
    [Space]
    [Tooltip("場上可以同時使用的數量，-1為不限制")]
    public int numbersCanExist;
    [Space]
    [Tooltip("禁止其他模組同時存在")]
    public bool excludeElse;
    [Space]
    public RawImage moduleIcon;
    public Text moduleText;
    public Sprite source;

    private ResourceBox resourceBox;

    // 顯示文本顏色
    public Color showColor;
    public Color hideColor;

    // 顯示開啟狀態
    private bool active = false;

    //移動的預覽圖片
    private Image previewImage;

    /// <summary>
    /// Overwrites the inspector colors with the theme's Grey1 (usable) and Grey4 (unavailable)
    /// codes.
    /// </summary>
    public void SetUp(ResourceBox _resourceBox)
    {
        resourceBox = _resourceBox;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey1), out showColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey4), out hideColor);
    }

    /// <summary>
    /// Both tests must pass: the mode flag for 2D or 3D, and a flag for the project type. Only
    /// "ar", "vr", "ar_slam" and "hand" can pass the second test. For example, 3D with allow3D and
    /// "vr" without allowVR leaves the entry inactive: grey text, icon alpha 0.4.
    /// </summary>
    public void SetActive(bool is3D, string projectType)
    {
        // Preview modules are hidden outside debug mode, but the color logic below still runs.
        if (!HyperComment.Instance.debugMode && previewMode)
        {
            gameObject.SetActive(false);
        }
        active = false;
        if (is3D && allow3D || !is3D && allow2D)
        {
            if (projectType == "ar" && allowAR || projectType == "vr" && allowVR || projectType == "ar_slam" && allowSLAM || projectType == "hand" && allowHAND)
                active = true;
        }

        Color color = active ? showColor : hideColor;
        moduleText.color = color;
        moduleIcon.color = active ? new Color(moduleIcon.color.r, moduleIcon.color.g, moduleIcon.color.b, 1) : new Color(moduleIcon.color.r, moduleIcon.color.g, moduleIcon.color.b, 0.4f);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Inactive entries ignore all three drag events, so no preview appears and no module is
        // added.
        if (active)
        {
            resourceBox.OnModuleDragOn();
            // Any leftover preview is removed first, so one drag never leaves two images.
            DeletePreviewObj();
            previewImage = CreatePreviewImage();
        }
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (active)
        {
            if (previewImage == null)
                return;
            SetPosToMouse(previewImage.rectTransform);
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        if (active)
        {
            resourceBox.OnModuleDragOff();
            DeletePreviewObj();
            // The module is named by this GameObject's name, so the name must match what
            // TryAddModule expects.
            if (Engine.EngineStatus.CurrentHoverWindow == Engine.Window.Main || Engine.EngineStatus.CurrentHoverWindow == Engine.Window.UGUI)
                resourceBox.TryAddModule(name);
        }
    }

    private void SetPosToMouse(RectTransform rectTrans)
    {
        rectTrans.position = Input.mousePosition;
    }

    private void DeletePreviewObj()
    {
        if (previewImage != null)
        {
            Destroy(previewImage.gameObject);
            previewImage = null;
        }
    }

    /// <summary>
    /// The preview sits under the nearest parent Canvas so it draws above the list. ignoreLayout
    /// keeps layout groups from moving it, and raycastTarget off keeps it from catching the
    /// pointer, so the hovered window can still be seen under it.
    /// </summary>
    private Image CreatePreviewImage()
    {
        GameObject image = new GameObject();
        image.name = "DraggableItemPreviewImage";
        image.AddComponent<LayoutElement>().ignoreLayout = true;
        image.transform.SetParent(gameObject.GetComponentInParent<Canvas>().transform);

        //添加Image。
        Image previewImage = image.AddComponent<Image>();
        previewImage.sprite = source;
        previewImage.color = new Color(1, 1, 1, 0.7f);
        previewImage.raycastTarget = false;

        RectTransform dragObjRect = GetComponent<RectTransform>();
        RectTransform previewRect = previewImage.GetComponent<RectTransform>();
        previewRect.anchorMax = dragObjRect.anchorMax;
        // Both anchors are copied from anchorMax, so the preview is a fixed 64x64 box rather than
        // stretched; OnDrag then moves it.
        previewRect.anchorMin = dragObjRect.anchorMax;
        previewRect.anchoredPosition = dragObjRect.anchorMax;
        previewRect.sizeDelta = new Vector2(64, 64);
        //預覽圖片就是當前拖動的物體的Sprite。
        return previewImage;
    }
}
