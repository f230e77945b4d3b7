/*
 * Shows one saved custom panel size in the size popup, with its title, an orientation icon, and
 * delete and apply buttons that report back through OnDelete and OnSelete.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class PanelSizeCustomItem : MonoBehaviour
{
	public PanelSizeSettingPopup popup;
	public System.Action<string> OnDelete;
	public System.Action<int, int> OnSelete;
	public Sprite portraitSprite;
	public Sprite landscapeSprite;
	public Image orientationIcon;
	private int width;
	private int height;
	public Text ratioText;
	public Button deleteBtn;
	public Button applyBtn;

	public void Setup(PanelSizeSettingPopup _popup, string uid, int _width, int _height, string title)
	{
		popup = _popup;
		width = _width;
		height = _height;
		// Only a width strictly greater than the height counts as landscape, so a square size gets
		// the portrait icon.
		orientationIcon.sprite = width > height ? landscapeSprite : portraitSprite;

		ratioText.text = title;

		// OnDelete and OnSelete are invoked without null checks, so both must be assigned before
		// either button is clicked.
		deleteBtn.onClick.AddListener(() =>
		{
			OnDelete.Invoke(uid);
			popup.SaveUsetData();
			Destroy(gameObject);
		});
		applyBtn.onClick.AddListener(() =>
		{
			applyBtn.interactable = false;
			OnSelete.Invoke(width, height);
		});
		// The apply button starts disabled when the popup reports this custom title as already
		// applied.
		applyBtn.interactable = !popup.IsApply(ProjectData.Orientation.Type.Custom, title);
	}
}
