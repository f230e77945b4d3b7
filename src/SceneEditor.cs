/*
 * Drives the scene settings panel, which shows and changes the current scene's type (ar, vr,
 * ar_slam, hand or mix), its tracking target or skybox resource, and its ground-shadow flag. Setup
 * must be called first. It stores the inspector window, and every change goes through that
 * window's editMediator. It then subscribes UpdateUIFromValue to EngineStatus.OnSceneTypeChange,
 * fills the controls, and wires their listeners in AssingAction. The listeners write new values
 * straight into EngineStatus.currentSceneData and currentProjectData, call SwitchSceneType, and
 * then set which panel rows are visible. Targets and skyboxes are chosen through a SelectPopup,
 * whose callback receives null when the user picks nothing.
 */
using System.Collections.Generic;
using System;
using Garmetor.Data;
using Engine;
using I2.Loc;
using UniRx.Triggers;
using UniRx;
using UnityEngine.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

public class SceneEditor : CanFoldEditor
{
	public InspectorWindow inspectorWindow;
	public GameObject target;

	/// <summary>
	/// Index order is 0 ar, 1 vr, 2 ar_slam, 3 hand, 4 mix, and UpdateUIFromValue and every restore
	/// switch in the listeners use this same mapping.
	/// </summary>
	public Dropdown projtypeDropdown;
	//资源
	public GameObject sceneResObj;
	//天空盒
	public GameObject skyboxTypeObj;
	public GameObject skyboxResObj;
	/// <summary>
	/// Value 0 means a skybox taken from a resource and 1 means the camera, which is stored as the
	/// literal id "camera" in scene_skybox_res_id.
	/// </summary>
	public Dropdown skyboxTypeDropdown;
	//切换
	public Button sceneResBtn;
	/// <summary>
	/// Holds the button that swaps the target or skybox; it is shown for ar and vr scenes and
	/// hidden for the other types.
	/// </summary>
	public GameObject sceneBtnRoot;
	public Toggle shadowToggle;
	public GameObject shadowRoot;
	public Text sceneResText;
	public Text resName;
	public RawImage rawImage;
	/// <summary>
	/// Icons by index: 0 target, 1 spherical image, 2 youtube video, 3 any other skybox resource;
	/// the list needs at least four entries.
	/// </summary>
	public List<Texture> textures;

	public void Setup(InspectorWindow _inspectorWindow)
	{
		this.inspectorWindow = _inspectorWindow;
		// Keeps the panel in step when the scene type changes elsewhere; OnDestroy removes this
		// handler.
		EngineStatus.OnSceneTypeChange += UpdateUIFromValue;
		UpdateUIFromValue();
		// Listeners are added after the first fill, so setting dropdown values above runs no
		// switching logic. Later fills from OnSceneTypeChange do fire the listeners, which return
		// early when the dropdown already matches the stored type.
		AssingAction();
	}
	
