/*
 * Edits one on/off material setting with a Toggle. For most keys the toggle mirrors a float
 * property as 1 or 0 and drives a shader keyword alongside it, while the key EMISSION skips the
 * property and switches only the keyword. Setup must come before SetKeyword, which reads the
 * current state into the toggle before attaching its listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShaderPropertyToggle : MonoBehaviour, IShaderProperty
{
	public System.Action OnUpdate;

	public Text keyText;
	public Toggle toggleProperty;

	private Material material;

	private int id = -1;
	private bool reverse;
	private string key;
	private string keyword;

	public void Setup(Material _material)
	{
		material = _material;

		GetProperID();
	}

	public void SetKeyword(string _key, string _keyword, bool _reverse = false)
	{
		reverse = _reverse;
		key = _key;
		keyword = _keyword;

		GetProperID();
		UpdateUI();
		AddListener();
	}

	private void GetProperID()
	{
		// EMISSION is not looked up as a shader property, so id stays -1 for it.
		if (key != "EMISSION")
		{
			for (int i = 0; i < material.shader.GetPropertyCount(); i++)
			{
				if (material.shader.GetPropertyName(i) == key)
				{
					id = i;
				}
			}
		}
	}

	private void UpdateUI()
	{
		if (key != "EMISSION")
		{
			keyText.text = material.shader.GetPropertyDescription(id);
			// Only exactly 1 counts as on, so a value of 0.5 shows as off.
			toggleProperty.isOn = material.GetFloat(key) == 1 ? true : false;
		}
		else
		{
			keyText.text = "EMISSION";
			toggleProperty.isOn = material.IsKeywordEnabled(keyword);
		}
	}

	private void AddListener()
	{
		toggleProperty.onValueChanged.AddListener((bool isOn) =>
		{
			if (key != "EMISSION")
			{
				// Without reverse the keyword is the opposite of the toggle: on stores 1 and
				// disables the keyword, off stores 0 and enables it. With reverse the keyword
				// follows the toggle.
				if (isOn)
				{
					material.SetFloat(key, 1f);
					if (reverse)
					{
						material.EnableKeyword(keyword);
					}
					else
					{
						material.DisableKeyword(keyword);
					}
				}
				else
				{
					material.SetFloat(key, 0f);
					if (reverse)
					{
						material.DisableKeyword(keyword);
					}
					else
					{
						material.EnableKeyword(keyword);
					}
				}
			}
			else
			{
				if (isOn)
				{
					material.EnableKeyword(keyword);
				}
				else
				{
					material.DisableKeyword(keyword);
				}
			}

			OnUpdate?.Invoke();
		});
	}

	public string GetKey() => key;

	public void Dispose()
	{
		Destroy(gameObject);
	}
}
