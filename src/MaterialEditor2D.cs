/*
 * Drives a two-choice dropdown that sets the first selected object's sprite material render queue
 * and z switch, and records the choice in the object's transparent attribute. Start checks the
 * shader once to decide the locked state and builds the options. Only afterwards does it subscribe
 * the dropdown and the language-change event, so the initial value assignment does not write back
 * to the material. Each language change rebuilds the localized options with the same locked state.
 */
using Engine;
using I2.Loc;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector section for a sprite image that chooses Opaque (render queue 2450) or Transparent
/// (3000). It is read-only when the material does not use the Garmetor/DoubleFace shader.
/// </summary>
public class MaterialEditor2D : CanFoldEditor
{
    public GameObject target;
    public Dropdown RenderQueueDropdown;
    public bool isLocked;
    protected override void Start()
    {
        base.Start();

        if (GetTargetObj())
        {
            UpdateUIFromValue();
            AssingAction();
        }
    }

    private bool GetTargetObj()
    {
        target = EngineSelection.Objects[0];

        return target != null;
    }

    /// <summary>
    /// Rebuilds the option list from scratch; index 0 is Opaque and index 1 is Transparent,
    /// matching the cases in ChangeQueueOrder.
    /// </summary>
    private void CreateDropdownOption()
    {
        RenderQueueDropdown.options.Clear();

        if (!isLocked)
        {
            var option1 = new Dropdown.OptionData()
            {
                text = LocalizationManager.GetTranslation("EditPage/Inspector/ImageOptionOpaque")
            };
            RenderQueueDropdown.options.Add(option1);

            Dropdown.OptionData option2 = new Dropdown.OptionData()
            {
                text = LocalizationManager.GetTranslation("EditPage/Inspector/ImageOptionTransparent")
            };
            RenderQueueDropdown.options.Add(option2);
            RenderQueueDropdown.interactable = true;

            // A render queue other than 2450 or 3000 leaves the dropdown value as it was.
            if (target.GetComponent<SpriteRenderer>().material.renderQueue == 2450)
            {
                RenderQueueDropdown.value = 0;
            }
            else if (target.GetComponent<SpriteRenderer>().material.renderQueue == 3000)
            {
                RenderQueueDropdown.value = 1;
            }
        }
        else
        {
            // In the locked case a single fixed label is shown and the dropdown is made
            // non-interactable, so the user cannot pick a queue.
            Dropdown.OptionData option1 = new Dropdown.OptionData()
            {
                text = LocalizationManager.GetTranslation("EditPage/Inspector/ImageOptionFixed")
            };
            RenderQueueDropdown.options.Add(option1);
            RenderQueueDropdown.interactable = false;
        }


        RenderQueueDropdown.RefreshShownValue();
    }
    private void UpdateUIFromValue()
    {
        if (target.GetComponent<SpriteRenderer>().material.shader.name != "Garmetor/DoubleFace")
        {
            isLocked = true;
        }
        else
            isLocked = false;

        CreateDropdownOption();
    }
    private void AssingAction()
    {
        LocalizationManager.OnLanguageChange += CreateDropdownOption;
        RenderQueueDropdown.onValueChanged.AddListener(ChangeQueueOrder);


    }
    /// <summary>
    /// Opaque sets queue 2450 with _ZSwitch 1 and transparent false; Transparent sets queue 3000
    /// with _ZSwitch 0 and transparent true. Any other index does nothing.
    /// </summary>
    private void ChangeQueueOrder(int value)
    {
        switch (value)
        {
            case 0:
                target.GetComponent<SpriteRenderer>().material.renderQueue = 2450;
                target.GetComponent<SpriteRenderer>().material.SetInt("_ZSwitch", 1);
                target.GetComponent<ObjTag>().objectData.typeAttr["transparent"] = false;
                break;
            case 1:
                target.GetComponent<SpriteRenderer>().material.renderQueue = 3000;
                target.GetComponent<SpriteRenderer>().material.SetInt("_ZSwitch", 0);
                target.GetComponent<ObjTag>().objectData.typeAttr["transparent"] = true;
                break;
        }
    }
    /// <summary>
    /// Unsubscribes both handlers added in AssingAction, so a destroyed editor is no longer called
    /// on language change.
    /// </summary>
    private void OnDestroy()
    {
        base.OnDestroy();
        RenderQueueDropdown.onValueChanged.RemoveListener(ChangeQueueOrder);
        LocalizationManager.OnLanguageChange -= CreateDropdownOption;
    }
}
