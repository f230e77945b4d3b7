/*
 * Draws one row of the target list for the index the scroll list gives it and passes pointer and
 * drag events on to the owning TargetPopup. The thumbnail is downloaded once and cached on the
 * shared item data. OnShow and OnHide bracket each use of the row: OnHide cancels any pending
 * download and resets the visuals, so a reused row starts blank. Targets in use by a project
 * ignore release and drag events but can still be selected.
 */
using Garmetor.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TargetPopupItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public TargetPopup targetPopup = null;

    public TargetPopup.TargetItemData data = null;

    public GameObject loadingImg = null;
    public GameObject snapshotImg = null;

    public Text targetNameText = null;
    public RawImage targetImg = null;
    public List<GameObject> stars = null;
    public GameObject isUsedRoot = null;
    public GameObject selectRoot = null;

    int downloadId = -1;
    Texture2D texture2D;
    void Awake()
    {
        // Needs targetPopup already assigned when Awake runs, since the subscription is made here.
        targetPopup.UpdateTargetUI += SelectUpdate;
    }

    public void OnShow(int id)
    {
        data = targetPopup.GetTargetItemData(id);

        if (data == null)
        {
            targetNameText.text = "資料遺失";
            return;
        }

        loadingImg.SetActive(true);
        snapshotImg.SetActive(false);

        targetNameText.text = data.res.target_name.UnicodeToString();

        // A reused row may still have a download pending for its previous item; cancelling it
        // keeps that callback from writing the old texture.
        if (downloadId != -1)
        {
            DownloadManager.Instance.CancelDownload(downloadId);
            downloadId = -1;
        }

        if (data.sort.tex == null)
        {
            downloadId = DownloadManager.Instance.Download(data.res.image_url, DownloadHandler.DownloadType.Texture, (float progress) => { }, (errorMsg) =>
               {
                   LogFile.Instance.WriteLog("Error(2) : " + errorMsg);
               }, (object texObj, string catchFile) =>
               {
                   // Unity's destroyed-object check, because the row may be gone by the time the
                   // download completes.
                   if (this == null)
                   {
                       return;
                   }
                   var tex = texObj as Texture2D;

                   texture2D = tex;

                   targetImg.texture = texture2D;
                   downloadId = -1;
                   // Cached on the item data, so showing the same entry again reuses the texture
                   // without a download until the list is rebuilt.
                   data.sort.tex = tex;

                   loadingImg.SetActive(false);
                   snapshotImg.SetActive(true);

               });
        }
        else
        {
            targetImg.texture = data.sort.tex;
            loadingImg.SetActive(false);
            snapshotImg.SetActive(true);
        }


        // Lights one star per point of reco_score; a score of 3 turns on stars[0] to stars[2].
        // Reset hides them all before the row is reused.
        for (int i = 0; i < data.res.reco_score; i++)
        {
            stars[i].SetActive(true);
        }

        isUsedRoot.SetActive(data.res.isUse);





    }

    public void OnHide(int id)
    {
        if (downloadId != -1)
        {
            DownloadManager.Instance.CancelDownload(downloadId);
            downloadId = -1;
        }
        Reset();
    }


    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        targetPopup.SelectItem(data);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (data.res.isUse)
            return;

        targetPopup.DeletePreviewObj(data);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (data.res.isUse)
            return;
        targetPopup.CreatePreviewImage(data);
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (data.res.isUse)
            return;
        targetPopup.SetPosToMouse();
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (data.res.isUse)
            return;

        // The button states are recomputed before this row's flag is cleared.
        targetPopup.DeselectItem(data);
        data.sort.isSelect = false;
    }

    void SelectUpdate()
    {
        // Called for every subscribed row on each selection change.
        selectRoot.SetActive(data.sort.isSelect);
    }


    void Reset()
    {
        stars.ForEach(item => item.SetActive(false));
        isUsedRoot.SetActive(false);
        targetNameText.text = "";

        loadingImg.SetActive(true);
        snapshotImg.SetActive(false);
    }
}
