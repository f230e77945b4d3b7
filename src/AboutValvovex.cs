/*
 * Popup showing a fixed version string and a link taken from the first settings record; the close
 * button destroys it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using HotKey;
using Garmetor.Data;

public class AboutValvovex : BasicUI
{
    public Button CloseBtn;
    public Text version;

    void Start()
    {
        CloseBtn.onClick.AddListener(OnCloseBtnClick);
        version.text = "Version 3.5.4.0";
        // Hotkeys are switched off here and back on in OnDestroy, so they stay off only while the
        // popup exists.
        HotKeyReader.Instance.allowHotKey = false;
    }


    void OnDestroy()
    {
        HotKeyReader.Instance.allowHotKey = true;
        CloseBtn.onClick.RemoveListener(OnCloseBtnClick);
    }

    public void OpenLink()
    {
        Application.OpenURL(((SettingData)DataStorage.Instance.SettingData.GetAllData()[0]).LEGAL_NOTE);
    }

    private void OnCloseBtnClick()
    {
        DestroyImmediate(gameObject);
    }

}
