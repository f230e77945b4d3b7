/*
 * Runs a circular picker for a start and an end angle, with two draggable pointers, two input
 * fields and a fill arc between the pointers. Angle values are degrees clockwise from the top, and
 * each pointer's z rotation is 90 minus its value. Dragging and typing both push integers into a
 * BehaviorSubject per pointer. Subscribers on each subject rotate the pointer, redraw the fill,
 * write the field and raise gyroUpdate with both parsed fields. SetUp must run first, because it
 * creates these bindings and the drag handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UBlockly.UGUI;
using UnityEngine.EventSystems;
using UniRx;

public class GyroRangeSetter : MonoBehaviour
{
    /// <summary>
    /// Receives (start, end) in whole degrees, only when both field texts parse as int.
    /// </summary>
    public Action<Vector2> gyroUpdate;

    [SerializeField]
    private Image fillImg;
    [SerializeField]
    private Image m_ImgSPointer;
    [SerializeField]
    public InputFieldPlus m_inputSAngle;

    [SerializeField]
    private Image m_ImgEPointer;
    [SerializeField]
    public InputFieldPlus m_inputEAngle;

    private RectTransform mSRotateAnchor;
    private RectTransform mERotateAnchor;

    /// <summary>
    /// The SetUp angles rounded to whole degrees, used to place the pointers directly.
    /// </summary>
    private int mSOriAngle = 0;
    private int mEOriAngle = 0;

    /// <summary>
    /// A BehaviorSubject replays its current value to each new subscriber, so every AddBinding
    /// handler runs once with 0 as it subscribes.
    /// </summary>
    BehaviorSubject<int> angleSSubject = new BehaviorSubject<int>(0);
    BehaviorSubject<int> angleESubject = new BehaviorSubject<int>(0);
    /// <summary>
    /// Shared by both pointers: the last value that ValidateAngle produced for either of them.
    /// </summary>
    int lastAngle = 0;

    /// <summary>
    /// Binding comes first, so the field texts set below flow through the integer filter into the
    /// subjects. A text such as "30.7" is filtered out, which leaves the explicit rotations at the
    /// end to place the pointers.
    /// </summary>
    public void SetUp(float startAngle, float endAngle)
    {
        AddBinding();

        mSOriAngle = Mathf.RoundToInt(startAngle);
        UIEventListener.Get(m_ImgSPointer.gameObject).onBeginDrag = OnDragPointerS;
        UIEventListener.Get(m_ImgSPointer.gameObject).onDrag = OnDragPointerS;
        UIEventListener.Get(m_ImgSPointer.gameObject).onEndDrag = OnDragPointerS;
        mSRotateAnchor = m_ImgSPointer.transform.parent.transform as RectTransform;
        m_inputSAngle.Select();
        m_inputSAngle.ActivateInputField();
        m_inputSAngle.text = startAngle.ToString();
        m_inputSAngle.garmetorText.text = startAngle.ToString();

        mEOriAngle = Mathf.RoundToInt(endAngle);
        UIEventListener.Get(m_ImgEPointer.gameObject).onBeginDrag = OnDragPointerE;
        UIEventListener.Get(m_ImgEPointer.gameObject).onDrag = OnDragPointerE;
        UIEventListener.Get(m_ImgEPointer.gameObject).onEndDrag = OnDragPointerE;
        mERotateAnchor = m_ImgEPointer.transform.parent.transform as RectTransform;
        m_inputEAngle.Select();
        m_inputEAngle.ActivateInputField();
        m_inputEAngle.text = endAngle.ToString();
        m_inputEAngle.garmetorText.text = endAngle.ToString();

        m_ImgSPointer.rectTransform.localRotation = Quaternion.Euler(0, 0, 90 - mSOriAngle);
        m_ImgEPointer.rectTransform.localRotation = Quaternion.Euler(0, 0, 90 - mEOriAngle);
        // Worked example: a start of 0 and an end of 90 give start z 90 and end z 0. Since end z
        // is smaller, it becomes 360, the span is 270, the fill is 1 - 270/360 = 0.25, and the
        // fill is rotated to 180.
        float angle = m_ImgSPointer.rectTransform.localEulerAngles.z > m_ImgEPointer.rectTransform.localEulerAngles.z ? m_ImgEPointer.rectTransform.localEulerAngles.z + 360 : m_ImgEPointer.rectTransform.localEulerAngles.z;
        angle = angle - m_ImgSPointer.rectTransform.localEulerAngles.z;
        fillImg.fillAmount = 1 - Math.Abs(angle) / 360;
        fillImg.rectTransform.localRotation = Quaternion.Euler(0, 0, m_ImgSPointer.rectTransform.localEulerAngles.z + 90);
    }

    private void AddBinding()
    {
        // 开始角度被更新，更新视图
        angleSSubject.Select(value => 90 - value).Subscribe(value => {
            m_ImgSPointer.rectTransform.localRotation = Quaternion.Euler(0, 0, value);
            float angle = m_ImgSPointer.rectTransform.localEulerAngles.z > m_ImgEPointer.rectTransform.localEulerAngles.z ? m_ImgEPointer.rectTransform.localEulerAngles.z + 360 : m_ImgEPointer.rectTransform.localEulerAngles.z;
            angle = angle - m_ImgSPointer.rectTransform.localEulerAngles.z;
            fillImg.fillAmount = 1 - Math.Abs(angle) / 360;
            fillImg.rectTransform.localRotation = Quaternion.Euler(0, 0, m_ImgSPointer.rectTransform.localEulerAngles.z + 90);
        }).AddTo(this);

        // 视图变化更新输入框
        angleSSubject.Where(value => !Equals(m_inputSAngle.text, value)).Subscribe(value => {
            m_inputSAngle.text = value.ToString();
            // Both fields are parsed here; the update is skipped while either field is non-numeric.
            if (int.TryParse(m_inputSAngle.text, out var sAngle) && int.TryParse(m_inputEAngle.text, out var eAngle))
                gyroUpdate?.Invoke(new Vector2(sAngle, eAngle));
        }).AddTo(this);

        // 通知更新角度
        m_inputSAngle.OnValueChangedAsObservable().Where(value => int.TryParse(value, out var _)).Select(str => int.Parse(str)).Subscribe(angleSSubject).AddTo(this);

        // 结束角度被更新，更新视图
        angleESubject.Select(value => 90 - value).Subscribe(value => {
            m_ImgEPointer.rectTransform.localRotation = Quaternion.Euler(0, 0, value);
            float angle = m_ImgSPointer.rectTransform.localEulerAngles.z > m_ImgEPointer.rectTransform.localEulerAngles.z ? m_ImgEPointer.rectTransform.localEulerAngles.z + 360 : m_ImgEPointer.rectTransform.localEulerAngles.z;
            angle = angle - m_ImgSPointer.rectTransform.localEulerAngles.z;
            fillImg.fillAmount = 1 - Math.Abs(angle) / 360;
            fillImg.rectTransform.localRotation = Quaternion.Euler(0, 0, m_ImgSPointer.rectTransform.localEulerAngles.z + 90);
        }).AddTo(this);

        // 视图变化更新输入框
        angleESubject.Where(value => !Equals(m_inputEAngle.text, value)).Subscribe(value => {
            m_inputEAngle.text = value.ToString();
            if (int.TryParse(m_inputSAngle.text, out var sAngle) && int.TryParse(m_inputEAngle.text, out var eAngle))
                gyroUpdate?.Invoke(new Vector2(sAngle, eAngle));
        }).AddTo(this);

        // 通知更新角度
        m_inputEAngle.OnValueChangedAsObservable().Where(value => int.TryParse(value, out var _)).Select(str => int.Parse(str)).Subscribe(angleESubject).AddTo(this);
    }
    /// <summary>
    /// Converts a counter-clockwise angle from the right into degrees clockwise from the top, in
    /// the range 0 to 360. Example: 270 becomes -180, which wraps to 180. Reaching the top (0) when
    /// the previous value was above 180 returns 360 instead, so a sweep past the top on the left
    /// side ends at 360 rather than 0.
    /// </summary>
    private int ValidateAngle(int angle)
    {
        angle = (90 - angle);
        if (angle < 0)
        {
            angle += 360;
        }
        if (lastAngle > 180 && angle == 0)
        {
            angle = 360;
        }
        lastAngle = angle;

        return angle;
    }

    void RotateS(int angle)
    {
        int angleZ = ValidateAngle(angle);
        angleSSubject.OnNext(angleZ);
    }
    void RotateE(int angle)
    {
        int angleZ = ValidateAngle(angle);
        angleESubject.OnNext(angleZ);
    }

    void OnDragPointerS(PointerEventData evtData)
    {
        Vector2 localPos;
        // Passes a null camera and reads Input.mousePosition, not evtData. If the point can't be
        // mapped into the anchor, the drag step is skipped.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(mSRotateAnchor, Input.mousePosition, null, out localPos))
            return;

        // Measures from the anchor's own local height, so the direction is taken from the
        // pointer's pivot.
        localPos = localPos - new Vector2(0, mSRotateAnchor.localPosition.y);

        localPos.Normalize();

        var forward1 = new Vector3(localPos.x, localPos.y, 0);
        var forward2 = Vector3.right;
        // Acos alone gives 0 to 180; a negative cross z means below the x axis. Example: straight
        // down is (0,-1), which gives 90, flipped to -90, then 270 after wrapping, and
        // ValidateAngle turns that into 180.
        float radian = Mathf.Acos(Vector3.Dot(forward2, forward1));
        if (Vector3.Cross(forward2, forward1).z < 0)
            radian = -radian;
        int angle = Mathf.RoundToInt(radian * Mathf.Rad2Deg) % 360;
        if (angle < 0)
        {
            angle += 360;
        }
        RotateS(angle);
    }

    void OnDragPointerE(PointerEventData evtData)
    {
        Vector2 localPos;
        // Same as the start pointer, but it works against mERotateAnchor and feeds angleESubject.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(mERotateAnchor, Input.mousePosition, null, out localPos))
            return;

        localPos = localPos - new Vector2(0, mERotateAnchor.localPosition.y);

        localPos.Normalize();

        var forward1 = new Vector3(localPos.x, localPos.y, 0);
        var forward2 = Vector3.right;
        float radian = Mathf.Acos(Vector3.Dot(forward2, forward1));
        if (Vector3.Cross(forward2, forward1).z < 0)
            radian = -radian;
        int angle = Mathf.RoundToInt(radian * Mathf.Rad2Deg) % 360;
        if (angle < 0)
        {
            angle += 360;
        }
        RotateE(angle);
    }

}
