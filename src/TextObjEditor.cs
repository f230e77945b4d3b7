/*
 * Edits the TextObj under the first selected object. That covers its text and text colour, plus,
 * when it has a background, the background colour, round-corner radius, margin and alignment.
 * Start finds the target, fills each control from the target's current values, and wires listeners
 * that write each change straight to the TextObj. When there is no background, the setingFor3D
 * objects are hidden instead. Colours travel between pickers, button swatches and hex fields as
 * six-digit RRGGBB strings through ParseColorToString and ParseStringToColor. RecordTextObjSetting
 * wraps a change in an undo record holding the object's data before and after.
 */
using System;
using System.Collections.Generic;
using Engine;
using I2.Loc;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class TextObjEditor : CanFoldEditor
{
    /// <summary>
    /// Set in Start from the selection; every listener reads and writes through it.
    /// </summary>
    public TextObj targetText;
    public InputFieldPlus content;
    /// <summary>
    /// Hidden when the target has no background.
    /// </summary>
    public GameObject[] setingFor3D;
    /// <summary>
    /// 文本对齐
    /// </summary>
    public Toggle[] alignmentToggle;
    //圆角遮罩
    public Slider roundMaskSlider;
    public InputFieldPlus roundMaskInputField;
    //边距
    public GameObject marginRoot;
    public Slider marginSlider;
    public InputFieldPlus marginInputField;
    //前景颜色
    public Button pickColorButton;
    /// <summary>
    /// Colour picker for the text; pickColorButton shows and hides it.
    /// </summary>
    public GrepImageColor pickColor;
    public InputFieldPlus pickColorInputField;
    public GameObject pickColorPanel;
    //背景
    public Button backPickColorButton;
    public GrepImageColor backPickColor;
    public InputFieldPlus backPickColorInputField;

    protected override void Start()
    {
        base.Start();
        // Objects needs at least one entry, and nothing is set up when the first one is null.
        if (EngineSelection.Objects[0] == null)
        {
            return;
        }
        GetTargetObj();
        
        // The text is copied in before the listener is added, so filling the field does not call
        // SetTextContent.
        content.text = targetText.textComponenet.text;
        content.onValueChanged.AddListener(SetTextContent);
        pickColorButton.onClick.AddListener(SetColorByBotton);
        // The pickers' trigger type follows the view mode at the time Start runs.
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            this.pickColor.objectTriggerType = GrepImageColor.TriggerType.Type2D;
            this.backPickColor.objectTriggerType = GrepImageColor.TriggerType.Type2D;
        }
        else
        {
            this.pickColor.objectTriggerType = GrepImageColor.TriggerType.Type3D;
            this.backPickColor.objectTriggerType = GrepImageColor.TriggerType.Type3D;
        }
        
        this.pickColor.Setup(Camera.main, targetText.gameObject);
        this.pickColor.allowClickOutside = false;
        this.pickColor.SetColor(targetText.textComponenet.color);
        // Each picked colour updates the text, the button swatch and the hex field together.
        this.pickColor.onGrepColorHandler += (color) =>
        {
            targetText.textComponenet.color = color;
            pickColorButton.targetGraphic.color = color;
            pickColorInputField.text = ParseColorToString(color);
        };
        
        this.pickColorInputField.onEndEdit.AddListener((arg0) =>
        {
            // An invalid hex string keeps the current colour. Alpha is copied from the swatch
            // because the parsed colour always has alpha 1.
            var color = ParseStringToColor(arg0, targetText.textComponenet.color);
            color.a = pickColorButton.targetGraphic.color.a;
            pickColorButton.targetGraphic.color = color;
            targetText.textComponenet.color = color;
            
        });
            
        pickColorButton.targetGraphic.color = targetText.textComponenet.color;
        pickColorInputField.text = ParseColorToString(targetText.textComponenet.color);

        // 二维才有的属性
        if (targetText.background != null)
        {
            this.backPickColorButton.onClick.AddListener(SetBackColorByBotton);
            this.backPickColor.Setup(Camera.main, targetText.gameObject);
            this.backPickColor.allowClickOutside = false;
            this.backPickColor.SetColor(targetText.background.color);
        
            // The slider and field mirror each other, and the text comparison stops a value from
            // being written back once the two match.
            roundMaskSlider.onValueChanged.AddListener((value) =>
            {
                targetText.background.material.SetFloat("_RoundRadius", value);
                targetText.radious = value;
                if (roundMaskInputField.text != value.ToString("F2"))
                {
                    roundMaskInputField.text = value.ToString("F2");
                }
            });
        
            this.roundMaskInputField.onEndEdit.AddListener((arg0) =>
            {
                // The radius is clamped to 0..0.5. Typing 0.8 shows "0.50", sets _RoundRadius and
                // radious to 0.5, and moves the slider to 0.5.
                var includeTheHalf = float.TryParse(arg0, out var a);
                if (includeTheHalf)
                {
                    a = a > 0.5f ? 0.5f : a;
                    a = a < 0f ? 0 : a;
                    if (roundMaskInputField.text != a.ToString("F2"))
                    {
                        roundMaskInputField.text = a.ToString("F2");
                    }
                    targetText.background.material.SetFloat("_RoundRadius", a);  
                    targetText.radious = a;
                    if (roundMaskSlider.value != a)
                    {
                        roundMaskSlider.value = a;
                    }
                }
            });
        
            marginSlider.onValueChanged.AddListener((value) =>
            {
                // Margin takes the slider value truncated to int, and the field shows it with no
                // decimals.
                targetText.margin = (int)value;
                if (marginInputField.text != value.ToString("f0"))
                {
                    marginInputField.text = value.ToString("f0");
                }
            });
        
            this.marginInputField.onEndEdit.AddListener((arg0) =>
            {
                var includeTheHalf = int.TryParse(arg0, out var a);
                if (includeTheHalf)
                {
                    // Margin is clamped to 0..50, so typing 70 shows 50, sets margin to 50 and
                    // moves the slider there.
                    a = a > 50 ? 50 : a;
                    a = a < 0 ? 0 : a;
                    if (marginInputField.text != a.ToString("f0"))
                    {
                        marginInputField.text = a.ToString("f0");
                    }
                    targetText.margin = a;  
                    if (marginSlider.value != a)
                    {
                        marginSlider.value = a;
                    }
                }
            });
        
            this.backPickColor.onGrepColorHandler += (color) =>
            {
                targetText.background.color = color;
                backPickColorButton.targetGraphic.color = color;
                backPickColorInputField.text = ParseColorToString(color);
            };
        
            this.backPickColorInputField.onEndEdit.AddListener((arg0) =>
            {
                var color = ParseStringToColor(arg0, targetText.background.color);
                color.a = backPickColorButton.targetGraphic.color.a;
                backPickColorButton.targetGraphic.color = color;
                targetText.background.color = color;
            });
        
            foreach (var toggle in alignmentToggle)
            {
                if (toggle != null)
                {
                    // Only a toggle turning on acts. It finds its own index and casts it to
                    // TextAnchor, so toggle i stands for TextAnchor value i, from UpperLeft at 0
                    // to LowerRight at 8.
                    toggle.onValueChanged.AddListener((value) =>
                    {
                        if (value)
                        {
                            for (int i = 0; i < alignmentToggle.Length; i++)
                            {
                                if (toggle == alignmentToggle[i])
                                {
                                    targetText.textComponenet.alignment = (TextAnchor)i;
                                    break;
                                }
                            }
                        }
                    });
                }
            }
        
            backPickColorButton.targetGraphic.color = targetText.background.color;
            backPickColorInputField.text = ParseColorToString(targetText.background.color);
        
            // These assignments run the slider listeners above only when the value changes, and
            // those listeners write the same values back to the target.
            marginSlider.value = targetText.margin;
            roundMaskSlider.value = targetText.radious;
            roundMaskInputField.text = targetText.radious.ToString();
            // Picks the toggle with the same index mapping, so alignmentToggle needs an entry for
            // the current TextAnchor value.
            alignmentToggle[(int)targetText.textComponenet.alignment].isOn = true;
        }
        else
        {
            foreach (GameObject o in setingFor3D)
            {
                o.SetActive(false);
            }
        }
    }
    
    private void SetColorByBotton()
    {
        // Flips the picker's visibility on each click.
        pickColor.gameObject.SetActive(!pickColor.gameObject.activeSelf);
    }
    
    private void SetBackColorByBotton()
    {
        backPickColor.gameObject.SetActive(!backPickColor.gameObject.activeSelf);
    }
    
    private void GetTargetObj()
    {
        // Takes the first TextObj found on the selection or its children; by default only active
        // ones are searched.
        targetText =  EngineSelection.Objects[0].GetComponentsInChildren<TextObj>()[0];
    }
    
    private void SetTextContent(string inputText)
    {
        targetText.textComponenet.text = inputText;
        // Lets the TextObj react to new content, and it may have no handlers.
        targetText.OnTextChange?.Invoke();
    }
    
    // 取消订阅事件，避免内存泄漏
    private void OnDestroy()
    {
        base.OnDestroy();
        // Only the content field's listeners are removed here.
        content.onValueChanged.RemoveAllListeners();
    }
    
    /// <summary>
    /// Accepts exactly six hex digits with no prefix, for example "FF8000" gives r 1, g about
    /// 0.502, b 0 and alpha 1. A wrong length returns origColor, and bad digits are logged and also
    /// return origColor.
    /// </summary>
    Color ParseStringToColor(string colorStr, Color origColor)
    {
        if (colorStr.Length != 6)
        {
            return origColor;
        }
        try
        {
            var r = Convert.ToInt32(colorStr[0].ToString() + colorStr[1].ToString(), 16) / 255.0f;
            var g = Convert.ToInt32(colorStr[2].ToString() + colorStr[3].ToString(), 16) / 255.0f;
            var b = Convert.ToInt32(colorStr[4].ToString() + colorStr[5].ToString(), 16) / 255.0f;
            return new Color(r,g,b,1);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return origColor;
    }

    string ParseColorToString(Color color)
    {
        // Channels are scaled to 0..255 and truncated, so r 0.5 gives 127, written as "7F"; alpha
        // is left out.
        int r = (int)(color.r*255);
        int g = (int)(color.g*255);
        int b = (int)(color.b*255);
        var rstr = r.ToString("X2");
        var gstr = g.ToString("X2");
        var bstr = b.ToString("X2");
        return rstr + gstr + bstr;
    }

    /// <summary>
    /// 记录文本设置
    /// </summary>
    private void RecordTextObjSetting(Action update)
    {
        // 记录撤回
        var entTag = EngineSelection.Objects[0].GetComponent<EngineTag>();
        // The before state is turned into JSON before update runs, so it is kept as text whatever
        // update changes.
        var pre = entTag.ObjectData;
        pre.typeAttr = targetText.ToJSON();
        var preJSON = pre.ToJson();
        
        update?.Invoke();
        
        // The after state is read again once update has run, with typeAttr refreshed from the
        // TextObj.
        var after = entTag.ObjectData;
        after.typeAttr = targetText.ToJSON();

        var list = new List<EngineUndoHelper.ModifyCatch>();
        var catchModel = new EngineUndoHelper.ModifyCatch()
        {
            obj = EngineSelection.Objects[0],
            preJSON = preJSON,
            aftJSON = after.ToJson()
        };
        list.Add(catchModel);
        // A single ModifyCatch for the selected object carries both JSON states to the undo
        // helper.
        EngineUndoHelper.RecordModify(list);
    }
}
