/*
 * Builds one list entry per material slot of the first selected object and links each entry to the
 * shared material popup and to the outline highlight. Start reads the selection, wires the search
 * field and popup button, then creates entries only when an object is selected. Clicking an entry
 * opens or updates the popup with that slot's material id. Hovering outlines the slot's mesh. The
 * search field hides entries whose title lacks the typed text.
 */
using Engine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MaterialEditor : CanFoldEditor
{
    public GameObject target;
    public Renderer[] rrs;
    public ValvovexMaterial.Unit currentUnit;
    public ValvovexMaterial valvovexMaterial;

    public GameObject materialRoot;
    public MaterialOption sample;

    public List<MaterialOption> materialOptions;
    public OutlineEffect outlineEffect;
    public OutlineEffectMaterial outlineEffectMaterial;

    public ToggleGroup toggleGroup;

    public InputFieldPlus searchInputField;
    public Button materialPopupBtn;

    protected override void Start()
    {
        base.Start();

        GetTargetObj();
        AddListener();

        if (target != null)
            InitMaterials();
    }
    /// <summary>
    /// Takes the first entry of the engine selection and, when it exists, copies its EngineTag
    /// renderer list into rrs.
    /// </summary>
    private void GetTargetObj()
    {
        target = EngineSelection.Objects[0];

        if (target)
        {
            rrs = target.GetComponent<EngineTag>().renderers.ToArray();
        }
    }
    private void InitMaterials()
    {
        outlineEffect = EngineMain.Instance.GetOutlineEffect();
        outlineEffectMaterial = EngineMain.Instance.GetOutlineMat();
        materialOptions = new List<MaterialOption>();

        // Only cookies whose gameObject is the target produce an entry; each spawned
        // MaterialOption is a clone of sample parented under materialRoot.
        foreach (MaterialManager.ModelMaterialCookie cookie in MaterialManager.Instance.modelMaterialCookies)
        {
            if (cookie.gameObject == target)    
            {
                MaterialOption spawnedOption = Instantiate(sample, materialRoot.transform);

                spawnedOption.Setup(cookie, cookie.material, cookie.meshName);

                // There are three cases: an open popup switches to this material, a hidden one is
                // reopened on it, and with no popup one is created, awaited through Setup, then
                // told to select the material through the static MaterialPopup.popup.
                spawnedOption.onClick += async (string matID) =>
                {
                    if (MaterialPopup.popup != null)
                    {
                        if (MaterialPopup.popup.gameObject.activeSelf)
                        {
                            MaterialPopup.popup.SelectMat(target, matID);
                        }
                        else
                            MaterialPopup.popup.OnOpen(target, matID);
                    }
                    else
                    {
                        MaterialPopup materialPopup = UICreator.Instance.CreateView("Popup/MaterialPopup/MaterialPopup", ViewLayer.PopupLayer, true) as MaterialPopup;
                        await materialPopup.Setup();

                        MaterialPopup.popup.SelectMat(target, matID);
                    }
                };

                spawnedOption.onHover += (matID) =>
                {
                    // The highlight is skipped while the target is inactive in the hierarchy;
                    // cookie.meshIndex picks which renderer is outlined.
                    if (target.activeInHierarchy == true)
                    {
                        outlineEffectMaterial.EnableRendererIndex(cookie.meshIndex, target); ;
                    }
                };

                spawnedOption.onExit += () =>
                {
                    // Each OutlineMaterial under the target is turned off and then back on within
                    // this one call.
                    OutlineMaterial[] outlineMats = target.GetComponentsInChildren<OutlineMaterial>();
                    foreach (OutlineMaterial outlineMat in outlineMats)
                    {
                        outlineMat.GetComponent<OutlineMaterial>().enabled = false;
                    }

                    OutlineMaterial[] outlineMats2 = target.GetComponentsInChildren<OutlineMaterial>();
                    foreach (OutlineMaterial outlineMat2 in outlineMats2)
                    {
                        outlineMat2.GetComponent<OutlineMaterial>().enabled = true;
                    }
                };

                materialOptions.Add(spawnedOption);
            }
        }
    }
    private void AddListener() 
    {
        searchInputField.onValueChanged.AddListener((string value) =>
        {
            // This is a case-insensitive substring match on each title; an empty search string
            // matches every entry, so clearing the field shows them all.
            foreach (MaterialOption materialOption in materialOptions)
            {
                materialOption.gameObject.SetActive(materialOption.title.text.ToLower().Contains(value.ToLower()));
            }
        });
        materialPopupBtn.onClick.AddListener(async () =>
        {
            if (MaterialPopup.popup == null)
            {
                MaterialPopup materialPopup = UICreator.Instance.CreateView("Popup/MaterialPopup/MaterialPopup", ViewLayer.PopupLayer, true) as MaterialPopup;
                await materialPopup.Setup();
            }
            else
                MaterialPopup.popup.OnOpen();
        });
    }
}
