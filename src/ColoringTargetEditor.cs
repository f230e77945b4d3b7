/*
 * Edits a ColoringTarget component on the first selected object through two dropdowns: one lists
 * the object's renderers, the other lists the materials of the chosen renderer. Start builds both
 * option lists, fills in default names on the module, then moves the dropdowns to the names
 * already stored there. Only after that does it attach the change listeners, so setup never writes
 * back to the module. From then on UpdateUItoValue copies the selected names into the module's
 * meshName and materialName, and the two buttons run or dispose the module.
 */
using System.Collections.Generic;
using UnityEngine;
using Garmetor.Module;
using UnityEngine.UI;

public class ColoringTargetEditor : CanFoldEditor
{
    public GameObject target;
    public ColoringTarget module;
    public Button TestBtn, ResetBtn;
    public Texture newTexture, originTexture;
    public DropDownExtension meshDropdown, materialDropdown;
    public List<Renderer> meshList;
    public List<string> materialList;

    protected override void Start()
    {
        base.Start();
        GetTargetObj();
        AddMeshDropdownOption();
        AddMaterialDropdownOption();
        InitUI();
        UpdateValueToUI();

        meshDropdown.onValueChanged.AddListener(UpdateUItoValue);
        materialDropdown.onValueChanged.AddListener(UpdateUItoValue);

        // The test run loads a fallback texture from Resources only when none has been assigned,
        // and hands it to the module before calling Go.
        TestBtn.onClick.AddListener(() =>
        {
            if (newTexture == null)
            {
                newTexture = Resources.Load("ColoringTarget/father_target1") as Texture;
                module.newTexture = newTexture;
            }

            module.Go();
        });

        ResetBtn.onClick.AddListener(() => { module.Dispose(); });
    }

    void GetTargetObj()
    {
        // Takes the first selected object and expects it to carry ColoringTarget, ObjTag and
        // Engine.EngineTag components; renderers are copied in order, so a mesh dropdown index is
        // also an index into meshList.
        target = Engine.EngineSelection.Objects[0];

        module = target.GetComponent<ColoringTarget>();
        module.objID = target.GetComponent<ObjTag>().obj_id;
        meshList = new List<Renderer>();
        foreach (Renderer r in target.GetComponent<Engine.EngineTag>().renderers)
        {
            meshList.Add(r);
        }
    }

    void AddMeshDropdownOption()
    {
        // 添加下拉選單選項
        foreach (var mesh in meshList)
        {
            var option = new Dropdown.OptionData
            {
                text = mesh.name
            };

            meshDropdown.options.Add(option);
        }
    }

    /// <summary>
    /// Appends, without clearing, one option per material of the renderer picked in the mesh
    /// dropdown, so an option index matches the material slot; callers clear the list first when
    /// the mesh changes.
    /// </summary>
    void AddMaterialDropdownOption()
    {
        // 添加下拉選單選項
        foreach (var material in meshList[meshDropdown.value].materials)
        {
            var option = new Dropdown.OptionData
            {
                text = material.name
            };

            materialDropdown.options.Add(option);
        }

        materialDropdown.RefreshShownValue();
    }

    void InitUI()
    {
        // Empty names fall back to the first option, which needs at least one renderer and one
        // material, otherwise options[0] is out of range.
        if (string.IsNullOrEmpty(module.meshName))
        {
            meshDropdown.value = 0;
            module.meshName = meshDropdown.options[0].text;
        }

        if (string.IsNullOrEmpty(module.materialName))
        {
            materialDropdown.value = 0;
            module.materialName = materialDropdown.options[0].text;
        }
    }

    void UpdateValueToUI()
    {
        if (!string.IsNullOrEmpty(module.meshName))
        {
            // When the stored name differs from the shown one, the first option with that name is
            // selected; if no option matches, the selection stays as it is.
            if (meshDropdown.options[meshDropdown.value].text != module.meshName)
            {
                for (int i = 0; i < meshDropdown.options.Count; i++)
                {
                    if (meshDropdown.options[i].text == module.meshName)
                    {
                        meshDropdown.value = i;
                        // The material listener is detached while the material options are cleared
                        // and rebuilt for the newly selected mesh, so the rebuild does not copy a
                        // half-built selection into the module.
                        materialDropdown.onValueChanged.RemoveListener(UpdateUItoValue);
                        materialDropdown.options.Clear();
                        AddMaterialDropdownOption();
                        materialDropdown.onValueChanged.AddListener(UpdateUItoValue);

                        break;
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(module.materialName))
        {
            if (materialDropdown.options[materialDropdown.value].text != module.materialName)
            {
                for (int i = 0; i < materialDropdown.options.Count; i++)
                {
                    if (materialDropdown.options[i].text == module.materialName)
                    {
                        materialDropdown.value = i;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The index argument is ignored and both dropdowns are compared with the module each time. For
    /// example, switching the mesh from index 0 to 2 stores that renderer's name, rebuilds the
    /// materials from meshList[2] and selects material 0, and the second check then stores that
    /// first material's name.
    /// </summary>
    void UpdateUItoValue(int value)
    {
        if (meshDropdown.options[meshDropdown.value].text != module.meshName)
        {
            module.meshName = meshDropdown.options[meshDropdown.value].text;
            materialDropdown.onValueChanged.RemoveListener(UpdateUItoValue);
            materialDropdown.options.Clear();
            AddMaterialDropdownOption();
            materialDropdown.value = 0;
            materialDropdown.onValueChanged.AddListener(UpdateUItoValue);
        }

        if (materialDropdown.options[materialDropdown.value].text != module.materialName)
        {
            module.materialName = materialDropdown.options[materialDropdown.value].text;
        }
    }

    /// <summary>
    /// Detaches both listeners so dropdown changes no longer reach the module once the editor is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        base.OnDestroy();
        meshDropdown.onValueChanged.RemoveListener(UpdateUItoValue);
        materialDropdown.onValueChanged.RemoveListener(UpdateUItoValue);
        newTexture = null;
    }
}
