/*
 * Offers one fixed panel-size category that asks the popup to add its option when clicked,
 * disabling its button once chosen or if already applied.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class PanelSizeOptionItem : MonoBehaviour
{
	public PanelSizeSettingPopup popup;
	/// <summary>
	/// 畫面尺寸分類
	/// </summary>
	public ProjectData.Orientation.Type option;
	/// <summary>
	/// 套用按鈕
	/// </summary>
	public Button button;
	/// <summary>
	/// 比例標題
	/// </summary>
	public string keyword;

	void Start()
	{
		button.onClick.AddListener(() =>
		{
			button.interactable = false;
			popup.AddPanelSizeOption(option);
		});
		button.interactable = !popup.IsApply(option, "");
	}
}
