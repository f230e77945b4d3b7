/*
 * Lets the user choose panel sizes for a project from preset phone and pad ratios or from
 * user-defined custom sizes, and passes each choice on to a PanelSizeSetting. Setup must run
 * first. It stores that PanelSizeSetting, rebuilds the custom entries from the
 * "custom_orientations" JSON array in User.Instance.userData.editor_config, and only then wires
 * the listeners. Custom sizes live in that shared array: the add handler extends it and uploads it
 * through APISender, and the delete handler removes entries from it. AddPanelSizeOption turns a
 * preset ratio type into fixed pixel sizes, and IsApply reports whether the current project
 * already has a given orientation.
 */
using System.Collections.Generic;
using ImaginationOverflow.UniversalDeepLinking;
using Garmetor;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelSizeSettingPopup : BasicUI
{
    public Button okBtn;
    // 面板大小捷徑
    private PanelSizeSetting panelSizeSetting;
    public Toggle phoneToggle;
    public GameObject phoneContentRoot;
    public InputFieldPlus phoneInputField;
    public Button phoneCanacelBtn;
    /// <summary>
    /// Items shown or hidden by the phone search box. Each item's keyword is matched against the
    /// typed text without regard to case.
    /// </summary>
    public List<PanelSizeOptionItem> phoneItem;
    public Toggle padToggle;
    public GameObject padContentRoot;
    public InputFieldPlus padInputField;
    public Button padCanacelBtn; 
    /// <summary>
    /// Filtered the same way as phoneItem, driven by padInputField.
    /// </summary>
    public List<PanelSizeOptionItem> padItem;
    // 自訂
    public Toggle customToggle;
    public GameObject customContentRoot;
    public Button addCustomItem;
    public GameObject customItemContentRoot;
    
    public InputField nameInput;
    public InputField widthInput;
    public InputField heightInput;
    
    /// <summary>
    /// Template cloned once per custom entry. AddCustomItem activates each clone itself, so an
    /// inactive template still produces visible entries.
    /// </summary>
    public PanelSizeCustomItem panelSizeCustomItem;
    /// <summary>
    /// Call this once per popup, because a second call would add every listener again and clone the
    /// stored custom entries a second time. GenerateCustomOption runs before AssignAction so that
    /// the JSON array exists before the add button can reach it.
    /// </summary>
    public void Setup(PanelSizeSetting _panelSizeSetting)
    {
        panelSizeSetting = _panelSizeSetting;
        
        GenerateCustomOption();
        AssignAction();

    }

    private void AssignAction()
    {
        okBtn.onClick.AddListener(OnOk);
        // The handler names do not follow the sections: OnGeneralToggle drives the phone list,
        // OnUserToggle the pad list and OnHotkeyToggle the custom list. Each toggle only shows or
        // hides its own section and leaves the others as they are.
        phoneToggle.onValueChanged.AddListener(OnGeneralToggle);
        padToggle.onValueChanged.AddListener(OnUserToggle);
        customToggle.onValueChanged.AddListener(OnHotkeyToggle);
        // Adding needs all three fields filled; if any is empty the click does nothing. Width and
        // height go through int.Parse, so text that is not a whole number throws at the first
        // parse, before anything is stored.
        addCustomItem.onClick.AddListener(() =>
        {
            if (string.IsNullOrEmpty(nameInput.text) || string.IsNullOrEmpty(widthInput.text) ||
                string.IsNullOrEmpty(heightInput.text))
                return;
            var panelSizeData = new ProjectData.Orientation();
            panelSizeData.type = 9;
            panelSizeData.title = "9:16";
            panelSizeData.width = int.Parse(widthInput.text);
            panelSizeData.height = int.Parse(heightInput.text);
            panelSizeData.platform = 0;

            // A fresh GUID string ties the stored JSON entry to its UI item, so OnDelete can later
            // find the entry by this uid.
            var uid = System.Guid.NewGuid().ToString();
            // The cast expects the key to hold a JArray; GenerateCustomOption creates an empty one
            // during Setup when the key is missing.
            var orientations = (JArray)User.Instance.userData.editor_config["custom_orientations"];
            orientations.Add( new JObject()
            {
                { "uid", uid },
                { "name", nameInput.text },
                { "width", int.Parse(widthInput.text) },
                { "height", int.Parse(heightInput.text) }
            });
            User.Instance.userData.editor_config["custom_orientations"] = orientations;
            // SaveUsetData is async void, so the upload only starts here and the item below is
            // added without waiting for it.
            SaveUsetData();
            // The item label joins the name with both sizes. For example, name "Wide" with width
            // 2000 and height 1000 gives "Wide (2000:1000)".
            AddCustomItem(uid, nameInput.text, int.Parse(widthInput.text), int.Parse(heightInput.text));
        });
        
        // Empty search text shows every phone item. Any other text keeps only the items whose
        // keyword contains it, ignoring case, so "TAB" keeps an item with keyword "tablet".
        phoneInputField.onValueChanged.AddListener(value =>
        {
            if (string.IsNullOrEmpty(value))
            {
                phoneItem.ForEach(item => item.gameObject.SetActive(true));
                return;
            }

            phoneItem.ForEach(item => item.gameObject.SetActive(item.keyword.ToLower().Contains(value.ToLower())));
        });
        
        // Clearing the text lets the empty-string branch above show all items again, as long as
        // setting the text raises onValueChanged.
        phoneCanacelBtn.onClick.AddListener(() => { phoneInputField.text = ""; });
        
        padInputField.onValueChanged.AddListener(value =>
        {
            if (string.IsNullOrEmpty(value))
            {
                padItem.ForEach(item => item.gameObject.SetActive(true));
                return;
            }

            padItem.ForEach(item => item.gameObject.SetActive(item.keyword.ToLower().Contains(value.ToLower())));
        });
        padCanacelBtn.onClick.AddListener(() => { padInputField.text = ""; });
    }

    /// <summary>
    /// Makes sure the key exists before it is cast: a missing key reads as null, and an empty
    /// JArray is added in that case. Every stored entry must then carry uid, name, width and
    /// height, and the width and height tokens are cast to int.
    /// </summary>
    private void GenerateCustomOption()
    { 
        if (User.Instance.userData.editor_config["custom_orientations"] == null)
        {
            User.Instance.userData.editor_config.Add("custom_orientations", new JArray());
        }

        var customOrientations = (JArray)User.Instance.userData.editor_config["custom_orientations"];
        foreach (JToken item in customOrientations)
        {
            AddCustomItem(item["uid"].ToString(), item["name"].ToString(), (int)item["width"], (int)item["height"]);
        }
    }

    /// <summary>
    /// Only closes the popup. Choices reach panelSizeSetting as they are made, so nothing is
    /// collected or saved on OK.
    /// </summary>
    private void OnOk()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Fire-and-forget upload of User.Instance.userData. Callers cannot await it, and an exception
    /// from UpdateUserData does not reach them.
    /// </summary>
    public async void SaveUsetData()
    {
        await APISender.Instance.UpdateUserData();
    }
    
    private void OnGeneralToggle(bool value)
    {
        phoneContentRoot.SetActive(value);
    }

    private void OnUserToggle(bool value)
    {
        padContentRoot.SetActive(value);
    }

    private void OnHotkeyToggle(bool value)
    {
        customContentRoot.SetActive(value);
    }

    /// <summary>
    /// Clones the template under customItemContentRoot and hooks its two events. Selecting sends
    /// the width and height reported by the item, but the title is built from the name and sizes
    /// captured here, such as "Wide (2000:1000)", with Custom as both type and platform.
    /// </summary>
    private void AddCustomItem(string uid, string name, int width, int height)
    {
        var item = Instantiate(panelSizeCustomItem, customItemContentRoot.transform);
        item.gameObject.SetActive(true);
        item.Setup(this, uid, width, height, $"{name} ({width}:{height})");
        item.OnSelete += (w, h) => 
            panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(Garmetor.Data.ProjectData.Orientation.Type.Custom, Garmetor.Data.ProjectData.Orientation.Platform.Custom, w, h, $"{name} ({width}:{height})"));    
        // Finds the stored entry by uid and removes it from the in-memory array. This handler
        // makes no save call and does not touch the UI item.
        item.OnDelete += (id) =>
        {
            JArray customOrientations = (JArray)User.Instance.userData.editor_config["custom_orientations"];
            JObject delItem = null;
            // The loop does not stop at a match, so with duplicate uids the last one is removed.
            // Removing after the loop leaves the array unchanged while it is being enumerated.
            foreach (JObject custom in customOrientations)
            {
                if (custom["uid"].ToString() == id)
                {
                    delItem = custom;
                }
            }

            if (delItem != null)
            {
                customOrientations.Remove(delItem);
            }
            User.Instance.userData.editor_config["custom_orientations"] = customOrientations;
        };
    }

    /// <summary>
    /// Maps a preset ratio to its platform and a fixed pixel size, then hands it to
    /// panelSizeSetting. Phone presets keep 720 on the short side: Ratio195x9 gives 1560 x 720, and
    /// 1560/720 = 19.5/9. Pad presets vary: Ratio143x1 gives 2388 x 1668, about 1.43:1. Each
    /// landscape case has a portrait twin with width and height swapped. Any type without a case,
    /// Custom included, adds nothing.
    /// </summary>
    public void AddPanelSizeOption(Garmetor.Data.ProjectData.Orientation.Type panelSizeOption)
    {
        switch (panelSizeOption)
        {
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio21x9:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 1680, 720, "21:9"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio9x21:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 720, 1680, "9:21"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio20x9:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 1600, 720, "20:9"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio9x20:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 720, 1600, "9:20"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio195x9:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 1560, 720, "19.5:9"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio9x195:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 720, 1560, "9:19.5"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio19x9:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 1520, 720, "19:9"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio9x19:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 720, 1520, "9:19"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio16x9:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 1280, 720, "16:9"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio9x16:
                panelSizeSetting.AddSizeItem(panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Phone, 720, 1280, "9:16"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio16x10:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 1280, 800, "16:10"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio10x16:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 800, 1280, "10:16"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio10x7:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 1200, 840, "10:7"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio7x10:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 840, 1200, "7:10"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio5x3:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 1200, 720, "5:3"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio3x5:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 720, 1200, "3:5"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio4x3:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 1280, 960, "4:3"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio3x4:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 960, 1280, "3:4"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio143x1:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 2388, 1668, "1.43:1"));
                break;
            case Garmetor.Data.ProjectData.Orientation.Type.Ratio1x143:
                panelSizeSetting.AddSizeItem( panelSizeSetting.AddSizeData(panelSizeOption, Garmetor.Data.ProjectData.Orientation.Platform.Pad, 1668, 2388, "1:1.43"));
                break;
        }
    }

    /// <summary>
    /// Checks the current project's orientation list. Preset types match on the stored integer
    /// type. Custom matches on the title instead, after UnicodeToString decodes the stored title,
    /// so with the default empty title only an entry whose decoded title is empty matches. Returns
    /// false when nothing matches or the list is empty.
    /// </summary>
    public bool IsApply(Garmetor.Data.ProjectData.Orientation.Type panelSizeOption, string title = "")
    {
        if (panelSizeOption != Garmetor.Data.ProjectData.Orientation.Type.Custom)
        {
            foreach (var item in Engine.EngineStatus.currentProjectData.orientation)
            {
                if (item.type == (int)(panelSizeOption))
                {
                    return true;
                }
            }
        }
        else
        {
            foreach (var item in Engine.EngineStatus.currentProjectData.orientation)
            {
                if (item.title.UnicodeToString() == title)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
