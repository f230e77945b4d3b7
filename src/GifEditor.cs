/*
 * Drives a Unity panel for choosing and trimming frame ranges of clips held by a GifManager found
 * under the first selected object. Start builds the UI and wires listeners at once if the manager
 * reports isDecodeDown. Otherwise it shows a disabled placeholder, and Update does the same
 * one-time setup later, guarded by isWatingforGifManager. Every range change, whether it comes
 * from the dropdown, a list row, a drag handle, a text field or refresh, writes frames to the
 * manager and recomputes both handle positions and the bar offsets from them. preData holds the
 * clip that was current when the detail panel opened or a clip was added, and refresh and panel
 * closing read it.
 */
using System.Net.Mime;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inherits Start and OnDestroy from CanFoldEditor and calls both base versions before doing its
/// own work.
/// </summary>
public class GifEditor : CanFoldEditor
{
    /// <summary>
    /// Stays true from Start until the UI has been built and the listeners assigned. Update's setup
    /// block checks and clears it, so InitUI and AssignAction run once, whichever of Start or
    /// Update reaches them.
    /// </summary>
    private bool isWatingforGifManager = true;

    /// <summary>
    /// Set in GetTargetObj to the first entry of Engine.EngineSelection.Objects; gifManager is
    /// looked up among its children.
    /// </summary>
    [HideInInspector]
    public GameObject target;
    /// <summary>
    /// Null when no target was found or the target has no GifManager in its children; Update then
    /// never runs its setup, so the panel stays in its placeholder state.
    /// </summary>
    [HideInInspector]
    public GifManager         gifManager;

    //檔名選單
    [Header("檔名選單")]
    public DropDownExtension nameDropDownExtension;

    //目前檔案區間文字
    [Header("目前檔案區間文字")]
    public Text currentDataPeriodText;

    //詳細按鈕
    [Header("詳細按鈕")]
    public Button detailBtn;

    //詳細root
    [Header("詳細root")]
    public GameObject detailRoot;

    //檔名
    [Header("檔名")]
    public InputFieldPlus nameInputField;

    //新檔框框
    [Header("新檔框框")]
    public Image          newGifOutline;
    public Button         addBtn;
    public Button         refreshBtn;
    public Button         playBtn;
    /// <summary>
    /// Its rect width is the pixel span of the whole clip. Frame f of total T sits at f / T * width
    /// for the start handle. Example: width 400, T 100 and start 25 give x 100.
    /// </summary>
    public Image          progressBarContenter;
    /// <summary>
    /// Serves two roles: its left and right offsets follow the two handles, and Update sets its
    /// fillAmount to the playback fraction inside the range.
    /// </summary>
    public Image          progressBar;
    public AnimationProgressItem minProgressBarItem;
    /// <summary>
    /// Placed at a non-positive x given by (end - total) / total * width. Example: width 400, total
    /// 100 and end 90 give -40; an end equal to total gives 0.
    /// </summary>
    public AnimationProgressItem maxProgressBarItem;
    public InputFieldPlus startTimeInputField;
    public InputFieldPlus endTimeInputField;
    public InputFieldPlus currentTimeInputField;
    public Button         nextFrameBtn;
    public Button         lastFrameBtn;
    
    /// <summary>
    /// playImg is shown while the manager is not in STATE_PLAYING and pauseImg while it is, so the
    /// icon names the action the next click will take.
    /// </summary>
    public Sprite playImg;
    public Sprite pauseImg;

    //文字
    [Header("詳細文字框框")]
    public Transform      gifItemRoot;
    /// <summary>
    /// Template for list rows; each instance is activated after Instantiate, because the copy takes
    /// on the template's active state.
    /// </summary>
    public GameObject           gifItem;
    
    /// <summary>
    /// The clip that was current when the detail panel opened or when AddItem last ran. Refresh
    /// restores its range, and while it is null refresh falls back to gifClipDatas[0], which must
    /// then exist. Closing the panel passes it to RemoveData and resets it to null.
    /// </summary>
    private GifClipData   preData;

