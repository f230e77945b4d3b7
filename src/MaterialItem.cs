/*
 * Shows one material as a tile with a rendered sphere preview and hover and selection visuals, and
 * lets it be dragged onto a model in the scene. Setup builds a Material from the MaterialData,
 * renders a 128×128 preview into the data's previewTex and displays it. Dropping the tile raycasts
 * from the main camera and swaps the material into each matching MaterialManager cookie, tagging
 * the cookie with this data. UpdateMaterialData later finds those cookies by that tag to rebuild
 * them. Selection is one isClick flag, flipped by clicks or by Select and Deselect and reported
 * through onSelect and onDeselect.
 */
using System;
using System.Collections.Generic;
using Garmetor.Data;
using Garmetor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MaterialItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler
{
	//操作事件
	public Action<MaterialItem> onSelect;
	public Action<MaterialItem> onDeselect;

	//文本
	public Text matText;
	//背景
	public Image bgImg;
	//图片
	public RawImage rawImage;

	[HideInInspector]
	public Material mat;

	[Header("预览相关")]
	public float padding = -0.13f;
	/// <summary>
	/// Padding and previewDirection are copied into RuntimePreviewGenerator's settings before each
	/// snapshot.
	/// </summary>
	public Vector3 previewDirection = new Vector3(-0.57735f, -1.14f, -0.57735f);

	public GameObject hoverInfo;
	public List<GameObject> hoverUIs;
	public List<GameObject> selectUIs;

    //可编辑的
    private bool editable = false;
    //点击中
    public bool isClick;
    //悬浮中
    public bool isHover;

    public MaterialData materialData;

	public TooltipChild tooltipChild;

    public void Setup(MaterialData _materialData)
    {
        materialData = _materialData;

        InitRuntimePreviewGenerator();
        GeneratMatSnapshot();

        rawImage.texture = materialData.previewTex;
    }

    /// <summary>
    /// Set this before Setup, Reset or UpdateMaterialData, because InitRuntimePreviewGenerator
    /// reads it to choose the preview and tile background colours.
    /// </summary>
    public void Editable(bool _editable)
    {
        editable = _editable;
    }

    private void InitRuntimePreviewGenerator()
    {
        //初始化预览相关
        if (editable)
        {
            ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out Color color);

            // These settings are assigned on the type itself, so they are set again right before
            // each render; the last values set are what the next preview uses.
            RuntimePreviewGenerator.BackgroundColor = color;
            RuntimePreviewGenerator.Padding = padding;
            RuntimePreviewGenerator.PreviewDirection = previewDirection;

            ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black5), out Color colorC);

            bgImg.color = colorC;
        }
        else
        {
            ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black6), out Color color);

            RuntimePreviewGenerator.BackgroundColor = color;
            RuntimePreviewGenerator.Padding = padding;
            RuntimePreviewGenerator.PreviewDirection = previewDirection;

            ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Black6), out Color colorC);

            bgImg.color = colorC;
        }
    }

    private void GeneratMatSnapshot()
    {
        mat = MaterialSerializer.GenerateMaterial(materialData);
        // The texture is stored on the MaterialData itself, so code reading previewTex sees this
        // render.
        materialData.previewTex = RuntimePreviewGenerator.GenerateMaterialPreview(mat, PrimitiveType.Sphere,
			128, 128);

        // When ContainsUnicodeFormat reports a match, the name is passed through UnicodeToString
        // for both the label and the tooltip.
        matText.text = materialData.name.ContainsUnicodeFormat() ? materialData.name.UnicodeToString() : materialData.name;
        tooltipChild.tipStr = materialData.name.ContainsUnicodeFormat() ? materialData.name.UnicodeToString() : materialData.name;
    }

    /// <summary>
    /// Selects from code without raising onSelect, and it shows hoverInfo, whereas a click hides
    /// it.
    /// </summary>
    public void Select()
    {
		isClick = true;

		foreach (var item in selectUIs)
		{
			item.SetActive(isClick);
		}

        hoverInfo.SetActive(isClick);
    }

    public void Deselect()
    {
	    // Deselecting an unselected tile does nothing, so onDeselect fires only on a real change.
	    if (isClick == false)
	    {
		    return;
	    }

        isClick = false;

		foreach (var item in selectUIs)
		{
			item.SetActive(isClick);
		}

        onDeselect?.Invoke(this);
    }

	public void OnPointerClick(PointerEventData eventData)
	{
		// A click toggles the selection; clicking a selected tile deselects it and raises
		// onDeselect.
		isClick = !isClick;

		foreach (var item in selectUIs)
		{
			item.SetActive(isClick);
		}

		if (isClick)
        {
            hoverInfo.SetActive(false);
            onSelect?.Invoke(this);
        }
        else
		{
            onDeselect?.Invoke(this);
		}
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHover = true;

        // Hover info appears only on unselected tiles.
        if (isClick == false)
        {
            hoverInfo.SetActive(true);
        }

        foreach (var item in hoverUIs)
        {
            item.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHover = false;

        hoverInfo.SetActive(false);

		foreach (var item in hoverUIs)
		{
			item.SetActive(false);
		}
	}

	public void UpdateMaterialData()
	{
		// The old preview texture is destroyed because GeneratMatSnapshot replaces previewTex with
		// a new one.
		Destroy(materialData.previewTex);

		foreach (MaterialManager.ModelMaterialCookie instanceMat in MaterialManager.Instance.modelMaterialCookies)
		{
			// Only cookies last given this exact MaterialData instance by a drop are rebuilt.
			if (instanceMat.applyData == materialData)
			{
				Material newMat = MaterialSerializer.GenerateMaterial(materialData);
				// Materials using this shader get the skybox camera's render texture bound as
				// _MainTex.
				if (newMat.shader.name == "Unlit/ScreenCutoutShader")
				{
					newMat.SetTexture("_MainTex", SkyboxCamHelper.Instance.RenderTexture);
				}

				// Renderer.sharedMaterials returns a copy of the array, so the slot is changed on
				// that copy and the whole array is assigned back.
				Material[] instanceMaterials = instanceMat.renderer.sharedMaterials;
				instanceMaterials[instanceMat.primitiveIndex] = newMat;
				instanceMat.renderer.sharedMaterials = instanceMaterials;
				instanceMat.material = newMat;
			}
		}

		InitRuntimePreviewGenerator();
		GeneratMatSnapshot();

		rawImage.texture = materialData.previewTex;
		matText.text = materialData.name.ContainsUnicodeFormat() ? materialData.name.UnicodeToString() : materialData.name;
		tooltipChild.tipStr = materialData.name.ContainsUnicodeFormat() ? materialData.name.UnicodeToString() : materialData.name;
	}

	void IEndDragHandler.OnEndDrag(PointerEventData eventData)
	{
		if (Camera.main == null)
		{
			return;
		}

		// Any hit reported by RaycastHelper cancels the drop, so the scene raycast runs only when
		// that result is empty.
		if (RaycastHelper.Instance.GetResult().Count > 0)
		{
			return;
		}


		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		if (Physics.Raycast(ray, out var hitInfo, float.MaxValue))
		{
			foreach (MaterialManager.ModelMaterialCookie instanceMat in MaterialManager.Instance.modelMaterialCookies)
			{
				// A collider with SkinnedCollisionTag is matched through its skinnedMeshRenderer;
				// any other collider is matched by the Renderer on the same object.
				if (hitInfo.collider.gameObject.GetComponent<SkinnedCollisionTag>() != null)
				{
					if (instanceMat.renderer == hitInfo.collider.gameObject.GetComponent<SkinnedCollisionTag>().skinnedMeshRenderer)
					{
						Material newMat = MaterialSerializer.GenerateMaterial(materialData);
						if (newMat.shader.name == "Unlit/ScreenCutoutShader")
						{
							newMat.SetTexture("_MainTex", SkyboxCamHelper.Instance.RenderTexture);
						}

						Material[] instanceMaterials = instanceMat.renderer.sharedMaterials;
						instanceMaterials[instanceMat.primitiveIndex] = newMat;
						instanceMat.renderer.sharedMaterials = instanceMaterials;
						// Recording applyData lets UpdateMaterialData find this slot later.
						instanceMat.applyData = materialData;
						instanceMat.material = newMat;
					}
				}
				else
				{
					if (instanceMat.renderer == hitInfo.collider.gameObject.GetComponent<Renderer>())
					{
						Material newMat = MaterialSerializer.GenerateMaterial(materialData);
						if (newMat.shader.name == "Unlit/ScreenCutoutShader")
						{
							newMat.SetTexture("_MainTex", SkyboxCamHelper.Instance.RenderTexture);
						}

						Material[] instanceMaterials = instanceMat.renderer.sharedMaterials;
						instanceMaterials[instanceMat.primitiveIndex] = newMat;
						instanceMat.renderer.sharedMaterials = instanceMaterials;
						instanceMat.applyData = materialData;
						instanceMat.material = newMat;
					}
				}
			}
		}
	}

	//重置预览
	public void Reset()
	{
		// Rebuilds the material and the preview with the current editable colours.
		InitRuntimePreviewGenerator();
		GeneratMatSnapshot();
	}

	public void Dispose()
	{
		Destroy(gameObject);
	}

	
}
