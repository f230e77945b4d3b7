/*
 * Edits one float shader property with a linked slider and text field. Setup stores the material,
 * and SetKeyword names the property, finds its index, fills the UI and then attaches listeners, so
 * values set in UpdateUI never reach the handlers. Each control writes to the material, updates
 * the other control and raises OnUpdate. Unchanged or unparseable text, or a value outside a Range
 * property's limits, leaves the material alone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class ShaderPropertySlider : MonoBehaviour, IShaderProperty
{
	public System.Action OnUpdate;

	public Text keyText;
	public InputField valueInputField;
	public Slider valueSlider;
	private int id = -1;
	private Material material;
	private string key;
	private string keyword;

	public void Setup(Material _material)
	{
		material = _material;

		GetProperID();
	}

	public void SetKeyword(string _key, string _keyword)
	{
		key = _key;
		keyword = _keyword;

		GetProperID();
		UpdateUI();
		AddListener();
	}

	public string GetKey()
	{
		return key;
	}


	/// <summary>
	/// Keeps the index of the last property whose name equals key; id stays -1 when none match, as
	/// in the call from Setup before key is set.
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
		keyText.text = material.shader.GetPropertyDescription(id);
		valueInputField.text = material.GetFloat(key).ToString();
		valueSlider.value = material.GetFloat(key);

		if (material.shader.GetPropertyType(id) == ShaderPropertyType.Range)
		{
			valueSlider.maxValue = material.shader.GetPropertyRangeLimits(id).y;
			valueSlider.minValue = material.shader.GetPropertyRangeLimits(id).x;
		}
		else
		{
			// Plain Float properties declare no limits, so the slider spans 0 to 5.
			valueSlider.maxValue = 5;
			valueSlider.minValue = 0;
		}
	}

	private void AddListener()
	{
		valueInputField.onEndEdit.AddListener((string _value) =>
		{
			float value = material.GetFloat(key);
			if (valueInputField.text == value.ToString())
			{
				return;
			}


			if (float.TryParse(_value, out value))
			{
				if (material.shader.GetPropertyType(id) == ShaderPropertyType.Range)
				{
					if (value >= material.shader.GetPropertyRangeLimits(id).x && value <= material.shader.GetPropertyRangeLimits(id).y)
					{
						material.SetFloat(key, value);
						valueSlider.value = value;

						OnUpdate?.Invoke();
					}
					else
					{
						valueInputField.text = material.GetFloat(key).ToString();
						return;
					}
				}
				else
				{
					material.SetFloat(key, value);
					// The slider clamps without notifying: typing 8 stores 8 in the material while
					// the slider rests at 5.
					valueSlider.SetValueWithoutNotify(value);

					OnUpdate?.Invoke();
				}
			}
			else
			{
				valueInputField.text = material.GetFloat(key).ToString();
				return;
			}
		});
		valueSlider.onValueChanged.AddListener((float _value) =>
		{
			float value = material.GetFloat(key);
			// Setting valueSlider.value in the input handler also fires this event; the material
			// already holds that value, so it returns here.
			if (valueSlider.value == value)
			{
				return;
			}

			material.SetFloat(key, _value);
			valueInputField.text = _value.ToString();

			OnUpdate?.Invoke();
		});
	}

	public void Dispose()
	{
		Destroy(gameObject);
	}
}
