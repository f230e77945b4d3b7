/*
 * Moves its GameObject along a BezierCurve using a parameter timer that runs from 0 to 1, adding a
 * stored position offset and rotation offset to the curve's sample at that parameter. While not
 * moving, any change to the transform recomputes those offsets, so the object keeps its pose
 * relative to the curve at the current timer. While moving, Update advances the timer and places
 * the object. When root is set, curve coordinates are treated as local to root.
 */
using UnityEngine;

public class BezierFollower : MonoBehaviour
{
    public Transform root;
    public BezierCurve bezierCurve;
    public Vector3 shiftPos = Vector3.zero;
    public Quaternion shiftRotate = Quaternion.identity;
    public bool loop = false;
    public float period;
    public string triggerID = null;
    public TriggerType triggerType = TriggerType.Direct;
    public enum TriggerType
    {
        Direct = 0,
        Click = 1,
    }
    bool activePathMoveing = false;
    float timer = 0;

    public void SetUp(BezierCurve _bezierCurve)
    {
        activePathMoveing = false;
        bezierCurve = _bezierCurve;
        bezierCurve.OnDelete += Remove;
    }

    public void ActivePathMoving(bool _activePathMoveing)
    {
        timer = 0;
        activePathMoveing = _activePathMoveing;
    }

    void Update()
    {
        //record shift position when moving model by self
        if (transform.hasChanged && activePathMoveing == false)
        {
            if (root)
            {
                // These offsets invert the placement done while moving: position offset is the
                // root-local position minus the curve point, rotation offset undoes the curve and
                // root rotations.
                shiftPos = root.InverseTransformPoint(transform.position) - bezierCurve.GetBezierCurvePoint(timer);
                shiftRotate = Quaternion.Inverse(bezierCurve.GetBezierCurveRotation(timer)) * Quaternion.Inverse(root.rotation) * transform.rotation;
            }
            else
            {
                shiftPos = transform.position - bezierCurve.GetBezierCurvePoint(timer);
                shiftRotate = Quaternion.Inverse(bezierCurve.GetBezierCurveRotation(timer)) * transform.rotation;
            }
        }

        //active moveing with beizer path
        if (bezierCurve != null && activePathMoveing)
        {
            // period works as a speed divided by curve length: with curveLength 10, period 2 and a
            // 0.5 s frame, timer grows by 0.5 / 10 * 2 = 0.1.
            timer += Time.deltaTime / (bezierCurve.curveLength) * period;
            // Past 1 the timer wraps to 0, snapping the object back to the curve start; without
            // loop movement stops there.
            if (timer > 1)
            {
                if (!loop)
                {
                    activePathMoveing = false;
                }
                timer = 0;
            }
            if (root)
            {
                transform.SetPositionAndRotation(root.TransformPoint(bezierCurve.GetBezierCurvePoint(timer) + shiftPos), root.rotation * bezierCurve.GetBezierCurveRotation(timer) * shiftRotate);

            }
            else
            {
                transform.SetPositionAndRotation(bezierCurve.GetBezierCurvePoint(timer) + shiftPos, bezierCurve.GetBezierCurveRotation(timer) * shiftRotate);
            }
        }
    }

    /// <summary>
    /// Places the object at parameter p at once, whether or not it is moving; Update uses the same
    /// 0 to 1 range.
    /// </summary>
    public void SetProgress(float p)
    {
        timer = p;
        if (root)
        {
            transform.SetPositionAndRotation(root.TransformPoint(bezierCurve.GetBezierCurvePoint(timer) + shiftPos), root.rotation * bezierCurve.GetBezierCurveRotation(timer) * shiftRotate);
        }
        else
        {
            transform.SetPositionAndRotation(bezierCurve.GetBezierCurvePoint(timer) + shiftPos, bezierCurve.GetBezierCurveRotation(timer) * shiftRotate);
        }
    }

    /// <summary>
    /// Unlike SetProgress, this ignores root and places the object in world coordinates.
    /// </summary>
    public void UpdatePos()
    {
        transform.SetPositionAndRotation(bezierCurve.GetBezierCurvePoint(timer) + shiftPos, bezierCurve.GetBezierCurveRotation(timer) * shiftRotate);
    }

    void Remove()
    {
        Destroy(this);
    }
    private void OnDestroy()
    {
        // Unsubscribing keeps the curve from calling Remove on a destroyed component.
        bezierCurve.OnDelete -= Remove;
    }
}
