/*
 * Edits a quiz question's tip: whether tips are shown, their text, and an image picked from the
 * user's resources. SetupUI fills the controls from item.currentQuestion and, when an image id is
 * stored, downloads that image's snapshot. Picking a new image through a select popup stores its
 * res_id and downloads its snapshot. The downloaded texture is kept in catchTexture so it can be
 * destroyed when it is replaced or when UpdateUI reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using System;

public class QuestionTipsEditor : MonoBehaviour
{
    public Toggle showTipsToggle;
    public InputField tipsContentInputField;
    public Button triggerTargetBtn;
    public RawImage targetImage;
    public Texture2D defaultTexture;
    Texture2D catchTexture;
    QuizItem item;

    public void Setup(QuizItem _item)
    {
        item = _item;

        SetupUI();

        AssignAction();
    }

    void SetupUI()
    {
        showTipsToggle.isOn = item.currentQuestion.showTips;

        // The image is loaded only when tips are shown; otherwise the image keeps its current
        // texture, while the text field is filled either way.
        if (item.currentQuestion.showTips)
        {
            if (!string.IsNullOrEmpty(item.currentQuestion.tipsImageID))
            {
                // The as-cast yields null if the stored id does not resolve to a ResourceData, and
                // the download is then skipped.
                ResourceData resourceData = DataStorage.Instance.UserResourceData.GetDataById(item.currentQuestion.tipsImageID) as ResourceData;
                if (resourceData != null)
                DownloadManager.Instance.Download(resourceData.snapshot_url, DownloadHandler.DownloadType.Texture,
                       (float progress) =>
                       {
                       }, (string _errorMsg) =>
                       {
                       }, (object texObj, string catchFile) =>
                       {
                           Texture2D tex = texObj as Texture2D;

                           catchTexture = tex;
                           targetImage.texture = tex;
                       });
            }
            else
                targetImage.texture = defaultTexture;
        }

        tipsContentInputField.text = item.currentQuestion.tipsContent;
    }

    public void UpdateUI()
    {
        // The default texture is shown before the cached texture is destroyed and SetupUI starts a
        // new download, so the image does not point at a destroyed texture.
        targetImage.texture = defaultTexture;

        if (catchTexture != null)
            Destroy(catchTexture);

        SetupUI();
    }

    void AssignAction()
    {
        // Removing each handler before adding it stops repeated Setup calls from stacking
        // duplicate handlers.
        triggerTargetBtn.onClick.RemoveListener(triggerTargetAction);
        tipsContentInputField.onValueChanged.RemoveListener(tipsContentInputFieldAction);
        showTipsToggle.onValueChanged.RemoveListener(showTipsToggleAction);

        triggerTargetBtn.onClick.AddListener(triggerTargetAction);
        tipsContentInputField.onValueChanged.AddListener(tipsContentInputFieldAction);
        showTipsToggle.onValueChanged.AddListener(showTipsToggleAction);
    }

    void triggerTargetAction()
    {
        SelectResource(MainType.image,
                  (UnitData unitData) =>
                  {
                      // A null result leaves the stored id and the image unchanged.
                      if (unitData != null)
                      {
                          ResourceData rd = unitData as ResourceData;

                          // The id is stored before the download finishes, so the question data
                          // changes even if the snapshot never arrives.
                          item.currentQuestion.tipsImageID = rd.res_id;

                          DownloadManager.Instance.Download(rd.snapshot_url, DownloadHandler.DownloadType.Texture,
                                                              (float progress) =>
                                                              {
                                                              }, (string _errorMsg) =>
                                                              {
                                                              }, (object texObj, string catchFile) =>
                                                              {
                                                                  Texture2D tex = texObj as Texture2D;

                                                                  // The previously downloaded texture is destroyed
                                                                  // before it is replaced; defaultTexture is never
                                                                  // stored in catchTexture, so it is never destroyed
                                                                  // here.
                                                                  if (catchTexture != null)
                                                                      Destroy(catchTexture);

                                                                  catchTexture = tex;
                                                                  targetImage.texture = tex;
                                                              });
                      }
                  });
    }

    void tipsContentInputFieldAction(string value)
    {
        item.currentQuestion.tipsContent = value;
    }

    void showTipsToggleAction(bool value)
    {
        // Reads the toggle's state rather than the value argument; both hold the same value when
        // the event fires.
        item.currentQuestion.showTips = showTipsToggle.isOn;
    }

    void SelectResource(MainType type, Action<UnitData> callback)
    {
        // Opens the popup filtered to the single main type given and passes whatever UnitData it
        // returns to the callback; the GameObject callback is left empty.
        SelectPopup view = UICreator.Instance.CreateView("Popup/" + "SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;

        view.cancelBtn.gameObject.SetActive(true);
        view.CloseBtn.gameObject.SetActive(false);

        List<string> mainTypeList = new List<string>();
        mainTypeList.Add(type.ToString());

        view.SetUp(mainTypeList, null, new List<GameObject>(), (UnitData unitData) =>
        {
            callback.Invoke(unitData);
        }, (GameObject obj) =>
        {

        });
    }
}