	private void UpdateUIFromValue()
	{
		// The type can be changed by hand only in mix projects.
		projtypeDropdown.interactable = EngineStatus.currentProjectData.proj_type == "mix";
		// Types not listed here leave the dropdowns and panels as they were, and only the shadow
		// toggle is updated.
		switch (EngineStatus.currentSceneData.info.type)
		{
			case "ar":
				projtypeDropdown.value = 0;
				// Reads target_ids[0], so an ar scene needs at least one target id that
				// DataStorage can resolve.
				var target = DataStorage.Instance.TargetData.GetDataById(EngineStatus.currentSceneData.target_ids[0]) as TargetData;
				rawImage.texture = textures[0];
				resName.text = target.target_name.UnicodeToString();
				sceneResText.text = LocalizationManager.GetTranslation("EditPage/Resources/Target");
				sceneBtnRoot.SetActive(true);
				shadowRoot.SetActive(true);
				sceneResObj.SetActive(true);
				skyboxTypeObj.SetActive(false);
				skyboxResObj.SetActive(true);
				break;
			case "vr":
				projtypeDropdown.value = 1;
				// A camera skybox has no resource, so the icon and name are left untouched and the
				// resource row is hidden below.
				if (EngineStatus.currentSceneData.environment.scene_skybox_res_id == "camera")
				{
					skyboxTypeDropdown.value = 1;
				}
				else
				{
					skyboxTypeDropdown.value = 0;
					var skyboxRes = DataStorage.Instance.UserResourceData.GetDataById(EngineStatus.currentSceneData.environment.scene_skybox_res_id) as ResourceData;
					// Icon choice: spherical images get textures[1], youtube sub-types get
					// textures[2], and every other resource gets textures[3].
					if (skyboxRes.main_type == "spherical_image")
					{
						rawImage.texture = textures[1];
					}
					else if (skyboxRes.sub_type == "youtube")
					{
						rawImage.texture = textures[2];
					}
					else
					{
						rawImage.texture = textures[3];
					}
					resName.text = skyboxRes.res_name.UnicodeToString();
				}
				sceneResText.text = LocalizationManager.GetTranslation("EditPage/Resources/Skybox");
				sceneBtnRoot.SetActive(true);
				shadowRoot.SetActive(false);
				sceneResObj.SetActive(false);
				skyboxTypeObj.SetActive(true);
				skyboxResObj.SetActive(EngineStatus.currentSceneData.environment.scene_skybox_res_id != "camera");
				break;
			case "ar_slam":
				projtypeDropdown.value = 2;
				sceneBtnRoot.SetActive(false);
				shadowRoot.SetActive(true);
				sceneResObj.SetActive(true);
				skyboxTypeObj.SetActive(false);
				skyboxResObj.SetActive(true);
				break;
			case "hand":
				projtypeDropdown.value = 3;
				sceneBtnRoot.SetActive(false);
				shadowRoot.SetActive(true);
				sceneResObj.SetActive(true);
				skyboxTypeObj.SetActive(false);
				skyboxResObj.SetActive(true);
				break;
		}
		// Once AssingAction has run, this fires the shadow listener only when the value differs
		// from the toggle's current state.
		shadowToggle.isOn = EngineStatus.currentSceneData.environment.ground_shadow;
	}
    
