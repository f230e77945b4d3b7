/*
 * Drives one shared tooltip. On every physics step it raycasts the UI; when the topmost hit
 * carries a TooltipChild, it fills, sizes and places the tip from that child, then shows it at the
 * mouse after half a second. A hit without one hides it. ChangeState holds the logic as states:
 * setting builds the root, background, icon and text objects once under a canvas, while hovered,
 * show and hide move or toggle them. nowState, hoveredObj and the timer fields are shared by
 * FixedUpdate, WaitTimeToShowTip and ChangeState.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garmetor.UI
{
    public class TooltipHandler : MonoBehaviour
    {
        private TooltipHandler.State nowState;
        private const float waitTime = 0.5f;
        private const int fontSize = 12;
        /// <summary>
        /// Dark grey text on a white background.
        /// </summary>
        private readonly Color textColor = new Color(50f/ 255f, 50f/ 255f, 50f/ 255f, 1);
        private readonly Color backgroundColor = new Color(255 / 255f, 255 / 255f, 255 / 255f);
        private IReadOnlyList<RaycastResult> results;
        private GameObject hoveredObj;
        public Transform canvasTrans;
        private RectTransform tipRoot;
        private RawImage tipBackground;   //版頭
        private RawImage tipIcon;
        private RegexHypertext tipText;
        private bool isRunTimer;
        private float timeCounter;
        private Font textFont;

        private void Start()
        {
            textFont = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            // Start runs before the first FixedUpdate, so the tip objects exist before any hover
            // is handled.
            this.ChangeState(TooltipHandler.State.setting);
        }

        private RectTransform CreateTipRoot(Transform inputCanvasTrans)
        {
            RectTransform component = new GameObject().AddComponent<RectTransform>();
            component.name = "TipRoot";
            // SetParent keeps the world transform by default, so scale and position are reset to
            // local values afterwards.
            component.transform.SetParent(inputCanvasTrans.transform);
            component.anchorMax = Vector2.zero;
            component.anchorMin = Vector2.zero;
            component.localScale = Vector3.one;
            component.localPosition = Vector3.zero;
            // Anchors and pivot at the bottom-left make sizeDelta equal to the tip's size and put
            // its corner at the position; CalculateTipDirection later flips only the pivot's x.
            component.pivot = Vector2.zero;

            Canvas canvas = component.gameObject.AddComponent<Canvas>();
            component.gameObject.AddComponent<GraphicRaycaster>();
            canvas.overrideSorting = true;
            // A nested Canvas with overrideSorting and order 30001 is drawn above canvases with
            // lower sorting orders.
            canvas.sortingOrder = 30001;
            return component;
        }

        private RawImage CreateTipBackgroundImage(RectTransform rootRectTrans)
        {
            RectTransform component = new GameObject().AddComponent<RectTransform>();
            component.transform.SetParent(rootRectTrans.transform);
            component.name = nameof(this.tipBackground);
            component.localScale = Vector3.one;
            component.anchoredPosition = Vector2.zero;
            // Stretch anchors make the background follow the root's size, which is reset on every
            // hover.
            component.anchorMax = Vector2.one;
            component.anchorMin = Vector2.zero;
            component.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rootRectTrans.sizeDelta.x);
            component.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rootRectTrans.sizeDelta.y);

            RawImage rawImage = component.gameObject.AddComponent<RawImage>();
            rawImage.raycastTarget = false;
            rawImage.color = this.backgroundColor;
            return rawImage;
        }

        private RawImage CreateTipIconImage(RectTransform rootRectTrans)
        {
            RectTransform component = new GameObject().AddComponent<RectTransform>();
            component.transform.SetParent(rootRectTrans.transform);
            component.name = nameof(this.tipIcon);
            component.localScale = Vector3.one;
            component.anchoredPosition = Vector2.zero;
            // The icon is anchored at the centre and is given its texture's pixel size on hover.
            component.anchorMax = new Vector2(0.5f, 0.5f);
            component.anchorMin = new Vector2(0.5f, 0.5f);
            component.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rootRectTrans.sizeDelta.x);
            component.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rootRectTrans.sizeDelta.y);

            RawImage rawImage = component.gameObject.AddComponent<RawImage>();
            rawImage.raycastTarget = false;
            // A white tint leaves the icon texture's own colours unchanged.
            rawImage.color = this.backgroundColor;
            return rawImage;
        }

        private RegexHypertext CreateTipText(RectTransform rootRectTrans)
        {
            RectTransform component = new GameObject().AddComponent<RectTransform>();
            component.transform.SetParent(rootRectTrans.transform);
            component.name = nameof(this.tipText);
            component.localScale = Vector3.one;
            component.anchoredPosition = Vector2.zero;
            component.anchorMax = Vector2.one;
            component.anchorMin = Vector2.zero;
            component.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rootRectTrans.sizeDelta.x);
            component.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rootRectTrans.sizeDelta.y);

            RegexHypertext rHText = component.gameObject.AddComponent<RegexHypertext>();
            // Alignment and font size set here are overwritten on every hover.
            rHText.alignment = TextAnchor.MiddleCenter;
            rHText.font = textFont;
            rHText.fontSize = fontSize;
            rHText.color = textColor;
            rHText.raycastTarget = false;
            return rHText;
        }

        /// <summary>
        /// Tooltip 運作核心
        /// </summary>
        private void ChangeState(TooltipHandler.State inputState)
        {
            // Repeated requests for the same state are ignored, except hovered for a new object.
            // This keeps the timer from restarting and the tip from being repositioned every frame.
            if (this.nowState == inputState && inputState != TooltipHandler.State.hovered) {
                return;
            }
            this.nowState = inputState;

            switch (this.nowState) {
                case TooltipHandler.State.setting:
                    // When canvasTrans is not assigned, the first Canvas found is used, so at
                    // least one active Canvas must exist.
                    this.canvasTrans = this.canvasTrans ?? UnityEngine.Object.FindObjectOfType<Canvas>().transform;
                    this.tipRoot = this.tipRoot ?? this.CreateTipRoot(this.canvasTrans);
                    this.tipBackground = this.tipBackground ?? this.CreateTipBackgroundImage(this.tipRoot);
                    this.tipIcon = this.tipIcon ?? this.CreateTipIconImage(this.tipRoot);
                    this.tipText = this.tipText ?? this.CreateTipText(this.tipRoot);
                    break;
                case TooltipHandler.State.hovered:
                    // The tip is moved off-screen before activation so that it stays invisible
                    // until the timer moves it to the mouse.
                    this.tipRoot.position = new Vector2(-2000f, -2000f);
                    this.tipRoot.gameObject.SetActive(true);
                    this.SettingDataWhenHover(this.hoveredObj);
                    // Restarts the delay from zero for every newly hovered object.
                    this.SetShowTipTimer(true, 0f);
                    break;
                case TooltipHandler.State.show:
                    //顯示於游標位置
                    this.tipRoot.position = Input.mousePosition;
                    break;
                case TooltipHandler.State.hide:
                    this.tipRoot.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// The timer advances before the hover check, so a pending show can fire on the same step
        /// as a hover change.
        /// </summary>
        private void FixedUpdate()
        {
            this.WaitTimeToShowTip();

            GameObject oldObj = this.hoveredObj;
            this.hoveredObj = this.RaycastWorldUI();

            if (this.hoveredObj == null) {
                this.ChangeState(TooltipHandler.State.hide);
                return;
            }

            // Staying on the same object changes nothing, letting the running timer reach its
            // show.
            if (this.IsHoverOnSameObject(this.hoveredObj, oldObj)) {
                return;
            }

            // A different TooltipChild object goes through hovered again, which ChangeState
            // accepts even when the state is already hovered.
            this.ChangeState(TooltipHandler.State.hovered);
        }

        private void WaitTimeToShowTip()
        {
            if (!this.isRunTimer) {
                return;
            }
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so with Unity's default
            // 0.02 s step the 0.5 s wait takes 25 steps.
            this.timeCounter += Time.deltaTime;
            if (this.timeCounter >= waitTime) {
                this.ChangeState(TooltipHandler.State.show);
                // Stopping the timer makes show fire once per hover.
                this.SetShowTipTimer(false, 0f);
            }
        }

        private void SetShowTipTimer(bool isRun, float inputTimerCount)
        {
            this.isRunTimer = isRun;
            this.timeCounter = inputTimerCount;
        }

        /// <summary>
        /// 判斷滑鼠下方以及附近是否有Canvas
        /// </summary>
        private GameObject RaycastWorldUI()
        {
            PointerEventData inputEventData = new PointerEventData(EventSystem.current);
            inputEventData.position = Input.mousePosition;

            // Only the topmost hit matters; a hit without a TooltipChild, or no hit at all,
            // returns null, which hides the tip.
            results = RaycastHelper.Instance.GetResult();

            if (this.results.Count > 0) {
                GameObject resultObj = this.results[0].gameObject;
                if (resultObj == null) {
                    return null;
                }
                if (resultObj.GetComponent<TooltipChild>() == null) {
                    return null;
                }
                // The current hovered object is kept when it is still on top; otherwise the new
                // TooltipChild hit becomes the hovered object.
                if (this.IsHoveredObj(resultObj)) {
                    return resultObj;
                }
                else if (this.IsFloatTipChild(resultObj) == false) {
                    return this.hoveredObj;
                }
                else {
                    return resultObj;
                }
            }

            return null;
        }

        private bool IsHoveredOnTip(GameObject inputHoveredObj)
        {
            if (inputHoveredObj != this.tipBackground.gameObject &&
                inputHoveredObj != this.tipText.gameObject) {
                return false;
            }
            return true;
        }

        private bool IsHoveredObj(GameObject inputHoveredObj)
        {
            if (inputHoveredObj != this.hoveredObj) {
                return false;
            }
            return true;
        }

        private bool IsFloatTipChild(GameObject inputHoveredObj)
        {
            if (!inputHoveredObj.GetComponent<TooltipChild>()) {
                return false;
            }
            return true;
        }

        private bool IsHoverOnSameObject(GameObject inputHoveredObj, GameObject oldObj)
        {
            if (inputHoveredObj != oldObj) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 提示浮框內容預處理
        /// </summary>
        private void SettingDataWhenHover(GameObject inputHoveredObj)
        {
            // RaycastWorldUI returns only objects that carry a TooltipChild, so child is set here.
            TooltipChild child = inputHoveredObj.GetComponent<TooltipChild>();

            //提示浮框背景
            if (child.tipBGTex != null) {
                this.tipBackground.texture = child.tipBGTex;
            } else {
                // Clearing the texture keeps the previous object's background from carrying over;
                // with no texture, the RawImage draws plain white.
                this.tipBackground.texture = null;
            }

            //提示浮框左方Icon
            if (child.tipIconTex != null) {
                this.tipIcon.texture = child.tipIconTex;
                // SetNativeSize gives the icon its texture's pixel size, which is also added to
                // the tip size below.
                this.tipIcon.SetNativeSize();
                this.tipIcon.gameObject.SetActive(true);
            } else {
                this.tipIcon.texture = null;
                this.tipIcon.gameObject.SetActive(false);
            }

            this.tipText.text = child.TipStr;
            // Clickable ranges from the previous tooltip are cleared before new ones are set.
            this.tipText.RemoveClickable();

            // Both the keyword and the URL must be non-empty; the keyword is coloured with
            // hyperKeyColor, and the click callback returns without acting.
            if (child.hyperKeyword.Length > 0 && child.openUrl.Length > 0) {
                this.tipText.SetClickableByRegex(child.hyperKeyword, child.hyperKeyColor, val => {
                    return;
                });
            }

            //字體大小
            this.tipText.fontSize = child.fontSize > 0 ? child.fontSize : TooltipHandler.fontSize;

            this.SetTextAlignment(child);

            //抓到內容後計算Tip並調整大小
            this.tipRoot.sizeDelta = this.CalculateRawImageAndStringWidthAndHeight(child, this.tipIcon, this.tipText);

            //複寫Tip設定位置
            this.tipRoot.transform.SetAsLastSibling();

            this.CalculateTipDirection();
        }

        private void SetTextAlignment(TooltipChild tooltipChild)
        {
            // With the icon visible, MiddleCenter moves the text to the bottom edge, away from the
            // centre where the icon is anchored.
            if (this.tipIcon.gameObject.activeSelf) {
                if (tooltipChild.StrAnchor == TextAnchor.MiddleCenter) {
                    this.tipText.alignment = TextAnchor.LowerCenter;
                } else {
                    this.tipText.alignment = tooltipChild.StrAnchor;
                }
            } else {
                this.tipText.alignment = tooltipChild.StrAnchor;
            }
        }

        /// <summary>
        /// Width is the larger of the unwrapped text width and the image width; height is the text
        /// height wrapped at the text's current rect width plus the image height, followed by
        /// padding. The wrapping width still follows the previous root size, since the root is
        /// resized only after this returns. Example: text 120 wide and 16 tall, icon 64x64, no
        /// borders: width max(120,64)+20 = 140, height 16+64+20 = 100.
        /// </summary>
        private Vector2 CalculateRawImageAndStringWidthAndHeight(TooltipChild child, RawImage rImg, Text inputText)
        {
            float imgWidth = 0;
            float imgHight = 0;

            // No icon texture contributes zero to both sizes.
            if (rImg.texture != null) {
                imgWidth = rImg.texture.width;
                imgHight = rImg.texture.height;
            }

            TextGenerator textGen = this.tipText.cachedTextGeneratorForLayout;
            TextGenerationSettings generatorSettings = this.tipText.GetGenerationSettings(Vector2.zero);
            float textWidth = textGen.GetPreferredWidth(inputText.text, generatorSettings);

            generatorSettings = this.tipText.GetGenerationSettings(new Vector2(this.tipText.rectTransform.rect.width, 0));
            float textHeight = textGen.GetPreferredHeight(inputText.text, generatorSettings);

            textWidth = textWidth >= imgWidth ? textWidth : imgWidth;
            textHeight += imgHight;

            // If either border is positive, both are used, so borderWidth 5 and borderHeight 0 add
            // 10 to the width and nothing to the height.
            if (child.borderWidth > 0 || child.borderHeight > 0) {
                textWidth += child.borderWidth * 2;
                textHeight += child.borderHeight * 2;
            } else {
                textWidth += 20;
                textHeight += 20;
            }

            return new Vector2(textWidth, textHeight);
        }

        //計算Tip顯示方向(往右顯示或是往左顯示)
        private void CalculateTipDirection()
        {
            //當滑鼠位置的X軸+浮框寬度會大於LayoutScreen寬度，表示浮框會超出畫面，所以顯示方向轉左
            if (Input.mousePosition.x + this.tipRoot.sizeDelta.x > this.canvasTrans.GetComponent<RectTransform>().sizeDelta.x) {
                this.tipRoot.pivot = new Vector2(1, this.tipRoot.pivot.y);
            } else {
                this.tipRoot.pivot = new Vector2(0, this.tipRoot.pivot.y);
            }
        }

        /// <summary>
        /// idle is the enum's zero value and only the initial state before Start, since ChangeState
        /// is never asked for idle.
        /// </summary>
        private enum State
        {
            idle,
            setting,
            hovered,
            show,
            hide
        }
    }
}
