/*
 * Drives one entry in a scene list, showing a scene's name and skybox thumbnail and passing user
 * actions (enter, delete, copy, rename, reorder) to the owning ScenePanel. Setup must run first:
 * it stores the panel and data, parses the header colours and wires every listener. The panel's
 * OnSceneSelect event calls SetLock, which restyles the entry depending on whether its data is the
 * engine's current scene. The skybox download ID is shared by Setup, UpdateUI and OnDestroy so
 * that a pending download can be cancelled.
 */
using Garmetor.Data;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SceneItem : MonoBehaviour, IPointerClickHandler
{
    ScenePanel scenePanel = null;

    /// <summary>
    /// ID of the pending skybox download, or -1 when no task is pending; it is reset to -1 once a
    /// texture arrives.
    /// </summary>
    int currentDownloadingID = -1;

    public DragDropSystem dragDropSystem;
    public SceneData data;
    public Image inputFieldPlusImage;
    public InputFieldPlus sceneNameInputField;
    public RawImage skyboxImg;
    public Image header;
    public Button buttonEditorDelete = null;
    public Button buttonDelete = null;
    public Button buttonEnter = null;

    public Transform dragZone;

    Color colorBlue;
    Color colorDarkGrey;

    #region Setup

    /// <summary>
    /// Precondition for SetLock and OnDestroy, which both use scenePanel and the parsed colours set
    /// here.
    /// </summary>
    public void Setup(ScenePanel _scenePanel, SceneData _data, string scene_Name, string skybox_Url)
    {
        // 顏色
        ColorUtility.TryParseHtmlString(ColorMap.Blue3, out colorBlue);
        ColorUtility.TryParseHtmlString(ColorMap.Grey5, out colorDarkGrey);

        scenePanel = _scenePanel;
        data = _data;

        // Subscribed here and removed in OnDestroy, so the panel stops calling SetLock on this
        // entry once it is destroyed.
        scenePanel.OnSceneSelect += SetLock;

        sceneNameInputField.text = scene_Name.UnicodeToString();

        if (!string.IsNullOrEmpty(skybox_Url))
        {
            this.currentDownloadingID = DownloadManager.Instance.Download(skybox_Url,
                DownloadHandler.DownloadType.Texture, (float progress) => { },
                (error) =>
                {
                    LogFile.Instance.WriteLog("Error(2) : " + error, true);
                },
                (texObj, catchfile) =>
                {
                    // RawImage multiplies the texture by its colour, so white shows the downloaded
                    // texture untinted instead of the fixed dark fill.
                    skyboxImg.color = Color.white;
                    Texture2D texture = texObj as Texture2D;
                    // The old texture is destroyed before it is replaced so that repeated loads do
                    // not leave unused textures in memory.
                    if (skyboxImg.texture != null)
                        Destroy(skyboxImg.texture);
                    skyboxImg.texture = texture;
                    currentDownloadingID = -1;
                }, true, AudioType.MPEG, null);
        }
        else
        {
            // With no URL, no texture is loaded and the image shows only this fixed dark colour.
            skyboxImg.color = new Color(19f / 255f, 23f / 255f, 30f / 255f);

            currentDownloadingID = -1;
        }

        buttonEnter.onClick.AddListener(SwitchScene);
        buttonEditorDelete.onClick.AddListener(() =>
        {
            PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", () =>
            {
                scenePanel.DeleteScene(data);
            }, "Generic/ButtonOk", "Generic/ButtonCancel");
        });

        buttonDelete.onClick.AddListener(() =>
        {
            PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", () =>
            {
                scenePanel.DeleteScene(data);
            }, "Generic/ButtonOk", "Generic/ButtonCancel");
        });
        sceneNameInputField.onEndEdit.AddListener((string a) => { ToSceneName(); });
        // The drop index from the drag system goes straight to the panel, which reorders the scene
        // list.
        dragDropSystem.onDragEnd += ((int index) => { scenePanel.UpdateSceneOrder(this, index); });
    }

    public void UpdateUI(string name, string skybox_Url)
    {
        sceneNameInputField.text = name.UnicodeToString();
        if (!string.IsNullOrEmpty(skybox_Url))
        {
            this.currentDownloadingID = DownloadManager.Instance.Download(skybox_Url,
                DownloadHandler.DownloadType.Texture, (float progress) => { },
                (error) =>
                {
                    LogFile.Instance.WriteLog("Error(2) : " + error, true);
                },
                (texObj, catchfile) =>
                {
                    skyboxImg.color = Color.white;
                    Texture2D texture = texObj as Texture2D;
                    if (skyboxImg.texture != null)
                        Destroy(skyboxImg.texture);
                    skyboxImg.texture = texture;
                    currentDownloadingID = -1;
                }, true, AudioType.MPEG, null);
        }
        else
        {
            // An empty URL cancels any pending download, so its late callback cannot put a texture
            // back over the cleared image.
            if (currentDownloadingID != -1)
            {
                DownloadManager.Instance.CancelTask(currentDownloadingID);
                currentDownloadingID = -1;
            }
            if (skyboxImg.texture != null)
                Destroy(skyboxImg.texture);
            skyboxImg.texture = null;
            skyboxImg.color = new Color(19f / 255f, 23f / 255f, 30f / 255f);
        }
    }
    #endregion

    #region private function

    void SwitchScene()
    {
        Engine.EngineStatus.CanvasMode = Engine.EngineCanvasMode.selectMode;
        Engine.EngineStatus.MouseMode = Engine.MouseMode.moveMode;
        scenePanel.SwitchScene(data);
    }
    void SetLock()
    {
        // The cast to object forces a reference comparison, so this item counts as current only
        // when it holds the same SceneData instance.
        header.color = (object)data == (object)Engine.EngineStatus.currentSceneData ? colorBlue : colorDarkGrey;
        // Exactly one delete button is visible: the current scene shows the editor delete button,
        // and every other scene shows the plain delete and enter buttons.
        buttonEditorDelete.gameObject.SetActive((object)data == (object)Engine.EngineStatus.currentSceneData);
        buttonDelete.gameObject.SetActive((object)data != (object)Engine.EngineStatus.currentSceneData);
        buttonEnter.gameObject.SetActive((object)data != (object)Engine.EngineStatus.currentSceneData);
    }
    #endregion

    #region Event

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Only a click count of exactly 2 starts editing; the overlay image is hidden so the input
        // field takes focus.
        if (eventData.clickCount == 2)
        {
            inputFieldPlusImage.gameObject.SetActive(false);
            sceneNameInputField.ActivateInputField();
        }
    }
    public void CopyScene()
    {
        scenePanel.CopyScene(data);
    }
    void ToSceneName()
    {
        // Stores the field's text as typed, puts the overlay image back and raises the engine's
        // scene-change event.
        data.info.name = sceneNameInputField.text;
        inputFieldPlusImage.gameObject.SetActive(true);
        Engine.EngineStatus.OnSceneChange?.Invoke();
    }
    #endregion

    private void OnDestroy()
    {
        scenePanel.OnSceneSelect -= SetLock;
        if (currentDownloadingID != -1)
        {
            DownloadManager.Instance.CancelTask(currentDownloadingID);
        }
    }
}
