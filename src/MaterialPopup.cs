/*
 * Drives a Unity popup that lists materials and lets the user select, duplicate, delete, search
 * and folder-filter them, with a side panel for editing the selected one. Setup waits for a
 * session check and for MaterialManager to restore its materials. It then builds one list of
 * DisplayData entries: model and scene materials when a project is open, online and user materials
 * otherwise. It also builds a separate list of setting items. Folder entry, search and the
 * per-item select callbacks only change each entry's isShow and isSelect flags, and
 * UpdateMaterialDisplay applies those flags to the scene objects and buttons. Modifier keys polled
 * every frame decide whether a click replaces, extends or range-extends the selection, and
 * MaterialManager's add and delete events keep the list in step with outside changes.
 */
using System.Collections.Generic;
using Engine;
using Garmetor;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

using System.Linq;

/// <summary>
/// Single popup instance: every list, handler and panel toggle below works on the shared
/// materialDisplayItems list and the isOpen flag of this object.
/// </summary>
public class MaterialPopup : BasicUI
{
    /// <summary>
    /// Set to this instance at the very start of Setup, so it is null until Setup has been called.
    /// </summary>
    public static MaterialPopup popup;

    public PathItemManager pathItemManager;
    /// <summary>
    /// Root folder node rebuilt by UpdateUI on every refresh; selection code compares currentParent
    /// against it by reference to decide whether to jump back to the root first.
    /// </summary>
    Garmetor.Data.SortData rootSortData;
    /// <summary>
    /// Folder whose materials are currently shown; its id drives the isShow filter in EnterFolder
    /// and SearchMaterial.
    /// </summary>
    Garmetor.Data.SortData currentParent;

    public MaterialModifyPanel materialModifyPanel;
    /// <summary>
    /// Its right offset is switched between -260 and 0 by OpenModifyPanel to make room for the edit
    /// panel.
    /// </summary>
    public RectTransform materialPackageRoot;
    public RectTransform materialModifyRoot;
    /// <summary>
    /// Each screen's minimum width is raised to 524 or lowered to 264 together with the panel
    /// toggle, so resizing cannot squeeze out the extra 260 units.
    /// </summary>
    public List<ShrinkableScreen> shrinkableScreens;
    public DraggableScreen draggableScreen;

    public InputFieldPlus searchInputField;
    public Button clearSearchBtn;

    public Button closeBtn;

    public Button materialBtn;
    public Transform editIcon;
    /// <summary>
    /// True while the modify panel is expanded. OpenModifyPanel flips it and applies size changes
    /// relative to the current size, so callers only call it when the state really has to change.
    /// </summary>
    public bool isOpen;

    /// <summary>
    /// Completes only after the login check has passed and the whole initialisation inside the
    /// callback has reached SetResult. Awaiting it therefore waits for RestoreMaterials and for
    /// every list to be built.
    /// </summary>
    public new async System.Threading.Tasks.Task Setup()
    {
        popup = this;

        // Bridges the Action-based CheckLogin callback into a task that Setup can await, because
        // the callback itself is an async lambda that nobody awaits.
        System.Threading.Tasks.TaskCompletionSource<bool> decodeing = new System.Threading.Tasks.TaskCompletionSource<bool>();
        CheckLogin(async () =>
        {
            // The GLF displayer is prepared with its RawImage and the loading textures before the
            // long restore, and it is deactivated again once all lists are built.
            simpleGlfDisplayer.Setup(simpleGlfDisplayer.gameObject.GetComponent<RawImage>(), loadings);

            // Must finish before the Generate calls, because they read
            // MaterialManager.Instance.materialCatches.
            await MaterialManager.Instance.RestoreMaterials();

            // Created empty here so selection and display code never meets a null list, even in a
            // mode where neither generator fills it.
            materialDisplayItems = new List<DisplayData>();

            draggableScreen.MinScreen();

            materialAddRoot.SetUp();
            materialModifyPanel.SetUp();

            // Builds the root folder and sets currentParent before any search or folder filtering
            // can run against it.
            UpdateUI();

            // Called once per Setup. Unity's AddListener does not deduplicate, so a second call
            // would make every button fire its handler twice.
            AddListener();
            // Only one of these two generators does work: the project one returns when no project
            // is open, and the setting one returns when one is.
            GenerateProjectMaterial();
            GenerateSettingMaterial();
            GenerateSettingItem();
            simpleGlfDisplayer.gameObject.SetActive(false);

            // Subscribed only after the initial list exists, since both handlers read or replace
            // materialDisplayItems.
            MaterialManager.Instance.OnAdd += AddMaterialData;
            MaterialManager.Instance.OnDelete += RemoveMaterialData;

            decodeing.SetResult(true);
        });
        await decodeing.Task;
    }

