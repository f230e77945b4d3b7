/*
 * Fills a warning popup from a JObject. The title and button labels become localization terms, and
 * the body is either translated or shown as given. Each button runs its callback and then destroys
 * the popup's parent object. Hotkeys are blocked from Setup until the popup is destroyed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using HotKey;

/// <summary>
/// 用來顯示一個小小的警告訊息，並提供重試與離開的選項
/// 3個選項 2個callback 01/10/11 的可能形式
/// </summary>
public class AlarmPopup : BasicUI
{

    public Text titleText;
    public Text contentText;
    public Button firstBtn;
    public Text firstBtnText;
    public Button secondBtn;
    public Text secondBtnText;
    public GameObject checkBoxRoot;
    public Toggle checkToggle;
    public bool isCheck;

    public void Setup(JObject content, Action firstAction, Action secondAction)
    {
        titleText.GetComponent<I2.Loc.Localize>().Term = content["title"].ToString();
        // A slash marks the body as a localization term, so "Msg/SessionFaild" is translated,
        // while text without a slash is shown as it is.
        if (content["content"].ToString().Contains('/'))
        {
            contentText.text = LocalizationManager.GetTranslation(content["content"].ToString(), false);
        }
        else
        {
            contentText.text = content["content"].ToString();
        }

        var first = content["firstBtn"].ToString();
        firstBtnText.GetComponent<Localize>().Term = first;
        // An empty label hides the button; its click listener is still attached below.
        firstBtn.gameObject.SetActive(!string.IsNullOrEmpty(first));

        firstBtn.onClick.AddListener(() =>
          {
              firstAction();
              // Destroys the parent rather than this object, so the whole container goes, and
              // OnDestroy then turns hotkeys back on.
              Destroy(this.gameObject.transform.parent.gameObject);
          });

        var second = content["secondBtn"].ToString();
        secondBtnText.GetComponent<Localize>().Term = second;
        secondBtn.gameObject.SetActive(!string.IsNullOrEmpty(second));
        secondBtn.onClick.AddListener(() =>
        {
            secondAction();
            Destroy(this.gameObject.transform.parent.gameObject);
        });

        // A missing or null showCheckBox casts to a null bool? and hides the checkbox; only an
        // explicit true shows it.
        checkBoxRoot.gameObject.SetActive((bool?)content["showCheckBox"] == true);
        checkToggle.onValueChanged.AddListener((isOn) =>
        {
            isCheck = isOn;
        });
        //Destroy auto check hotkey on this UI
        HotKeyReader.Instance.allowHotKey = false;
    }

    private void OnDestroy()
    {
        HotKeyReader.Instance.allowHotKey = true;
    }
}
