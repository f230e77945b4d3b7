/*
 * Shows one row in a transfer list. DownloadManagerController instantiates the row and calls
 * Setup, which picks upload or download sprites, a resource-type icon, tooltip text and theme
 * colours, and wires the delete button back to the controller by id. The controller then pushes
 * values through updateProgress, which raises the target fill, and Update eases the visible bar
 * toward it each frame. A value of exactly 1 switches the row to its finished icon and sets
 * isDown. isDown decides whether deleting also cancels the transfer and which elements hovering
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class DownloadItem : MonoBehaviour
{
    private DownloadManagerController controller;
    /// <summary>
    /// Id assigned by the controller; the same value keys this row in the controller's dictionary
    /// and is passed to cancelCallback.
    /// </summary>
    private int sid = -1;
    /// <summary>
    /// True once updateProgress receives exactly 1, meaning the transfer has finished.
    /// </summary>
    private bool isDown = false;
    private Action<int> cancelCallback;

    public Text progressText;
    public Text nameText;
    public Image progressBase;
    public Image resourceIcon;
    public Sprite[] iconSprites;
    public Image progressBar;
    public Image finishedIcon;
    public Sprite downloadingImg;
    public Sprite downloadCompleteImg;
    public Sprite uploadingImg;
    public Sprite uploadCompleteImg;
    public Button delectBtn;

    public LocalizeDynamicToolTip localizeDynamicToolTip;

    public ColorMap.ThemeColor normalColorCode;
    public ColorMap.ThemeColor finishColorCode;
    private Color normalColor;
    private Color finishColor;

    public void Setup(DownloadManagerController _controller, DownloadManagerController.Type type, int _sid, string _itemName, string mainType, string subType, Action<int> _cancelCallback, string estimatedTime = "")
    {
        this.controller = _controller;
        this.sid = _sid;
        this.nameText.text = _itemName;
        this.isDown = false;
        this.cancelCallback = _cancelCallback;
        if (type == DownloadManagerController.Type.Download)
        {
            this.progressBase.sprite = this.downloadingImg;
            this.finishedIcon.sprite = this.downloadCompleteImg;
        }
        else if(type == DownloadManagerController.Type.Upload)
        {
            this.progressBase.sprite = this.uploadingImg;
            this.finishedIcon.sprite = this.uploadCompleteImg;
        }

        // Deleting an unfinished row first runs the cancel callback, then asks the controller to
        // drop and destroy the row; a finished row is only removed.
        delectBtn.onClick.AddListener(delegate
        {
            if (!this.isDown)
            {
                Cancel();
            }

            controller.RemoveDownLoadItem(sid);
        });

        ReplaceIcon(mainType,subType);

        if (!string.IsNullOrEmpty(estimatedTime))
        {
            this.localizeDynamicToolTip.path = estimatedTime;
            this.localizeDynamicToolTip.UpdateSize();
        }

        // OnHoverItem uses these parsed theme colours as the delete button tint.
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(normalColorCode), out normalColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(finishColorCode), out finishColor);
    }

    private float targetProgress = 0f;
    private float currentProgress = 0f;
    private void Update()
    {
        // The bar only eases forward. Lerp with deltaTime*0.5 closes a fraction of the remaining
        // gap each frame, so it approaches the target without quite reaching it; at 60 fps that is
        // about 0.8% of the gap per frame.
        if (currentProgress <= targetProgress)
        {
            currentProgress = Mathf.Lerp(currentProgress, targetProgress, Time.deltaTime * 0.5f);
            this.progressBar.fillAmount = currentProgress;
        }
    }

    public void updateProgress(float _progress, string info, string estimatedTime)
    {
        // Only an exact 1 counts as complete; the caller in DownloadManagerController checks the
        // same value.
        if(_progress == 1f)
        {
            this.progressText.gameObject.SetActive(false);
            this.progressBar.gameObject.SetActive(false);
            this.progressBase.gameObject.SetActive(false);
            this.finishedIcon.gameObject.SetActive(true);
            this.isDown = true;
        }

        this.progressText.text = info;

        // Lower or equal values are ignored, so the bar never moves back. On a rise the bar first
        // snaps to the old target: current 0.25, target 0.3 and a new 0.6 give current 0.3 and
        // target 0.6.
        if(_progress > targetProgress)
        {
            currentProgress = targetProgress;
            targetProgress = _progress;
        }

        if (!string.IsNullOrEmpty(estimatedTime))
        {
            this.localizeDynamicToolTip.path = estimatedTime;
            this.localizeDynamicToolTip.UpdateSize();
        }
    }

    public float GetProgress()
    {
        return targetProgress;
    }

    public void Cancel()
    {
        this.cancelCallback?.Invoke(this.sid);
    }

    public bool IsDown()
    {
        return this.isDown;
    }

    /// <summary>
    /// While hovered, the status graphics are hidden so the tinted delete button shows in their
    /// place. Leaving makes the button transparent and shows again the graphics that match the
    /// finished state.
    /// </summary>
    public void OnHoverItem(bool active)
    {
        if (active)
        {
            if (this.isDown)
            {
                this.delectBtn.image.color = this.finishColor;
                this.finishedIcon.gameObject.SetActive(false);
            }
            else
            {
                this.delectBtn.image.color = this.normalColor;
                this.progressBar.gameObject.SetActive(false);
                this.progressBase.gameObject.SetActive(false);
            }
        }
        else
        {
            this.delectBtn.image.color = new Color(1f, 1f, 1f, 0f);
            if (this.isDown)
            {
                this.finishedIcon.gameObject.SetActive(true);
            }
            else
            {
                this.progressBar.gameObject.SetActive(true);
                this.progressBase.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Maps the resource type to a fixed slot of iconSprites, with youtube videos getting their own
    /// slots; any other mainType keeps the icon the prefab already had.
    /// </summary>
    private void ReplaceIcon(string mainType, string subType)
    {
        switch (mainType)
        {
            case "target":
                this.resourceIcon.sprite = this.iconSprites[8];
				break;

			case "model":
                this.resourceIcon.sprite = this.iconSprites[7];
				break;

            case "image":
                this.resourceIcon.sprite = this.iconSprites[2];
				break;
            
            case "audio":
                this.resourceIcon.sprite = this.iconSprites[0];
				break;
            
            case "video":
                if (subType == "youtube")
                    this.resourceIcon.sprite = this.iconSprites[5];
				else
					this.resourceIcon.sprite = this.iconSprites[1];
                
                break;
            
            case "spherical_image":
                this.resourceIcon.sprite = this.iconSprites[3];
				break;
            
            case "spherical_video":
                if (subType == "youtube")
                    this.resourceIcon.sprite = this.iconSprites[6];
                else
                    this.resourceIcon.sprite = this.iconSprites[4];
                break;
        }
    }
}
