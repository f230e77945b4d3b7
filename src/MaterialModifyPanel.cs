/*
 * A Unity UI panel that shows one MaterialItem as a rendered sphere preview and builds a column of
 * editor widgets for the properties of that material's shader. ApplyMatData switches the shown
 * item. It reads the item's cache entry in MaterialManager to decide whether the buttons work and
 * whether the fuller widget set applies, generates a runtime Material from the item's data,
 * renders the preview and calls UpdateUI. UpdateUI disposes the previous widgets and instantiates
 * new ones chosen by shader name, and each widget's OnUpdate calls TakeSnapshot to re-render the
 * preview. SetUp must run before use, because the Reset, OK and settings-toggle behaviour exists
 * only through the listeners it adds.
 */
using System.Collections.Generic;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class MaterialModifyPanel : MonoBehaviour
{
    /// <summary>
    /// Item currently shown; null means nothing is selected, which disables both buttons and leaves
    /// the widget list empty.
    /// </summary>
    public MaterialItem materialItem;
    /// <summary>
    /// Runtime material generated from materialItem.materialData, which the widgets receive in
    /// Setup; ApplyMatData destroys it before generating the next one.
    /// </summary>
    public Material mat;
    /// <summary>
    /// True when the item's cache source is Project while a project is open, or User when none is
    /// open; UpdateUI adds extra widgets when it is true and passes it to the name and texture
    /// widgets.
    /// </summary>
    public bool isProject;
    public RawImage rawImage;
    public Transform properRoot;
    /// <summary>
    /// Widgets built by the latest UpdateUI call, disposed in reverse order at the start of the
    /// next call.
    /// </summary>
    public List<IShaderProperty> shaderProperties;

    /// <summary>
    /// Prefabs cloned under properRoot by UpdateUI, one kind per property type.
    /// </summary>
    public ShaderPropertyName shaderPropertyName;
    public ShaderPropertyDropdown shaderPropertyDropdown;
    public ShaderPropertyTexture shaderPropertyTexture;
    public ShaderPropertyColor shaderPropertyColor;
    public ShaderPropertySlider shaderPropertySlider;
    public ShaderPropertyToggle shaderPropertyToggle;

    /// <summary>
    /// Shows or hides materialSettingRoot; it is turned off on every item switch and when a click
    /// lands outside the panel.
    /// </summary>
    public Toggle showSetting;
    public GameObject materialSettingRoot;

    public CloseWhenClickOutside closeWhenClickOutside;

    public Button resetBtn;
    public Button okBtn;

    /// <summary>
    /// Wires the buttons, the settings toggle and the outside-click handler; each call adds another
    /// set of listeners, so it is meant to run once.
    /// </summary>
    public void SetUp()
    {
        resetBtn.onClick.AddListener(delegate
        {
            if (materialItem != null)
            {
                // Reset restores the item's data, then writes it onto the existing mat instead of
                // generating a new material, so the rebuilt widgets keep editing the same object.
                materialItem.Reset();

                Color color;
                // RuntimePreviewGenerator is configured through static properties, so background,
                // padding and view direction are set again before each render; the same four
                // settings appear before every preview in this class.
                ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black4), out color);
                RuntimePreviewGenerator.BackgroundColor = color;
                RuntimePreviewGenerator.Padding = -0.12f;
                RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.42f, -0.57735f);
                MaterialSerializer.UpdateMaterial(mat, materialItem.materialData);
                rawImage.texture = RuntimePreviewGenerator.GenerateMaterialPreview(mat, PrimitiveType.Sphere, 256, 256);
                UpdateUI();
            }
        });

        // Async handler: the loading overlay stays up while the material is serialized into the
        // data, and the manager and item are updated only after that await completes.
        okBtn.onClick.AddListener(async delegate
        {
            if (materialItem != null)
            {
                Loading.Instance.ShowSimple();
                await MaterialSerializer.UpdateMaterialData(mat, materialItem.materialData, true);
                // Order matters: the data is filled from mat first, then the manager and the item
                // receive that updated data.
                MaterialManager.Instance.UpdateMaterialData(materialItem.materialData);
                materialItem.UpdateMaterialData();
                Loading.Instance.Remove();
            }
        });

        showSetting.onValueChanged.AddListener(delegate (bool isOn)
        {
            materialSettingRoot.SetActive(isOn);
        });
        // Closing by an outside click only clears the toggle, and the toggle's own listener then
        // hides materialSettingRoot.
        closeWhenClickOutside.OnClose += () =>
        {
            showSetting.isOn = false;
        };
    }

    /// <summary>
    /// Selecting the item already shown returns at once, so the widgets, preview and material are
    /// not rebuilt.
    /// </summary>
    public void ApplyMatData(MaterialItem _materialItem)
    {
        if (materialItem == _materialItem)
        {
            return;
        }

        if (mat != null)
        {
            // A fresh material is generated for every switch, so the previous one is destroyed
            // first.
            Destroy(mat);
        }

        materialItem = _materialItem;
        showSetting.isOn = false;
        // Null clears the preview, disables both buttons and empties the widget list through
        // UpdateUI.
        if (_materialItem == null)
        {
            rawImage.texture = null;
            resetBtn.interactable = false;
            okBtn.interactable = false;
            UpdateUI();
            return;
        }

        // Starts false; if no cache entry matches the item, it stays false and the buttons and the
        // settings toggle keep their previous state.
        isProject = false;
        // With a project open, Model-sourced materials are read-only and Project ones get the full
        // editor; without one, Online ones are read-only and User ones get it. Example: project
        // open and source Model gives disabled buttons, isProject false and a hidden settings
        // toggle.
        if (Engine.EngineStatus.currentProjectData != null)
        {
            // The loop does not break, so when several entries match, the last one decides the
            // state.
            foreach (var catches in MaterialManager.Instance.materialCatches)
            {
                if (catches.materialData == materialItem.materialData)
                {
                    resetBtn.interactable = !(catches.source == MaterialManager.MaterialSource.Model);
                    okBtn.interactable = !(catches.source == MaterialManager.MaterialSource.Model);
                    isProject = catches.source == MaterialManager.MaterialSource.Project;
                    showSetting.gameObject.SetActive(catches.source == MaterialManager.MaterialSource.Project);
                }
            }
        }
        else
        {
            foreach (var catches in MaterialManager.Instance.materialCatches)
            {
                if (catches.materialData == materialItem.materialData)
                {
                    resetBtn.interactable = !(catches.source == MaterialManager.MaterialSource.Online);
                    okBtn.interactable = !(catches.source == MaterialManager.MaterialSource.Online);
                    isProject = catches.source == MaterialManager.MaterialSource.User;
                    showSetting.gameObject.SetActive(catches.source == MaterialManager.MaterialSource.User);
                }
            }
        }

        // The new material is built only after the cache check because isProject must be known
        // before UpdateUI picks the widgets.
        mat = MaterialSerializer.GenerateMaterial(materialItem.materialData);

        if (rawImage.texture != null)
        {
            // The previous preview texture is destroyed before a new one is assigned.
            Destroy(rawImage.texture);
        }

        Color color;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black4), out color);
        RuntimePreviewGenerator.BackgroundColor = color;
        RuntimePreviewGenerator.Padding = -0.12f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.42f, -0.57735f);
        // A preview is rendered only if generation returned a material; UpdateUI runs either way.
        if (mat != null)
        {
            rawImage.texture = RuntimePreviewGenerator.GenerateMaterialPreview(mat, PrimitiveType.Sphere, 256, 256);
        }

        UpdateUI();
    }

    /// <summary>
    /// Replaces mat with one generated from another MaterialData while keeping materialItem, then
    /// refreshes the preview and the widgets; nothing happens while no material is loaded.
    /// </summary>
    public void UpdateMatSetting(MaterialData setting)
    {
        if (mat != null)
        {
            var mat2 = MaterialSerializer.GenerateMaterial(setting);
            // The current main texture carries over only when both materials have _MainTex, one is
            // set, and the current shader is not the screen-cutout one, whose _MainTex is a render
            // texture assigned separately.
            if (mat2.HasProperty("_MainTex") && mat.HasProperty("_MainTex") && mat.mainTexture != null
                && mat.shader.name != "Unlit/ScreenCutoutShader")
            {
                mat2.mainTexture = mat.mainTexture;
            }

            mat = mat2;
            // The screen-cutout shader always gets its _MainTex from the skybox camera's render
            // texture instead of from the data.
            if (mat.shader.name == "Unlit/ScreenCutoutShader")
            {
                mat.SetTexture("_MainTex", SkyboxCamHelper.Instance.RenderTexture);
            }

            Color color;
            ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black4), out color);
            RuntimePreviewGenerator.BackgroundColor = color;
            RuntimePreviewGenerator.Padding = -0.12f;
            RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.42f, -0.57735f);
            rawImage.texture = RuntimePreviewGenerator.GenerateMaterialPreview(mat, PrimitiveType.Sphere, 256, 256);
            UpdateUI();
        }
    }

    /// <summary>
    /// Rebuilds every widget for the current material. The name widget always comes first, and the
    /// rest depend on the exact, case-sensitive shader name; a shader not listed here gets only the
    /// name widget. Widgets are appended under properRoot in creation order, so the code order here
    /// is the on-screen order.
    /// </summary>
    void UpdateUI()
    {
        if (shaderProperties != null)
        {
            // Disposal walks from the end of the list so each widget is disposed once, in reverse
            // creation order.
            for (int i = shaderProperties.Count - 1; i >= 0; i--)
            {
                shaderProperties[i].Dispose();
            }
        }

        shaderProperties = new List<IShaderProperty>();
        // With no item the list stays empty, and TakeSnapshot, which reads materialItem, is never
        // subscribed.
        if (materialItem == null)
        {
            return;
        }

        var shaderName = Instantiate(shaderPropertyName, properRoot);
        shaderName.Setup(mat);
        shaderName.SetKeyword(isProject);
        // Every widget's OnUpdate is wired to TakeSnapshot, so any edit re-renders the preview.
        shaderName.OnUpdate += TakeSnapshot;
        shaderProperties.Add(shaderName);
        // Standard always gets mode, color, metallic map and glossiness; the other nine widgets
        // need isProject. Example: isProject false gives 5 widgets counting the name, true gives
        // 14.
        if (mat.shader.name == "Standard")
        {
            var mode = Instantiate(shaderPropertyDropdown, properRoot);
            mode.Setup(mat);
            mode.SetKeyword("_Mode");
            mode.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mode);

            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);

            if (isProject)
            {
                var mainTex = Instantiate(shaderPropertyTexture, properRoot);
                mainTex.Setup(mat);
                mainTex.SetKeyword("_MainTex", "", "", isProject);
                mainTex.OnUpdate += TakeSnapshot;
                shaderProperties.Add(mainTex);
            }

            var metallicTex = Instantiate(shaderPropertyTexture, properRoot);
            metallicTex.Setup(mat);
            // Texture widgets take the texture property, then a second property name and a shader
            // keyword, either of which may be an empty string, plus isProject.
            metallicTex.SetKeyword("_MetallicGlossMap", "_Metallic", "_METALLICGLOSSMAP", isProject);
            metallicTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(metallicTex);

            var glossiness = Instantiate(shaderPropertySlider, properRoot);
            glossiness.Setup(mat);
            glossiness.SetKeyword("_Glossiness", "_SPECGLOSSMAP");
            glossiness.OnUpdate += TakeSnapshot;
            shaderProperties.Add(glossiness);

            if (isProject)
            {
                var bumpTex = Instantiate(shaderPropertyTexture, properRoot);
                bumpTex.Setup(mat);
                bumpTex.SetKeyword("_BumpMap", "_BumpScale", "_NORMALMAP", isProject);
                bumpTex.OnUpdate += TakeSnapshot;
                shaderProperties.Add(bumpTex);
            }

            if (isProject)
            {
                var parallaxTex = Instantiate(shaderPropertyTexture, properRoot);
                parallaxTex.Setup(mat);
                parallaxTex.SetKeyword("_ParallaxMap", "_Parallax", "_PARALLAXMAP", isProject);
                parallaxTex.OnUpdate += TakeSnapshot;
                shaderProperties.Add(parallaxTex);
            }

            if (isProject)
            {
                var parallaxTex = Instantiate(shaderPropertyTexture, properRoot);
                parallaxTex.Setup(mat);
                parallaxTex.SetKeyword("_OcclusionMap", "_OcclusionStrength", "", isProject);
                parallaxTex.OnUpdate += TakeSnapshot;
                shaderProperties.Add(parallaxTex);
            }

            if (isProject)
            {
                var emission = Instantiate(shaderPropertyToggle, properRoot);
                emission.Setup(mat);
                emission.SetKeyword("EMISSION", "_EMISSION");
                emission.OnUpdate += TakeSnapshot;
                shaderProperties.Add(emission);
            }

            if (isProject)
            {
                var emissionColor = Instantiate(shaderPropertyColor, properRoot);
                emissionColor.Setup(mat);
                emissionColor.SetKeyword("_EmissionColor");
                emissionColor.OnUpdate += TakeSnapshot;
                shaderProperties.Add(emissionColor);
            }

            if (isProject)
            {
                var emissionMap = Instantiate(shaderPropertyTexture, properRoot);
                emissionMap.Setup(mat);
                emissionMap.SetKeyword("_EmissionMap", "", "", isProject);
                emissionMap.OnUpdate += TakeSnapshot;
                shaderProperties.Add(emissionMap);
            }

            if (isProject)
            {
                var specular = Instantiate(shaderPropertyToggle, properRoot);
                specular.Setup(mat);
                specular.SetKeyword("_SpecularHighlights", "_SPECULARHIGHLIGHTS_OFF");
                specular.OnUpdate += TakeSnapshot;
                shaderProperties.Add(specular);
            }

            if (isProject)
            {
                var reflection = Instantiate(shaderPropertyToggle, properRoot);
                reflection.Setup(mat);
                reflection.SetKeyword("_GlossyReflections", "_GLOSSYREFLECTIONS_OFF");
                reflection.OnUpdate += TakeSnapshot;
                shaderProperties.Add(reflection);
            }

        } else if (mat.shader.name == "Autodesk Interactive")
        {
            var mode = Instantiate(shaderPropertyDropdown, properRoot);
            mode.Setup(mat);
            mode.SetKeyword("_Mode");
            mode.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mode);

            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);

            var mainTex = Instantiate(shaderPropertyTexture, properRoot);
            mainTex.Setup(mat);
            mainTex.SetKeyword("_MainTex", "", "", isProject);
            mainTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mainTex);

            var metallicTex = Instantiate(shaderPropertyTexture, properRoot);
            metallicTex.Setup(mat);
            metallicTex.SetKeyword("_MetallicGlossMap", "_Metallic", "_METALLICGLOSSMAP", isProject);
            metallicTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(metallicTex);

            var specglossTex = Instantiate(shaderPropertyTexture, properRoot);
            specglossTex.Setup(mat);
            specglossTex.SetKeyword("_SpecGlossMap", "_Glossiness", "_SPECGLOSSMAP", isProject);
            specglossTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(specglossTex);

            var bumpTex = Instantiate(shaderPropertyTexture, properRoot);
            bumpTex.Setup(mat);
            bumpTex.SetKeyword("_BumpMap", "_BumpScale", "_NORMALMAP", isProject);
            bumpTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(bumpTex);

            var parallaxTex = Instantiate(shaderPropertyTexture, properRoot);
            parallaxTex.Setup(mat);
            parallaxTex.SetKeyword("_ParallaxMap", "_Parallax", "_PARALLAXMAP", isProject);
            parallaxTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(parallaxTex);

            var occlusionTex = Instantiate(shaderPropertyTexture, properRoot);
            occlusionTex.Setup(mat);
            occlusionTex.SetKeyword("_OcclusionMap", "_OcclusionStrength", "", isProject);
            occlusionTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(occlusionTex);

            if (isProject)
            {
                var emission = Instantiate(shaderPropertyToggle, properRoot);
                emission.Setup(mat);
                emission.SetKeyword("EMISSION", "_EMISSION");
                emission.OnUpdate += TakeSnapshot;
                shaderProperties.Add(emission);
            }

            var emissionColor = Instantiate(shaderPropertyColor, properRoot);
            emissionColor.Setup(mat);
            emissionColor.SetKeyword("_EmissionColor");
            emissionColor.OnUpdate += TakeSnapshot;
            shaderProperties.Add(emissionColor);

            var emissionMap = Instantiate(shaderPropertyTexture, properRoot);
            emissionMap.Setup(mat);
            emissionMap.SetKeyword("_EmissionMap", "", "", isProject);
            emissionMap.OnUpdate += TakeSnapshot;
            shaderProperties.Add(emissionMap);

            if (isProject)
            {
                var specular = Instantiate(shaderPropertyToggle, properRoot);
                specular.Setup(mat);
                specular.SetKeyword("_SpecularHighlights", "_SPECULARHIGHLIGHTS_OFF");
                specular.OnUpdate += TakeSnapshot;
                shaderProperties.Add(specular);
            }

            if (isProject)
            {
                var reflection = Instantiate(shaderPropertyToggle, properRoot);
                reflection.Setup(mat);
                reflection.SetKeyword("_GlossyReflections", "_GLOSSYREFLECTIONS_OFF");
                reflection.OnUpdate += TakeSnapshot;
                shaderProperties.Add(reflection);
            }
        }
        else if (mat.shader.name == "Unlit/Color")
        {
            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);

        } else if (mat.shader.name == "Unlit/Transparent")
        {
            var mainTex = Instantiate(shaderPropertyTexture, properRoot);
            mainTex.Setup(mat);
            mainTex.SetKeyword("_MainTex", "", "", isProject);
            mainTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mainTex);
        } else if (mat.shader.name == "Unlit/Transparent Cutout")
        {
            var mainTex = Instantiate(shaderPropertyTexture, properRoot);
            mainTex.Setup(mat);
            mainTex.SetKeyword("_MainTex", "", "", isProject);
            mainTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mainTex);

            var cutOffTex = Instantiate(shaderPropertySlider, properRoot);
            cutOffTex.Setup(mat);
            cutOffTex.SetKeyword("_Cutoff", "");
            cutOffTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(cutOffTex);
        } else if (mat.shader.name == "Unlit/Texture")
        {
            var mainTex = Instantiate(shaderPropertyTexture, properRoot);
            mainTex.Setup(mat);
            mainTex.SetKeyword("_MainTex", "", "", isProject);
            mainTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mainTex);
        } else if (mat.shader.name == "Unlit/ScreenCutoutShader")
        {

        }
        else if (mat.shader.name == "Blocks/Basic")
        {
            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);
        }
        else if (mat.shader.name == "Blocks/BlocksGlass")
        {
            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);
        }
        else if (mat.shader.name == "Blocks/BlocksGem")
        {
            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);
        }
        else if (mat.shader.name == "TSF/BaseOutline1")
        {
            if (isProject)
            {
                var detailTex = Instantiate(shaderPropertyToggle, properRoot);
                detailTex.Setup(mat);
                // Toggle widgets take a property name, a keyword and, for this shader only, a
                // third argument set to true.
                detailTex.SetKeyword("_DetailTex", "_TEX_ON", true);
                detailTex.OnUpdate += TakeSnapshot;
                shaderProperties.Add(detailTex);
            }


            var mainTex = Instantiate(shaderPropertyTexture, properRoot);
            mainTex.Setup(mat);
            mainTex.SetKeyword("_MainTex", "", "", isProject);
            mainTex.OnUpdate += TakeSnapshot;
            shaderProperties.Add(mainTex);

            var toonShade = Instantiate(shaderPropertyTexture, properRoot);
            toonShade.Setup(mat);
            toonShade.SetKeyword("_ToonShade", "", "", isProject);
            toonShade.OnUpdate += TakeSnapshot;
            shaderProperties.Add(toonShade);

            if (isProject)
            {
                var tintColor = Instantiate(shaderPropertyToggle, properRoot);
                tintColor.Setup(mat);
                tintColor.SetKeyword("_TintColor", "_COLOR_ON", true);
                tintColor.OnUpdate += TakeSnapshot;
                shaderProperties.Add(tintColor);
            }


            var color = Instantiate(shaderPropertyColor, properRoot);
            color.Setup(mat);
            color.SetKeyword("_Color");
            color.OnUpdate += TakeSnapshot;
            shaderProperties.Add(color);



            if (isProject)
            {
                var vertexColor = Instantiate(shaderPropertyToggle, properRoot);
                vertexColor.Setup(mat);
                vertexColor.SetKeyword("_VertexColor", "_VCOLOR_ON", true);
                vertexColor.OnUpdate += TakeSnapshot;
                shaderProperties.Add(vertexColor);
            }


            var brightness = Instantiate(shaderPropertySlider, properRoot);
            brightness.Setup(mat);
            brightness.SetKeyword("_Brightness", "");
            brightness.OnUpdate += TakeSnapshot;
            shaderProperties.Add(brightness);

            var outlineColor = Instantiate(shaderPropertyColor, properRoot);
            outlineColor.Setup(mat);
            outlineColor.SetKeyword("_OutlineColor");
            outlineColor.OnUpdate += TakeSnapshot;
            shaderProperties.Add(outlineColor);



            var outline = Instantiate(shaderPropertySlider, properRoot);
            outline.Setup(mat);
            outline.SetKeyword("_Outline", "");
            outline.OnUpdate += TakeSnapshot;
            shaderProperties.Add(outline);
        }
    }

    /// <summary>
    /// Handler for every widget's OnUpdate: it re-renders the preview from the edited mat,
    /// destroying the previous texture, then copies the material's name into the item's data.
    /// </summary>
    void TakeSnapshot()
    {
        Color color;
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black4), out color);
        RuntimePreviewGenerator.BackgroundColor = color;
        RuntimePreviewGenerator.Padding = -0.12f;
        RuntimePreviewGenerator.PreviewDirection = new Vector3(-0.57735f, -1.42f, -0.57735f);
        if (mat != null)
        {
            if (rawImage.texture != null)
            {
                Destroy(rawImage.texture);
            }
            rawImage.texture = RuntimePreviewGenerator.GenerateMaterialPreview(mat, PrimitiveType.Sphere, 256, 256);
        }
        // Runs even when mat is null, and it relies on UpdateUI subscribing this handler only
        // while materialItem is set.
        materialItem.materialData.name = mat.name;
    }

}
