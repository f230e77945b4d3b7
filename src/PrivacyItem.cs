/*
 * Picks a privacy tooltip by matching the optionName label against the dropdown options when the
 * item starts.
 */
using Garmetor.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrivacyItem : MonoBehaviour
{
    public int idx = -1;
    public DropDownExtension prvacyDropdown;
    public Garmetor.UI.TooltipChild tooltipChild;
    public Text optionName;
    // Start is called before the first frame update
    void Start()
    {
        idx = 0;
        // A linear search: if no option text matches, idx ends at the option count and the switch
        // leaves the tooltip unset.
        while (idx < prvacyDropdown.options.Count)
        {
            if (prvacyDropdown.options[idx].text == optionName.text)
                break;
            idx++;
        }

        // Options 0 to 3 read as public with push, link or search only, invited users only, and
        // owner only.
        switch (idx)
        {
            case 0:
                tooltipChild.tipStr = "所有人都可以看到且將於手機瀏覽器的推播區上被看到";
                break;
            case 1:
                tooltipChild.tipStr = "知道連結或者搜尋創作者專案的用戶可以看到，但不會主動推播給其他人";
                break;
            case 2:
                tooltipChild.tipStr = "只有受到邀請的用戶可以觀看";
                break;
            case 3:
                tooltipChild.tipStr = "只有本人可以在登入手機瀏覽器後於自己的頁面中看到";
                break;
            default:
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnDestroy()
    {
    }
}
