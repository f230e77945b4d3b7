using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Choice row: a dropdown drives one float property by option index. For "_Mode" (the Standard
/// shader's rendering mode: Opaque, Cutout, Fade, Transparent) a change also sets what the mode
/// implies, as MaterialSerializer does when it builds a material: blending, depth write, alpha
/// keywords, the RenderType tag and the render queue.
/// </summary>
public class ShaderPropertyDropdown : MonoBehaviour, IShaderProperty
{
	public System.Action OnUpdate;

	public Text keyText;
	public Dropdown dropdownProperty;

	private static readonly List<string> RenderModes = new List<string> { "Opaque", "Cutout", "Fade", "Transparent" };

	private Material material;
	private int id = -1;
	private string key;

	public void Setup(Material _material)
	{
		material = _material;
	}

	/// <summary>
	/// Call only once. Each call adds another listener.
	/// </summary>
	public void SetKeyword(string _key)
	{
		key = _key;

		GetProperID();
		UpdateUI();
		AddListener();
	}

	/// <summary>
	/// The last matching index wins. If nothing matches, id stays -1.
	/// </summary>
	private void GetProperID()
	{
		for (int i = 0; i < material.shader.GetPropertyCount(); i++)
		{
			if (material.shader.GetPropertyName(i) == key)
			{
				id = i;
			}
		}
	}

	private void UpdateUI()
	{
		keyText.text = id == -1 ? key : material.shader.GetPropertyDescription(id);
		if (key == "_Mode")
		{
			dropdownProperty.ClearOptions();
			dropdownProperty.AddOptions(RenderModes);
		}
		dropdownProperty.value = (int)material.GetFloat(key);
	}

	private void AddListener()
	{
		dropdownProperty.onValueChanged.AddListener((int index) =>
		{
			material.SetFloat(key, index);
			if (key == "_Mode")
			{
				ApplyRenderMode(index);
			}
			OnUpdate?.Invoke();
		});
	}

	private void ApplyRenderMode(int mode)
	{
		bool transparent = mode == 2 || mode == 3;
		material.SetOverrideTag("RenderType", mode == 0 ? "Opaque" : mode == 1 ? "TransparentCutout" : "Transparent");
		material.SetInt("_SrcBlend", (int)(mode == 2 ? UnityEngine.Rendering.BlendMode.SrcAlpha : UnityEngine.Rendering.BlendMode.One));
		material.SetInt("_DstBlend", (int)(transparent ? UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha : UnityEngine.Rendering.BlendMode.Zero));
		material.SetInt("_ZWrite", transparent ? 0 : 1);
		SetKeyword("_ALPHATEST_ON", mode == 1);
		SetKeyword("_ALPHABLEND_ON", mode == 2);
		SetKeyword("_ALPHAPREMULTIPLY_ON", mode == 3);
		if (mode == 1)
		{
			material.SetFloat("_Cutoff", 0.5f);
		}
		material.renderQueue = transparent ? 3000 : 2450;
	}

	private void SetKeyword(string keyword, bool on)
	{
		if (on)
		{
			material.EnableKeyword(keyword);
		}
		else
		{
			material.DisableKeyword(keyword);
		}
	}

	public string GetKey() => key;

	public void Dispose()
	{
		Destroy(gameObject);
	}
}
