/*
 * Edits the chroma-key transparency of the first selected object and applies it live to that
 * object's material. SetUp takes the EventTransparent from a click wrapper and binds it to the
 * selection. It then resolves the material, prepares the colour picker, fills the UI and only
 * after that registers listeners. Two modes share a keying colour: RGB uses slope and threshold,
 * and HSV uses hue, saturation and brightness deltas. Each parameter has a slider and an input
 * field kept in step. Every change is written to eventTransparent and pushed through
 * UpdateMaterial, which switches the shader by mode and sets its properties.
 */
using System.Collections.Generic;
using Behaviour;
using Engine;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class Transparent : CanFoldEditor
{
    /// <summary>
    /// The edited settings; every listener writes here and UpdateMaterial reads only from here.
    /// </summary>
    public EventTransparent eventTransparent;
    public object wrapEvent;
    public Button deleteButton;
    public Dropdown modeDropdown;
    public Button pickColorButton;
    public GameObject pickColorPanel;
    public GrepImageColor pickColor;
    public InputFieldPlus pickColorInputField;

    public GameObject hsvRoot;
    public Slider hSlider;
    public InputFieldPlus hInputField;
    public Slider sSlider;
    public InputFieldPlus sInputField;
    public Slider vSlider;
    public InputFieldPlus vInputField;

    public GameObject rgbRoot;
    public Slider slopeSlider;
    public InputFieldPlus slopeInputField;
    public Slider thresholdSlider;
    public InputFieldPlus thresholdInputField;

    public Localize localize;

    /// <summary>
    /// Resolved once by GetMaterial during SetUp; every later UpdateMaterial call changes this same
    /// material.
    /// </summary>
    private Material targetMat;
    private InspectorWindow inspectorWindow;

    protected override void Start()
    {
        base.Start();
        if (inspectorWindow != null)
        {
            foldToggle.isOn = inspectorWindow.openTransparent;
        }
    }

    /// <summary>
    /// Needs at least one selected object carrying ObjTag. Only a click wrapper sets
    /// eventTransparent; any other wrapper leaves the field as it was.
    /// </summary>
    public void SetUp(InspectorWindow _inspectorWindow, object _wrapEvent)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvent = _wrapEvent;
        if (wrapEvent is TriggerClick.ClickEvent)
        {
            eventTransparent = (wrapEvent as TriggerClick.ClickEvent).ev as EventTransparent;
        }
        // The event is always rebound to the first selected object's id, whatever it held before.
        eventTransparent.objID = EngineSelection.Objects[0].GetComponent<ObjTag>().obj_id;
        // Must come before any listener exists, since every handler ends in UpdateMaterial on
        // targetMat.
        GetMaterial();
        // The picker samples in 3D or 2D to match the current view mode.
        pickColor.objectTriggerType = EngineStatus.CurrentViewMode == Engine.Mode.Mode3D ? GrepImageColor.TriggerType.Type3D : GrepImageColor.TriggerType.Type2D;
        pickColor.allowClickOutside = true;
        pickColor.Setup(Camera.main, EngineSelection.Objects[0]);
        pickColor.SetColor(eventTransparent.color);
        // UpdateUI runs before AddListener, so the slider, field and dropdown values it sets
        // during setup fire none of the handlers below and don't rewrite the event or the
        // material.
        UpdateUI();
        AddListener();
    }

    protected override void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        inspectorWindow.openTransparent = b;
    }

    void AddListener()
    {

        // Index 0 selects RGB and any other index selects HSV. This handler does not call
        // UpdateMaterial itself; the shader changes only when a handler fired by SwitchMode's
        // slider writes, or a later edit, reaches it.
        modeDropdown.onValueChanged.AddListener((value) =>
        {
            eventTransparent.mode = value == 0 ? EventTransparent.ShaderType.RGB : EventTransparent.ShaderType.HSV;
            SwitchMode(eventTransparent.mode);
        });
        // Deleting takes the event off the click trigger and resets it before the panel is
        // destroyed.
        deleteButton.onClick.AddListener(() =>
        {
            TriggerBroker.Instance.clickTrigger.RemoveEvent(eventTransparent);
            eventTransparent.Reset();
            Destroy(gameObject);
        });

        // A colour picked on screen updates the stored colour, the button swatch, the hex field
        // and the material.
        pickColor.onGrepColorHandler += (color) =>
        {
            eventTransparent.color = color;
            pickColorButton.targetGraphic.color = color;
            pickColorInputField.text = ColorUtility.ToHtmlStringRGB(color);
            UpdateMaterial();
        };

        // The field holds hex without '#', so one is prepended: 'FF0000' parses to red. Text that
        // fails to parse is replaced by the stored colour's hex, so the stored colour is kept.
        pickColorInputField.onEndEdit.AddListener((colorCode) =>
        {
            var colorCodeStr = "#" + colorCode;
            var targetColor = Color.white;
            if (!ColorUtility.TryParseHtmlString(colorCodeStr, out targetColor))
            {
                targetColor = eventTransparent.color;
                pickColorInputField.text = ColorUtility.ToHtmlStringRGB(targetColor);
                UpdateMaterial();
            }

            // The resulting colour is stored here and the material is refreshed with it.
            pickColorButton.targetGraphic.color = targetColor;
            eventTransparent.color = targetColor;
            UpdateMaterial();
        });

        //切换编辑颜色的编辑器
        pickColorButton.onClick.AddListener(() => { pickColorPanel.SetActive(!pickColorPanel.activeSelf); });


        //-----------------------------------------HSV方法----------------------------
        hSlider.onValueChanged.AddListener((value) =>
        {
            // The field and material are touched only when the field's text differs from the
            // slider value. When the input field set the slider, its text already matches, so no
            // second update runs. Typing '12.0' instead gets rewritten to '12'.
            eventTransparent.hue = value;
            //同步输入框上的值
            if (hInputField.text != value.ToString())
            {
                hInputField.text = value.ToString();
                // garmetorText is given the same string so both text targets on the field agree.
                hInputField.garmetorText.text = value.ToString();
                UpdateMaterial();
            }
        });

        // Live edits are clamped to the slider's range before they reach the event. Text that
        // doesn't parse, such as an empty field or a lone '-', changes nothing.
        hInputField.onValueChanged.AddListener((value) =>
        {
            // TryParse sets num to 0 when it fails, so this seed is never used; the guard below is
            // what keeps the old hue.
            float num = eventTransparent.hue;
            if (float.TryParse(value, out num))
            {
                if (num > hSlider.maxValue)
                {
                    num = hSlider.maxValue;
                }

                if (num < hSlider.minValue)
                {
                    num = hSlider.minValue;
                }

                eventTransparent.hue = num;

                // Comparing first skips a redundant slider write.
                if (hSlider.value != num)
                {
                    hSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        // On end of edit, the same clamp also writes the bound back into the field. With a range
        // of 0 to 1, '1.5' is stored as 1 and the field shows '1'.
        hInputField.onEndEdit.AddListener((value) =>
        {
            float num = eventTransparent.hue;
            if (float.TryParse(value, out num))
            {
                if (num > hSlider.maxValue)
                {
                    num = hSlider.maxValue;
                    hInputField.text = num.ToString();
                }

                if (num < hSlider.minValue)
                {
                    num = hSlider.minValue;
                    hInputField.text = num.ToString();
                }

                eventTransparent.hue = num;

                if (hSlider.value != num)
                {
                    hSlider.value = num;
                }

                UpdateMaterial();
            }
        });


        // Saturation uses the same slider and field pattern as hue.
        sSlider.onValueChanged.AddListener((value) =>
        {
            eventTransparent.saturation = value;
            //同步输入框上的值
            if (sInputField.text != value.ToString())
            {
                sInputField.text = value.ToString();
                sInputField.garmetorText.text = value.ToString();
                UpdateMaterial();
            }
        });

        // Same live clamp as the hue field, into saturation.
        sInputField.onValueChanged.AddListener((value) =>
        {
            float num = eventTransparent.saturation;
            if (float.TryParse(value, out num))
            {
                if (num > sSlider.maxValue)
                {
                    num = sSlider.maxValue;
                }

                if (num < sSlider.minValue)
                {
                    num = sSlider.minValue;
                }

                eventTransparent.saturation = num;

                if (sSlider.value != num)
                {
                    sSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        // Same end-of-edit clamp as hue, writing the bound back into the field.
        sInputField.onEndEdit.AddListener((value) =>
        {
            float num = eventTransparent.saturation;
            if (float.TryParse(value, out num))
            {
                if (num > sSlider.maxValue)
                {
                    num = sSlider.maxValue;
                    sInputField.text = num.ToString();
                }

                if (num < sSlider.minValue)
                {
                    num = sSlider.minValue;
                    sInputField.text = num.ToString();
                }

                eventTransparent.saturation = num;

                if (sSlider.value != num)
                {
                    sSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        // Brightness follows the hue pattern too, driving the value delta in HSV mode.
        vSlider.onValueChanged.AddListener((value) =>
        {
            eventTransparent.brightness = value;
            //同步输入框上的值
            if (vInputField.text != value.ToString())
            {
                vInputField.text = value.ToString();
                vInputField.garmetorText.text = value.ToString();
                UpdateMaterial();
            }
        });

        // Live clamp into brightness; unparsable text leaves it unchanged.
        vInputField.onValueChanged.AddListener((value) =>
        {
            float num = eventTransparent.brightness;
            if (float.TryParse(value, out num))
            {
                if (num > vSlider.maxValue)
                {
                    num = vSlider.maxValue;
                }

                if (num < vSlider.minValue)
                {
                    num = vSlider.minValue;
                }

                eventTransparent.brightness = num;

                if (vSlider.value != num)
                {
                    vSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        // End-of-edit clamp for brightness, correcting out-of-range text.
        vInputField.onEndEdit.AddListener((value) =>
        {
            float num = eventTransparent.brightness;
            if (float.TryParse(value, out num))
            {
                if (num > vSlider.maxValue)
                {
                    num = vSlider.maxValue;
                    vInputField.text = num.ToString();
                }

                if (num < vSlider.minValue)
                {
                    num = vSlider.minValue;
                    vInputField.text = num.ToString();
                }

                eventTransparent.brightness = num;

                if (vSlider.value != num)
                {
                    vSlider.value = num;
                }

                UpdateMaterial();
            }
        });


        //-----------------------------------------RGB方法----------------------------

        slopeSlider.onValueChanged.AddListener((value) =>
        {
            // Slope is the first RGB-mode parameter and follows the same slider and field pattern;
            // its value goes to the RGB shader's _slope property.
            eventTransparent.slope = value;
            //同步输入框上的值
            if (slopeInputField.text != value.ToString())
            {
                slopeInputField.text = value.ToString();
                slopeInputField.garmetorText.text = value.ToString();
                UpdateMaterial();
            }
        });

        // Live clamp into slope against slopeSlider's range.
        slopeInputField.onValueChanged.AddListener((value) =>
        {
            float num = eventTransparent.slope;
            if (float.TryParse(value, out num))
            {
                if (num > slopeSlider.maxValue)
                {
                    num = slopeSlider.maxValue;
                }

                if (num < slopeSlider.minValue)
                {
                    num = slopeSlider.minValue;
                }

                eventTransparent.slope = num;

                if (slopeSlider.value != num)
                {
                    slopeSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        // End-of-edit clamp for slope; the field shows the bound when the input was out of range.
        slopeInputField.onEndEdit.AddListener((value) =>
        {
            float num = eventTransparent.slope;
            if (float.TryParse(value, out num))
            {
                if (num > slopeSlider.maxValue)
                {
                    num = slopeSlider.maxValue;
                    slopeInputField.text = num.ToString();
                }

                if (num < slopeSlider.minValue)
                {
                    num = slopeSlider.minValue;
                    slopeInputField.text = num.ToString();
                }

                eventTransparent.slope = num;

                if (slopeSlider.value != num)
                {
                    slopeSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        thresholdSlider.onValueChanged.AddListener((value) =>
        {
            // Threshold, the second RGB parameter, feeds _threshold and keeps the same pairing of
            // slider and field.
            eventTransparent.threshold = value;
            //同步输入框上的值
            if (thresholdInputField.text != value.ToString())
            {
                thresholdInputField.text = value.ToString();
                thresholdInputField.garmetorText.text = value.ToString();
                UpdateMaterial();
            }
        });

        // Live clamp into threshold; failed parses change nothing.
        thresholdInputField.onValueChanged.AddListener((value) =>
        {
            float num = eventTransparent.threshold;
            if (float.TryParse(value, out num))
            {
                if (num > thresholdSlider.maxValue)
                {
                    num = thresholdSlider.maxValue;
                }

                if (num < thresholdSlider.minValue)
                {
                    num = thresholdSlider.minValue;
                }

                eventTransparent.threshold = num;

                if (thresholdSlider.value != num)
                {
                    thresholdSlider.value = num;
                }

                UpdateMaterial();
            }
        });

        // End-of-edit clamp for threshold, the last of the five parameter pairs.
        thresholdInputField.onEndEdit.AddListener((value) =>
        {
            float num = eventTransparent.threshold;
            if (float.TryParse(value, out num))
            {
                if (num > thresholdSlider.maxValue)
                {
                    num = thresholdSlider.maxValue;
                    thresholdInputField.text = num.ToString();
                }

                if (num < thresholdSlider.minValue)
                {
                    num = thresholdSlider.minValue;
                    thresholdInputField.text = num.ToString();
                }

                eventTransparent.threshold = num;

                if (thresholdSlider.value != num)
                {
                    thresholdSlider.value = num;
                }

                UpdateMaterial();
            }
        });
    }

    /// <summary>
    /// Picks the material by the target's resource type; the target is linked to the first selected
    /// object when it is not set yet.
    /// </summary>
    private void GetMaterial()
    {
        if (eventTransparent.target == null)
        {
            eventTransparent.LinkTarget(new List<GameObject>() { EngineSelection.Objects[0] });
        }

        // For images, a gif uses the RawImage on the target when there is one, else the Image on
        // the first child's first child. Other images use the RawImage, else the Renderer.
        if (eventTransparent.target.GetComponent<ObjTag>().objectData.resourceData.main_type == "image")
        {
            if (eventTransparent.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "gif")
            {
                if (eventTransparent.target.GetComponent<RawImage>() == null)
                {
                    var raw = eventTransparent.target.transform.GetChild(0)
                        .GetChild(0)
                        .GetComponent<Image>();
                    targetMat = raw.material;
                }
                else
                {
                    var raw = eventTransparent.target.GetComponent<RawImage>();
                    targetMat = raw.material;
                }
            }
            else
            {
                if (eventTransparent.target.GetComponent<RawImage>() == null)
                {
                    var raw = eventTransparent.target.GetComponent<Renderer>();
                    // Renderer.material gives this renderer its own material instance, so edits
                    // don't reach other objects sharing the asset.
                    targetMat = raw.material;
                }
                else
                {
                    var raw = eventTransparent.target.GetComponent<RawImage>();
                    targetMat = raw.material;
                }
            }
        }
        else if (eventTransparent.target.GetComponent<ObjTag>().objectData.resourceData.main_type == "webview")
        {
            // Webview objects, and anything with sub type 'youtube', take the material from
            // WebViewObj.GetMat.
            targetMat = eventTransparent.target.GetComponent<WebViewObj>().GetMat();
        }
        else if (eventTransparent.target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "youtube")
        {
            targetMat = eventTransparent.target.GetComponent<WebViewObj>().GetMat();
        }
        else
        {
            // Every other type is treated as a movie: the material is the one on the rawImage of
            // the MoviePlayerItem on the first child.
            var rawImage = eventTransparent.target.transform.GetChild(0)
                .GetComponent<MoviePlayerItem>().rawImage;
            targetMat = rawImage.material;
        }
    }

    /// <summary>
    /// The shader is swapped by mode on every call, then its properties are filled from
    /// eventTransparent, so a mode change takes effect at the next update.
    /// </summary>
    void UpdateMaterial()
    {
        if (eventTransparent.mode == EventTransparent.ShaderType.HSV)
        {
            targetMat.shader = Shader.Find("Garmetor/HSVMatting");
            targetMat.SetColor("_keyingColor", eventTransparent.color);
            targetMat.SetFloat("_deltaH", eventTransparent.hue);
            targetMat.SetFloat("_deltaS", eventTransparent.saturation);
            targetMat.SetFloat("_deltaV", eventTransparent.brightness);
            // The HSV shader gets the keying colour twice: once as RGB, and once as its hue,
            // saturation and value in x, y and z.
            var hsv = RGBToHSV.ConverRGBToHSV(eventTransparent.color);
            targetMat.SetFloat("_keyingColorH", hsv.x);
            targetMat.SetFloat("_keyingColorS", hsv.y);
            targetMat.SetFloat("_keyingColorV", hsv.z);
        }
        else
        {
            // RGB mode sets only the keying colour, slope and threshold.
            targetMat.shader = Shader.Find("Garmetor/ChromaKey");
            targetMat.SetColor("_keyingColor", eventTransparent.color);
            targetMat.SetFloat("_slope", eventTransparent.slope);
            targetMat.SetFloat("_threshold", eventTransparent.threshold);
        }
    }

    /// <summary>
    /// The setup refresh is simply SwitchMode for the stored mode.
    /// </summary>
    void UpdateUI()
    {
        SwitchMode(eventTransparent.mode);
    }

    void SwitchMode(EventTransparent.ShaderType shaderType)
    {
        // The dropdown is set from the stored mode, not the argument; the dropdown listener
        // assigns the mode before calling, so both agree.
        modeDropdown.value = (int)eventTransparent.mode;

        // Exactly one of the two parameter panels is shown.
        rgbRoot.SetActive(shaderType == EventTransparent.ShaderType.RGB);
        hsvRoot.SetActive(shaderType != EventTransparent.ShaderType.RGB);

        // Colour controls are refreshed in both modes.
        pickColor.SetColor(eventTransparent.color);
        pickColorButton.targetGraphic.color = eventTransparent.color;
        pickColorInputField.text = ColorUtility.ToHtmlStringRGB(eventTransparent.color);
        if (shaderType == EventTransparent.ShaderType.RGB)
        {
            // Only the active mode's controls are refilled. Once listeners exist, these slider
            // writes can fire their handlers and update the material.
            slopeSlider.value = eventTransparent.slope;
            slopeInputField.text = eventTransparent.slope.ToString();
            slopeInputField.garmetorText.text = eventTransparent.slope.ToString();
            thresholdSlider.value = eventTransparent.threshold;
            thresholdInputField.text = eventTransparent.threshold.ToString();
            thresholdInputField.garmetorText.text = eventTransparent.threshold.ToString();
            // The info text follows the mode through its localization term.
            localize.Term = "EditPage/Inspector/RGBInfo";
        }
        else
        {
            hSlider.value = eventTransparent.hue;
            hInputField.text = eventTransparent.hue.ToString();
            hInputField.garmetorText.text = eventTransparent.hue.ToString();
            sSlider.value = eventTransparent.saturation;
            sInputField.text = eventTransparent.saturation.ToString();
            sInputField.garmetorText.text = eventTransparent.saturation.ToString();
            vSlider.value = eventTransparent.brightness;
            vInputField.text = eventTransparent.brightness.ToString();
            vInputField.garmetorText.text = eventTransparent.brightness.ToString();
            localize.Term = "EditPage/Inspector/HSVInfo";
        }
    }
}
