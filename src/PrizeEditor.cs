/*
 * Edits one scratch-card award as a row inside ScratchCardEditor: its target image, probability,
 * scale type and whether it is the award being previewed. Setup stores the award and the owning
 * editor, awaits Init to fill the widgets from the award, and only then attaches listeners. Each
 * listener writes into the award and calls back into the editor to refresh the scratcher preview,
 * the remaining-probability total or the prize list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Engine;
using UnityEngine;
using UnityEngine.UI;

public class PrizeEditor : MonoBehaviour
{
    public Toggle foldupToggle;
    public List<GameObject> prizeRoots;
    public Button deleteBtn;
    public Button TargetBtn;
    public RawImage TargetImg;
    public Toggle TargetToggle;
    public InputFieldPlus probabilityInputField;
    public Dropdown scaleDropdown;
    
    Garmetor.Module.ScratchAward award;

    ScratchCardEditor editor;
    
        
    /// <summary>
    /// async void gives callers no completion signal. Listeners are attached only after Init
    /// returns, so the values Init writes into the widgets reach no listener of this row.
    /// </summary>
    public async void Setup(ScratchCardEditor _scratchCardEditor, Garmetor.Module.ScratchAward _award)
    {
        award = _award;
        editor = _scratchCardEditor;
        await Init();
        AddListener();
    }

    void AddListener()
    {
        foldupToggle.onValueChanged.AddListener(value =>
        {
            foreach (var item in prizeRoots)
            {
                item.SetActive(value);
            }
        });
        deleteBtn.onClick.AddListener(()=>
        {
            // RemovePrize returns false when this is the card's last award, and then the row is
            // kept.
            if(editor.RemovePrize(award))
            {
                Destroy(gameObject);
            }
        });
        TargetBtn.onClick.AddListener(()=>
        {
            ChangeTarget();
        });
        
        scaleDropdown.onValueChanged.AddListener(value =>
        {
            // The dropdown index is cast straight to Scale_type, so the option order must match
            // the enum order.
            award.scaleType = (Garmetor.Module.Scale_type)value;
            editor.SwitchAward(award);
        });

        probabilityInputField.onValueChanged.AddListener(value =>
        {
            float probability = award.probability;
            if (float.TryParse(value, out probability))
            {
                // The cap is what is still unassigned plus this award's own current share: with 30
                // remaining and 20 on this award, typing 70 is stored as 50.
                if(probability > editor.probabilityRemaining + award.probability)
                {
                    probability = editor.probabilityRemaining + award.probability;
                }
                if(probability != award.probability)
                {
                    award.probability = probability;
                    editor.UpdateProbability();
                    // While typing, the text is rewritten only when the stored value changed and
                    // its formatting differs from what was typed, as with a capped number.
                    if(probability.ToString() != value)
                    {
                        probabilityInputField.text = probability.ToString();
                    }
                }
            }
        });

        // On end of edit the text is normalised to the stored value even when it did not change,
        // and unparsable text is replaced by the current probability.
        probabilityInputField.onEndEdit.AddListener(value =>
        {
            float probability = award.probability;
            if (float.TryParse(value, out probability))
            {
                if(probability > editor.probabilityRemaining + award.probability)
                {
                    probability = editor.probabilityRemaining + award.probability;
                }
                if(probability != award.probability)
                {
                    award.probability = probability;
                    editor.UpdateProbability();
                }
                if (probability.ToString() != value)
                {
                    probabilityInputField.text = probability.ToString();
                }
            }
            else
            {
                probabilityInputField.text = award.probability.ToString();
            }
        });

        TargetToggle.onValueChanged.AddListener(value=>
        {
            editor.SwitchAward(award);
        });
    }

    void ChangeTarget()
    {
        (UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup).SetUp(
            new List<string> { "image" }, 
            new List<string>{"png", "jpg", "bmp", "jiff"}, 
            new List<GameObject>(),
            async data =>
            {
                if (data == null) return;
                var resource = data as Garmetor.Data.ResourceData;
                award.awardID = resource.res_id;
                editor.SwitchAward(award);
                if (resource != null)
                {
                    var path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resource.res_url);
                    await Downloader.Instance.DownloadFileAsync(resource.res_url, path, false);
                    var imgBytes = await FileTools.ReadFile(path);

                    // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                    // decoded image.
                    var tex = new Texture2D(2, 2);
                    if(tex.LoadImage(imgBytes))
                    {
                        TargetImg.texture = tex;
                        // Width becomes 80 and height keeps the rect's current height-to-width
                        // ratio: a 100x50 rect becomes 80x40.
                        TargetImg.GetComponent<RectTransform>().sizeDelta = new Vector2(80,TargetImg.GetComponent<RectTransform>().sizeDelta.y / TargetImg.GetComponent<RectTransform>().sizeDelta.x * 80);
                    }
                }
            },
            obj =>
            {
                
            });
    }

    async Task Init()
    {
        Garmetor.Data.ResourceData resource = null;
        // Linear search of the user's resources for the one whose res_id equals awardID; with no
        // match the image is left as it is.
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            var rdata = item as Garmetor.Data.ResourceData;
            if(award.awardID == rdata.res_id)
            {
                resource = rdata;
                break;
            }
        }

        if(resource != null)
        {
            // The file is downloaded to a cache path derived from its URL and then read back as
            // bytes.
            var path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resource.res_url);
            await Downloader.Instance.DownloadFileAsync(resource.res_url, path, false);
            var imgBytes = await FileTools.ReadFile(path);

            var tex = new Texture2D(2, 2);
            if(tex.LoadImage(imgBytes))
            {
                TargetImg.texture = tex;
                TargetImg.GetComponent<RectTransform>().sizeDelta = new Vector2(80,TargetImg.GetComponent<RectTransform>().sizeDelta.y / TargetImg.GetComponent<RectTransform>().sizeDelta.x * 80);
            }
        }

        probabilityInputField.text = award.probability.ToString();
        scaleDropdown.value = (int)award.scaleType;
        if(editor.scratchCard.scratcher != null)
        {
            // On only when this award is the scratcher's current award and the scratcher's own
            // RawImage is disabled.
            TargetToggle.isOn = award == editor.scratchCard.scratcher.scratchAward && !editor.scratchCard.scratcher.GetComponent<RawImage>().enabled;
        }
        else
        {
            TargetToggle.isOn = false;
        }
    }
}
