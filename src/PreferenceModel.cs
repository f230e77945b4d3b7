/*
 * Loads, saves and applies user preferences. GetFile reads the JSON preference file, creating it
 * with defaults when it is absent, then reloads the shared DataStorage preference store from it
 * and returns the store's first entry. SaveFile writes a PreferenceData back to disk as JSON. Each
 * Set method maps one stored integer or bool onto a runtime setting: I2 localization together with
 * UBlockly's I18n, Theme, HyperComment flags, LogFile, Unity quality levels or screen resolution.
 * Resolution choices come from PreferenceType.ResolutionTable, indexed first by the aspect ratio
 * detected from the monitor and then by row, where row 0 is the "Free" choice.
 */
using I2.Loc;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using UBlockly;
using UnityEngine;
using UnityEngine.UI;

public class PreferenceModel
{
    /// <summary>
    /// Always returns a PreferenceData built from a single JObject, whether that comes from the
    /// existing file, from fresh defaults, or from defaults after any failure.
    /// </summary>
    public PreferenceData GetFile()
    {
        JObject jObject;
        try
        {
            // Makes sure the PreferenceFile folder under persistentDataPath exists before any file
            // is read or written.
            if (!System.IO.Directory.Exists(Application.persistentDataPath + "/PreferenceFile"))
            {
                System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/PreferenceFile");
            }

            if (!FileTools.IsFileExist(SettingData.PREFERENCE_DATA_PATH))
            {
                // Defaults: the language is taken from I2's current language, and the aspect ratio
                // from the monitor. screen_mode_type 1 means windowed, because SetScreenMode
                // requests fullscreen only for 0.
                jObject = new JObject()
                {
                    {"language_type",(int)GetCurrentLanguage()},
                    {"theme_type",(int)PreferenceType.ThemeType.Standard},
                    {"generate_position_type",(int)PreferenceType.GeneratePositionType.Free },
                    {"axis_type",(int)PreferenceType.AxisType.Basic},
                    {"vr_mode_type",(int)PreferenceType.VrModeType.FPView},
                    {"send_log",(int)PreferenceType.SendLog.Active},
                    {"quallity_type",(int)PreferenceType.QuallityType.Good},
                    {"aspect_ratio_type",(int)GetAspectRatioType()},
                    {"resolution_type",(int)PreferenceType.ResolutionType.Free },
                    {"screen_mode_type",1 }
                };
                // The defaults are saved before they are loaded into the store, so the next launch
                // reads them from disk instead of rebuilding them.
                FileTools.WriteTextFile(jObject.ToString(), EncryptionHelper.Encoding, SettingData.PREFERENCE_DATA_PATH);
                // The store is renewed before this single AddData, and index 0 is read back below,
                // so the code relies on this JObject ending up as that entry.
                DataStorage.Instance.PreferenceData.RenewData(true);
                DataStorage.Instance.PreferenceData.AddData(jObject);
                // The "as" cast yields null if the stored entry is not a PreferenceData.
                return DataStorage.Instance.PreferenceData.GetAllData()[0] as PreferenceData;
            }
            // The existing file is read as UTF-8 text. Malformed JSON throws here and lands in the
            // catch block, which falls back to defaults.
            JObject jObject1 = JObject.Parse(FileTools.ReadTextFile(SettingData.PREFERENCE_DATA_PATH, System.Text.Encoding.UTF8));
            DataStorage.Instance.PreferenceData.RenewData(true);
            DataStorage.Instance.PreferenceData.AddData(jObject1);
            return DataStorage.Instance.PreferenceData.GetAllData()[0] as PreferenceData;
        }
        catch (Exception e)
        {
            // The failure path loads the same defaults into the store but writes nothing, so the
            // file on disk stays as it was and the next call tries it again.
            LogFile.Instance.WriteLog("Get Preference File Failed : " + e.Message, true);
            jObject = new JObject()
            {
                {"language_type",(int)GetCurrentLanguage()},
                {"theme_type",(int)PreferenceType.ThemeType.Standard},
                {"generate_position_type",(int)PreferenceType.GeneratePositionType.Free },
                {"axis_type",(int)PreferenceType.AxisType.Basic},
                {"vr_mode_type",(int)PreferenceType.VrModeType.FPView},
                {"send_log",(int)PreferenceType.SendLog.Active},
                {"quallity_type",(int)PreferenceType.QuallityType.Good},
                {"aspect_ratio_type",(int)GetAspectRatioType()},
                {"resolution_type",(int)PreferenceType.ResolutionType.Free },
                {"screen_mode_type",1 }
            };
            DataStorage.Instance.PreferenceData.RenewData(true);
            DataStorage.Instance.PreferenceData.AddData(jObject);
            return DataStorage.Instance.PreferenceData.GetAllData()[0] as PreferenceData;
        }
    }

