/*
 * Keeps the user's sort table, an ordered list of entries that each carry a layer depth and a
 * parent id, in step with the user's resource list, and uploads the table to the server. Setup
 * subscribes UpdateUserResources to resource changes and the parameterless UpdateSortTable to
 * table changes. When resources change, entries for new resources are inserted and entries for
 * vanished non-folder resources are removed, and the table's own update event then triggers an
 * upload. OutputSortTable and ReplaceSortTable export the table to a file and import one through a
 * file dialog. AddDefaultResourceFolder and AddDefaultResource put a fixed block of in-built
 * folders and items at the head of the table.
 */
using Garmetor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SFB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class ResourceSortManager
{
    /// <summary>
    /// Shared instance, created on first read of Instance and kept for the rest of the run.
    /// </summary>
    private static ResourceSortManager instance;

    public static ResourceSortManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ResourceSortManager();
            }

            return instance;
        }
    }

    /// <summary>
    /// When false, the parameterless UpdateSortTable does nothing, so table changes are not
    /// uploaded; the JArray overload and AddDefaultResource are not affected by it.
    /// </summary>
    public bool enableSort = true;

    public void Setup()
    {
        // Assigning null first drops every handler already attached, including any from other
        // code, so calling Setup more than once still leaves exactly one subscription from this
        // class on each event.
        DataStorage.Instance.UserResourceData.OnUpdate = null;
        DataStorage.Instance.SortData.OnUpdate = null;
        DataStorage.Instance.UserResourceData.OnUpdate += UpdateUserResources;
        DataStorage.Instance.SortData.OnUpdate += UpdateSortTable;
    }

    /// <summary>
    /// Lets the user pick a folder and writes the whole sort table there; callback runs after the
    /// write or on cancel, but the error handler is empty, so callback is not run on an error.
    /// </summary>
    public void OutputSortTable(Action callback)
    {
        FileBrowser.CorrectEvent correctEvent = new FileBrowser.CorrectEvent((paths) =>
        {
            // The builder starts as "[", length 1, so the comma check below skips the first item.
            // For three items the text becomes "[a,b,c]".
            StringBuilder json = new StringBuilder("[");
            foreach (UnitData item in DataStorage.Instance.SortData.GetAllData())
            {
                // The items are written as one JSON array, the form ReplaceSortTable reads back.
                if (json.Length > 1)
                {
                    json.Append(",");
                }
                json.Append(item.ToString());
            }
            json.Append("]");

            byte[] data = System.Text.Encoding.UTF8.GetBytes(json.ToString());
            // Each export goes to a new file in the first chosen folder, named by a fresh GUID
            // with no extension, so earlier exports are never overwritten.
            string imgPath = paths[0] + System.IO.Path.DirectorySeparatorChar + Guid.NewGuid();
            FileTools.WriteFile(data, imgPath);
            callback();
        });

        FileBrowser.ErrorEvent errorEvent = new FileBrowser.ErrorEvent((errorMsg) =>
        {
        });

        FileBrowser.CancelEvent cancelEvent = new FileBrowser.CancelEvent(() =>
        {
            callback();
        });

        new FileBrowser(null, false, "選擇存放位置").OpenFolderPanel(correctEvent, errorEvent, cancelEvent);
    }

    /// <summary>
    /// Lets the user pick a file and, if it parses, makes it the new sort table both locally and on
    /// the server. Callback runs on cancel, on a parse error and after a finished upload.
    /// </summary>
    public void ReplaceSortTable(Action callback)
    {
        FileBrowser.CorrectEvent correctEvent = new FileBrowser.CorrectEvent(async (paths) =>
        {
            string filePath = paths[0];
            // A missing file ends the handler without running callback, as does the guest check
            // below.
            if (FileTools.IsFileExist(filePath))
            {
                var bytes = await FileTools.ReadFile(filePath);
                string json;
                json = System.Text.Encoding.UTF8.GetString(bytes);
                if (json == null) return;
                // Import runs only when the ID is not "guest" and the session is not "ghost";
                // otherwise the file is read and then ignored.
                if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
                {
                    JArray buff;
                    List<UnitData> sortUnitDatas = new List<UnitData>();
                    // A file that is not an array of sort entries replaces nothing; the error is
                    // logged and the caller resumes as on cancel.
                    try
                    {
                        buff = JArray.Parse(json);
                        foreach (var item in buff)
                        {
                            // Each array element is turned back into text and deserialized as
                            // SortData, which is stored in a List of UnitData, so every element
                            // must be an object of SortData's shape.
                            sortUnitDatas.Add(JsonConvert.DeserializeObject<SortData>(item.ToString()));
                        }
                    }
                    catch (JsonException e)
                    {
                        UnityEngine.Debug.LogException(e);
                        callback();
                        return;
                    }

                    // The local table is replaced before the upload, so the panel shows the
                    // imported order even while the upload is still pending.
                    DataStorage.Instance.SortData.RenewData(sortUnitDatas);

                    // Debug dump: when the flag is set, the parsed array is written to
                    // JArrayOutput.txt on the desktop, replacing any earlier dump.
                    if (HyperComment.Instance.print_sort_table)
                    {
                        string sortTableText = buff.ToString();
                        System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "JArrayOutput.txt"), sortTableText);
                    }

                    // The parsed array from the file is uploaded as is, not the SortData objects
                    // rebuilt from it.
                    await APISender.Instance.UploadSort(User.Instance.ID, buff);
                    callback();
                }
            }
        });

        FileBrowser.ErrorEvent errorEvent = new FileBrowser.ErrorEvent((errorMsg) =>
        {
        });


        FileBrowser.CancelEvent cancelEvent = new FileBrowser.CancelEvent(() =>
        {
            callback();
        });

        new FileBrowser(null, false, "選擇檔案").OpenFilePanel(correctEvent, errorEvent, cancelEvent);
    }

    /// <summary>
    /// Uploads a table given as JSON. It is async void, so callers cannot await it or catch its
    /// errors, and the upload may still be running when they continue.
    /// </summary>
    public async void UpdateSortTable(JArray raw)
    {
        JArray newList = new JArray();

        foreach (JToken item in raw)
        {
            // isSelect is set on the incoming tokens themselves before they are added, so every
            // uploaded entry carries isSelect false whatever its selection state was.
            item["isSelect"] = false;
            newList.Add(item);
        }

        // Same guest rule as ReplaceSortTable: guests get nothing uploaded and nothing dumped.
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            if (HyperComment.Instance.print_sort_table)
            {
                string sortTableText = newList.ToString();
                System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "JArrayOutput.txt"), sortTableText);
            }

            await APISender.Instance.UploadSort(User.Instance.ID, newList);
        }
    }

    /// <summary>
    /// Handler for the sort table's update event (attached in Setup). It serialises the current
    /// table through SortData.ToJson and passes it to the JArray overload for upload.
    /// </summary>
    public void UpdateSortTable()
    {
        // While DataHelper is initialising, table changes are not uploaded.
        if (enableSort && !DataHelper.Instance.isIniting)
        {
            var json = new JArray();
            DataStorage.Instance.SortData.GetAllData().ForEach((item) => 
            {
                var sortData = item as SortData;
                json.Add(sortData.ToJson());
            });

            UpdateSortTable(json);
        }
    }

    //資料更新剔除後, 面版更新使用
    private void UpdateUserResources()
    {
        // During initialisation the diff is skipped entirely; resources added then are picked up
        // by the next update that runs after it.
        if (DataHelper.Instance.isIniting)
        {
            return;
        }

        // Stale entries are removed before new ones are placed, so the parent lookups below search
        // the table without them.
        CheckResourceMapping(out List<ResourceData> newResourceData, out List<SortData> removeSortData);

        //移除無效內容
        if (removeSortData.Count > 0)
        {
            List<UnitData> sortUnitDatas = new List<UnitData>();
            sortUnitDatas.AddRange(removeSortData);
            DataStorage.Instance.SortData.RemoveDatas(sortUnitDatas, false);
        }

        //更新新增內容
        List<UnitData> sortunitDatas = new List<UnitData>();
        foreach (var item in newResourceData)
        {
            // A resource with no path becomes a root entry at layer 0 with an empty parent.
            if (string.IsNullOrEmpty(item.path))
            {
                SortData sortData = new SortData() { id = item.res_id, name = item.res_name.UnicodeToString(), layer = 0, parent = "" };
                sortunitDatas.Add(sortData);
            }
            else
            {
                SortData parent = null;
                
                // The parent is looked up in the table as it stands before this pass inserts
                // anything, so a resource whose parent is also new in this pass does not find it
                // and is placed at the root.
                foreach (SortData sortData in DataStorage.Instance.SortData.GetAllData())
                {
                    if (sortData.id == item.path)
                    {
                        parent = sortData;
                        break;
                    }
                }

                // A found parent gives layer parent.layer + 1; for example a parent at layer 2
                // gives a child at layer 3.
                if (parent != null)
                {
                    SortData sort = new SortData() { id = item.res_id, name = item.res_name.UnicodeToString(), layer = parent.layer + 1, parent = parent.id };
                    sortunitDatas.Add(sort);
                }
                else
                {
                    SortData sort = new SortData() { id = item.res_id, name = item.res_name.UnicodeToString(), layer = 0, parent = "" };
                    sortunitDatas.Add(sort);
                }
            }
        }

        if (sortunitDatas.Count > 0)
        {
            foreach (SortData item in sortunitDatas)
            {
                if (!string.IsNullOrEmpty(item.parent))
                {
                    // The parent found above is still in the table, since only insertions have
                    // happened since, so this search finds it.
                    foreach (SortData sortData in DataStorage.Instance.SortData.GetAllData())
                    {
                        if (sortData.id == item.parent)
                        {
                            // GetParentOffset returns the parent's own index, so the child goes
                            // directly after its parent as its first child. With the parent at
                            // index 3, the child is inserted at 4.
                            DataStorage.Instance.SortData.InsertData(GetParentOffset(sortData) + 1, item, false);
                            break;
                        }
                    }
                }
                else
                {
                    // Entries without a parent are appended at the end of the table.
                    DataStorage.Instance.SortData.InsertData(DataStorage.Instance.SortData.GetAllData().Count, item, false);
                }
            }
        }

        if (removeSortData.Count > 0 || sortunitDatas.Count > 0)
        {
            // One update event is raised after the whole batch, and only if something changed;
            // with Setup's handler this leads to a single upload through UpdateSortTable.
            DataStorage.Instance.SortData.OnUpdate?.Invoke();
        }
    }

    /// <summary>
    /// Compares resources and sort entries by id. newResourceData gets each resource with no sort
    /// entry of the same id; removeSortData gets each non-folder sort entry with no resource of the
    /// same id. Both lists are new on every call; each check is a nested scan over both lists.
    /// </summary>
    private void CheckResourceMapping(out List<ResourceData> newResourceData, out List<SortData> removeSortData)
    {
        //以Resource為主，找到重新創建過的物件
        List<ResourceData> resourceUnitDatas = new List<ResourceData>();
        DataStorage.Instance.UserResourceData.GetAllData().ForEach((item) => { resourceUnitDatas.Add(item as ResourceData); });

        List<SortData> sortUnitDatas = new List<SortData>();
        DataStorage.Instance.SortData.GetAllData().ForEach((item) => { sortUnitDatas.Add(item as SortData); });

        newResourceData = new List<ResourceData>();
        removeSortData = new List<SortData>();

        foreach (var item in resourceUnitDatas)
        {
            bool hasSame = false;
            foreach (var item2 in sortUnitDatas)
            {
                if (item.res_id == item2.id)
                {
                    hasSame = true;
                    break;
                }
            }

            if (!hasSame)
            {
                newResourceData.Add(item);
            }
        }

        foreach (var item in sortUnitDatas)
        {
            bool hasSame = false;
            // Folders have no matching resource, so they are always counted as matched and never
            // removed here.
            if (!item.isFolder)
            {
                foreach (var item2 in resourceUnitDatas)
                {
                    if (item2.res_id == item.id)
                    {
                        hasSame = true;
                        break;
                    }
                }
            }
            else
            {
                hasSame = true;
            }

            if (!hasSame)
            {
                //用於切資料庫資料重新創建時找不到原本的物件，故會移除排列項目
                removeSortData.Add(item);
            }
        }
    }

    /// <summary>
    /// Scans forward from the given entry's index and stops at the first entry whose layer is not
    /// deeper than its own. The scan starts on the entry itself, whose layer is equal, so it stops
    /// at once and returns that entry's own index.
    /// </summary>
    private int GetParentOffset(SortData sortData)
    {
        //找尋同層偏移
        List<SortData> sortUnitDatas = new List<SortData>();
        DataStorage.Instance.SortData.GetAllData().ForEach((item) => { sortUnitDatas.Add(item as SortData); });

        // FindIndex compares by id, so the entry only needs an id present in the current table.
        int index = sortUnitDatas.FindIndex(item => item.id == sortData.id);
        for (; index < sortUnitDatas.Count; index++)
        {
            if (sortUnitDatas[index].layer <= sortData.layer)
            {
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Clears both update events, which removes every handler on them, not only those Setup added.
    /// </summary>
    public void Dispose()
    {
        DataStorage.Instance.UserResourceData.OnUpdate = null;
        DataStorage.Instance.SortData.OnUpdate = null;
    }

    /// <summary>
    /// Makes sure the fixed default block heads the table, rebuilding it when it is absent or
    /// incomplete. Does nothing during initialisation or when the block already looks right.
    /// </summary>
    public void AddDefaultResourceFolder()
    {
        if (DataHelper.Instance.isIniting) return;

        // An empty table gets the default block alone.
        if (DataStorage.Instance.SortData.DataCount() > 0)
        {
            var firstData = DataStorage.Instance.SortData.GetAllData()[0] as SortData;
            // When the first entry is not the default root folder, every existing entry is kept
            // and the block is put in front of them.
            if (firstData.id != "default_resource_folder")
            {
                List<SortData> sortUnitDatas = new List<SortData>();
                DataStorage.Instance.SortData.GetAllData().ForEach((item) => { sortUnitDatas.Add(item as SortData); });
                AddDefaultResource(sortUnitDatas);
            }
            else
            {
                // Index 2 is where Cone sits in the block AddDefaultResource builds: root folder,
                // 3D folder, then Cone. Any other id there counts as a damaged block.
                var thirdData = DataStorage.Instance.SortData.GetAllData()[2] as SortData;
                if (thirdData.id != "Cone")
                {
                    // These are the same 35 ids, in the same order, as the block
                    // AddDefaultResource builds.
                    List<string> res_ids = new List<string>
                    {
                        "default_resource_folder",
                        "default_resource_3D_folder",
                        "Cone",
                        "Cylinder",
                        "Circle",
                        "Rectangle",
                        "Torus",
                        "Square",
                        "Triangle",
                        "default_resource_2D_folder",
                        "img_fb_1",
                        "img_ig_1",
                        "img_line_1",
                        "img_web_1",
                        "img_map_1",
                        "img_phone_1",
                        "img_mail_1",
                        "img_home_1",
                        "img_arrow_1",
                        "img_button_back_1",
                        "img_button_next_1",
                        "img_button_play_1",
                        "img_button_start_1",
                        "img_dialog_1",
                        "img_web_2",
                        "img_map_2",
                        "img_phone_2",
                        "img_mail_2",
                        "img_home_2",
                        "img_arrow_2",
                        "img_button_back_2",
                        "img_button_next_2",
                        "img_button_play_2",
                        "img_button_start_2",
                        "img_dialog_2",
                    };

                    // All block rows are stripped wherever they are before the block is rebuilt at
                    // the head; the user's own entries keep their relative order.
                    List<SortData> sortUnitDatas = DataStorage.Instance.SortData.GetAllData().Select(item => item as SortData).Where(item => !res_ids.Contains(item.id)).ToList();
                    AddDefaultResource(sortUnitDatas);
                }
            }
        }
        else
        {
            AddDefaultResource(new List<SortData>());
        }
    }

    /// <summary>
    /// Builds the default block followed by the given entries, uploads it and makes it the local
    /// sort table. The JSON array and the entry list are filled in the same order and must stay
    /// that way.
    /// </summary>
    public void AddDefaultResource(List<SortData> sortUnitDatas)
    {
        // Ids of resources whose resource_type is the text of ResourceType.InBuilt, used below to
        // drop matching entries from the caller's list.
        List<string> newResourceDatas = DataStorage.Instance.UserResourceData.GetAllData()
            .Where(item => (item as ResourceData).resource_type == ResourceType.InBuilt.ToString())
            .Select(item => (item as ResourceData).res_id).ToList();

        // JSON copy of the table for the upload, built alongside the entry list.
        JArray json = new JArray();

        List<UnitData> sortunitDatas = new List<UnitData>();

        // Root of the block: a folder at layer 0 with no parent.
        SortData sortData1 = new SortData() { id = "default_resource_folder", name = "Resource/DefaultResourceFolder", layer = 0, isFolder = true, parent = "" };
        sortunitDatas.Add(sortData1);
        json.Add(sortData1.ToJson());

        // First subfolder, at layer 1 under the root; its seven shape items follow at layer 2.
        SortData sortData2 = new SortData() { id = "default_resource_3D_folder", name = "Resource/DefaultResource3DFolder", layer = 1, isFolder = true, parent = "default_resource_folder" };
        sortunitDatas.Add(sortData2);
        json.Add(sortData2.ToJson());

        SortData sortData3 = new SortData() { id = "Cone", name = "Cone", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData3);
        json.Add(sortData3.ToJson());

        SortData sortData4 = new SortData() { id = "Cylinder", name = "Cylinder", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData4);
        json.Add(sortData4.ToJson());

        // For some shape items the display name differs from the id: Circle shows as Sphere,
        // Square as Cube and Triangle as Pyramid.
        SortData sortData5 = new SortData() { id = "Circle", name = "Sphere", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData5);
        json.Add(sortData5.ToJson());

        SortData sortData6 = new SortData() { id = "Rectangle", name = "Rectangle", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData6);
        json.Add(sortData6.ToJson());

        SortData sortData7 = new SortData() { id = "Torus", name = "Torus", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData7);
        json.Add(sortData7.ToJson());

        SortData sortData8 = new SortData() { id = "Square", name = "Cube", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData8);
        json.Add(sortData8.ToJson());

        SortData sortData9 = new SortData() { id = "Triangle", name = "Pyramid", layer = 2, isShow = true, parent = "default_resource_3D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData9);
        json.Add(sortData9.ToJson());

        // Second subfolder, at layer 1 under the root; the 25 image items that follow sit at layer
        // 2 under it.
        SortData sortData10 = new SortData() { id = "default_resource_2D_folder", name = "Resource/DefaultResource2DFolder", layer = 1, isFolder = true, parent = "default_resource_folder" };
        sortunitDatas.Add(sortData10);
        json.Add(sortData10.ToJson());

        SortData sortData11 = new SortData() { id = "img_fb_1", name = "FB icon", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData11);
        json.Add(sortData11.ToJson());

        SortData sortData12 = new SortData() { id = "img_ig_1", name = "IG icon", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData12);
        json.Add(sortData12.ToJson());

        SortData sortData13 = new SortData() { id = "img_line_1", name = "Line icon", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData13);
        json.Add(sortData13.ToJson());

        SortData sortData14 = new SortData() { id = "img_web_1", name = "Web icon_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData14);
        json.Add(sortData14.ToJson());

        SortData sortData15 = new SortData() { id = "img_map_1", name = "GPS icon_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData15);
        json.Add(sortData15.ToJson());

        SortData sortData16 = new SortData() { id = "img_phone_1", name = "Phone icon_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData16);
        json.Add(sortData16.ToJson());

        SortData sortData17 = new SortData() { id = "img_mail_1", name = "Mail icon_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData17);
        json.Add(sortData17.ToJson());

        SortData sortData18 = new SortData() { id = "img_home_1", name = "Home icon_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData18);
        json.Add(sortData18.ToJson());

        SortData sortData19 = new SortData() { id = "img_arrow_1", name = "Arrow icon_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData19);
        json.Add(sortData19.ToJson());

        SortData sortData20 = new SortData() { id = "img_button_back_1", name = "Back button_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData20);
        json.Add(sortData20.ToJson());

        SortData sortData21 = new SortData() { id = "img_button_next_1", name = "Next button_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData21);
        json.Add(sortData21.ToJson());

        SortData sortData22 = new SortData() { id = "img_button_play_1", name = "Play button_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData22);
        json.Add(sortData22.ToJson());

        SortData sortData23 = new SortData() { id = "img_button_start_1", name = "Start button_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData23);
        json.Add(sortData23.ToJson());

        SortData sortData24 = new SortData() { id = "img_dialog_1", name = "Msg bubble_Teal", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData24);
        json.Add(sortData24.ToJson());

        SortData sortData25 = new SortData() { id = "img_web_2", name = "Web icon_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData25);
        json.Add(sortData25.ToJson());

        SortData sortData26 = new SortData() { id = "img_map_2", name = "GPS icon_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData26);
        json.Add(sortData26.ToJson());

        SortData sortData27 = new SortData() { id = "img_phone_2", name = "Phone icon_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData27);
        json.Add(sortData27.ToJson());

        SortData sortData28 = new SortData() { id = "img_mail_2", name = "Mail icon_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData28);
        json.Add(sortData28.ToJson());

        SortData sortData29 = new SortData() { id = "img_home_2", name = "Home icon_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData29);
        json.Add(sortData29.ToJson());

        SortData sortData30 = new SortData() { id = "img_arrow_2", name = "Arrow icon_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData30);
        json.Add(sortData30.ToJson());

        SortData sortData31 = new SortData() { id = "img_button_back_2", name = "Back button_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData31);
        json.Add(sortData31.ToJson());

        SortData sortData32 = new SortData() { id = "img_button_next_2", name = "Next button_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData32);
        json.Add(sortData32.ToJson());

        SortData sortData33 = new SortData() { id = "img_button_play_2", name = "Play button_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData33);
        json.Add(sortData33.ToJson());

        SortData sortData34 = new SortData() { id = "img_button_start_2", name = "Start button_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData34);
        json.Add(sortData34.ToJson());

        SortData sortData35 = new SortData() { id = "img_dialog_2", name = "Msg bubble_Gray", layer = 2, isShow = true, parent = "default_resource_2D_folder", isFolder = false, isSelect = false, isExpanded = true };
        sortunitDatas.Add(sortData35);
        json.Add(sortData35.ToJson());

        // Entries whose id is an in-built resource are dropped here. Those not listed in the fixed
        // block are left out of the table until a later mapping pass adds them as new. The block's
        // own rows, wherever the table held them, are dropped too, so they appear only once.
        List<string> blockIds = sortunitDatas.Select(item => (item as SortData).id).ToList();
        foreach (var item in sortUnitDatas)
        {
            if (!newResourceDatas.Contains(item.id) && !blockIds.Contains(item.id))
            {
                sortunitDatas.Add(item);
                json.Add(item.ToJson());
            }
        }

        // Calls the JArray overload directly, so enableSort and the initialisation guard do not
        // stop this upload. The upload starts before the local table is replaced on the next line.
        UpdateSortTable(json);
        DataStorage.Instance.SortData.RenewData(sortunitDatas);
    }
}
