/*
 * Edits one texture slot of a material, plus an optional float strength property and the texture's
 * tiling. SetKeyword records the enabled flag, texture key, strength key and shader keyword, finds
 * both property indices, fills the UI and then attaches listeners. Loading or clearing a texture
 * calls SwitchUI, which turns the keyword on or off with the texture and shows or hides the
 * strength and tiling rows. Strength and tiling edits write straight to the material and raise
 * OnUpdate. The enabled flag gates the file, clear and tiling controls, but not strength.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ShaderPropertyTexture : MonoBehaviour, IShaderProperty
{
	public System.Action OnUpdate;

	public Text keyText;
	public System.Collections.Generic.List<GameObject> sliderRoots;
	public System.Collections.Generic.List<GameObject> tilingRoots;
	public Slider strengthSilder;
	public InputField strengthInputField;
	public InputField tilingXInputField;
	public InputField tilingYInputField;
	public Text textureText;
	public Button textureBtn;
	public Button renewBtn;
	private Material material;
	private Texture orgTex;
	private int id = -1;
	private int range_id = -1;
	private string key;
	private string range_key;
	private string keyword;

	private bool enabledMat;

	public string GetKey() => key;

	/// <summary>
	/// Uses the same last-match lookup for both keys; an index stays -1 when its name is absent, as
	/// with an empty range_key.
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
		for (int i = 0; i < material.shader.GetPropertyCount(); i++)
		{
			if (material.shader.GetPropertyName(i) == range_key)
			{
				range_id = i;
			}
		}
	}

	public void Setup(Material _material)
	{
		material = _material;
	}

	public void SetKeyword(string _key, string _range_key, string _keyword, bool _enabledMat)
	{
		enabledMat = _enabledMat;

		key = _key;
		range_key = _range_key;
		keyword = _keyword;

		GetProperID();

		UpdateUI();
		AddListener();
	}

	private void UpdateUI()
	{
		keyText.text = key;
		// An existing texture is remembered in orgTex before SwitchUI syncs the rows.
		if (material.GetTexture(key) != null)
		{
			orgTex = material.GetTexture(key);
			textureText.text = System.Guid.NewGuid().ToString();
		}

		SwitchUI();
	}

	private void AddListener()
	{
		textureBtn.interactable = enabledMat;
		textureBtn.onClick.AddListener(delegate ()
		{
			// Opens an image file dialog and reads only the first returned path. LoadImage
			// replaces the 2x2 placeholder with the decoded size, and a failed decode leaves the
			// material untouched.
			new FileBrowser(Garmetor.Data.SettingData.EXTENSION_IMAGE, true, "", "").OpenFilePanel
			(async (string[] _paths) =>
			{
				byte[] image = await FileTools.ReadFile(_paths[0]);

				Texture2D texture = new Texture2D(2, 2);
				if (texture.LoadImage(image))
				{
					material.SetTexture(key, texture);
					textureText.text = System.IO.Path.GetFileName(_paths[0]);
					SwitchUI();
					OnUpdate?.Invoke();
				}
			},
			(string errorMsg) =>
			{
				Debug.Log("errorMsg");
			},
			() =>
			{
				Debug.Log("cancel");
			});
		});

		renewBtn.interactable = enabledMat;
		// Clearing the slot makes SwitchUI disable the keyword and hide the tiling rows.
		renewBtn.onClick.AddListener(() =>
		{
			textureText.text = "";
			material.SetTexture(key, null);
			SwitchUI();
			OnUpdate?.Invoke();
		});

		strengthInputField.onEndEdit.AddListener((string _value) =>
		{
			// Follows the slider editor's rules: unchanged text is ignored, and bad text or an
			// out-of-range value for a Range property restores the stored value.
			float value = material.GetFloat(range_key);
			if (strengthInputField.text == value.ToString())
			{
				return;
			}

			if (float.TryParse(_value, out value))
			{
				if (material.shader.GetPropertyType(range_id) == ShaderPropertyType.Range)
				{
					if (value >= material.shader.GetPropertyRangeLimits(range_id).x && value <= material.shader.GetPropertyRangeLimits(range_id).y)
					{
						material.SetFloat(range_key, value);
						strengthSilder.value = value;

						OnUpdate?.Invoke();
					}
					else
					{
						strengthInputField.text = material.GetFloat(range_key).ToString();
						return;
					}
				}
				else
				{
					material.SetFloat(range_key, value);
					// This fires the slider listener, which returns at once because the material
					// already holds the value.
					strengthSilder.value = value;

					OnUpdate?.Invoke();
				}


			}
			else
			{
				strengthInputField.text = material.GetFloat(range_key).ToString();
				return;
			}
		});
		strengthSilder.onValueChanged.AddListener((float _value) =>
		{
			float value = material.GetFloat(range_key);
			if (strengthSilder.value == value)
			{
				return;
			}

			material.SetFloat(range_key, _value);
			strengthInputField.text = _value.ToString();

			OnUpdate?.Invoke();
		});

		tilingXInputField.interactable = enabledMat;
		tilingXInputField.onEndEdit.AddListener((string _value) =>
		{
			// Only the X scale changes; Y is read back from the material so it is kept.
			float value = material.GetTextureScale(key).x;
			if (tilingXInputField.text == value.ToString())
			{
				return;
			}

			if (float.TryParse(_value, out value))
			{
				material.SetTextureScale(key, new Vector2(value, material.GetTextureScale(key).y));

				OnUpdate?.Invoke();
			}
			else
			{
				tilingXInputField.text = material.GetTextureScale(key).x.ToString();
				return;
			}
		});

		tilingYInputField.interactable = enabledMat;
		tilingYInputField.onEndEdit.AddListener((string _value) =>
		{
			float value = material.GetTextureScale(key).y;
			if (tilingYInputField.text == value.ToString())
			{
				return;
			}

			if (float.TryParse(_value, out value))
			{
				material.SetTextureScale(key, new Vector2(material.GetTextureScale(key).x, value));

				OnUpdate?.Invoke();
			}
			else
			{
				tilingYInputField.text = material.GetTextureScale(key).y.ToString();
				return;
			}
		});
	}

	private void SwitchUI()
	{
		// With a texture, strength rows show unless the key is _MetallicGlossMap or range_key is
		// empty; without one, they show only for _MetallicGlossMap with a range_key. Tiling rows
		// follow whether a texture exists.
		if (material.GetTexture(key) != null)
		{
			if (!string.IsNullOrEmpty(keyword))
			{
				material.EnableKeyword(keyword);
			}
			if (key == "_MetallicGlossMap" || string.IsNullOrEmpty(range_key))
			{
				foreach (GameObject item in sliderRoots)
				{
					item.SetActive(false);
				}
			}
			else
			{
				foreach (GameObject item in sliderRoots)
				{
					item.SetActive(true);
				}
			}

			foreach (GameObject item in tilingRoots)
			{
				item.SetActive(true);
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(keyword))
			{
				material.DisableKeyword(keyword);
			}
			if (key != "_MetallicGlossMap" || string.IsNullOrEmpty(range_key))
			{
				foreach (GameObject item in sliderRoots)
				{
					item.SetActive(false);
				}
			}
			else
			{
				foreach (GameObject item in sliderRoots)
				{
					item.SetActive(true);
				}
			}

			foreach (GameObject item in tilingRoots)
			{
				item.SetActive(false);
			}
		}
		// Controls are refreshed from the material after the rows change; tiling text is only
		// refreshed while a texture exists.
		if (!string.IsNullOrEmpty(range_key))
		{
			strengthSilder.value = material.GetFloat(range_key);
			strengthInputField.text = material.GetFloat(range_key).ToString();
		}

		if (material.GetTexture(key) != null)
		{
			tilingXInputField.text = material.GetTextureScale(key).x.ToString();
			tilingYInputField.text = material.GetTextureScale(key).y.ToString();
		}
	}

	public void Dispose()
	{
		Destroy(gameObject);
	}
}
