/*
 * Edits one color property of a material. The button shows the current color and toggles the
 * picker panel, while the picker or the hex field writes the color back to the material and raises
 * OnUpdate. Setup must supply the material before SetKeyword, which fills the UI first and only
 * then attaches listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShaderPropertyColor : MonoBehaviour, IShaderProperty
{
	public System.Action OnUpdate;

	public Text keyText;
	public Button pickColorButton;
	public GameObject pickColorPanel;
	public GrepImageColor pickColor;

	public InputFieldPlus pickColorInputField;

	private Material material;
	private string key;

	public string GetKey() => key;

	public void Setup(Material _material)
	{
		material = _material;
	}

	public void SetKeyword(string _key)
	{
		key = _key;

		UpdateUI();
		AddListener();
	}

	private void UpdateUI()
	{
		keyText.text = key;
		pickColor.objectTriggerType = GrepImageColor.TriggerType.Type3D;
		pickColorButton.targetGraphic.color = material.GetColor(key);
		pickColor.Setup(Camera.main, gameObject);
		pickColor.allowClickOutside = false;
		pickColor.SetColor(pickColorButton.targetGraphic.color);
		pickColorButton.targetGraphic.color = pickColorButton.targetGraphic.color;
		pickColorInputField.text = ColorUtility.ToHtmlStringRGBA(pickColorButton.targetGraphic.color);
	}

	private void AddListener()
	{
		// A picked color keeps the material, the button tint and the hex field in step; the field
		// gets RGBA hex without '#', so opaque red shows as FF0000FF.
		pickColor.onGrepColorHandler += (Color color) =>
		{
			material.SetColor(key, color);
			pickColorButton.targetGraphic.color = color;
			pickColorInputField.text = ColorUtility.ToHtmlStringRGBA(color);
			OnUpdate?.Invoke();
		};

		// The field holds hex without '#', which is added before parsing, so 'FF0000' is read as
		// opaque red.
		pickColorInputField.onEndEdit.AddListener((string colorCode) =>
		{
			Color color = Color.white;
			if (!ColorUtility.TryParseHtmlString("#" + colorCode, out color))
			{
				material.SetColor(key, color);
				pickColorInputField.text = ColorUtility.ToHtmlStringRGBA(color);
			}
			pickColorButton.targetGraphic.color = color;
			material.SetColor(key, color);
			OnUpdate?.Invoke();
		});

		pickColorButton.onClick.AddListener(() =>
		{
			// The same button both opens and closes the picker panel.
			pickColorPanel.SetActive(!pickColorPanel.activeSelf);
		});
	}

	public void Dispose()
	{
		Destroy(gameObject);
	}
}
