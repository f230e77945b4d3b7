/*
 * Animates a toggle's checkmark: turning the toggle on shows the checkmark at zero scale and
 * Update grows it to full size, and turning it off hides it. Start matches the initial state
 * without animating.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RadioAnimation : MonoBehaviour, IPointerClickHandler
{
    public Toggle toggle;
    public Image checkmark;

    private bool animationSwitch = false;
    void Start()
    {
        if(toggle.isOn)
        {
            checkmark.gameObject.SetActive(true);
            checkmark.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        else
        {
            checkmark.gameObject.SetActive(false);
        }

        toggle.onValueChanged.AddListener((bool value) =>
        {
            animationSwitch = value;
            if(animationSwitch)
            {
                checkmark.gameObject.SetActive(true);
                checkmark.transform.localScale = new Vector3(0f, 0f, 0f);
            }
            else
            {
                checkmark.gameObject.SetActive(false);
            }

        });
    }

    void Update()
    {
        if (animationSwitch)
        {
            if (checkmark.transform.localScale.x < 0.9f)
            {
                // Each frame covers deltaTime*12 of the remaining distance to 1 and snaps to 1
                // from 0.9; at 60 fps that is 0.2, 0.36, 0.49 starting from zero.
                float newScale = Mathf.Lerp(checkmark.transform.localScale.x, 1, Time.deltaTime * 12);
                checkmark.transform.localScale = new Vector3(newScale, newScale, newScale);
            }
            else
            {
                checkmark.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
        else
        {
            checkmark.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Having a click handler here keeps clicks on this object from reaching handlers higher up.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
    }
}