    /// <summary>
    /// Runs success immediately for the guest account, or after the server confirms the stored
    /// session. On rejection it asks the user to retry, which repeats the whole check, or to exit.
    /// It is async void, so callers cannot await it and only the callback signals completion.
    /// </summary>
    async void CheckLogin(System.Action success)
    {
        // Both conditions must hold for a server check; an ID of "guest" or a session of "ghost"
        // skips straight to success.
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            // Uses the session key of the first stored LoginData entry, so at least one login
            // record must exist for a non-guest user.
            var data = await APISender.Instance.IsSessionValid(User.Instance.ID, (DataStorage.Instance.LoginData.GetAllData()[0] as LoginData).session_key);
            // Expects the response to carry a boolean at data.result; only a true value counts as
            // a valid session.
            if ((bool)data["data"]["result"] == true)
            {
                success();
            }
            else
            {
                PopupView.ShowAlarmPopup("Msg/SessionFaild", "Generic/TitleWarning", () =>
                {
                    // Retry calls CheckLogin again with the same callback, so success still runs
                    // once the session becomes valid.
                    CheckLogin(success);
                }, "Generic/ButtonRetry", () =>
                {
                    // Exit switches to the login page and destroys this popup's parent object;
                    // success never runs on this path.
                    MainMono.Instance.ChangeToLoginPage();
                    Destroy(this.gameObject.transform.parent.gameObject);
                }, "Generic/ButtonExit");
            }
        }
        else
        {
            success();
        }
    }

    void AddListener()
    {
        closeBtn.onClick.AddListener(OnClose);


        materialBtn.onClick.AddListener(OpenModifyPanel);

        // The plain duplicate button only opens the add dialog. Its interactable state is tied to
        // having any selection by UpdateMaterialDisplay.
        duplicateBtn.onClick.AddListener(materialAddRoot.Open);

        // Copies every selected material into the user's setting collection. Each copy also gets a
        // setting item, and it gets a display item only when no project is open, because the
        // project view does not list user materials.
        duplicateUserBtn.onClick.AddListener(async () =>
        {
            Loading.Instance.ShowSimple();

            // New entries are gathered here and appended after the loop, because adding to
            // materialDisplayItems while foreach walks it would throw an
            // InvalidOperationException.
            List<DisplayData> displayDatas = new List<DisplayData>();
            foreach (var item in materialDisplayItems)
            {
                if (item.isSelect)
                {
                    // Writes the live material state of the on-screen item back into its data
                    // before copying, so unsaved edits are carried into the copy.
                    await MaterialSerializer.UpdateMaterialData(item.materialItem.mat, item.materialCatch.materialData, false);
                    var catched = await MaterialManager.Instance.AddSettingMaterialData(item.materialCatch.materialData);

                    // The copy joins the visible list only in setting mode; the setting item below
                    // is created in both modes.
                    if (EngineStatus.currentProjectData == null)
                    {
                        var material = Instantiate(sample, materialRoot);
                        material.Editable(true);
                        material.Setup(catched.materialData);
                        material.gameObject.SetActive(true);

                        displayDatas.Add(new DisplayData
                        {
                            materialCatch = catched,
                            materialItem = material,
                            isShow = true,
                        });

                        // These handlers read the Shift keys directly instead of
                        // mutiSelect/rangeSelect. With Shift held, a click only adds the target to
                        // the selection. Without Shift, a click deselects every other selected
                        // item.
                        material.onSelect += (target) =>
                        {
                            if (isOpen == false)
                            {
                                OpenModifyPanel();
                            }

                            materialModifyPanel.ApplyMatData(target);

                            // Plain click: every other selected entry is visually deselected and
                            // unflagged, and only the clicked one stays flagged.
                            if (Input.GetKey(KeyCode.LeftShift) == false && Input.GetKey(KeyCode.RightShift) == false)
                            {
                                foreach (var item in materialDisplayItems)
                                {
                                    if (item.isSelect && item.materialItem != target)
                                    {
                                        item.materialItem.Deselect();
                                        item.isSelect = false;
                                    }
                                    else if (item.materialItem == target)
                                    {
                                        item.isSelect = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var item in materialDisplayItems)
                                {
                                    if (item.materialItem == target)
                                    {
                                        item.isSelect = true;
                                    }
                                }
                            }

                            UpdateMaterialDisplay();
                        };
                        // Clears the flag of the matching selected entry only; other selections
                        // stay as they are.
                        material.onDeselect += (target) =>
                        {
                            foreach (var item in materialDisplayItems)
                            {
                                if (item.isSelect && item.materialItem == target)
                                {
                                    item.isSelect = false;
                                }
                            }
                            UpdateMaterialDisplay();
                        };
                    }

                    // Setting items are rebuilt by GenerateSettingItem from materialCatches.
                    // Adding one here keeps the setting list current without a full rebuild.
                    var matSetting = Instantiate(materialSettingSample, settingRoot);
                    matSetting.gameObject.SetActive(true);
                    matSetting.SetUp(catched.materialData);
                    // Picking a setting item only records its data; nothing is applied until
                    // exportSettingBtn is pressed.
                    matSetting.onSelete += (data) =>
                    {
                        settingData = data;
                    };
                    materialSettingItems.Add(matSetting);
                }
            }
            // Done after the loop for the reason given where the list was created; display refresh
            // then shows the new items.
            materialDisplayItems.AddRange(displayDatas);

            UpdateMaterialDisplay();

            Loading.Instance.Remove();
        });

        // Copies every selected material into the current project and registers the copy's id in
        // the current scene. This path requires an open project and dereferences
        // currentProjectData without a check.
        duplicateProjectBtn.onClick.AddListener(async () =>
        {
            Loading.Instance.ShowSimple();

            List<DisplayData> displayDatas = new List<DisplayData>();
            foreach (var item in materialDisplayItems)
            {
                if (item.isSelect)
                {
                    // Flushes the item's live material state into its data first, as in the
                    // user-copy handler, so the copy matches what is on screen.
                    await MaterialSerializer.UpdateMaterialData(item.materialItem.mat, item.materialCatch.materialData, false);
                    // Unlike the user variant, this add is synchronous, so no await separates it
                    // from the scene registration below.
                    var catched = MaterialManager.Instance.AddProjectMaterialData(item.materialCatch.materialData);

                    var material = Instantiate(sample, materialRoot);
                    material.Editable(true);
                    material.Setup(catched.materialData);
                    material.gameObject.SetActive(true);

                    displayDatas.Add(new DisplayData
                    {
                        materialCatch = catched,
                        materialItem = material,
                        isShow = true,
                    });

                    // The current scene is located by reference in the project's scene list. It
                    // must be present, since an index of -1 would make the next indexer throw.
                    var index = EngineStatus.currentProjectData.scenes.FindIndex(e => e == EngineStatus.currentSceneData);
                    EngineStatus.currentProjectData.scenes[index].material_ids.Add(catched.materialData.id);

                    // Same Shift-based selection logic as the user-copy handler: Shift adds the
                    // target, and a plain click keeps only the target selected.
                    material.onSelect += (target) =>
                    {
                        if (isOpen == false)
                        {
                            OpenModifyPanel();
                        }

                        materialModifyPanel.ApplyMatData(target);

                        if (Input.GetKey(KeyCode.LeftShift) == false && Input.GetKey(KeyCode.RightShift) == false)
                        {
                            foreach (var item in materialDisplayItems)
                            {
                                if (item.isSelect && item.materialItem != target)
                                {
                                    item.materialItem.Deselect();
                                    item.isSelect = false;
                                }
                                else if (item.materialItem == target)
                                {
                                    item.isSelect = true;
                                }
                            }
                        }
                        else
                        {
                            foreach (var item in materialDisplayItems)
                            {
                                if (item.materialItem == target)
                                {
                                    item.isSelect = true;
                                }
                            }
                        }
                        UpdateMaterialDisplay();                   
                    };

                    material.onDeselect += (target) =>
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.isSelect && item.materialItem == target)
                            {
                                item.isSelect = false;
                            }
                        }
                        UpdateMaterialDisplay();
                    };
                }
            }
            // Appended after the loop so the enumeration above is never modified while running.
            materialDisplayItems.AddRange(displayDatas);

            UpdateMaterialDisplay();

            Loading.Instance.Remove();
        });

        // Deletes every selected material that is neither a model material nor an online one. Only
        // user- or project-owned copies are deleted; selected model and online entries are skipped
        // silently.
        delBtn.onClick.AddListener(() =>
        {
            List<DisplayData> removeData = new List<DisplayData>();
            List<string> catchIDs = new List<string>();
            foreach (var item in materialDisplayItems)
            {
                // Source check: Model and Online entries can still be selected but never deleted
                // here.
                if (item.isSelect && item.materialCatch.source != MaterialManager.MaterialSource.Model && item.materialCatch.source != MaterialManager.MaterialSource.Online)
                {
                    // Removes the stored material data, and its id is collected so the manager and
                    // the scene can forget it in one batch.
                    MaterialSerializer.DeleteMaterialData(item.materialCatch.materialData);
                    catchIDs.Add(item.materialCatch.materialData.id);

                    removeData.Add(item);
                    // If the edit panel is showing the deleted material (matched by reference to
                    // its data), it is cleared first so it does not keep editing a disposed item.
                    if (materialModifyPanel.materialItem != null && item.materialCatch.materialData == materialModifyPanel.materialItem.materialData)
                    {
                        materialModifyPanel.ApplyMatData(null);
                    }
                }
            }
            // The list is rebuilt with Except after the loop instead of removing entries inside
            // it; reference equality on DisplayData picks out exactly the collected entries.
            materialDisplayItems = materialDisplayItems.Except(removeData).ToList();

            // Items are disposed only after the list no longer holds them.
            foreach (var item in removeData)
            {
                item.materialItem.Dispose();
            }

            // With a project open, the ids are removed from the scene's material data and from the
            // scene's id list. Without one, they are removed from the user collection and the
            // setting items are rebuilt.
            if (EngineStatus.currentProjectData != null)
            {
                if (catchIDs.Count > 0)
                {
                    // Skipped for an empty batch, e.g. when every selected entry was a model
                    // material.
                    MaterialManager.Instance.DeleteSceneMaterialData(catchIDs);
                }


                var index = EngineStatus.currentProjectData.scenes.FindIndex(item => item == EngineStatus.currentSceneData);
                // Except also collapses duplicate ids left in material_ids, because it returns
                // distinct elements. For example, [a, b, b, c] minus [c] gives [a, b].
                EngineStatus.currentProjectData.scenes[index].material_ids = EngineStatus.currentProjectData.scenes[index].material_ids.Except(catchIDs).ToList();

                UpdateMaterialDisplay();
            }
            else
            {
                if (catchIDs.Count > 0)
                {
                    MaterialManager.Instance.DeleteUserMaterialData(catchIDs, false);

                    // Setting items are rebuilt from materialCatches so deleted user materials
                    // disappear from the export list too.
                    GenerateSettingItem();
                }
            }

            UpdateMaterialDisplay();
        });

        // Applies the setting chosen in the setting list to the material in the edit panel, then
        // switches the setting view toggle off.
        exportSettingBtn.onClick.AddListener(() =>
        {
            materialModifyPanel.UpdateMatSetting(settingData);
            materialModifyPanel.showSetting.isOn = false;
        });

        // Every keystroke re-filters the list by the current folder and by the name substring.
        searchInputField.onValueChanged.AddListener(SearchMaterial);
        // Empties the field; the filter resets through the field's own change handling.
        clearSearchBtn.onClick.AddListener(() =>
        {
            searchInputField.text = "";
        });
    }

    /// <summary>
    /// Same deletion as the delete button, but it picks entries by id instead of by selection.
    /// Model and online entries are still never deleted, even if their id is listed.
    /// </summary>
    public void RemoveMaterial(List<string> ids)
    {
        List<DisplayData> removeData = new List<DisplayData>();
        List<string> catchIDs = new List<string>();
        foreach (var item in materialDisplayItems)
        {
            // An entry qualifies when its id is in ids and its source is neither Model nor Online,
            // so foreign ids in the argument are ignored.
            if (ids.Contains(item.materialCatch.materialData.id) && item.materialCatch.source != MaterialManager.MaterialSource.Model && item.materialCatch.source != MaterialManager.MaterialSource.Online)
            {
                MaterialSerializer.DeleteMaterialData(item.materialCatch.materialData);
                catchIDs.Add(item.materialCatch.materialData.id);

                removeData.Add(item);
                if (materialModifyPanel.materialItem != null && item.materialCatch.materialData == materialModifyPanel.materialItem.materialData)
                {
                    materialModifyPanel.ApplyMatData(null);
                }
            }
        }
        // Rebuilt after the loop, as in the delete button, so the enumeration is never modified.
        materialDisplayItems = materialDisplayItems.Except(removeData).ToList();

        foreach (var item in removeData)
        {
            item.materialItem.Dispose();
        }

        if (EngineStatus.currentProjectData != null)
        {
            if (catchIDs.Count > 0)
            {
                MaterialManager.Instance.DeleteSceneMaterialData(catchIDs);
            }


            var index = EngineStatus.currentProjectData.scenes.FindIndex(item => item == EngineStatus.currentSceneData);
            // Removes the deleted ids from the current scene's list. The scene must be found in
            // the project's scenes for this index to be valid.
            EngineStatus.currentProjectData.scenes[index].material_ids = EngineStatus.currentProjectData.scenes[index].material_ids.Except(catchIDs).ToList();

            UpdateMaterialDisplay();
        }
        else
        {
            if (catchIDs.Count > 0)
            {
                MaterialManager.Instance.DeleteUserMaterialData(catchIDs, false);

                GenerateSettingItem();
            }
        }

        UpdateMaterialDisplay();
    }

    /// <summary>
    /// Project-mode list builder: it disposes any existing items and rebuilds the list. First come
    /// read-only entries for every model material, then editable entries for each id in the current
    /// scene's material_ids, in that list's order. The ordering matters because range selection
    /// works on list indices.
    /// </summary>
    void GenerateProjectMaterial()
    {
        // Does nothing outside a project; GenerateSettingMaterial covers that mode.
        if (EngineStatus.currentProjectData == null)
        {
            return;
        }
        if (materialDisplayItems == null)
        {
            materialDisplayItems = new List<DisplayData>();
        }
        else
        {
            // Old UI items are disposed before the list is replaced, so no orphaned items stay
            // under materialRoot.
            foreach (var item in materialDisplayItems)
            {
                item.materialItem.Dispose();
            }
        }

        materialDisplayItems = new List<DisplayData>();
        foreach (var item in MaterialManager.Instance.materialCatches)
        {
            // Model materials are shown read-only (Editable(false)); they also cannot be deleted,
            // as the delete paths skip the Model source.
            if (item.source == MaterialManager.MaterialSource.Model)
            {
                var material = Instantiate(sample, materialRoot);
                material.Editable(false);
                material.Setup(item.materialData);
                material.gameObject.SetActive(true);

                materialDisplayItems.Add(new DisplayData
                {
                    materialCatch = item,
                    materialItem = material,
                    isShow = true,
                });

                // Opens the edit panel if needed and shows the clicked material before the
                // selection flags are updated. Then, depending on the modifier state from Update,
                // it replaces, extends or range-extends the selection.
                material.onSelect += (target) =>
                {
                    if (isOpen == false)
                    {
                        OpenModifyPanel();
                    }

                    materialModifyPanel.ApplyMatData(target);

                    // No modifier: deselect every other selected entry and flag the clicked one.
                    if (mutiSelect == false && rangeSelect == false)
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.isSelect && item.materialItem != target)
                            {
                                item.materialItem.Deselect();
                                item.isSelect = false;
                            }
                            else if (item.materialItem == target)
                            {
                                item.isSelect = true;
                            }
                        }
                    }
                    else if (mutiSelect == true)
                    {
                        // Ctrl or Command: flag the clicked entry and leave all other selections
                        // unchanged.
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.materialItem == target)
                            {
                                item.isSelect = true;
                            }
                        }
                    }
                    else if (rangeSelect == true)
                    {
                        // Shift: find the clicked entry's index and an anchor index. The anchor is
                        // the last selected entry before the target, or, if none precedes it, the
                        // first selected entry after it. The scan stops once both are known.
                        int targetIndex = -1;
                        int selectIndex = -1;
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.materialItem == target)
                            {
                                targetIndex = materialDisplayItems.IndexOf(item);
                                item.isSelect = true;
                            }
                            else if (targetIndex == -1 || selectIndex == -1)
                            {
                                // Keeps overwriting selectIndex while the target is still unseen,
                                // so the anchor ends up as the nearest selected entry above the
                                // target.
                                if (item.isSelect)
                                {
                                    selectIndex = materialDisplayItems.IndexOf(item);
                                }
                            }

                            if (targetIndex != -1 && selectIndex != -1)
                            {
                                break;
                            }
                        }

                        if (targetIndex != -1 && selectIndex != -1)
                        {
                            // Fills the span between anchor and target. GetRange(start, end -
                            // start) covers start to end-1, which is enough because both ends are
                            // already selected. Example: anchor 2, target 5 gives start 2, end 5,
                            // range 2..4. With no selected anchor, nothing extra is selected.
                            var start = targetIndex < selectIndex ? targetIndex : selectIndex;
                            var end = selectIndex < targetIndex ? targetIndex : selectIndex;
                            foreach (var item in materialDisplayItems.GetRange(start, end - start))
                            {
                                item.isSelect = true;
                                item.materialItem.Select();
                            }
                        }
                    }

                    UpdateMaterialDisplay();
                };
                // Clicking a selected item again clears just its own flag and refreshes the
                // buttons.
                material.onDeselect += (target) =>
                {
                    foreach (var item in materialDisplayItems)
                    {
                        if (item.isSelect && item.materialItem == target)
                        {
                            item.isSelect = false;
                        }
                    }
                    UpdateMaterialDisplay();
                };
            }
        }

        // Scene materials are looked up by id in materialCatches. Every catch with a matching id
        // gets an entry, and ids with no catch are skipped silently.
        foreach (var materialID in EngineStatus.currentSceneData.material_ids)
        {
            foreach (var item in MaterialManager.Instance.materialCatches)
            {
                if (item.materialData.id == materialID)
                {
                    var material = Instantiate(sample, materialRoot);
                    // Scene materials are editable, unlike the model materials added above.
                    material.Editable(true);
                    material.Setup(item.materialData);
                    material.gameObject.SetActive(true);

                    materialDisplayItems.Add(new DisplayData
                    {
                        materialCatch = item,
                        materialItem = material,
                        isShow = true,
                    });
                    material.onSelect += (target) =>
                    {
                        if (isOpen == false)
                        {
                            OpenModifyPanel();
                        }

                        materialModifyPanel.ApplyMatData(target);

                        if (mutiSelect == false && rangeSelect == false)
                        {
                            foreach (var item in materialDisplayItems)
                            {
                                if (item.isSelect && item.materialItem != target)
                                {
                                    item.materialItem.Deselect();
                                    item.isSelect = false;
                                }
                                else if (item.materialItem == target)
                                {
                                    item.isSelect = true;
                                }
                            }
                        }
                        else if (mutiSelect == true)
                        {
                            foreach (var item in materialDisplayItems)
                            {
                                if (item.materialItem == target)
                                {
                                    item.isSelect = true;
                                }
                            }
                        }
                        else if (rangeSelect == true)
                        {
                            int targetIndex = -1;
                            int selectIndex = -1;
                            foreach (var item in materialDisplayItems)
                            {
                                if (item.materialItem == target)
                                {
                                    targetIndex = materialDisplayItems.IndexOf(item);
                                    item.isSelect = true;
                                }
                                else if (targetIndex == -1 || selectIndex == -1)
                                {
                                    if (item.isSelect)
                                    {
                                        selectIndex = materialDisplayItems.IndexOf(item);
                                    }
                                }

                                if (targetIndex != -1 && selectIndex != -1)
                                {
                                    break;
                                }
                            }

                            if (targetIndex != -1 && selectIndex != -1)
                            {
                                var start = targetIndex < selectIndex ? targetIndex : selectIndex;
                                var end = selectIndex < targetIndex ? targetIndex : selectIndex;
                                foreach (var item in materialDisplayItems.GetRange(start, end - start))
                                {
                                    item.isSelect = true;
                                    item.materialItem.Select();
                                }
                            }
                        }

                        UpdateMaterialDisplay();
                    };
                    material.onDeselect += (target) =>
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.isSelect && item.materialItem == target)
                            {
                                item.isSelect = false;
                            }
                        }
                        UpdateMaterialDisplay();
                    };
                }
            }
        }
    }

    /// <summary>
    /// Setting-mode list builder: when no project is open it rebuilds the list from all online and
    /// user materials in materialCatches order. Only user materials are editable.
    /// </summary>
    void GenerateSettingMaterial()
    {
        if (EngineStatus.currentProjectData != null)
        {
            // Returns in project mode, leaving the project list untouched.
            return;
        }
        if (materialDisplayItems == null)
        {
            materialDisplayItems = new List<DisplayData>();
        }
        else
        {
            foreach (var item in materialDisplayItems)
            {
                item.materialItem.Dispose();
            }
        }

        materialDisplayItems = new List<DisplayData>();
        foreach (var item in MaterialManager.Instance.materialCatches)
        {
            if (item.source == MaterialManager.MaterialSource.Online || item.source == MaterialManager.MaterialSource.User)
            {
                var material = Instantiate(sample, materialRoot);
                // Online materials are shown but locked, and the delete paths also refuse them.
                material.Editable(item.source == MaterialManager.MaterialSource.User);
                material.Setup(item.materialData);
                material.gameObject.SetActive(true);

                materialDisplayItems.Add(new DisplayData
                {
                    materialCatch = item,
                    materialItem = material,
                    isShow = true,
                });

                // Same three-mode selection logic as the project builder; the same index-range
                // rules apply.
                material.onSelect += (target) =>
                {
                    if (isOpen == false)
                    {
                        OpenModifyPanel();
                    }

                    materialModifyPanel.ApplyMatData(target);

                    if (mutiSelect == false && rangeSelect == false)
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.isSelect && item.materialItem != target)
                            {
                                item.materialItem.Deselect();
                                item.isSelect = false;
                            }
                            else if (item.materialItem == target)
                            {
                                item.isSelect = true;
                            }
                        }
                    }
                    else if (mutiSelect == true)
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.materialItem == target)
                            {
                                item.isSelect = true;
                            }
                        }
                    }
                    else if (rangeSelect == true)
                    {
                        int targetIndex = -1;
                        int selectIndex = -1;
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.materialItem == target)
                            {
                                targetIndex = materialDisplayItems.IndexOf(item);
                                item.isSelect = true;
                            }
                            else if (targetIndex == -1 || selectIndex == -1)
                            {
                                if (item.isSelect)
                                {
                                    selectIndex = materialDisplayItems.IndexOf(item);
                                }
                            }

                            if (targetIndex != -1 && selectIndex != -1)
                            {
                                break;
                            }
                        }

                        if (targetIndex != -1 && selectIndex != -1)
                        {
                            var start = targetIndex < selectIndex ? targetIndex : selectIndex;
                            var end = selectIndex < targetIndex ? targetIndex : selectIndex;
                            foreach (var item in materialDisplayItems.GetRange(start, end - start))
                            {
                                item.isSelect = true;
                                item.materialItem.Select();
                            }
                        }
                    }

                    UpdateMaterialDisplay();

                };
                material.onDeselect += (target) =>
                {
                    foreach (var item in materialDisplayItems)
                    {
                        if (item.isSelect && item.materialItem == target)
                        {
                            item.isSelect = false;
                        }
                    }
                    UpdateMaterialDisplay();
                };
            }
        }
    }

    /// <summary>
    /// Destroys and rebuilds the setting (export source) items from all online and user materials,
    /// regardless of whether a project is open.
    /// </summary>
    void GenerateSettingItem()
    {
        foreach (var item in materialSettingItems)
        {
            // Destroys the component and then its GameObject; both destroys are deferred by Unity
            // until the end of the frame.
            Destroy(item);
            Destroy(item.gameObject);
        }
        // A fresh list replaces the old one, so no destroyed items stay referenced.
        materialSettingItems = new List<MaterialSettingItem>();
        foreach (var item in MaterialManager.Instance.materialCatches)
        {
            if (item.source == MaterialManager.MaterialSource.Online || item.source == MaterialManager.MaterialSource.User)
            {
                var matSetting = Instantiate(materialSettingSample, settingRoot);
                matSetting.gameObject.SetActive(true);
                matSetting.SetUp(item.materialData);
                // Selecting a setting item stores its data for exportSettingBtn; the last
                // selection wins.
                matSetting.onSelete += (data) =>
                {
                    settingData = data;
                };
                materialSettingItems.Add(matSetting);
            }
        }
    }

    /// <summary>
    /// Applies each entry's isShow flag to its UI object. It also enables duplicate and delete only
    /// when at least one entry is flagged selected. An empty list leaves both disabled.
    /// </summary>
    void UpdateMaterialDisplay()
    {
        bool matEditable = false;
        foreach (var item in materialDisplayItems)
        {
            item.materialItem.gameObject.SetActive(item.isShow);

            if (item.isSelect)
            {
                matEditable = true;
            }
        }

        // The user- and project-copy buttons are not touched here; only these two follow the
        // selection.
        duplicateBtn.interactable = matEditable;
        delBtn.interactable = matEditable;
    }

    /// <summary>
    /// Resets navigation to a fresh root folder labelled for the current mode and hands it to the
    /// path bar. After every refresh the user is back at the root.
    /// </summary>
    void UpdateUI()
    {
        if (EngineStatus.currentProjectData == null)
        {
            // The root's id is not set here. When it is null or empty, the folder filter in
            // EnterFolder and SearchMaterial treats it as "show everything".
            rootSortData = new Garmetor.Data.SortData
            {
                layer = -1,
                name = "設定集",
            };
            currentParent = rootSortData;
            // The path bar calls EnterFolder when the user clicks a path segment.
            pathItemManager.GenerateRootPathObject(rootSortData, EnterFolder);
        }
        else
        {
            rootSortData = new Garmetor.Data.SortData
            {
                layer = -1,
                name = "專案",
            };

            currentParent = rootSortData;
            pathItemManager.GenerateRootPathObject(rootSortData, EnterFolder);
        }
    }

    /// <summary>
    /// Recomputes visibility from scratch: first by the current folder, then by name. The name
    /// filter can only hide entries that the folder filter kept.
    /// </summary>
    void SearchMaterial(string key)
    {
        foreach (var item in materialDisplayItems)
        {
            // Folder match: the material's reference equals the folder id, or the folder has no id
            // (root). For example, in a folder with id "x", a material referencing "y" is hidden
            // unless the cookie check below claims it.
            item.isShow = item.materialCatch.materialData.reference == currentParent.id || string.IsNullOrEmpty(currentParent.id);
            // A model material also counts as inside a folder when a cookie applying exactly this
            // data object sits on a GameObject whose ObjTag obj_id equals the folder id.
            foreach (var cookie in MaterialManager.Instance.modelMaterialCookies)
            {
                if (item.materialCatch.materialData == cookie.applyData)
                {
                    // GetComponent<ObjTag> must succeed on every cookie whose applyData matches,
                    // or this line throws.
                    if (cookie.gameObject.GetComponent<ObjTag>().obj_id == currentParent.id)
                    {
                        item.isShow = true;
                    }
                }
            }
        }

        foreach (var item in materialDisplayItems)
        {
            if(item.isShow)
            {
                // Case-sensitive substring match on the decoded name; an empty or null key keeps
                // every folder-visible entry.
                item.isShow = item.materialItem.materialData.name.UnicodeToString().Contains(key) || string.IsNullOrEmpty(key);
            }
        }

        UpdateMaterialDisplay();
    }

    /// <summary>
    /// Makes data the current folder, rebuilds the path bar from it, recomputes folder visibility
    /// like SearchMaterial's first pass, and then clears the search text.
    /// </summary>
    public void EnterFolder(Garmetor.Data.SortData data)
    {
        currentParent = data;
        // AssignNewRoot gets EnterFolder again so clicks on the new path segments keep navigating.
        pathItemManager.AssignNewRoot(data, EnterFolder);

        foreach (var item in materialDisplayItems)
        {
            item.isShow = item.materialCatch.materialData.reference == data.id || string.IsNullOrEmpty(data.id);
            foreach (var cookie in MaterialManager.Instance.modelMaterialCookies)
            {
                if (item.materialCatch.materialData == cookie.applyData)
                {
                    if (cookie.gameObject.GetComponent<ObjTag>().obj_id == data.id)
                    {
                        item.isShow = true;
                    }
                }
            }
        }

        // Clearing the field after the folder filter keeps search and folder state consistent; a
        // stale search key would no longer match what is shown.
        searchInputField.text = "";
        UpdateMaterialDisplay();
    }


    /// <summary>
    /// Full refresh when the popup is visible. It collapses the edit panel and clears it, then
    /// rebuilds all lists if MaterialManager is initialised. It always resets to the root folder.
    /// </summary>
    public void UpdateMat()
    {
        if (gameObject.activeSelf == true)
        {
            if(MaterialManager.Instance.isInit == true)
            {
                // Collapsed through the toggle only when open, because OpenModifyPanel changes
                // size by relative amounts.
                if(isOpen == true)
                {
                    OpenModifyPanel();
                }

                materialModifyPanel.ApplyMatData(null);
                GenerateProjectMaterial();
                GenerateSettingMaterial();
                GenerateSettingItem();
            }
            // Runs even when MaterialManager is not initialised, so the folder path is reset
            // either way.
            UpdateUI();
        }
    }

    /// <summary>
    /// Opens the popup only when it is hidden, after the same session check Setup uses. The check
    /// is async, so the popup appears once the callback runs, not when this method returns.
    /// </summary>
    public void OnOpen()
    {
        // Guard against reopening: an already active popup keeps its lists and selection.
        if(gameObject.activeSelf == false)
        {
            CheckLogin(() =>
            {
                gameObject.SetActive(true);
                draggableScreen.MinScreen();

                if (MaterialManager.Instance.isInit == true)
                {
                    GenerateProjectMaterial();
                    GenerateSettingMaterial();
                    GenerateSettingItem();
                }

                UpdateUI();
            });
        }
    }

    /// <summary>
    /// Opens the popup like the parameterless overload, then selects the material with id matchID.
    /// It shows that material in the edit panel and navigates to the folder of the engine object
    /// equal to target.
    /// </summary>
    public void OnOpen(GameObject target, string matID)
    {
        if (gameObject.activeSelf == false)
        {
            CheckLogin(() =>
            {
                gameObject.SetActive(true);
                draggableScreen.MinScreen();

                if (MaterialManager.Instance.isInit == true)
                {
                    GenerateProjectMaterial();
                    GenerateSettingMaterial();
                    GenerateSettingItem();
                }

                UpdateUI();

                // Without Ctrl or Command, each entry is deselected unless its id equals matID.
                // The matching entry is selected, edited, and its owning object's folder is
                // entered.
                foreach (var item in materialDisplayItems)
                {
                    if (mutiSelect == false)
                    {
                        if (item.materialItem.materialData.id != matID)
                        {
                            item.isSelect = false;
                            item.materialItem.Deselect();
                        }
                        else
                        {
                            item.isSelect = true;
                            item.materialItem.Select();
                            if (isOpen == false)
                            {
                                OpenModifyPanel();
                            }
                            materialModifyPanel.ApplyMatData(item.materialItem);

                            // Returns to the root first when another folder is open; after
                            // UpdateUI above, currentParent already is the root.
                            if (currentParent != rootSortData)
                            {
                                EnterFolder(rootSortData);
                            }
                            // Scans every engine object for the one whose GameObject is target and
                            // enters a folder named after it and keyed by its obj_id. No match
                            // leaves the root folder shown.
                            foreach (var engObj in Engine.EngineObject.objects)
                            {
                                if (engObj.gameObject == target)
                                {
                                    EnterFolder(new Garmetor.Data.SortData
                                    {
                                        name = target.name,
                                        id = engObj.ObjectData.generalAttr.obj_id,
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        item.isSelect = true;
                        item.materialItem.Select();
                        if (isOpen == false)
                        {
                            OpenModifyPanel();
                        }
                        materialModifyPanel.ApplyMatData(item.materialItem);

                        if (currentParent != rootSortData)
                        {
                            EnterFolder(rootSortData);
                        }
                        foreach (var engObj in Engine.EngineObject.objects)
                        {
                            if (engObj.gameObject == target)
                            {
                                EnterFolder(new Garmetor.Data.SortData
                                {
                                    name = target.name,
                                    id = engObj.ObjectData.generalAttr.obj_id,
                                });
                            }
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Collapses the edit panel first so the popup's size and position are restored before it is
    /// hidden. It then clears the panel so no material stays bound while closed.
    /// </summary>
    public void OnClose()
    {
        if (isOpen == true)
        {
            // Done before deactivating so a later open starts from the narrow layout that
            // OpenModifyPanel's relative changes expect.
            OpenModifyPanel();
        }
        gameObject.SetActive(false);

        materialModifyPanel.ApplyMatData(null);
    }

    /// <summary>
    /// Toggles the edit panel and resizes the popup to match. Each call undoes the previous one, so
    /// open and close calls must alternate. A call without a state change would shift and widen the
    /// popup again.
    /// </summary>
    void OpenModifyPanel()
    {
        isOpen = !isOpen;

        if (isOpen == true)
        {
            // The edit icon is flipped 180 degrees around Y to show the panel's open state, and
            // flipped back on close.
            editIcon.localRotation = Quaternion.Euler(0, 180, 0);
            // Moving right by 130 while widening by 260 keeps the left edge in place when the
            // pivot is horizontally centred.
            transform.localPosition += new Vector3(130, 0, 0);
            GetComponent<RectTransform>().sizeDelta += new Vector2(260, 0);
            materialPackageRoot.offsetMin = Vector2.zero;
            // The material list keeps its full width on the left and gives up its rightmost 260
            // units to the edit panel.
            materialPackageRoot.offsetMax = new Vector2(-260, 0);
            foreach (var item in shrinkableScreens)
            {
                // The minimum width is raised to 524, which is the closed minimum of 264 plus the
                // 260 the panel adds.
                item.minSize.x = 524;
            }
        }
        else
        {
            editIcon.localRotation = Quaternion.Euler(0, 0, 0);
            transform.localPosition -= new Vector3(130, 0, 0);
            GetComponent<RectTransform>().sizeDelta -= new Vector2(260, 0);
            materialPackageRoot.offsetMin = Vector2.zero;
            materialPackageRoot.offsetMax = new Vector2(-0, 0);
            foreach (var item in shrinkableScreens)
            {
                item.minSize.x = 264;
            }
        }

        // The edit panel follows the flag after the layout has been adjusted.
        materialModifyRoot.gameObject.SetActive(isOpen);
    }

    /// <summary>
    /// Same selection and folder navigation as OnOpen(target, matID), but it neither opens the
    /// popup nor rebuilds the lists.
    /// </summary>
    public void SelectMat(GameObject target, string matID)
    {
        // Returns when called before Setup has created the list.
        if (materialDisplayItems == null)
        {
            return;
        }

        foreach (var item in materialDisplayItems)
        {
            if (mutiSelect == false)
            {
                // Without Ctrl or Command, only the entry whose id equals matID stays selected;
                // all others are visually deselected.
                if (item.materialItem.materialData.id != matID)
                {
                    item.isSelect = false;
                    item.materialItem.Deselect();
                }
                else
                {
                    item.isSelect = true;
                    item.materialItem.Select();
                    if (isOpen == false)
                    {
                        OpenModifyPanel();
                    }
                    materialModifyPanel.ApplyMatData(item.materialItem);

                    if (currentParent != rootSortData)
                    {
                        EnterFolder(rootSortData);
                    }
                    foreach (var engObj in Engine.EngineObject.objects)
                    {
                        if (engObj.gameObject == target)
                        {
                            EnterFolder(new Garmetor.Data.SortData
                            {
                                name = target.name,
                                id = engObj.ObjectData.generalAttr.obj_id,
                            });
                        }
                    }
                }
            }
            else
            {
                item.isSelect = true;
                item.materialItem.Select();
                if (isOpen == false)
                {
                    OpenModifyPanel();
                }
                materialModifyPanel.ApplyMatData(item.materialItem);

                if (currentParent != rootSortData)
                {
                    EnterFolder(rootSortData);
                }
                foreach (var engObj in Engine.EngineObject.objects)
                {
                    if (engObj.gameObject == target)
                    {
                        EnterFolder(new Garmetor.Data.SortData
                        {
                            name = target.name,
                            id = engObj.ObjectData.generalAttr.obj_id,
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handler for MaterialManager.OnAdd: it adds a read-only entry for each new model material and
    /// ignores every other source.
    /// </summary>
    public void AddMaterialData(List<MaterialManager.MaterialCatch> materialCatches)
    {
        foreach (var item in materialCatches)
        {
            if (item.source == MaterialManager.MaterialSource.Model)
            {
                var material = Instantiate(sample, materialRoot);
                // The item is moved to the top of materialRoot but its entry is appended to the
                // end of materialDisplayItems. Shift-range selection follows the list order, not
                // the on-screen order.
                material.transform.SetAsFirstSibling();
                material.Editable(false);
                material.Setup(item.materialData);
                material.gameObject.SetActive(true);

                materialDisplayItems.Add(new DisplayData
                {
                    materialCatch = item,
                    materialItem = material,
                    isShow = true,
                });
                // Same three-mode selection logic as the list builders, including the GetRange
                // span rules.
                material.onSelect += (target) =>
                {
                    if (isOpen == false)
                    {
                        OpenModifyPanel();
                    }

                    materialModifyPanel.ApplyMatData(target);

                    if (mutiSelect == false && rangeSelect == false)
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.isSelect && item.materialItem != target)
                            {
                                item.materialItem.Deselect();
                                item.isSelect = false;
                            }
                            else if (item.materialItem == target)
                            {
                                item.isSelect = true;
                            }
                        }
                    }
                    else if (mutiSelect == true)
                    {
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.materialItem == target)
                            {
                                item.isSelect = true;
                            }
                        }
                    }
                    else if (rangeSelect == true)
                    {
                        int targetIndex = -1;
                        int selectIndex = -1;
                        foreach (var item in materialDisplayItems)
                        {
                            if (item.materialItem == target)
                            {
                                targetIndex = materialDisplayItems.IndexOf(item);
                                item.isSelect = true;
                            }
                            else if (targetIndex == -1 || selectIndex == -1)
                            {
                                if (item.isSelect)
                                {
                                    selectIndex = materialDisplayItems.IndexOf(item);
                                }
                            }

                            if (targetIndex != -1 && selectIndex != -1)
                            {
                                break;
                            }
                        }

                        if (targetIndex != -1 && selectIndex != -1)
                        {
                            var start = targetIndex < selectIndex ? targetIndex : selectIndex;
                            var end = selectIndex < targetIndex ? targetIndex : selectIndex;
                            foreach (var item in materialDisplayItems.GetRange(start, end - start))
                            {
                                item.isSelect = true;
                                item.materialItem.Select();
                            }
                        }
                    }

                    UpdateMaterialDisplay();
                };
                material.onDeselect += (target) =>
                {
                    foreach (var item in materialDisplayItems)
                    {
                        if (item.isSelect && item.materialItem == target)
                        {
                            item.isSelect = false;
                        }
                    }
                    UpdateMaterialDisplay();
                };
            }
        }

        // Refreshes visibility and button states once after the whole batch.
        UpdateMaterialDisplay();
    }

    /// <summary>
    /// Handler for MaterialManager.OnDelete: it disposes the UI item of every entry whose catch is
    /// one of the deleted catches (matched by reference) and then drops those entries.
    /// </summary>
    public void RemoveMaterialData(List<MaterialManager.MaterialCatch> materialCatches)
    {
        List<DisplayData> removeData = new List<DisplayData>();
        foreach (var item in materialCatches)
        {
            foreach (var data in materialDisplayItems)
            {
                // Matching is by reference, so an equal but different catch object does not remove
                // an entry.
                if(data.materialCatch == item)
                {
                    data.materialItem.Dispose();

                    removeData.Add(data);
                }
            }
        }

        // The list is replaced after both loops, so neither enumeration is modified. No display
        // refresh is done here, so the button states update on the next UpdateMaterialDisplay.
        materialDisplayItems = materialDisplayItems.Except(removeData).ToList();
    }

    /// <summary>
    /// Selection modifiers, refreshed every frame by Update and read by the select callbacks. At
    /// most one of them is true at a time.
    /// </summary>
    public bool mutiSelect;
    public bool rangeSelect;
    /// <summary>
    /// Polls the keyboard each frame. Ctrl or Command sets mutiSelect; otherwise Shift sets
    /// rangeSelect; with neither, both are cleared. Holding Ctrl and Shift together gives
    /// mutiSelect.
    /// </summary>
    private void Update()
    {
        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
        {
            mutiSelect = true;
            rangeSelect = false;
        }
        else if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            // Shift alone selects a range.
            mutiSelect = false;
            rangeSelect = true;
        }
        else
        {
            rangeSelect = false;
            mutiSelect = false;
        }
    }

    /// <summary>
    /// One entry of the material list. It pairs the manager's record with the UI item created for
    /// it. isShow is the folder and search result, and isSelect is this popup's own record of the
    /// selection.
    /// </summary>
    public class DisplayData
    {
        public MaterialManager.MaterialCatch materialCatch;
        public MaterialItem materialItem;
        /// <summary>
        /// Written by EnterFolder and SearchMaterial and applied to the GameObject only by
        /// UpdateMaterialDisplay.
        /// </summary>
        public bool isShow;
        /// <summary>
        /// Kept separately from the item's own visual state; the handlers above update both
        /// together.
        /// </summary>
        public bool isSelect;
    }

    /// <summary>
    /// Template item that the builders and copy handlers instantiate under materialRoot.
    /// </summary>
    public MaterialItem sample;
    public Transform materialRoot;

    /// <summary>
    /// Enabled only while some entry is selected; see UpdateMaterialDisplay.
    /// </summary>
    public Button duplicateBtn;
    public Button duplicateUserBtn;
    public Button duplicateProjectBtn;
    public Button delBtn;

    public Transform settingRoot;

    /// <summary>
    /// Template item instantiated under settingRoot for each online or user material.
    /// </summary>
    public MaterialSettingItem materialSettingSample;
    public List<MaterialSettingItem> materialSettingItems;
    /// <summary>
    /// Last setting picked in the setting list, applied to the edit panel by exportSettingBtn; null
    /// until a pick happens.
    /// </summary>
    public MaterialData settingData;
    public Button exportSettingBtn;

    public MaterialAddRoot materialAddRoot;

    /// <summary>
    /// Null until Setup or a generator creates it, and replaced, not edited, by the builders and
    /// deletions. Code holding an older reference will not see later changes.
    /// </summary>
    List<DisplayData> materialDisplayItems;

    /// <summary>
    /// Set up in Setup with its RawImage and the loadings textures, and deactivated once
    /// initialisation ends.
    /// </summary>
    public SimpleGlfDisplayer simpleGlfDisplayer;
    public Texture[] loadings;
}
