/*
 * Moves, resizes and rotates a UI panel from pointer input while editing. Each gesture has a start
 * call, a per-frame call and an end call. The start call stores the panel's position, size or
 * rotation and the pointer's start point in fields. Each per-frame call then computes the new
 * value from the total offset to that start, not from frame-to-frame deltas, so the start call
 * must come first. Shift locks a drag to one axis or keeps proportions while resizing, Ctrl
 * resizes around the centre, and onTransforming fires after every per-frame step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Engine
{
    ///<summary>
    /// 編輯時相機變化及物件位置改變的管理
    ///</summary>
    public class EngineUITransfrom : MonoBehaviour
    {
        /// <summary>
        /// 拉力時計算位置的偏移
        /// </summary>
        Vector2 originalLocalPointerPosition;
        /// <summary>
        /// dragging objecr position
        /// </summary>
        Vector3 originalPanelLocalPosition;
        /// <summary>
        /// dragging objecr size
        /// </summary>
        Vector2 originalSizeDelta;


        /// <summary>
        /// Panel localPosition at resize start. The Ctrl branch of ResizeObject puts it back each
        /// frame before it switches to a centre pivot.
        /// </summary>
        Vector2 originalPosition;

        /// <summary>
        /// 地圖控制因子
        /// <para> —— 與地圖狀態、回合相關的因子不放在此 </para>
        /// </summary>

        private Vector2 minSize = new Vector2(0, 0);
        /// <summary>
        /// Together with minSize, this clamps each axis of sizeDelta during a resize, so width and
        /// height stay between 0 and 100000.
        /// </summary>
        private Vector2 maxSize = new Vector2(100000, 100000);
        /// <summary>
        /// Set to 2 while Ctrl is held in ResizeObject and 1 otherwise, and multiplied into
        /// scaleFactor for that frame.
        /// </summary>
        private int controlFactor = 1;



        /// <summary>
        /// 延著點X軸or調整大小時的拉力限制
        /// </summary>
        public float lockAxisDargGap = 30;

        /// <summary>
        /// 攝影機偏移軸、物體拖拉灣速度、物體旋轉系數
        /// </summary>
        public float shift = 0.7f;

        /// <summary>
        /// 圖片旋轉角度初始
        /// </summary>
        float initAngle;
        /// <summary>
        /// 圖片旋轉角度當前
        /// </summary>
        float currentAngle;
        /// <summary>
        /// 圖片旋轉中心
        /// </summary>
        Vector2 currentVector;
        /// <summary>
        /// Parent rotation at rotation start. RotateImage multiplies it by the angle turned since
        /// then, so the result does not drift across frames.
        /// </summary>
        Quaternion initRotation;
        /// <summary>
        /// rotation
        /// </summary>
        float value;


        /// <summary>
        /// 拖拉過後當前物體旋轉系數
        /// </summary>
        int dragDirection = 0;


        /// <summary>
        /// Invoked after each per-frame rotate, resize or drag step, once the panel has already
        /// been changed.
        /// </summary>
        public Action onTransforming;

        /// <summary>
        /// 即時更新的Rect
        /// </summary>
        public RectTransform panelRectTransform;

        /// <summary>
        /// 作為所有ＵＩ在Ｘ軸極限的容器
        /// </summary>
        public RectTransform parentRectTransform;



        public void RotateStart()
        {
            RecordEditAction(panelRectTransform);
        }
        public void RotateEnd()
        {
            RecordEditAction(panelRectTransform);
        }

        /// <summary>
        /// 初始化當前物體所有角度相關的數值
        /// </summary>
        /// <param name="position">傳入當前notmalizedPosition</param>
        public void OnBeginRotate(Vector3 position)
        {
            // The rotation centre is this object's parent, which after SetUp is panelRectTransform
            // itself.
            SetInitRotateData(position);
        }

        /// <summary>
        /// 用傳入的數據來改變角度
        /// </summary>
        /// <param name="position">傳入當前notmalizedPosition</param>
        public void OnRotate(Vector3 position)
        {
            RotateImage(position);
            onTransforming?.Invoke();
        }
        /// <summary>
        /// SetInitResizeData changes the panel's pivot and position, so it must run before any
        /// OnResize.
        /// </summary>
        public void ResizeStart(Vector3 position, Camera targetCamera, RectTransform shiftPoint, Vector2 pivot)
        {
            SetInitResizeData(position, targetCamera, shiftPoint, pivot);
            RecordEditAction(panelRectTransform);
        }
        /// <summary>
        /// Reapplies the handle's pivot and position, so a resize that ended with Ctrl held does
        /// not leave the centre pivot in place.
        /// </summary>
        public void ResizeEnd(RectTransform shiftPoint, Vector2 pivot)
        {
            RecoverImageRectSetting(shiftPoint, pivot);
            RecordEditAction(panelRectTransform);
        }
        /// <summary>
        /// 用傳入的數據,進行resize
        /// </summary>
        /// <param name="position">傳入當前notmalizedPosition</param>
        public void OnResize(Vector3 position, Camera targetCamera, RectTransform shiftPoint, Vector2 pivot, Vector2 scaleFactor)
        {
            ResizeObject(position, targetCamera, shiftPoint, pivot, scaleFactor);
            onTransforming?.Invoke();
        }




        public void DragStart(Vector3 position, Camera targetCamera)
        { //shift 是 計算拖拉圖片時的因子，  同rotation中的value
            // The parent's x scale becomes the factor that DragObject multiplies into the pointer
            // offset, which is measured in the parent's local space, before adding it to the world
            // position. Example: scale 2 and a local offset of 10 move the panel 20.
            shift = parentRectTransform.localScale.x;
            CalculateOjectPositionTo2D(position, targetCamera);
            RecordEditAction(panelRectTransform);
        }
        public void DragEnd()
        {
            RecordEditAction(panelRectTransform);
        }
        /// <summary>
        /// 用傳入的數據,及現在的故事地圖的狀態進行drag
        /// </summary>
        /// <param name="position">傳入當前notmalizedPosition</param>
        /// <param name="scaleFactor">地圖控制因子</param>
        public void OnDrag(Vector3 position, Camera targetCamera, Vector2 scaleFactor)
        {
            DragObject(position, targetCamera, scaleFactor);
            onTransforming?.Invoke();
        }




        /// <summary>
        /// 設定拖拉時所需的起始點、起始尺寸及物體的RectTransform
        /// </summary>
        /// <param name="startPosition">其中的初始位置為此</param>
        private void SetInitRotateData(Vector2 startPosition)
        {
            // The position is compared with world x and y, so it is taken as a world point; its z
            // is dropped by the Vector2 conversion.
            initRotation = base.transform.parent.transform.rotation;
            currentVector = new Vector2(
                startPosition.x - base.transform.parent.transform.position.x,
                startPosition.y - base.transform.parent.transform.position.y);
            // Angle of the pointer around the centre, in degrees. Example: a pointer straight
            // above the centre, at (0, 10), gives 90.
            initAngle = Mathf.Atan2(currentVector.y, currentVector.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// 用當前傳入的點改變角度
        /// </summary>
        /// <param name="startPosition">用此當前的ＲＥＣＴab position</param>
        private void RotateImage(Vector2 startPosition)
        {
            currentVector = new Vector2(
                startPosition.x - base.transform.parent.transform.position.x,
                startPosition.y - base.transform.parent.transform.position.y);
            // Same measure as initAngle, taken for the current pointer. Atan2 covers all four
            // quadrants, giving a range of -180 to 180.
            currentAngle = Mathf.Atan2(currentVector.y, currentVector.x) * Mathf.Rad2Deg;

            // Turns by the difference since the start around the parent's forward axis and keeps
            // only z. Example: start 90 and now 135 rotate 45 degrees more. The result is composed
            // with initRotation, and its z is divided by 360 and multiplied back, so only the z
            // angle is written to the parent.
            Quaternion aa = Quaternion.AngleAxis(currentAngle - initAngle, base.transform.parent.transform.forward);
            aa.eulerAngles = new Vector3(0, 0, aa.eulerAngles.z);

            //加現在要被改變的rctTrsnfrom data
            Quaternion qua = initRotation * aa;
            //原本是element改變 aa值在插值（lerp）0~1之間的轉動二參數（終止） balance
            value = qua.eulerAngles.z / 360f;
            //become  0~360映照到  0~1 ... 再轉回0~360 
            qua.eulerAngles = new Vector3(0, 0, (360f) * value);
            //用值改a
            base.transform.parent.transform.rotation = qua;
        }





        /// <summary>
        /// resize 用
        /// </summary>
        private void SetInitResizeData(Vector3 position, Camera targetCamera, RectTransform shiftPoint, Vector2 pivot)
        {
            // Saved before the pivot changes below, which would otherwise alter localPosition.
            originalPosition = panelRectTransform.localPosition;
            originalSizeDelta = panelRectTransform.sizeDelta;
            // Moving the panel to the handle's position and setting its pivot makes size changes
            // grow away from that point. The pointer's start is then taken in this new local
            // space.
            panelRectTransform.transform.position = shiftPoint.transform.position;
            panelRectTransform.pivot = pivot;

            //原存需要解析教與大小比列相關，這裡算出原本點在大小flag內的位置
            RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform,
                position, targetCamera, out originalLocalPointerPosition);
        }

        private void ResizeObject(Vector3 position, Camera targetCamera, RectTransform shiftPoint, Vector2 pivot, Vector2 scaleFactor)
        {
            Vector3 offsetToOriginal;
            Vector2 localPointerPosition;
            // With Ctrl held, the panel is put back at its start position with a centre pivot, and
            // scaleFactor is doubled because the rect grows on both sides. Example: a pointer
            // movement of 10 at factor 1 widens it by 20.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                controlFactor = 2;
                panelRectTransform.localPosition = originalPosition;
                panelRectTransform.pivot = new Vector2(0.5f, 0.5f);
                scaleFactor = scaleFactor * controlFactor;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform,
                    position, targetCamera, out localPointerPosition);
                // The start pointer was measured against the handle pivot. Adding size × (pivot −
                // 0.5) moves it into centre-pivot coordinates. Example: width 200 with pivot x 0
                // turns 10 into −90.
                offsetToOriginal = localPointerPosition - (originalLocalPointerPosition +
                    new Vector2(originalSizeDelta.x * (pivot.x - 0.5f), originalSizeDelta.y * (pivot.y - 0.5f)));
            }
            else
            {
                controlFactor = 1;
                // Re-applied every frame, so releasing Ctrl mid-resize returns to the handle
                // pivot.
                panelRectTransform.transform.position = shiftPoint.transform.position;
                panelRectTransform.pivot = pivot;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform,
                    position, targetCamera, out localPointerPosition);


                offsetToOriginal = localPointerPosition - originalLocalPointerPosition;
            }
            // Holding Shift keeps proportions: the x and y movement are summed into one width
            // change and the height follows by the start ratio. Example: size 200 by 100, sum 40,
            // gives 240 by 120. A start width of zero has no ratio, so only the width changes.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {

                float xu = originalSizeDelta.x == 0 ? 0 : originalSizeDelta.y / originalSizeDelta.x;
                float sum = offsetToOriginal.x * scaleFactor.x + offsetToOriginal.y * scaleFactor.y;
                Vector2 sizeDelta = originalSizeDelta + new Vector2(sum, sum * xu);
                sizeDelta = new Vector2(Mathf.Clamp(sizeDelta.x, minSize.x, maxSize.x), Mathf.Clamp(
                        sizeDelta.y, minSize.y, maxSize.y));
                panelRectTransform.sizeDelta = sizeDelta;
            }
            else
            {
                // Without Shift, each axis grows by its own scaled pointer offset and is clamped
                // separately.
                Vector2 sizeDelta = originalSizeDelta + new Vector2(
                    offsetToOriginal.x * scaleFactor.x,
                    offsetToOriginal.y * scaleFactor.y);
                sizeDelta = new Vector2(Mathf.Clamp(sizeDelta.x, minSize.x,
                    maxSize.x), Mathf.Clamp(sizeDelta.y, minSize.y, maxSize.y));
                panelRectTransform.sizeDelta = sizeDelta;
            }
        }

        /// <summary>
        /// Runs at resize end so the panel keeps the handle's pivot and position.
        /// </summary>
        private void RecoverImageRectSetting(RectTransform shiftPoint, Vector2 pivot)
        {
            panelRectTransform.transform.position = shiftPoint.transform.position;
            panelRectTransform.pivot = pivot;
        }

        /// <summary>
        /// 拖拉Object需要的初始化數據
        /// </summary>
        /// <param name="position">ScreenInfo.ScreenPoint</param>
        private void CalculateOjectPositionTo2D(Vector3 position, Camera targetCamera)
        {
            // A new drag always starts without an axis lock.
            if (dragDirection != 0)
            {
                dragDirection = 0;
            }
            // World position, which DragObject adds the scaled offset to. The pointer start is
            // stored in the parent's local space.
            originalPanelLocalPosition = panelRectTransform.position;
            originalLocalPointerPosition = Input.mousePosition;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parentRectTransform, position, targetCamera, out originalLocalPointerPosition);

        }

        /// <summary>
        /// 用當前的輸入值改變拖拉角度
        /// </summary>
        /// <param name="position">ScreenInfo.ScreenPoint</param>
        /// <param name="scaleFactor">地圖控制因子,改變值資訊</param>
        private void DragObject(Vector3 position, Camera targetCamera, Vector3 scaleFactor)
        {
            //參數不需要
            scaleFactor = new Vector2(1, 1);

            // The passed scaleFactor has already been replaced by (1,1), so the divisions below
            // leave the offset unchanged. Without both transforms the drag does nothing.
            if (panelRectTransform == null || parentRectTransform == null)
            {
                return;
            }

            Vector2 localPointerPosition;

            // If the screen point cannot be mapped onto the parent's plane, the panel stays where
            // it is this frame.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parentRectTransform, position, targetCamera, out localPointerPosition))
            {
                Vector3 offsetToOriginal = (localPointerPosition - originalLocalPointerPosition) * shift;
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    // With Shift held and no lock, the axis that dominates and passes
                    // lockAxisDargGap is chosen: 1 is vertical, 2 is horizontal. Example: gap 30
                    // and offset (5, 40) lock to vertical.
                    if (dragDirection == 0)
                    {
                        //geter out of  distance
                        if (offsetToOriginal.y > 0 && offsetToOriginal.x < offsetToOriginal.y && offsetToOriginal.y > lockAxisDargGap
                            || offsetToOriginal.y < 0 && offsetToOriginal.x > offsetToOriginal.y && offsetToOriginal.y < -lockAxisDargGap)
                        {
                            dragDirection = 1;
                        }
                        else if (offsetToOriginal.x > 0 && offsetToOriginal.x > offsetToOriginal.y && offsetToOriginal.x > lockAxisDargGap
                            || offsetToOriginal.x < 0 && offsetToOriginal.x < offsetToOriginal.y && offsetToOriginal.x < -lockAxisDargGap)
                        {
                            dragDirection = 2;
                        }
                    }
                    else if (dragDirection != 0)
                    {//determint back to gap
                        // A lock is released once the offset on its axis falls back inside the
                        // gap. The same call then treats the direction as 0, so a switch to the
                        // other axis takes at least one more call.
                        if (offsetToOriginal.y > 0 && offsetToOriginal.y < lockAxisDargGap && dragDirection == 1
                            || offsetToOriginal.y < 0 && offsetToOriginal.y > -lockAxisDargGap && dragDirection == 1)
                        {
                            dragDirection = 0;
                        }
                        else if (offsetToOriginal.x > 0 && offsetToOriginal.x < lockAxisDargGap && dragDirection == 2
                            || offsetToOriginal.x < 0 && offsetToOriginal.x > -lockAxisDargGap && dragDirection == 2)
                        {
                            dragDirection = 0;
                        }
                    }

                    if (dragDirection == 1)
                    {
                        panelRectTransform.position =
                        originalPanelLocalPosition + new Vector3(0, offsetToOriginal.y / scaleFactor.y, 0);
                        return;
                    }
                    else if (dragDirection == 2)
                    {
                        panelRectTransform.position =
                        originalPanelLocalPosition + new Vector3(offsetToOriginal.x / scaleFactor.y, 0, 0);
                        return;
                    }
                    else if (dragDirection == 0)
                    {
                        // With Shift held but no axis chosen yet, the panel stays at its start
                        // position.
                        panelRectTransform.position = originalPanelLocalPosition;
                        return;

                    }
                }
                else
                {
                    // Releasing Shift drops any lock, so the panel follows the pointer freely on
                    // both axes.
                    if (dragDirection != 0)
                    {
                        dragDirection = 0;
                    }
                    panelRectTransform.position =
                    originalPanelLocalPosition + new Vector3(
                        offsetToOriginal.x / scaleFactor.x,
                        offsetToOriginal.y / scaleFactor.y, 0
                    );

                }
            }
        }

        /// <summary>
        /// 截斷物體在UI上的位置 -- 確保物體的縮放在UI容器的範圍內
        /// <para> 現在沒調用到</para>
        /// </summary>
        private void ClampToWindow()
        {
            Vector3 pos = (panelRectTransform.localPosition);
            // Limits are the parent rect's edges minus the panel rect's edges. Example: a parent
            // spanning −500 to 500 and a panel spanning −50 to 50 clamp local x to −450..450.
            Vector3 minPosition = parentRectTransform.rect.min - panelRectTransform.rect.min;
            Vector3 maxPosition = parentRectTransform.rect.max - panelRectTransform.rect.max;

            pos.x = Mathf.Clamp(panelRectTransform.localPosition.x, minPosition.x, maxPosition.x);
            pos.y = Mathf.Clamp(panelRectTransform.localPosition.y, minPosition.y, maxPosition.y);

            panelRectTransform.localPosition = pos;
        }







        private void RecordEditAction(RectTransform eventData)
        {
        }

        #region external procedure
        /// <summary>
        /// 設置轉動打開時要初始化的資訊
        /// </summary>
        public void SetUp()
        {
            // The panel is this object's parent and the container is the panel's parent. DragStart
            // and ResizeStart read these fields without null checks, so they must be set first,
            // either here or by assignment.
            panelRectTransform = this.transform.parent as RectTransform;
            parentRectTransform = panelRectTransform.parent as RectTransform;
        }
        #endregion
    }
}