    /// <summary>
    /// Order matters here. GetTargetObj must run before the isDecodeDown check. InitUI comes before
    /// AssignAction, so the dropdown is filled and its value set before NameDropdownChange is
    /// attached.
    /// </summary>
    protected override void Start()
    {

        //GifManager存檔結束前不動作
        isWatingforGifManager = true;

        //覆寫面板
        base.Start();

        //获取目标
        GetTargetObj();

        //存檔解析完才初始化
        if (gifManager != null && gifManager.isDecodeDown)
        {
            isWatingforGifManager = false;
            
            InitUI();
            
            //指派按鈕監聽
            AssignAction();
        }
        else
        {
            // Placeholder state while decoding is unfinished: one option, the dropdown and detail
            // button disabled, and range text 0~0. GenerateNameOption clears the options, so this
            // entry goes away when Update later runs InitUI, and Update also re-enables both
            // controls. None of this class's listeners are attached yet; AssignAction adds them
            // later.
            Dropdown.OptionData @default = new Dropdown.OptionData
            {
                text = "讀取中"
            };
            nameDropDownExtension.options.Add(@default);
            nameDropDownExtension.value       = 0;
            nameDropDownExtension.interactable = false;
            detailBtn.interactable            = false;
            currentDataPeriodText.text        = "0~0";
        }
    }

    /**
	 * <summary>
	 * 取得目標物件與GifManager
	 * </summary>
	 */
    private void GetTargetObj()
    {
        // Only the first selected object is used. The Unity boolean test below treats both null
        // and destroyed objects as false, which leaves gifManager unset.
        target = Engine.EngineSelection.Objects[0];

        //核心文件
        if (target)
        {
            gifManager = target.GetComponentInChildren<GifManager>();
        }
    }

    /**
	 * <summary>
	 * UI初始化
	 * </summary>
	 * <param> 沒有參數 </param>
	 */
    private void InitUI()
    {
        //產生名字option
        GenerateNameOption();
        
        //產生gif 檔內容
        GenerateGIFOption();
        
        //區間文字更新
        currentDataPeriodText.text = gifManager.GetStartFrame().ToString() + "~" + 
                                     gifManager.GetEndFrame().ToString();
                
        //細部時間文字初值
        startTimeInputField.text = gifManager.GetStartFrame().ToString();
        // The start and end fields get the manager's frames as text, while the current field goes
        // through UpdateCurrentTime like every other redraw.
        UpdateCurrentTime(gifManager.GetCurrentFrame());
        endTimeInputField.text = gifManager.GetEndFrame().ToString();
                
        //進度條的初值
        RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
        // The start handle's x is start / total * container width, with a float cast first so
        // integer division cannot floor the ratio to 0. Example: start 25, total 100 and width 400
        // give 100.
        rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                            gifManager.GetTotalFrame() * 
                                            progressBarContenter.rectTransform.rect.width, 
                                            rect.anchoredPosition.y);

