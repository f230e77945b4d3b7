/*
 * Keeps the panel that lists active transfers. AddDownLoadItem instantiates a DownloadItem row
 * under an incrementing id, UpdateItemProgress forwards progress to it, and RemoveDownLoadItem,
 * Close and Dispose destroy rows. The processing counter tracks rows not yet finished and drives
 * the localized count text. Each change to the list recomputes the scroll view height and then
 * runs UpdateUI so the layout is refreshed. Instance is assigned in Start, so it stays null until
 * this component has started.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;

public class DownloadManagerController : MonoBehaviour
{
    /// <summary>
    /// Last id handed out; it is incremented before each add, so the first row gets 1 when it
    /// starts at 0.
    /// </summary>
    public int index;

    public DownloadManager manager;

    public Dictionary<int, DownloadItem> downloadList = new Dictionary<int, DownloadItem>();
    
    public Button closeBtn;
    public Button minimizeBtn;

    public GameObject downloadItem;
    public Transform downloadItemRoot;
    public Transform closeRoot;
    public GameObject root;

    public Text loadingProgressText;
    public RectTransform scrollViewRect;
    
    /// <summary>
    /// Number of rows not yet at progress 1. It rises on add, falls on completion or on removal of
    /// an unfinished row, and is reset to 0 when Close or Dispose cancels everything.
    /// </summary>
    private int processing = 0;

    public static DownloadManagerController Instance
    {
        get; private set;
    }

    private void Start()
    {
        Instance = this;
        this.minimizeBtn.onClick.AddListener(MinimizeContent);
        this.closeBtn.onClick.AddListener(delegate
        {
            this.Close(() => { }, () => { });
        });
    }

    public int AddDownLoadItem(Type type, string name, string mainType, string subType, Action<int> _cancelCallback = null, string estimatedTime = "")
    {
        if (!this.root.activeSelf)
        {
            this.root.SetActive(true);
        }

        this.index += 1;
        this.processing++;

        GameObject tempObject = Instantiate(this.downloadItem, this.downloadItemRoot);
        var tempDownloadItem = tempObject.GetComponent<DownloadItem>();
        tempDownloadItem.Setup(this, type, index, name, mainType, subType, _cancelCallback, estimatedTime);
        tempObject.transform.localScale = Vector3.one;
        this.downloadList.Add(this.index, tempDownloadItem);        

        this.closeRoot.gameObject.SetActive(true);

        // Height for up to six rows is 46 per unfinished row, 32 per finished row, plus one unit
        // between rows: 3 rows with 2 unfinished give 46*2 + 32*1 + 2 = 126. Beyond six rows the
        // height is fixed at 197.
        this.scrollViewRect.sizeDelta = this.downloadList.Count <= 6? new Vector2(248f, 46f * this.processing + 32f * (this.downloadList.Count - this.processing) + this.downloadList.Count - 1 ) : new Vector2(248f, 197f);

        if (this.processing > 0)
        {
            // The term is set on every add, which also replaces an earlier finished message.
            this.loadingProgressText.GetComponent<Localize>().Term = "Msg/UploadingProgress";
            this.loadingProgressText.GetComponent<LocalizationParamsManager>().SetParameterValue("Value", this.processing.ToString(), true);
        }

        StartCoroutine(UpdateUI(null));

        return this.index;
    }

    public void UpdateItemProgress(int id, float progress, string info, string estimatedTime = "")
    {        
        if (this.downloadList.ContainsKey(id))
        {
            // Completion swaps the tooltip term for Msg/Down and lowers the count before the text
            // is refreshed.
            if (progress == 1f)
            {
                downloadList[id].updateProgress(progress, info, "Msg/Down");
                this.processing--;
                if (this.processing > 0)
                {
                    this.loadingProgressText.GetComponent<LocalizationParamsManager>().SetParameterValue("Value", this.processing.ToString(), true);
                }
                else
                {
                    this.loadingProgressText.GetComponent<Localize>().Term = "Msg/UploadingFinished";
                }
                
                // Height is only recomputed while the list is expanded; MinimizeContent keeps it
                // at 0 otherwise and recomputes it when the list is reopened.
                if (this.closeRoot.gameObject.activeSelf)
                {
                    this.scrollViewRect.sizeDelta = this.downloadList.Count <= 6 ? new Vector2(248f, 46f * this.processing + 32f * (this.downloadList.Count - this.processing) + this.downloadList.Count - 1) : new Vector2(248f, 197f);

                    StartCoroutine(UpdateUI(null));
                }
            }
            else
            {
                this.downloadList[id].updateProgress(progress, info, estimatedTime);
            }
        }
    }

    public void RemoveDownLoadItem(int id)
    {
        if (this.downloadList.ContainsKey(id))
        {
            // A row not yet at exactly 1 still counts as processing, so removing it lowers the
            // count; GetProgress returns the target value, not the eased bar value.
            if (this.downloadList[id].GetProgress() != 1f)
            {
                this.processing--;
                if (this.processing > 0)
                {
                    this.loadingProgressText.GetComponent<LocalizationParamsManager>().SetParameterValue("Value", this.processing.ToString(), true);
                }
                else
                {
                    this.loadingProgressText.GetComponent<Localize>().Term = "Msg/UploadingFinished";
                }
            }
            
            Destroy(this.downloadList[id].gameObject);
            
            this.downloadList.Remove(id);

            this.scrollViewRect.sizeDelta = this.downloadList.Count <= 6 ? new Vector2(248f, 46f * this.processing + 32f * (this.downloadList.Count - this.processing) + this.downloadList.Count - 1) : new Vector2(248f, 197f);
            
            // The root is hidden only after the layout pass, and only once the last row is gone.
            StartCoroutine(UpdateUI(delegate
            {
                this.root.SetActive(this.downloadList.Count > 0);
            }));
        }
    }
	
    /// <summary>
    /// Disables the root's ContentSizeFitter for one frame and re-enables it on the next, so the
    /// panel size is recomputed after rows were added, resized or destroyed (Destroy only takes
    /// effect at the end of the frame). The callback runs after that.
    /// </summary>
    private IEnumerator UpdateUI(Action callback)
    {
        yield return null;
        this.root.GetComponent<ContentSizeFitter>().enabled = false;

        yield return null;
        this.root.GetComponent<ContentSizeFitter>().enabled = true;
        callback?.Invoke();
    }

    /// <summary>
    /// Toggles the expanded list. The minimize button is rotated 180 degrees while the list is
    /// collapsed, and the scroll view height goes to 0 or back to the computed value.
    /// </summary>
    private void MinimizeContent()
    {
        this.closeRoot.gameObject.SetActive(!this.closeRoot.gameObject.activeSelf);
        this.minimizeBtn.transform.localRotation = this.closeRoot.gameObject.activeSelf ? Quaternion.Euler(Vector3.zero) : Quaternion.Euler(new Vector3(0, 0, 180));
        if (this.closeRoot.gameObject.activeSelf)
        {
            this.scrollViewRect.sizeDelta = this.downloadList.Count <= 6 ? new Vector2(248f, 46f * this.processing + 32f * (this.downloadList.Count - this.processing) + this.downloadList.Count - 1) : new Vector2(248f, 197f);
        }
        else
        {
            this.scrollViewRect.sizeDelta = new Vector2(248f, 0f);
        }

        StartCoroutine(UpdateUI(null));
    }

    public void Close(Action successCallback, Action cancelCallback)
    {
        // With unfinished rows on a visible panel, the user must confirm first. If the panel is
        // hidden, successCallback runs at once and the rows are left as they are.
        if (this.processing > 0)
        {
            if (this.root.activeSelf)
            {
                PopupView.ShowAlarmPopup(LocalizationManager.GetTranslation("Msg/CancelDownloadConfirm"), "Generic/TitleWarning", delegate ()
                {
                    foreach (var entry in this.downloadList)
                    {
                        // Destroy is deferred to the end of the frame, so the component can still
                        // be asked IsDown and Cancel right after.
                        Destroy(entry.Value.gameObject);
                        if (!entry.Value.IsDown())
                        {
                            entry.Value.Cancel();
                        }
                    }

                    this.downloadList.Clear();
                    this.processing = 0;
                    StartCoroutine(UpdateUI(delegate
                    {
                        this.root.SetActive(this.downloadList.Count > 0);
                        successCallback();
                    }));
                }, "Generic/ButtonContinue", delegate ()
                {
                    cancelCallback();
                }, "Generic/ButtonCancel");
            }
            else
            {
                successCallback();
            }
        }
        else
        {
            if (this.root.activeSelf)
            {
                foreach (var entry in this.downloadList)
                {
                    Destroy(entry.Value.gameObject);
                }

                this.downloadList.Clear();
                StartCoroutine(UpdateUI(delegate
                {
                    this.root.SetActive(this.downloadList.Count > 0);
                    successCallback();
                }));
            }
            else
            {
                successCallback();
            }
        }
    }

    /// <summary>
    /// Same teardown as Close but without the confirmation popup or callbacks: unfinished rows are
    /// cancelled, all rows are destroyed and the root is hidden. Nothing happens while the root is
    /// inactive.
    /// </summary>
    public void Dispose()
    {
        if (this.processing > 0)
        {
            if (this.root.activeSelf)
            {
                foreach (var entry in this.downloadList)
                {
                    Destroy(entry.Value.gameObject);
                    if (!entry.Value.IsDown())
                    {
                        entry.Value.Cancel();
                    }
                }

                this.downloadList.Clear();
                this.processing = 0;
                StartCoroutine(UpdateUI(delegate
                {
                    this.root.SetActive(this.downloadList.Count > 0);
                }));
            }
        }
        else
        {
            if (this.root.activeSelf)
            {
                foreach (var entry in this.downloadList)
                {
                    Destroy(entry.Value.gameObject);
                }

                this.downloadList.Clear();
                StartCoroutine(UpdateUI(delegate
                {
                    this.root.SetActive(this.downloadList.Count > 0);
                }));
            }
        }
    }

    /// <summary>
    /// Chooses which progress and finished sprites DownloadItem.Setup uses.
    /// </summary>
    public enum Type
    {
        Download,
        Upload
    }
}
