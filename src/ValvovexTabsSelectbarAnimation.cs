/*
 * Slides a selection bar under a row of tabs. When a toggle turns on, its listener stores that
 * toggle's index and raises OnToggleChange. Update eases the bar's local x toward the bar width
 * times that index.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class ValvovexTabsSelectbarAnimation : MonoBehaviour
{
    public Image selecrbar;
    public ToggleGroup group;
    public List<Toggle> toggles;
    public System.Action<int> OnToggleChange;
    private int toggleIndex = 0;
    void Start()
    {
        foreach (var toggle in toggles)
        {
            toggle.onValueChanged.AddListener((bool value) =>
            {
                if(value)
                {
                    for(int i = 0; i < toggles.Count; i++)
                    {
                        if(toggles[i] == toggle)
                        {
                            toggleIndex = i;
                            OnToggleChange?.Invoke(toggleIndex);
                        }
                    }
                }
            });
        }
    }
     
    void Update()
    {
        
        // Snaps when within a tenth of the bar width and otherwise eases by deltaTime*10. Example:
        // width 200 and index 2 give a target of 400, and the bar snaps once it is within 20.
        if (Mathf.Abs(selecrbar.transform.localPosition.x - (selecrbar.GetComponent<RectTransform>().sizeDelta.x * toggleIndex)) < selecrbar.GetComponent<RectTransform>().sizeDelta.x * 0.1f)
        {
            selecrbar.GetComponent<RectTransform>().localPosition = new Vector2(selecrbar.GetComponent<RectTransform>().sizeDelta.x * toggleIndex, selecrbar.GetComponent<RectTransform>().localPosition.y);
        }
        else
        {
            float newX = Mathf.Lerp(selecrbar.GetComponent<RectTransform>().localPosition.x, selecrbar.GetComponent<RectTransform>().sizeDelta.x * toggleIndex, Time.deltaTime * 10);
            selecrbar.GetComponent<RectTransform>().localPosition = new Vector2(newX, selecrbar.GetComponent<RectTransform>().localPosition.y);
        }
    }
}
