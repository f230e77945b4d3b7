/*
 * Keeps a quiz option toggle sized and placed next to a card, either in flat UI mode or on a 3D
 * object. Setup records the toggle, the mode, the card and the side to align to. LateUpdate then
 * calls UpdateOptionToggleTransform whenever this object's scale changes, the card's sizeDelta
 * changes in flat mode, or an attached text's best-fit font size changes. That method resets the
 * toggle to a centred 40x40 rect, derives a scale that cancels this object's own scale, and places
 * the toggle just outside the card's edge on the chosen side.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Script on Quiz Option Toggles
/// Handle the scaling of the toggle upon resizing of the image card.
/// Handle the alignment of the toggle with the quiz card.
/// </summary>
public class QuizMultiOptionScaleChangeHandler : MonoBehaviour {
    /// <summary>
    /// Set only in flat mode with a text, and cleared after the first best-fit size change is
    /// handled, so the font check runs once per Setup.
    /// </summary>
    public bool needUpdate = false;
    /// <summary>
    /// Setup seeds it from thisTransform, which in 3D is the first child; LateUpdate later compares
    /// and stores this transform's own scale.
    /// </summary>
    public Vector3 preScale = Vector3.zero;
    /// <summary>
    /// Starts at zero, so in flat mode the first LateUpdate with a non-zero card size triggers an
    /// update.
    /// </summary>
    public Vector2 preSizeDelta = Vector2.zero;
    public GameObject target = null;                            // The option toggle the script aims to process
    public Transform parentTransform = null;                    // The card/container to hold the option toggle
    public Transform thisTransform = null;
    public TextObj textObj = null;

    bool is3D = false;

    /// <summary>
    /// Starts at 0, so any non-zero best-fit size counts as a change.
    /// </summary>
    float lastFontSize;

    QuizItem.OptionToggleAlignment alignment;

    public void Setup(GameObject target, bool is3D, Transform parentTransform, QuizItem.OptionToggleAlignment alignment, TextObj textObj = null) {
        this.preScale = this.transform.localScale;
        this.target = target;
        this.is3D = is3D;
        this.parentTransform = parentTransform;
        this.alignment = alignment;
        this.textObj = textObj;

        if (!is3D) {
            if (textObj != null) {
                needUpdate = true;
            }
            thisTransform = this.transform;
        }
        else {
            // In 3D mode this object must have at least one child, or GetChild throws.
            thisTransform = this.transform.GetChild(0).transform;
        }

        this.preScale = thisTransform.localScale;
    }

    private void LateUpdate() {
        // Need to check the font size used for best fit when the option text tends to change its lines.
        // The size to setup the option toggle should depends on its first line.
        // Because the first line is taller than the second line.
        if (needUpdate && textObj != null) {
            // The cached generator reports the best-fit size after the text is laid out, which is
            // why this check sits in LateUpdate.
            if (textObj.textComponenet.cachedTextGenerator.fontSizeUsedForBestFit != lastFontSize) {
                UpdateOptionToggleTransform();
                lastFontSize = textObj.textComponenet.cachedTextGenerator.fontSizeUsedForBestFit;
                needUpdate = false;
            }
        }

        // Only a scale change triggers an update here; moves or rotations just clear the flag.
        if (this.transform.hasChanged) {
            if (target != null && this.transform.localScale != preScale) {
                UpdateOptionToggleTransform();
                preScale = this.transform.localScale;
            }

            // Resetting the flag lets the next frame detect a new change.
            this.transform.hasChanged = false;
        }

        if (!is3D && target != null && (parentTransform as RectTransform).sizeDelta != preSizeDelta) {
            UpdateOptionToggleTransform();
            preSizeDelta = (parentTransform as RectTransform).sizeDelta;
        }
    }

    public void UpdateOptionToggleTransform() {
        Vector3 tmpPos = Vector3.zero;
        float scale = 0;
        float offsetY = 0;
        RectTransform rectTransform = target.transform as RectTransform;

        // The centred pivot makes anchoredPosition and localPosition refer to the toggle's centre,
        // which the edge offsets below rely on.
        rectTransform.sizeDelta = new Vector2(40, 40);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        target.transform.localRotation = Quaternion.Euler(Vector3.zero);

        if (is3D) {
            // Process toggle on 3D object
            float parentMaxScale = Mathf.Abs(this.transform.localScale.x) > Mathf.Abs(this.transform.localScale.y) ?
                                    Mathf.Abs(this.transform.localScale.x) : Mathf.Abs(this.transform.localScale.y);

            // Processing the option img
            if (textObj != null) {
                // The larger absolute axis drives the size. For example, a scale of (2, -3, 1)
                // gives 3, so the toggle gets 0.0075 with a text and 0.075 without one, before the
                // division below.
                scale = 0.0025f * parentMaxScale;
            }
            else {
                scale = 0.025f * parentMaxScale;
            }

            target.transform.localScale = new Vector3(scale, scale, scale);
        }
        else {
            float parentMaxScale = Mathf.Abs(this.transform.localScale.x) > Mathf.Abs(this.transform.localScale.y) ?
                                    Mathf.Abs(this.transform.localScale.x) : Mathf.Abs(this.transform.localScale.y);

            // Converting the baseSize of the scale = 1 to the actual scale 
            float compressRate = (this.transform as RectTransform).sizeDelta.x > (this.transform as RectTransform).sizeDelta.y
                                        ? (this.transform as RectTransform).sizeDelta.x : (this.transform as RectTransform).sizeDelta.y;
            // The larger side of this rect is compared to a 200-unit base. For example, sizeDelta
            // (300, 100) gives 1.5, and with scale (2, 2, 1) the scale is 3 and scaleVec is (1.5,
            // 1.5, 3).
            compressRate /= 200f;

            scale = 1f * parentMaxScale * compressRate;
            Vector3 scaleVec = Vector3.one;
            // Dividing by this object's scale offsets what the parent applies, so the toggle's
            // world size follows the derived scale; a zero axis gives 0.
            scaleVec.x = this.transform.localScale.x != 0 ? scale / this.transform.localScale.x : 0;
            scaleVec.y = this.transform.localScale.y != 0 ? scale / this.transform.localScale.y : 0;
            scaleVec.z = scale;
            target.transform.localScale = scaleVec;
        }

        Vector3 allScale = target.transform.localScale;

        // Check the parent scale is zero - prevent division by zero
        if (this.transform.localScale.x != 0 && this.transform.localScale.y != 0 && this.transform.localScale.z != 0) {
            // In flat mode the x and y axes were already divided above, so only z is divided
            // here for them.
            target.transform.localScale = new Vector3(
                is3D ? allScale.x / this.transform.localScale.x : allScale.x, 
                is3D ? allScale.y / this.transform.localScale.y : allScale.y, 
                allScale.z / this.transform.localScale.z
            );
        }

        if (alignment == QuizItem.OptionToggleAlignment.Up || alignment == QuizItem.OptionToggleAlignment.Down) {
            // The gap from the card edge grows with the toggle's scale along the axis facing that
            // edge; Abs keeps it outward for mirrored scales. A scale of 1.5 gives 42.
            offsetY = Mathf.Abs(28f * target.transform.localScale.y);
        }
        else if (alignment == QuizItem.OptionToggleAlignment.Right || alignment == QuizItem.OptionToggleAlignment.Left) {
            offsetY = Mathf.Abs(28f * target.transform.localScale.x);
        }

        RectTransform parentRect = parentTransform.transform as RectTransform;

        switch (alignment) {
            case QuizItem.OptionToggleAlignment.Up:
                if (is3D) {
                    // A BoxCollider's size is preferred for 3D cards; otherwise the card's rect
                    // size gives the half-extent to the edge.
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        tmpPos = new Vector3(0, parentTransform.GetComponent<BoxCollider>().size.y / 2f + offsetY, 0);
                    else
                        tmpPos = new Vector3(0, parentRect.sizeDelta.y / 2f + offsetY, 0);
                }
                else {
                    tmpPos = new Vector3(0, parentRect.sizeDelta.y / 2f + offsetY, 0);
                }
                break;
            case QuizItem.OptionToggleAlignment.Down:
                if (is3D) {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        tmpPos = new Vector3(0, -parentTransform.GetComponent<BoxCollider>().size.y / 2f - offsetY, 0);
                    else
                        tmpPos = new Vector3(0, -parentRect.sizeDelta.y / 2f - offsetY, 0);
                }
                else {
                    tmpPos = new Vector3(0, -parentRect.sizeDelta.y / 2f - offsetY, 0);
                }
                break;
            case QuizItem.OptionToggleAlignment.Right:
                if (is3D) {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        tmpPos = new Vector3(parentTransform.GetComponent<BoxCollider>().size.x / 2f + offsetY, 0, 0);
                    else
                        tmpPos = new Vector3(parentRect.sizeDelta.x / 2f + offsetY, 0, 0);
                }
                else {
                    tmpPos = new Vector3(parentRect.sizeDelta.x / 2f + offsetY, 0, 0);
                }
                break;
            case QuizItem.OptionToggleAlignment.Left:
                if (is3D) {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        tmpPos = new Vector3(-parentTransform.GetComponent<BoxCollider>().size.x / 2f - offsetY, 0, 0);
                    else
                        tmpPos = new Vector3(-parentRect.sizeDelta.x / 2f - offsetY, 0, 0);
                }
                else {
                    tmpPos = new Vector3(-parentRect.sizeDelta.x / 2f - offsetY, 0, 0);
                }
                break;
        }
        // 3D toggles use localPosition, while flat ones use anchoredPosition, which is relative to
        // their anchors.
        if (is3D)
            target.transform.localPosition = tmpPos;
        else
            rectTransform.anchoredPosition = tmpPos;
    }
}
