/*
 * Adds Tab and Enter handling to a form: Tab moves the selection to the selectable below the
 * current one, and Enter presses loginBtn.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class KeyboardNavigation : MonoBehaviour
{
    public Button loginBtn;

    void Update()
    {        
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // Tab only moves downward, and when nothing is selected it does nothing.
                Selectable next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                if (next != null)
                {
                    InputField inputfield;

                    // An input field is clicked before it is selected, so it becomes active for
                    // typing instead of only being highlighted.
                    if (next.TryGetComponent<InputField>(out inputfield))
                    {
                        inputfield.OnPointerClick(new PointerEventData(EventSystem.current));
                    }
                    EventSystem.current.SetSelectedGameObject(next.gameObject, new BaseEventData(EventSystem.current));
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            loginBtn.OnPointerClick(new PointerEventData(EventSystem.current));
        }
    }
}
