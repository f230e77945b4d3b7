/*
 * Sets this object's ScrollRect scroll sensitivity to 50 once, at start.
 */
using UnityEngine;

public class ScrollSensitivitySwitch : MonoBehaviour
{
    void Start()
    {
        gameObject.GetComponent<UnityEngine.UI.ScrollRect>().scrollSensitivity = 50;
    }

}