    /// <summary>
    /// The LanguageType value is simply the language's position in the first I2 source, so the enum
    /// order has to follow that source's order. Because the loop never breaks, the last matching
    /// name wins, and English is returned when nothing matches.
    /// </summary>
    private PreferenceType.LanguageType GetCurrentLanguage()
    {
        var type = PreferenceType.LanguageType.English;

        for (var i = 0; i < LocalizationManager.Sources[0].mLanguages.Count; i++)
        {
            if (LocalizationManager.CurrentLanguage != LocalizationManager.Sources[0].mLanguages[i].Name) continue;
            type = (PreferenceType.LanguageType)i;
        }

        return type;
    }

    /// <summary>
    /// Classifies the monitor's current resolution, not the window size, into one of four aspect
    /// bands.
    /// </summary>
    private PreferenceType.AspectRatioType GetAspectRatioType()
    {
        var aspect = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;
        // Examples: 1920x1080 gives about 1.7778, which falls in this band. 1440x900 gives exactly
        // 1.6. 1152x768 gives 1.5 (band 15). 1024x768 gives 1.333 (band 13). 1280x1024 (1.25) or
        // 2560x1080 (2.37) match no band and fall back to AspectRatio17.
        if (aspect >= 1.776f && aspect < 1.778f)
            return PreferenceType.AspectRatioType.AspectRatio17;
        else if(aspect == 1.6f)
            return PreferenceType.AspectRatioType.AspectRatio16;
        else if(aspect >= 1.50f && aspect < 1.57f)
            return PreferenceType.AspectRatioType.AspectRatio15;
        else if(aspect >= 1.32f && aspect < 1.34f)
            return PreferenceType.AspectRatioType.AspectRatio13;
        else
            return PreferenceType.AspectRatioType.AspectRatio17;
    }

    /// <summary>
    /// Returns the resolution rows for the detected aspect ratio. Each row is a width/height pair,
    /// and the popup shows row 0 as "Free".
    /// </summary>
    public int[,] GetResolutionList()
    {
        var type = (int)GetAspectRatioType();
        return PreferenceType.ResolutionTable.table[type];
    }

