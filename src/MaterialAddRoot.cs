/*
 * Shows a small option menu for adding an item to a template or to the open project. SetUp wires
 * each button to raise its event and close the menu. Open shows the menu, and Update closes it on
 * a left click outside both this rect and blockZone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class MaterialAddRoot : MonoBehaviour
{
	//添加到模板事件
	public Action OnAddToTemplate;
	//添加到项目事件
	public Action OnAddToProject;
	//空白区域
	public RectTransform blockZone;
	//选项部分
	public GameObject optionDetail;
	//添加到模板按钮
	public Button addToTemplateBtn;
	//添加到项目按钮
	public Button addToProjectBtn;

	//初始化
	public void SetUp()
	{
		//添加事件
		AddListener();
	}

	//添加事件
	private void AddListener()
	{
		//添加到模板按钮事件
		addToTemplateBtn.onClick.AddListener(() =>
		{
			OnAddToTemplate?.Invoke();
			optionDetail.SetActive(false);
		});
		//添加到项目按钮事件
		addToProjectBtn.onClick.AddListener(() =>
		{
			OnAddToProject?.Invoke();
			optionDetail.SetActive(false);
		});
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(blockZone, Input.mousePosition))
		{
			optionDetail.SetActive(false);
		}
	}


	//打开
	public void Open()
	{
		//打开附加菜单
		optionDetail.SetActive(true);
		// The project option is enabled only while a current project is loaded.
		addToProjectBtn.interactable = Engine.EngineStatus.currentProjectData != null;
	}
}