        // When the range is a single frame, both handles map to the same frame position. The start
        // handle is nudged left by a quarter of its width here and the end handle right by the
        // same amount below, so the two stay apart.
        if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, 
                                                                                rect.anchoredPosition.y);
        }
        
        rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
        // The end handle's x is negative: (end - total) / total * width. Example: end 90, total
        // 100 and width 400 give -40. The drag handler keeps it within -width..0.
        rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - 
                                             gifManager.GetTotalFrame()) / gifManager.GetTotalFrame() * 
                                            progressBarContenter.rectTransform.rect.width, 
                                            rect.anchoredPosition.y);
        
        if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x + rect.sizeDelta.x / 4, 
                                                                                rect.anchoredPosition.y);
        }

        // offsetMin and offsetMax take the handles' x values, so the bar's left edge follows the
        // start handle and its right edge follows the end handle. This pair of writes is repeated
        // after every handle move in the class.
        progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
        progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
        
        //播放按鈕圖示初值
        if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
        {
            playBtn.image.sprite = playImg;
        }
        else
        {
            playBtn.image.sprite = pauseImg;
        }
    }
    
    /**
	 * <summary>
	 * 產生名字選項
	 * </summary>
	 * <param> 沒有參數 </param>
	 */
    private void GenerateNameOption()
    {
        // Rebuilds the options in gifClipDatas order, so a dropdown index is a list index, which
        // NameDropdownChange relies on. The selected value becomes the last clip with isActive
        // set; if none is active, value keeps its previous index. Callers that run after
        // AssignAction detach NameDropdownChange around this call.
        nameDropDownExtension.options.Clear();
        
        for (int i = 0; i < gifManager.gifClipDatas.Count; i++)
        {
            var option = new Dropdown.OptionData
            {
                text = gifManager.gifClipDatas[i].clipName
            };
            
            nameDropDownExtension.options.Add(option);

            if (gifManager.gifClipDatas[i].isActive)
            {
                nameDropDownExtension.value = i;
            }
        }
     }

    /**
	 * <summary>
	 * 產生Gif詳細內容
	 * </summary>
	 * <param> 沒有參數 </param>
	 */
    private void GenerateGIFOption()
    {
        // Adds one row per clip under gifItemRoot without removing existing rows. It is called
        // only from InitUI, which runs once per editor. Each row gets its clip through Setup and
        // two handlers that capture this editor.
        foreach (GifClipData data in gifManager.gifClipDatas)
        {
            GameObject _go = Instantiate(gifItem, gifItemRoot);
            _go.SetActive(true);

            _go.GetComponent<GifItem>().Setup(data);

            //指派動作 Lamda
            _go.GetComponent<GifItem>().onSelect += ((dat) =>
            {

                // Selecting a row applies dat's startTime and endTime as the manager's range and
                // rewinds the current frame to the start. It then redraws the fields, handles, bar
                // and play icon. Unlike the matching handler in AddItem, this one leaves
                // currentDataPeriodText as it was.
                gifManager.SetStartFrame(dat.startTime);
                gifManager.SetEndFrame(dat.endTime);
                gifManager.SetCurrentFrame(dat.startTime);

                startTimeInputField.text = gifManager.GetStartFrame().ToString();
                UpdateCurrentTime(gifManager.GetCurrentFrame());
                endTimeInputField.text = gifManager.GetEndFrame().ToString();
                
                RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                                    gifManager.GetTotalFrame() * 
                                                    progressBarContenter.rectTransform.rect.width, 
                                                    rect.anchoredPosition.y);

                if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
                {
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, 
                                                        rect.anchoredPosition.y);
                }
        
                rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - gifManager.GetTotalFrame()) / 
                                                    gifManager.GetTotalFrame() * 
                                                    progressBarContenter.rectTransform.rect.width, 
                                                    rect.anchoredPosition.y);

                if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
                {
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 
                                                        rect.anchoredPosition.y);
                }

                progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                    GetComponent<RectTransform>().anchoredPosition.x, 0);
                progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                    GetComponent<RectTransform>().anchoredPosition.x, 0);
                
                if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
                {
                    playBtn.image.sprite = playImg;
                }
                else
                {
                    playBtn.image.sprite = pauseImg;
                }
            });

            //刪除 Lamda
            _go.GetComponent<GifItem>().onDelete += ((dat) =>
            {
                // DeleteData runs first so the rebuilt options no longer include the clip. The
                // listener is detached during the rebuild so that setting the dropdown value does
                // not switch clips. The row's GameObject is not touched here.
                gifManager.DeleteData(dat);
                nameDropDownExtension.onValueChanged.RemoveListener(NameDropdownChange);
                GenerateNameOption();
                nameDropDownExtension.onValueChanged.AddListener(NameDropdownChange);
            });
        }
    }

    /**
    * <summary>
    * 指派按鈕監聽
    * </summary>
    * <param> 沒有參數 </param>
    */
    private void AssignAction()
    {

        //播放play監聽
        playBtn.onClick.AddListener(() =>
        {
            // Toggles on the manager's reported state rather than on the icon, then sets the icon
            // to the opposite action.
            if (gifManager.GetCurrentState() == ProGifPlayerComponent.PlayerState.STATE_PLAYING)
            {
                gifManager.Pause();
                playBtn.image.sprite = playImg;
            }
            else
            {
                gifManager.Resume();
                playBtn.image.sprite = pauseImg;
            }
        });
        
        //重新整理 refresh
        refreshBtn.onClick.AddListener(() =>
        {
            // Restores the range saved in preData, or the first clip's range when preData is null.
            // Example: preData 10..40 sets start 10, current 10 and end 40 and rewrites the start
            // and end fields; Update redraws the current field on the next frame.
            int preStart = preData == null ?  gifManager.gifClipDatas[0].startTime : preData.startTime;
            int preEnd = preData == null ?  gifManager.gifClipDatas[0].endTime : preData.endTime;
            
            gifManager.SetStartFrame(preStart);
            gifManager.SetCurrentFrame(preStart);
            gifManager.SetEndFrame(preEnd);
            startTimeInputField.text = preStart.ToString();
            endTimeInputField.text = preEnd.ToString();
            
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)preStart / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (preStart == gifManager.GetEndFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, 
                                                    rect.anchoredPosition.y);
            }
        
            rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)(preEnd - gifManager.GetTotalFrame()) / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);
            
            if (preEnd == gifManager.GetStartFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x + rect.sizeDelta.x / 4, 
                                                    rect.anchoredPosition.y);
            }

            progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
            progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
       });

        // value is the requested x of the start handle in container pixels, clamped to 0..width.
        // The positions written inside the clamp branches are overwritten by the snap below, so
        // only the clamped value carries on.
        minProgressBarItem.OnDrag += value =>
        {
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            
            if (value < 0)
            {
                value = 0;
                rect.anchoredPosition = new Vector2(value, rect.anchoredPosition.y);
            }
            else if (value > progressBarContenter.rectTransform.rect.width)
            {
                value = progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value, rect.anchoredPosition.y);
            }

            // Truncation picks the frame at or left of the pointer, and the handle snaps to that
            // frame's exact x. Example: width 400, total 100 and value 130 give 32.5, which
            // truncates to 32 and snaps to x 128. A value equal to width yields total, which the
            // next check pulls back to the end frame.
            var startframe = (int)(value / progressBarContenter.rectTransform.rect.width *
                gifManager.GetTotalFrame());
            rect.anchoredPosition = new Vector2((float)startframe / gifManager.GetTotalFrame() *
                progressBarContenter.rectTransform.rect.width, rect.anchoredPosition.y);

            // The start may reach the manager's end but not pass it. At equality the handle sits a
            // quarter of its width left of the end's x, matching the one-frame layout used
            // elsewhere.
            if (startframe >= gifManager.GetEndFrame())
            {
                startframe = gifManager.GetEndFrame();
                value = (float)startframe / gifManager.GetTotalFrame() *
                    progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value - rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }

            // SetStartFrame(string) reapplies the 0..end-field clamp, repositions the handle and
            // stores the frame in the manager, so drags and typed input share one path.
            startTimeInputField.text = startframe.ToString();
            SetStartFrame(startframe.ToString());
            
            progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
            progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);

        };

        maxProgressBarItem.OnDrag += value =>
        {
            RectTransform rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();

            // The end handle lives at non-positive x: 0 is the last frame position and -width the
            // first, so this clamp mirrors the start handle's.
            if (value > 0)
            {
                value = 0;
                rect.anchoredPosition = new Vector2(value, rect.anchoredPosition.y);
            }
            else if (value < -progressBarContenter.rectTransform.rect.width)
            {
                value = -progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value, rect.anchoredPosition.y);
            }

            // The frame is total plus the truncated negative offset. The cast truncates
            // toward zero. Example: width 400, 100 frames, x -40 gives 100 + (-10) = 90.
            var endframe = gifManager.GetTotalFrame() + (int)(value / 
                progressBarContenter.rectTransform.rect.width * gifManager.GetTotalFrame());
            // Snaps the handle to the truncated frame's x. A value of 0 gives an endframe equal to
            // total, which SetEndFrame below clamps to total - 1 before re-placing the handle. For
            // example, total 100 and width 400 leave the handle at x -4.
            rect.anchoredPosition = new Vector2((float)(endframe - gifManager.GetTotalFrame()) / 
                    gifManager.GetTotalFrame() * progressBarContenter.rectTransform.rect.width,
                rect.anchoredPosition.y);

            // The end may reach the manager's start but not fall below it. At equality the handle
            // sits a quarter of its width right of the start's x.
            if (endframe <= gifManager.GetStartFrame())
            {
                endframe = gifManager.GetStartFrame();
                value = (float)(endframe - gifManager.GetTotalFrame()) / gifManager.GetTotalFrame() *
                    progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value + rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }
            
            // SetEndFrame(string) applies the total - 1 and start-field clamps and stores the end
            // in the manager, so drags and typed values share the same limits.
            endTimeInputField.text = endframe.ToString();
            SetEndFrame(endframe.ToString());
            
            progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
            progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);

        };

        //訊息監聽
        startTimeInputField.onEndEdit.AddListener(SetStartFrame);
        // Edits apply only when a field's edit ends, not on each keystroke; each handler validates
        // the text and then restores or clamps it.
        currentTimeInputField.onEndEdit.AddListener(SetCurrentTime);
        endTimeInputField.onEndEdit.AddListener(SetEndFrame);
        
        nextFrameBtn.onClick.AddListener(() =>
        {

            // Steps one frame at a time inside the current range without wrapping. At the end
            // frame the next button does nothing, and at the start frame the last button does
            // nothing.
            if (gifManager.GetCurrentFrame() + 1 <= gifManager.GetEndFrame())
            {
                gifManager.SetCurrentFrame(gifManager.GetCurrentFrame() + 1);
            }
        });
        
        lastFrameBtn.onClick.AddListener(() =>
        {

            if (gifManager.GetCurrentFrame() - 1 >= gifManager.GetStartFrame())
            {
                gifManager.SetCurrentFrame(gifManager.GetCurrentFrame() - 1);
            }
        });
        
        //詳細與新增按鈕監聽
        detailBtn.onClick.AddListener(SwitchDetail);
        // AddItem is attached directly and checks the name field itself before doing anything.
        addBtn.onClick.AddListener(AddItem);
        
        //中心下拉選單監聽
        nameDropDownExtension.onValueChanged.AddListener(NameDropdownChange);
    }
    
    /**
	 * <summary>
	 * 名字下拉選單監聽action
	 * </summary>
	 */
    private void NameDropdownChange(int value)
    {
        // If the detail panel is open, invoking its button runs SwitchDetail's closing branch
        // first. That hands preData to RemoveData and hides the panel before the chosen clip
        // becomes current.
        if (detailRoot.activeSelf)
        {
            detailBtn.onClick.Invoke();
        }
        
        // value indexes gifClipDatas directly, which relies on GenerateNameOption having built the
        // options in list order.
        gifManager.SetCurrentData(gifManager.gifClipDatas[value]);
        
        // The period text and fields are read back from the manager, so they show whatever range
        // SetCurrentData applied.
        currentDataPeriodText.text = gifManager.GetStartFrame().ToString() + "~" + 
                    gifManager.GetEndFrame().ToString();
        
        startTimeInputField.text = gifManager.GetStartFrame().ToString();
        UpdateCurrentTime(gifManager.GetCurrentFrame());
        endTimeInputField.text = gifManager.GetEndFrame().ToString();
                
        //progress bar reset
        RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                            gifManager.GetTotalFrame() * 
                                            progressBarContenter.rectTransform.rect.width, 
                                            rect.anchoredPosition.y);

        if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, rect.anchoredPosition.y);
        }
        
        rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - gifManager.GetTotalFrame()) / 
                                            gifManager.GetTotalFrame() * 
                                            progressBarContenter.rectTransform.rect.width, 
                                            rect.anchoredPosition.y);

        if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y);
        }

        progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
        progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
        
        //btn icon reset
        if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
        {
            playBtn.image.sprite = playImg;
        }
        else
        {
            playBtn.image.sprite = pauseImg;
        }
    }

    /**
	 * <summary>
	 * 詳細面板開關
	 * </summary>
	 * <param> 沒有參數 </param>
	 */
    private void SwitchDetail()
    {
        // Branches on the panel's state before the toggle at the end. Closing hands preData to
        // RemoveData and clears it, so a later refresh falls back to the first clip. Opening
        // records the current clip in preData and then calls CopyData. Both branches then redraw
        // the fields, handles, bar and icon from the manager in the same way.
        if (detailRoot.activeSelf)
        {
            //Gif
            gifManager.RemoveData(preData);
            preData = null;
            
            //細部時間文字初值
            startTimeInputField.text = gifManager.GetStartFrame().ToString();
            UpdateCurrentTime(gifManager.GetCurrentFrame());
            endTimeInputField.text = gifManager.GetEndFrame().ToString();
            
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, 
                                                    rect.anchoredPosition.y);
            }
        
            rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - gifManager.GetTotalFrame()) / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y);
            }

            progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
            progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);

            if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
            {
                playBtn.image.sprite = playImg;
            }
            else
            {
                playBtn.image.sprite = pauseImg;
            }
        }
        else
        {
            //Gif
            preData = gifManager.currentData;
            // preData is captured before CopyData, so it refers to the clip that was current when
            // the panel opened.
            gifManager.CopyData();
            
            //細部時間文字初值
            startTimeInputField.text = gifManager.GetStartFrame().ToString();
            UpdateCurrentTime(gifManager.GetCurrentFrame());
            endTimeInputField.text = gifManager.GetEndFrame().ToString();
            
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }
        
            rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - gifManager.GetTotalFrame()) / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);
            
            if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y);
            }

            progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
            progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);

            if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
            {
                playBtn.image.sprite = playImg;
            }
            else
            {
                playBtn.image.sprite = pauseImg;
            }
        }
        
        // Toggled after the redraw, so the activeSelf test above saw the state from before the
        // click.
        detailRoot.SetActive(!detailRoot.activeSelf);
    }

    private void SetStartFrame(string value)
    {
        // Shared by the start field's end-edit event and the start handle's drag. A valid number
        // is clamped to the range 0..end-field value, and any corrected text is written back. An
        // unparsable entry reverts to the manager's start. Both paths place the handle from the
        // frame and then store that frame.
        var parseInt = 0;

        if (int.TryParse(value, out parseInt))
        {
            // Example: with the end field at 40, an entry of 55 is clamped to 40 and "40" is
            // copied into the start field; an entry of -3 becomes 0. The end field must hold
            // integer text, since int.Parse throws FormatException otherwise.
            if (parseInt < 0)
            {
                parseInt = 0;
                startTimeInputField.text = "0";
            }
            else if (parseInt > int.Parse(endTimeInputField.text))
            {
                parseInt = int.Parse(endTimeInputField.text);
                startTimeInputField.text = endTimeInputField.text;
            }
            
            // In-range entries keep their text as typed; only the parsed number drives the handle
            // and the manager.
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)parseInt / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            // A start equal to the end is allowed; this check only shifts the handle left by a
            // quarter of its width. Example: end 40, total 100 and width 400 give x 160 minus a
            // quarter of the handle width.
            if (parseInt >= gifManager.GetEndFrame())
            {
                parseInt = gifManager.GetEndFrame();
                float value1 = (float)parseInt / gifManager.GetTotalFrame() * 
                               progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value1 - rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }

            gifManager.SetStartFrame(parseInt);
        }
        else
        {
            // Unparsable text, including an empty field, restores the manager's current start both
            // in the field and on the handle.
            parseInt = gifManager.GetStartFrame();
            startTimeInputField.text = parseInt.ToString();
            
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)parseInt / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);
            if (parseInt >= gifManager.GetEndFrame())
            {
                parseInt = gifManager.GetEndFrame();
                float value1 = (float)parseInt / gifManager.GetTotalFrame() 
                               * progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value1 - rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }
            
            gifManager.SetStartFrame(parseInt);
        }

        progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
        progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
    }
    
    private void SetEndFrame(string value)
    {
        // Mirrors SetStartFrame for the end: a valid number is clamped to start-field value..total
        // - 1, with corrected text written back; otherwise the manager's end is restored. Example:
        // with total 100, an entry of 150 becomes 99; with the start field at 20, an entry of 5
        // becomes 20. int.Parse needs the start field to hold integer text.
        var parseInt = 0;
        if (int.TryParse(value, out parseInt))
        {
            if (parseInt > gifManager.GetTotalFrame() - 1)
            {
                parseInt = gifManager.GetTotalFrame() - 1;
                endTimeInputField.text = parseInt.ToString();
            }
            else if (parseInt < int.Parse(startTimeInputField.text))
            {
                parseInt = int.Parse(startTimeInputField.text);
                endTimeInputField.text = startTimeInputField.text;
            }
            
            RectTransform rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)(parseInt - gifManager.GetTotalFrame()) / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            // At or below the manager's start, the handle sits a quarter of its width right of the
            // start's x, the end-side partner of the start handle's left nudge.
            if (parseInt <= gifManager.GetStartFrame())
            {
                parseInt = gifManager.GetStartFrame();
                float value1 = (float)(parseInt - gifManager.GetTotalFrame()) / gifManager.GetTotalFrame() 
                               * progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value1 + rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }
                        
            gifManager.SetEndFrame(parseInt);
        }
        else
        {
            // Unlike the valid branch, this one always writes the restored frame back into the
            // field, replacing the unparsable text.
            parseInt = gifManager.GetEndFrame();
            
            RectTransform rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)(parseInt - gifManager.GetTotalFrame()) / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (parseInt <= gifManager.GetStartFrame())
            {
                parseInt = gifManager.GetStartFrame();
                float value1 = (float)(parseInt - gifManager.GetTotalFrame()) / gifManager.GetTotalFrame() 
                               * progressBarContenter.rectTransform.rect.width;
                rect.anchoredPosition = new Vector2(value1 + rect.sizeDelta.x / 4, rect.anchoredPosition.y);
            }
            
            endTimeInputField.text = parseInt.ToString();
            gifManager.SetEndFrame(parseInt);
        }

        progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
        progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
            GetComponent<RectTransform>().anchoredPosition.x, 0);
    }

    private void SetCurrentTime(string value)
    {
        var parseInt = 0;
        // Accepts a frame only inside the manager's start..end range. Anything else, including
        // unparsable text, resets the field to the manager's current frame. Example: with range
        // 10..40, an entry of 50 shows the current frame again and does not move playback.
        if (int.TryParse(value, out parseInt))
        {
            if (parseInt >= gifManager.GetStartFrame() && parseInt <= gifManager.GetEndFrame())
            {
                currentTimeInputField.text = value;
                
                gifManager.SetCurrentFrame(parseInt);
            }
            else
            {
                UpdateCurrentTime(gifManager.GetCurrentFrame());
            }
        }
        else
        {
            UpdateCurrentTime(gifManager.GetCurrentFrame());
        }
    }

    private void Update()
    {
        if (gifManager != null && gifManager.isDecodeDown)
        {
            // Bar fill is the playback position as a fraction of the range span. Example: current
            // 25, start 10 and end 40 give 15 / 30 = 0.5.
            progressBar.fillAmount =
                (float)(gifManager.GetCurrentFrame() - gifManager.GetStartFrame()) /
                (gifManager.GetEndFrame() - gifManager.GetStartFrame());

            // The field is rewritten every frame while decoding is done, except while the user
            // is editing it.
            if (!currentTimeInputField.isFocused)
            {
                UpdateCurrentTime(gifManager.GetCurrentFrame());
            }

        }
        
        //GifManager 存檔時間結束
        if (isWatingforGifManager && gifManager != null && gifManager.isDecodeDown)
        {
            // One-time setup once decoding finishes after Start. It clears the flag, enables the
            // two controls Start disabled, then runs the same InitUI and AssignAction pair as
            // Start. RefreshShownValue redraws the dropdown caption for the value
            // GenerateNameOption chose.
            isWatingforGifManager = false;
            
            nameDropDownExtension.interactable = true;
            detailBtn.interactable            = true;
            
            InitUI();
            
            //指派按鈕監聽
            AssignAction();
            
            nameDropDownExtension.RefreshShownValue();
        }
    }

    private void UpdateCurrentTime(int time)
    {
        // Used by every path that redraws the current field; SetCurrentTime's accept branch is the
        // one place that writes the field directly.
        currentTimeInputField.text = time.ToString();
        
    }
    
    private void AddItem()
    {
        //確定是否有輸入檔名
        if (!string.IsNullOrEmpty(nameInputField.text))
        {
            // A name is required. With one, the current clip takes that name and gets a new row
            // wired like those in GenerateGIFOption, and it becomes preData. The dropdown is then
            // rebuilt with NameDropdownChange detached, and CopyData runs last. Without a name,
            // only the outline colour changes.
            gifManager.currentData.clipName = nameInputField.text;
            
            GameObject _go = Instantiate(gifItem, gifItemRoot);
            _go.SetActive(true);
            
            // preData now points at the just-named clip, so a refresh restores its range.
            preData = gifManager.currentData;
            
            _go.GetComponent<GifItem>().Setup(gifManager.currentData);
            //指派動作 Lamda
            _go.GetComponent<GifItem>().onSelect += ((dat) =>
            {

                // Same as the row handler in GenerateGIFOption, except that the period text is
                // also updated from the manager's new range.
                gifManager.SetStartFrame(dat.startTime);
                gifManager.SetEndFrame(dat.endTime);
                gifManager.SetCurrentFrame(dat.startTime);

                currentDataPeriodText.text = gifManager.GetStartFrame() + "~" + 
                                             gifManager.GetEndFrame();
                
                startTimeInputField.text = gifManager.GetStartFrame().ToString();
                UpdateCurrentTime(gifManager.GetCurrentFrame());
                endTimeInputField.text = gifManager.GetEndFrame().ToString();
                
                RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                                    gifManager.GetTotalFrame() *
                                                    progressBarContenter.rectTransform.rect.width, 
                                                    rect.anchoredPosition.y);

                if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
                {
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, 
                                                        rect.anchoredPosition.y);
                }
        
                rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - 
                                                     gifManager.GetTotalFrame()) / gifManager.GetTotalFrame() *
                                                    progressBarContenter.rectTransform.rect.width, 
                                                    rect.anchoredPosition.y);

                if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
                {
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y);
                }

                progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                    GetComponent<RectTransform>().anchoredPosition.x, 0);
                progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                    GetComponent<RectTransform>().anchoredPosition.x, 0);

                if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
                {
                    playBtn.image.sprite = playImg;
                }
                else
                {
                    playBtn.image.sprite = pauseImg;
                }
            });

            //刪除 Lamda
            _go.GetComponent<GifItem>().onDelete += ((dat) =>
            {
                gifManager.DeleteData(dat);
                nameDropDownExtension.onValueChanged.RemoveListener(NameDropdownChange);
                GenerateNameOption();
                nameDropDownExtension.onValueChanged.AddListener(NameDropdownChange);
            });
            
            // Detach and reattach by method group. Delegates for the same method and target
            // compare equal, so RemoveListener finds the one AssignAction added. Any change event
            // raised while GenerateNameOption sets the value therefore cannot reach
            // NameDropdownChange.
            nameDropDownExtension.onValueChanged.RemoveListener(NameDropdownChange);
            
            GenerateNameOption();
            
            nameDropDownExtension.onValueChanged.AddListener(NameDropdownChange);
            
            // CopyData is called after preData was set, the same order as in SwitchDetail's
            // opening branch.
            gifManager.CopyData();
        }
        else
        {
            // Color.red only seeds the variable. On success TryParseHtmlString writes the parsed
            // colour into it, and that colour is applied to the outline as a prompt for the
            // missing name.
            Color color = Color.red;
            ColorUtility.TryParseHtmlString("#F03D3D", out color);
            newGifOutline.color = color;
        }
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        // On teardown with the detail panel still open, SwitchDetail's closing work is repeated:
        // preData goes to RemoveData, and the fields, handles, bar and icon are redrawn. preData
        // is not cleared and the panel is not hidden here.
        if (detailRoot.activeSelf)
        {
            //Gif
            gifManager.RemoveData(preData);
            
            //細部時間文字初值
            startTimeInputField.text = gifManager.GetStartFrame().ToString();
            UpdateCurrentTime(gifManager.GetCurrentFrame());
            endTimeInputField.text = gifManager.GetEndFrame().ToString();
            
            RectTransform rect = minProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)gifManager.GetStartFrame() / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (gifManager.GetStartFrame() == gifManager.GetEndFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - rect.sizeDelta.x / 4, 
                                                    rect.anchoredPosition.y);
            }
        
            rect = maxProgressBarItem.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2((float)(gifManager.GetEndFrame() - gifManager.GetTotalFrame()) / 
                                                gifManager.GetTotalFrame() * 
                                                progressBarContenter.rectTransform.rect.width, 
                                                rect.anchoredPosition.y);

            if (gifManager.GetEndFrame() == gifManager.GetStartFrame())
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y);
            }

            progressBar.rectTransform.offsetMin = new Vector2(minProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);
            progressBar.rectTransform.offsetMax = new Vector2(maxProgressBarItem.gameObject.
                GetComponent<RectTransform>().anchoredPosition.x, 0);

            if (gifManager.GetCurrentState() != ProGifPlayerComponent.PlayerState.STATE_PLAYING)
            {
                playBtn.image.sprite = playImg;
            }
            else
            {
                playBtn.image.sprite = pauseImg;
            }
        }
    }
}