    /// <summary>
    /// Returns the literal "success" on success or the exception message on failure, so callers
    /// must compare the string to know the outcome.
    /// </summary>
    public string SaveFile(PreferenceData data)
    {
        
        try
        {
            if (!System.IO.Directory.Exists(Application.persistentDataPath + "/PreferenceFile"))
            {
                System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/PreferenceFile");
            }

            // Overwrites the whole file with the current data.
            FileTools.WriteTextFile(data.ToJson().ToString(), EncryptionHelper.Encoding, SettingData.PREFERENCE_DATA_PATH);
            return "success";
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    /// <summary>
    /// A value at or above the number of I2 languages is ignored, and the callback does not run.
    /// </summary>
    public void SetLanguage(int value, Action callback)
    {
        if (LocalizationManager.Sources[0].mLanguages.Count > value)
        {
            LocalizationManager.CurrentLanguage = LocalizationManager.Sources[0].mLanguages[value].Name;
            // Blockly is switched to the same language name right after I2, so both UIs change
            // together before the callback fires.
            SetBlocklyLanguage(LocalizationManager.CurrentLanguage);
            callback.Invoke();
        }
    }

    /// <summary>
    /// Matches I2 language names exactly. Any name not listed here, including a renamed one, falls
    /// back to English Blockly text.
    /// </summary>
    private void SetBlocklyLanguage(string language)
    {
        switch (language)
        {
            case "English":
                
                I18n.ChangeLoc(I18n.Loc.en);
                break;
            case "Chinese (Traditional)":
                
                I18n.ChangeLoc(I18n.Loc.cht);
                break;
            case "Chinese (Simplified)":
                
                I18n.ChangeLoc(I18n.Loc.chs);
                break;
            case "Japanese":
                
                I18n.ChangeLoc(I18n.Loc.jp);
                break;
            case "Korean":
                
                I18n.ChangeLoc(I18n.Loc.kr);
                break;
            default:
                
                I18n.ChangeLoc(I18n.Loc.en);
                break;
        }
    }

    /// <summary>
    /// Each entry of data.online_res_list is appended to OnlineResource without clearing it first,
    /// so every call adds to what is already stored. A response without those keys makes the lookup
    /// or the loop throw.
    /// </summary>
    public async Task GetOnlineResource()
    {
        var data = await APISender.Instance.GetOnlineResource("");
        foreach (var item in data["data"]["online_res_list"])
        {
            DataStorage.Instance.OnlineResource.AddData((JObject)item);
        }
    }

    /// <summary>
    /// The integer is cast straight to Theme.Mode, so the dropdown order must match that enum. Init
    /// runs before Reset.
    /// </summary>
    public void SetTheme(int value)
    {
        Theme.Init((Theme.Mode)value);
        Theme.Reset();
  
    }

    /// <summary>
    /// Free turns objectProjector on and Center turns it off. Any other value leaves the flag
    /// unchanged, as in the Set methods below.
    /// </summary>
    public void SetGeneratePosition(int value)
    {
        PreferenceType.GeneratePositionType type = (PreferenceType.GeneratePositionType)value;
        switch (type)
        {
            case PreferenceType.GeneratePositionType.Free:

                HyperComment.Instance.objectProjector = true;
                break;
            
            case PreferenceType.GeneratePositionType.Center:
                
                HyperComment.Instance.objectProjector = false;
                break;
        }
    }

    /// <summary>
    /// Basic hides the plain position handle and Advence shows it.
    /// </summary>
    public void SetAxis(int value)
    {
        PreferenceType.AxisType type = (PreferenceType.AxisType)value;
        switch (type)
        {
            case PreferenceType.AxisType.Basic:

                HyperComment.Instance.activePlainPositionHandle = false;
                break;

            case PreferenceType.AxisType.Advence:

                HyperComment.Instance.activePlainPositionHandle = true;
                break;
        }
    }

    /// <summary>
    /// FPView sets simulateCamera to false and TPView sets it to true.
    /// </summary>
    public void SetVrMode(int value)
    {
        PreferenceType.VrModeType type = (PreferenceType.VrModeType)value;
        switch (type)
        {
            case PreferenceType.VrModeType.FPView:

                HyperComment.Instance.simulateCamera = false;
                break;

            case PreferenceType.VrModeType.TPView:

                HyperComment.Instance.simulateCamera = true;
                break;
        }
    }

    /// <summary>
    /// The bool is mapped to the SendLog enum, and the enum then sets LogFile's automatic sending.
    /// </summary>
    public void SetSendLog(bool value)
    {
        PreferenceType.SendLog type = value ? PreferenceType.SendLog.Active : PreferenceType.SendLog.Disable;
        switch (type)
        {
            case PreferenceType.SendLog.Active:
                LogFile.Instance.autoSendLog = true;
                break;

            case PreferenceType.SendLog.Disable:
                LogFile.Instance.autoSendLog = false;
                break;
        }
    }

    /// <summary>
    /// Each option selects a fixed index in the project's QualitySettings list, and passing true
    /// also applies the expensive changes immediately.
    /// </summary>
    public void SetQuallity(int value)
    {
        PreferenceType.QuallityType type = (PreferenceType.QuallityType)value;
        switch (type)
        {
            case PreferenceType.QuallityType.Fantasty:

                QualitySettings.SetQualityLevel(5, true);
                break;

            case PreferenceType.QuallityType.Good:

                QualitySettings.SetQualityLevel(3, true);
                break;

            case PreferenceType.QuallityType.Fast:

                QualitySettings.SetQualityLevel(1, true);
                break;
        }
    }

    /// <summary>
    /// Value 0 ("Free") leaves the resolution alone. For example, value 2 applies row 2's width and
    /// height, in fullscreen only when screenMode is 0.
    /// </summary>
    public void SetResolution(int value, int screenMode)
    {
        var type = (int)GetAspectRatioType();
        if(value != 0)
            Screen.SetResolution(PreferenceType.ResolutionTable.table[type][value, 0], PreferenceType.ResolutionTable.table[type][value, 1], (screenMode == 0));
    }

    /// <summary>
    /// With a concrete resolution row, that row is applied with the new mode. With "Free",
    /// fullscreen uses row 1 and windowed keeps the current window size.
    /// </summary>
    public void SetScreenMode(int value, int resolutionType)
    {
        var type = (int)GetAspectRatioType();
        if(resolutionType != 0)
            Screen.SetResolution(PreferenceType.ResolutionTable.table[type][resolutionType, 0], PreferenceType.ResolutionTable.table[type][resolutionType, 1], (value == 0));
        else
        {
            if(value == 0)
                Screen.SetResolution(PreferenceType.ResolutionTable.table[type][1, 0], PreferenceType.ResolutionTable.table[type][1, 1], (value == 0));
            else
                Screen.SetResolution(Screen.width, Screen.height, (value == 0));
        }
    }
}
