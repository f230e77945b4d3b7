/*
 * Edits a material's name through a text field, which stays read-only unless SetKeyword is given
 * true; a finished edit renames the material and raises OnUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShaderPropertyName : MonoBehaviour, IShaderProperty
{
	public System.Action OnUpdate;

	private Material material;
	public InputField nameInputField;

	private bool enabledMat;

	/// <summary>
	/// The key is fixed here, while the other property editors return the shader property they
	/// edit.
	/// </summary>
	public string GetKey() => "name";

	public void Setup(Material _material)
	{
		material = _material;
	}

	public void SetKeyword(bool _enabledMat)
	{
		enabledMat = _enabledMat;
		UpdateUI();
		AddListener();
	}

	private void UpdateUI()
	{
		nameInputField.text = material.name;
		nameInputField.interactable = enabledMat;
	}

	private void AddListener()
	{
		nameInputField.onEndEdit.AddListener((string _value) =>
		{
			material.name = nameInputField.text;
			OnUpdate?.Invoke();
		});
	}

	public void Dispose()
	{
		Destroy(gameObject);
	}
}
