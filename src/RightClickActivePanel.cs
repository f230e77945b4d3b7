/*
 * Shows panel as a right-click menu over this object and hides it when a mouse button is released
 * outside it. Hit tests look for an exact GameObject match in the results from RaycastHelper, so
 * hits on a child do not count.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class RightClickActivePanel : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it starts true on every load; setting it false freezes the panel in its
    /// current state.
    /// </summary>
    [System.NonSerialized]
    public bool isEnable = true;
    public GameObject panel;
    void Start()
    {
	    DeactivePanel();	
    }

    void Update()
    {
        if (!isEnable)
        {
            return;
        }


        if (panel.activeSelf)
        {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                if (!this.RaycastTarget(panel))
                {
                    DeactivePanel();
                    return;
                }
            }
        }else{
            if(!panel.activeSelf && Input.GetMouseButtonUp(1)){
                if(this.RaycastTarget(this.gameObject))
                {
                    ActivePanel();
                }
            }
        }
    }

    private bool RaycastTarget(GameObject obj)
    {
        bool raycast = false;

        foreach (RaycastResult item in RaycastHelper.Instance.GetResult())
        {
            if (item.gameObject == obj)
            {
                raycast = true;
                break;
            }
        }

        return raycast;
    }



    void ActivePanel()
    {
        panel.SetActive(true);
        RectTransform rectTransform = panel.GetComponent<RectTransform>();

        // Shifts the panel up by its own height when it would pass the screen bottom: mouse y 50
        // with height 200 places it at y 250.
        if((Input.mousePosition.y - rectTransform.sizeDelta.y) < 0)
        {
            rectTransform.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y + rectTransform.sizeDelta.y);
            return;
        }
        rectTransform.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
    }

    public void DeactivePanel()
    {
        // Hides the panel only while this object is itself active.
        if (this.gameObject.activeSelf)
        {
            panel.SetActive(false);
        }
    }
}