	/// <summary>
	/// Each call adds another full set of handlers, so this must run only once per editor.
	/// </summary>
	private void AssingAction()
	{
		// 替换场景资源事件
		sceneResBtn.onClick.AddListener(SwitchSceneRes);
		//开启阴影事件
		shadowToggle.onValueChanged.AddListener(async (isOn) => {
			EngineStatus.currentSceneData.environment.ground_shadow = isOn;
			await this.inspectorWindow.editMediator.SwitchSceneType();
		});
		// Most cases return early when the scene already has the chosen type. Otherwise they clear
		// or replace target and skybox data, call SwitchSceneType, and show the panels for the new
		// type.
		projtypeDropdown.onValueChanged.AddListener(async (value) =>
		{
			switch (value)
			{
				case 0:
					if (EngineStatus.currentSceneData.info.type == "ar")
						return;
					// 先检查新增目标后是否不小于0
					if (EngineStatus.currentProjectData.target_ids.Count > User.Instance.GetMaxTargetsUsage() - 1)
					{
						// With a limit of 5 from GetMaxTargetsUsage, a project with 4 target ids
						// may add one more because 4 > 4 is false; a project with 5 is refused. On
						// refusal, the dropdown is set back to the index of the unchanged scene
						// type.
						PopupView.ShowSimpleAlarmPopup("Msg/OverMaxTargetScene");
						switch (EngineStatus.currentSceneData.info.type)
						{
							case "ar":
								projtypeDropdown.value = 0;
								break;
							case "vr":
								projtypeDropdown.value = 1;
								break;
							case "ar_slam":
								projtypeDropdown.value = 2;
								break;
							case "hand":
								projtypeDropdown.value = 3;
								break;
							case "mix":
								projtypeDropdown.value = 4;
								break;
						}
						return;
					}
					// The target is picked asynchronously, so the switch finishes inside the
					// callback while the break below runs straight away.
					SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer,
						true) as SelectPopup;
					var selectTypes = new List<string>(){MainType.target.ToString()};
					selectPopup.SetUp(selectTypes, null, new List<GameObject>(),
						async (unitData) =>
						{
							// A cancelled pick restores the dropdown to the current type. For ar,
							// vr, ar_slam and hand, that re-entry returns early because the type
							// matches.
							if (unitData == null)
							{
								switch (EngineStatus.currentSceneData.info.type)
								{
									case "ar":
										projtypeDropdown.value = 0;
										break;
									case "vr":
										projtypeDropdown.value = 1;
										break;
									case "ar_slam":
										projtypeDropdown.value = 2;
										break;
									case "hand":
										projtypeDropdown.value = 3;
										break;
									case "mix":
										projtypeDropdown.value = 4;
										break;
								}
								return;
							}
							Loading.Instance.ShowSimple();
							var targetid = (unitData as TargetData).target_id;
							// A scene without targets gains one; otherwise its first target is
							// swapped. Either way the project's target list stays in step with the
							// scene's.
							if (EngineStatus.currentSceneData.target_ids.Count == 0)
							{
								EngineStatus.currentProjectData.target_ids.Add(targetid);
								EngineStatus.currentSceneData.target_ids.Add(targetid);
							}
							else
							{
								EngineStatus.currentProjectData.target_ids
									.Remove(EngineStatus.currentSceneData.target_ids[0]);
								EngineStatus.currentProjectData.target_ids.Add(targetid);
								EngineStatus.currentSceneData.target_ids[0] = targetid;
							}
							// An ar scene keeps no skybox resource.
							EngineStatus.currentSceneData.environment.scene_skybox_res_id = "";
							EngineStatus.currentSceneData.info.type = "ar";
							await this.inspectorWindow.editMediator.SwitchSceneType();
							rawImage.texture = textures[0];
							resName.text = ((unitData as TargetData).target_name).UnicodeToString();
							sceneBtnRoot.SetActive(true);
							shadowRoot.SetActive(true);
							sceneResObj.SetActive(true);
							skyboxTypeObj.SetActive(false);
							skyboxResObj.SetActive(true);
							Loading.Instance.Remove();
						},
						(obj) =>
						{
							
						});
					break;
				case 1:
					if (EngineStatus.currentSceneData.info.type == "vr")
						return;
					// When leaving a scene that has a target object, the scene's targets are
					// marked unused and dropped from the project, and the target object is
					// destroyed.
					if (EngineObject.targetObj != null)
					{
						foreach (var target in EngineStatus.currentSceneData.target_ids)
						{
							var tdata = DataStorage.Instance.TargetData.GetDataById(target) as TargetData;
							tdata.isUse = false;
							EngineStatus.currentProjectData.target_ids.Remove(target);
						}
						EngineStatus.currentSceneData.target_ids = new List<string>();
						// The sprite built in SwitchSceneRes is a separate runtime asset, so it is
						// destroyed explicitly alongside the GameObject.
						Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
						Destroy(EngineObject.targetObj);
						// Lets listeners on target data refresh after the isUse flags change.
						DataStorage.Instance.TargetData.OnUpdate.Invoke();
					}
					// The skybox type dropdown decides the vr source: 1 switches to the camera
					// skybox at once, while 0 needs a spherical image or video to be picked first.
					if (skyboxTypeDropdown.value == 1)
					{
						EngineStatus.currentSceneData.info.type = "vr";
						EngineStatus.currentSceneData.environment.scene_skybox_res_id = "camera";
						await this.inspectorWindow.editMediator.SwitchSceneType();
						sceneBtnRoot.SetActive(true);
						shadowRoot.SetActive(false);
						sceneResObj.SetActive(false);
						skyboxTypeObj.SetActive(true);
						skyboxResObj.SetActive(EngineStatus.currentSceneData.environment.scene_skybox_res_id != "camera");
					}
					else {
						SelectPopup selectPopup1 = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
						var selectTypes1 = new List<string>(){MainType.spherical_image.ToString(), MainType.spherical_video.ToString()};
						selectPopup1.SetUp(selectTypes1,null,new List<GameObject>(),
							async (unitData) =>
							{
								if (unitData == null)
								{
									switch (EngineStatus.currentSceneData.info.type)
									{
										case "ar":
											projtypeDropdown.value = 0;
											break;
										case "vr":
											projtypeDropdown.value = 1;
											break;
										case "ar_slam":
											projtypeDropdown.value = 2;
											break;
										case "hand":
											projtypeDropdown.value = 3;
											break;
										case "mix":
											projtypeDropdown.value = 4;
											break;
									}
									return;
								}
								Loading.Instance.ShowSimple();
								var resourceData = unitData as ResourceData;
								// The type and skybox id are both written before the rebuild, so
								// SwitchSceneType sees a complete vr setup.
								EngineStatus.currentSceneData.info.type = "vr";
								EngineStatus.currentSceneData.environment.scene_skybox_res_id = resourceData.res_id;
								await this.inspectorWindow.editMediator.SwitchSceneType();
								sceneBtnRoot.SetActive(true);
								shadowRoot.SetActive(false);
								sceneResObj.SetActive(false);
								skyboxTypeObj.SetActive(true);
								skyboxResObj.SetActive(true);
								if (resourceData.main_type == "spherical_image")
								{
									rawImage.texture = textures[1];
								}
								else if (resourceData.sub_type == "youtube")
								{
									rawImage.texture = textures[2];
								}
								else
								{
									rawImage.texture = textures[3];
								}
								resName.text = ((unitData as ResourceData).res_name).UnicodeToString();
								Loading.Instance.Remove();
							},
							(obj) =>
							{
							
							});
					}
					break;
				case 2:
					if(EngineStatus.currentSceneData.info.type == "ar_slam") return;
					// The loading overlay covers the cleanup and the rebuild, and it is removed
					// once the panels are set.
					Loading.Instance.ShowSimple();
					if (EngineObject.targetObj != null)
					{
						foreach (var target in EngineStatus.currentSceneData.target_ids)
						{
							var tdata = DataStorage.Instance.TargetData.GetDataById(target) as TargetData;
							tdata.isUse = false;
							EngineStatus.currentProjectData.target_ids.Remove(target);
						}
						EngineStatus.currentSceneData.target_ids = new List<string>();
						Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
						Destroy(EngineObject.targetObj);
						DataStorage.Instance.TargetData.OnUpdate.Invoke();
					}
					EngineStatus.currentSceneData.info.type = "ar_slam";
					EngineStatus.currentSceneData.environment.scene_skybox_res_id = "";
					await this.inspectorWindow.editMediator.SwitchSceneType();
					sceneBtnRoot.SetActive(false);
					shadowRoot.SetActive(true);
					sceneResObj.SetActive(true);
					skyboxTypeObj.SetActive(false);
					skyboxResObj.SetActive(true);
					Loading.Instance.Remove();
					break;
				case 3:
					if(EngineStatus.currentSceneData.info.type == "hand") return;
					Loading.Instance.ShowSimple();
					if (EngineObject.targetObj != null)
					{
						foreach (var target in EngineStatus.currentSceneData.target_ids)
						{
							EngineStatus.currentProjectData.target_ids.Remove(target);
						}
						EngineStatus.currentSceneData.target_ids = new List<string>();
						Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
						Destroy(EngineObject.targetObj);
					}
					EngineStatus.currentSceneData.info.type = "hand";
					EngineStatus.currentSceneData.environment.scene_skybox_res_id = "";
					await this.inspectorWindow.editMediator.SwitchSceneType();
					sceneBtnRoot.SetActive(false);
					shadowRoot.SetActive(true);
					sceneResObj.SetActive(true);
					skyboxTypeObj.SetActive(false);
					skyboxResObj.SetActive(true);
					Loading.Instance.Remove();
					break;
				// Case 4 has no same-type check, so choosing mix again repeats the cleanup and the
				// SwitchSceneType call.
				case 4:
					Loading.Instance.ShowSimple();
					if (EngineObject.targetObj != null)
					{
						foreach (var target in EngineStatus.currentSceneData.target_ids)
						{
							EngineStatus.currentProjectData.target_ids.Remove(target);
						}
						EngineStatus.currentSceneData.target_ids = new List<string>();
						Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
						Destroy(EngineObject.targetObj);
					}
					EngineStatus.currentSceneData.info.type = "mix";
					EngineStatus.currentSceneData.environment.scene_skybox_res_id = "";
					await this.inspectorWindow.editMediator.SwitchSceneType();
					sceneBtnRoot.SetActive(false);
					shadowRoot.SetActive(true);
					sceneResObj.SetActive(true);
					skyboxTypeObj.SetActive(false);
					skyboxResObj.SetActive(true);
					Loading.Instance.Remove();
					break;
			}
		});
		// Acts only while the dropdown and the stored skybox disagree. (value == 1) equals (id ==
		// "camera") exactly when nothing would change; for example, value 1 with id "camera"
		// returns at once.
		skyboxTypeDropdown.onValueChanged.AddListener(async (value) =>
		{
			// 0 资产 1 相机
			if ((value == 1) == (EngineStatus.currentSceneData.environment.scene_skybox_res_id == "camera"))
				return;
			if (value == 0)
			{
				SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
				var selectTypes = new List<string>(){MainType.spherical_image.ToString(), MainType.spherical_video.ToString()};
				selectPopup.SetUp(selectTypes,null,new List<GameObject>(),
					async (unitData) =>
					{
						// On cancel, the dropdown goes back to 1 only if the camera skybox is
						// still stored, and that change then stops at the early-return check.
						if (unitData == null)
						{
							if (EngineStatus.currentSceneData.environment.scene_skybox_res_id == "camera")
							{
								skyboxTypeDropdown.value = 1;
							}
							return;
						}
						// The new skybox is applied first and the scene is rebuilt afterwards,
						// with both calls awaited in that order.
						await this.inspectorWindow.editMediator.UpdateSkybox(unitData as ResourceData);
                        
						await this.inspectorWindow.editMediator.SwitchSceneType();
					},
					(obj) =>
					{
						
					});
			}
			else if (value == 1)
			{
				await this.inspectorWindow.editMediator.UpdateSkyboxCam();
                        
				await this.inspectorWindow.editMediator.SwitchSceneType();
			}
		});
	}

	/// <summary>
	/// Handles the swap button. ar scenes pick a new target and rebuild the target sprite, vr
	/// scenes pick a new spherical image or video, and other types do nothing.
	/// </summary>
	private void SwitchSceneRes()
	{
		if (EngineStatus.currentSceneData.info.type == "ar")
		{
			SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
			var selectTypes = new List<string>(){MainType.target.ToString()};
			selectPopup.SetUp(selectTypes, null, new List<GameObject>(),
				async (unitData) =>
				{
					if (unitData == null)
						return;
                    
					// 更新targetData
					var targetData = unitData as TargetData;
					// The mediator records the new target id before its image is fetched.
					inspectorWindow.editMediator.UpdateTagetData(targetData.target_id);

					// 切换目标底板图
					var savePath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(targetData.image_url);
					await Downloader.Instance.DownloadFileAsync(targetData.image_url, savePath, false);
					byte[] v = await FileTools.ReadFile(savePath);
					resName.text = targetData.target_name.UnicodeToString();

					// LoadImage replaces the 2x2 size with the decoded image's size. When it
					// returns false, the existing target object is kept.
					Texture2D texture2D = new Texture2D(2, 2);
					if (texture2D.LoadImage(v))
					{
						if (EngineObject.targetObj != null)
						{
							Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
							Destroy(EngineObject.targetObj);
						}
						var obj = new GameObject("Target");
						SpriteRenderer spriteRenderer = obj.AddComponent<SpriteRenderer>();
						// The new object is a child of EngineMain. It is turned 90 degrees about X
						// so the sprite lies flat, and it sits 0.01 below the parent's origin.
						spriteRenderer.material = new Material(Shader.Find("Garmetor/EngineGizmo"));
						obj.transform.SetParent(EngineMain.Instance.transform);
						obj.transform.localRotation = Quaternion.Euler(90,0,0);
						obj.transform.localPosition = new Vector3(0,-0.01f,0);
						EngineObject.targetObj = obj;
						// The rect covers the whole texture, and the 0.5, 0.5 pivot centres the
						// sprite on the object.
						Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
						spriteRenderer.sprite = sprite;
					}
				},
				(obj) =>
				{
					
				});
		}
		else if (EngineStatus.currentSceneData.info.type == "vr")
		{
			SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
			var selectTypes = new List<string>(){MainType.spherical_image.ToString(), MainType.spherical_video.ToString()};
			selectPopup.SetUp(selectTypes,null,new List<GameObject>(),async (unitData) =>
				{
					if (unitData == null)
						return;
					await this.inspectorWindow.editMediator.UpdateSkybox(unitData as ResourceData);
                    
					await this.inspectorWindow.editMediator.SwitchSceneType();
				},
				(obj) =>
				{
					
				});
		}
	}

	/// <summary>
	/// Unsubscribes from the static event so it no longer calls into this destroyed editor.
	/// </summary>
	private void OnDestroy()
	{
		base.OnDestroy();
		EngineStatus.OnSceneTypeChange -= UpdateUIFromValue;
	}
}
