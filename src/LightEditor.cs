/*
 * Edits the Light component found under the first selected object through paired sliders and text
 * fields, a type dropdown, a shadow toggle and a color picker. Start fills the controls from the
 * light, then wires the handlers, and subscribes to EngineUndoHelper.OnUpdate so each undo-helper
 * update reloads the controls from the light. The handlers make their changes to the light inside
 * RecordLightSetting, which takes a JSON snapshot of the object's data before and after the change
 * and records the pair for undo. Each slider and its field drive one another, detaching the
 * partner's listener while writing so the update doesn't echo back.
 */
using Engine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LightEditor : CanFoldEditor
{
    /// <summary>
    /// The first LightObj under the selection; its lightCom is the Light that every control reads
    /// and writes.
    /// </summary>
    private LightObj lightObj;
    public DropDownExtension lightTypeDropDown;
    public Button pickColorButton;
    public GameObject pickColorPanel;
    public GrepImageColor pickColor;
    public InputFieldPlus pickColorInputField;

    /// <summary>
    /// Shown for Spot and Point lights and hidden for Directional by LightTypeChange.
    /// </summary>
    public GameObject AdvanceSettingRoot;

    /// <summary>
    /// Visible only while the light type is Spot.
    /// </summary>
    public GameObject spotAngleRoot;
    public GameObject shadowStrengthRoot;
    public GameObject shadowSpaceRoot;
    public GameObject shadowLineRoot;
    /// <summary>
    /// Hidden for Directional lights; the strength, space and line rows are switched along with it.
    /// </summary>
    public GameObject shadowEnableRoot;
    public Toggle shadowEnable;

    /// <summary>
    /// Each slider pairs with the InputFieldPlus of the same quantity below, and both bind to
    /// same-named handler overloads: float for the slider, string for the field.
    /// </summary>
    public Slider intensitySlider;
    public Slider rangeSlider;
    public Slider spotAngleSlider;
    public Slider shadowStrengthSlider;

    public InputFieldPlus intensityInputField;
    public InputFieldPlus rangeInputField;
    public InputFieldPlus spotAngleInputField;
    public InputFieldPlus shadowStrengthInputField;

    protected override void Start()
    {
        base.Start();
        // With no selected object the editor stays unwired and lightObj stays null.
        if (EngineSelection.Objects[0] == null)
        {
            return;
        }
        GetTargetObj();
        InitUI();
        AssignAction();
        EngineUndoHelper.OnUpdate += UndoRequest;
    }

    private void GetTargetObj()
    {
        // Expects at least one LightObj on the selection or its children; with none, indexing [0]
        // throws.
        lightObj = Engine.EngineSelection.Objects[0].GetComponentsInChildren<LightObj>()[0];
    }

    public void UndoRequest(List<JToken> itemsJSON)
    {
        // The JSON items aren't read; the controls are simply refreshed from the light's current
        // values.
        InitUI();
    }

    private void InitUI()
    {
        // In Start this runs before AssignAction, so no handler fires; when rerun from
        // UndoRequest, any handler that fires sees the light's own value and records nothing.
        intensitySlider.value = lightObj.lightCom.intensity;
        intensityInputField.text = lightObj.lightCom.intensity.ToString();
        intensityInputField.garmetorText.text = lightObj.lightCom.intensity.ToString();
        rangeSlider.value = lightObj.lightCom.range;
        rangeInputField.text = lightObj.lightCom.range.ToString();
        rangeInputField.garmetorText.text = lightObj.lightCom.range.ToString();
        spotAngleSlider.value = lightObj.lightCom.spotAngle;
        spotAngleInputField.text = lightObj.lightCom.spotAngle.ToString();
        spotAngleInputField.garmetorText.text = lightObj.lightCom.spotAngle.ToString();
        shadowStrengthSlider.value = lightObj.lightCom.shadowStrength;
        shadowStrengthInputField.text = lightObj.lightCom.shadowStrength.ToString();
        shadowStrengthInputField.garmetorText.text = lightObj.lightCom.shadowStrength.ToString();
        // Any shadow mode other than None, Hard or Soft, shows as enabled.
        shadowEnable.isOn = lightObj.lightCom.shadows != LightShadows.None;
        // Directional lights hide the shadow toggle, and the strength row follows that visibility.
        shadowEnableRoot.SetActive(lightObj.lightCom.type != LightType.Directional);
        shadowStrengthRoot.SetActive(shadowEnableRoot.activeSelf);
        shadowSpaceRoot.SetActive(shadowSpaceRoot.activeSelf);
        shadowLineRoot.SetActive(shadowLineRoot.activeSelf);
        // Unity's LightType values Spot=0, Directional=1, Point=2 match the dropdown indices
        // LightTypeChange handles.
        lightTypeDropDown.value = (int)(lightObj.lightCom.type);
        // Called directly because in Start the dropdown listener isn't attached yet; with the type
        // unchanged it records nothing and only sets which panels are visible.
        LightTypeChange((int)(lightObj.lightCom.type));
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            pickColor.objectTriggerType = GrepImageColor.TriggerType.Type2D;
        }
        else
        {
            pickColor.objectTriggerType = GrepImageColor.TriggerType.Type3D;
        }
        pickColor.Setup(Camera.main, lightObj.gameObject);
        pickColor.allowClickOutside = false;
        pickColor.SetColor(lightObj.lightCom.color);
        pickColorButton.targetGraphic.color = lightObj.lightCom.color;
        // ToHtmlStringRGB gives six hex digits without a leading '#', e.g. red shows as FF0000;
        // the field's end-edit handler adds the '#' back before parsing.
        pickColorInputField.text = ColorUtility.ToHtmlStringRGB(lightObj.lightCom.color);
    }

    private void AssignAction()
    {
        lightTypeDropDown.onValueChanged.AddListener(LightTypeChange);
        intensitySlider.onValueChanged.AddListener(SetColorIntensity);
        intensityInputField.onValueChanged.AddListener(SetColorIntensity);
        // Leaving the field empty puts the light's current intensity back, since the string
        // handler ignores empty text and changes nothing.
        intensityInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
            {
                value = lightObj.lightCom.intensity.ToString();
                intensityInputField.text = value;
            }
        });
        rangeSlider.onValueChanged.AddListener(SetLightRange);
        rangeInputField.onValueChanged.AddListener(SetLightRange);
        // Same empty-text restore as for intensity, here and for spot angle and shadow strength
        // below.
        rangeInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
            {
                value = lightObj.lightCom.range.ToString();
                rangeInputField.text = value;
            }
        });
        spotAngleSlider.onValueChanged.AddListener(SetSpotAngle);
        spotAngleInputField.onValueChanged.AddListener(SetSpotAngle);
        spotAngleInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
            {
                value = lightObj.lightCom.spotAngle.ToString();
                spotAngleInputField.text = value;
            }
        });
        shadowEnable.onValueChanged.AddListener(SetShowdowCasting);
        shadowStrengthSlider.onValueChanged.AddListener(SetShadowStrength);
        shadowStrengthInputField.onValueChanged.AddListener(SetShadowStrength);
        shadowStrengthInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
            {
                value = lightObj.lightCom.shadowStrength.ToString();
                shadowStrengthInputField.text = value;
            }
        });
        // An equal color records nothing; otherwise the light, the button tint and the hex field
        // change together in one recorded step.
        pickColor.onGrepColorHandler += (color) =>
        {
            if (color != lightObj.lightCom.color)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightColor = color;
                    lightObj.lightCom.color = color;
                    pickColorButton.targetGraphic.color = color;
                    pickColorInputField.text = ColorUtility.ToHtmlStringRGB(color);
                });
            }
        };
        pickColorInputField.onEndEdit.AddListener((colorCode) =>
       {
           Color newColor = Color.white;
           // Parses with a '#' prefix, so typing FF8000 reads as #FF8000; unparsable text falls
           // back to the light's current color and the field is rewritten with that color's hex.
           if (!ColorUtility.TryParseHtmlString("#" + colorCode, out newColor))
           {
               newColor = lightObj.lightCom.color;
               lightObj.lightColor = newColor;
               pickColorInputField.text = ColorUtility.ToHtmlStringRGB(newColor);
           }
           // Compared with the button tint, which the picker and this handler set together with
           // the light's color.
           if (newColor != pickColorButton.targetGraphic.color)
           {
               RecordLightSetting(() =>
               {
                   lightObj.lightColor = newColor;
                   pickColorButton.targetGraphic.color = newColor;
                   lightObj.lightCom.color = newColor;
               });
           }
       });
        pickColorButton.onClick.AddListener(() =>
        {
            pickColorPanel.SetActive(!pickColorPanel.activeSelf);
        });
    }

    private void SetShowdowCasting(bool value)
    {
        // Since && binds tighter than ||, enabling records when shadows aren't Soft (so Hard
        // becomes Soft) and disabling records when they aren't None; the three shadow rows change
        // only in those cases.
        if (lightObj.lightCom.shadows != LightShadows.Soft && value || lightObj.lightCom.shadows != LightShadows.None && !value)
        {
            RecordLightSetting(() =>
            {
                if (value)
                {
                    lightObj.lightCom.shadows = LightShadows.Soft;
                }
                else
                {
                    lightObj.lightCom.shadows = LightShadows.None;
                }
            });
            shadowStrengthRoot.SetActive(value);
            shadowSpaceRoot.SetActive(value);
            shadowLineRoot.SetActive(value);
        }
    }

    private void SetColorIntensity(float value)
    {
        // Detached so that rewriting the field's text below doesn't run the string overload and
        // record a second time.
        intensityInputField.onValueChanged.RemoveListener(SetColorIntensity);
        if (lightObj.lightCom.intensity != value)
        {
            RecordLightSetting(() =>
            {
                lightObj.lightIntensity = value;
                lightObj.lightCom.intensity = value;
            });
        }
        // Runs whether or not anything was recorded, so the field always ends showing the light's
        // intensity.
        intensityInputField.text = lightObj.lightCom.intensity.ToString();
        intensityInputField.onValueChanged.AddListener(SetColorIntensity);
    }

    private void SetColorIntensity(string value)
    {
        // Empty text is skipped, so clearing the field mid-edit leaves the light alone; onEndEdit
        // restores the text afterwards.
        if (!string.IsNullOrEmpty(value))
        {
            // Detached so that setting the slider below doesn't call the float overload.
            intensitySlider.onValueChanged.RemoveListener(SetColorIntensity);
            float intensity = lightObj.lightCom.intensity;
            // A non-numeric entry such as "-" gives 0, because TryParse writes 0 to its out value
            // on failure.
            float.TryParse(value, out intensity);
            // Only values above 5 are clamped: typing 7 stores 5 and rewrites the field to "5".
            if (intensity > 5)
            {
                intensity = 5;
                intensityInputField.text = "5";
            }
            if (lightObj.lightCom.intensity != intensity)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightIntensity = intensity;
                    lightObj.lightCom.intensity = intensity;
                });
            }
            // The slider is set from the light, not from the parsed text, so it matches what was
            // actually applied.
            intensitySlider.value = lightObj.lightCom.intensity;
            intensitySlider.onValueChanged.AddListener(SetColorIntensity);
        }
    }

    private void SetLightRange(float value)
    {
        // Unlike the intensity slider, the field refresh sits inside the recorded action, so the
        // field is rewritten only when the range actually changes.
        if (lightObj.lightCom.range != value)
        {
            RecordLightSetting(() =>
            {
                rangeInputField.onValueChanged.RemoveListener(SetLightRange);
                lightObj.lightCom.range = value;
                rangeInputField.text = lightObj.lightCom.range.ToString();
                rangeInputField.onValueChanged.AddListener(SetLightRange);
            });
        }
    }

    /// <summary>
    /// Same flow as the intensity field, with range clamped at 50: typing 80 stores 50 and shows
    /// "50".
    /// </summary>
    private void SetLightRange(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            rangeSlider.onValueChanged.RemoveListener(SetLightRange);
            float range = lightObj.lightCom.range;
            float.TryParse(value, out range);
            if (range > 50)
            {
                range = 50;
                rangeInputField.text = "50";
            }
            if (lightObj.lightCom.range != range)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightCom.range = range;
                });
            }
            rangeSlider.value = lightObj.lightCom.range;
            rangeSlider.onValueChanged.AddListener(SetLightRange);
        }
    }

    private void SetSpotAngle(float value)
    {
        // Same flow as the intensity slider, writing only lightCom.spotAngle.
        spotAngleInputField.onValueChanged.RemoveListener(SetSpotAngle);
        if (lightObj.lightCom.spotAngle != value)
        {
            RecordLightSetting(() =>
            {
                lightObj.lightCom.spotAngle = value;
            });
        }
        spotAngleInputField.text = lightObj.lightCom.spotAngle.ToString();
        spotAngleInputField.onValueChanged.AddListener(SetSpotAngle);
    }

    private void SetSpotAngle(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            spotAngleSlider.onValueChanged.RemoveListener(SetSpotAngle);
            float spotAngle = lightObj.lightCom.spotAngle;
            float.TryParse(value, out spotAngle);
            // Clamped at 90: typing 120 stores 90 and shows "90".
            if (spotAngle > 90)
            {
                spotAngle = 90;
                spotAngleInputField.text = "90";
            }
            if (lightObj.lightCom.spotAngle != spotAngle)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightCom.spotAngle = spotAngle;
                });
            }
            spotAngleSlider.value = lightObj.lightCom.spotAngle;
            spotAngleSlider.onValueChanged.AddListener(SetSpotAngle);
        }
    }

    private void SetShadowStrength(float value)
    {
        // Same flow as the intensity slider, writing only lightCom.shadowStrength.
        shadowStrengthInputField.onValueChanged.RemoveListener(SetShadowStrength);
        if (lightObj.lightCom.shadowStrength != value)
        {
            RecordLightSetting(() =>
            {
                lightObj.lightCom.shadowStrength = value;
            });
        }
        shadowStrengthInputField.text = lightObj.lightCom.shadowStrength.ToString();
        shadowStrengthInputField.onValueChanged.AddListener(SetShadowStrength);
    }

    private void SetShadowStrength(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            shadowStrengthSlider.onValueChanged.RemoveListener(SetShadowStrength);
            float shadowStrength = lightObj.lightCom.shadowStrength;
            float.TryParse(value, out shadowStrength);
            // Shadow strength is clamped at 1: typing 1.5 stores 1 and shows "1".
            if (shadowStrength > 1)
            {
                shadowStrength = 1;
                shadowStrengthInputField.text = "1";
            }
            if (lightObj.lightCom.shadowStrength != shadowStrength)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightCom.shadowStrength = shadowStrength;
                });
            }
            shadowStrengthSlider.value = lightObj.lightCom.shadowStrength;
            shadowStrengthSlider.onValueChanged.AddListener(SetShadowStrength);
        }
    }

    private void LightTypeChange(int value)
    {
        // Index 0, 1 and 2 select Spot, Directional and Point; a change of type is recorded with
        // that type's defaults and a gizmo update, while the same type only sets panel visibility,
        // and any other index does nothing.
        if (value == 0)
        {
            if (lightObj.lightCom.type != LightType.Spot)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightCom.type = LightType.Spot;
                    lightObj.lightCom.range = 10;
                    lightObj.lightCom.spotAngle = 30;
                    lightObj.lightCom.renderMode = LightRenderMode.ForcePixel;
                    EngineSelection.Objects[0].GetComponentInChildren<EngineLightGizmo>().ChangeLightType(true);
                });
                // The sliders are set after the recorded action, once the light already holds
                // these values, so their handlers record nothing.
                rangeSlider.value = 10f;
                // Written directly because SetLightRange(float) refreshes the field only inside
                // its recorded action, which doesn't run when the range already equals 10.
                rangeInputField.text = lightObj.lightCom.range.ToString();
                spotAngleSlider.value = 30;
            }
            AdvanceSettingRoot.SetActive(true);
            spotAngleRoot.SetActive(true);
            shadowEnableRoot.SetActive(true);
            // shadowEnableRoot was just shown, so the three shadow rows are shown as well.
            shadowStrengthRoot.SetActive(shadowEnableRoot.activeSelf);
            shadowSpaceRoot.SetActive(shadowEnableRoot.activeSelf);
            shadowLineRoot.SetActive(shadowEnableRoot.activeSelf);

        }
        else if (value == 1)
        {
            if (lightObj.lightCom.type != LightType.Directional)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightCom.type = LightType.Directional;
                    lightObj.lightCom.range = 10;
                    lightObj.lightCom.renderMode = LightRenderMode.ForceVertex;
                    // Directional lights get shadows turned off, which the toggle below is then
                    // set to match.
                    lightObj.lightCom.shadows = LightShadows.None;
                    EngineSelection.Objects[0].GetComponentInChildren<EngineLightGizmo>().ChangeLightType(true);
                });
                // The controls are set after the recorded action, once the light already holds
                // these values, so their handlers record nothing.
                rangeSlider.value = 10;
                // Written directly for the same reason as in the Spot case.
                rangeInputField.text = lightObj.lightCom.range.ToString();
                shadowEnable.isOn = false;
            }
            AdvanceSettingRoot.SetActive(false);
            spotAngleRoot.SetActive(false);
            shadowEnableRoot.SetActive(false);
            // With shadowEnableRoot hidden, the three shadow rows are hidden too.
            shadowStrengthRoot.SetActive(shadowEnableRoot.activeSelf);
            shadowSpaceRoot.SetActive(shadowEnableRoot.activeSelf);
            shadowLineRoot.SetActive(shadowEnableRoot.activeSelf);
        }
        else if (value == 2)
        {
            if (lightObj.lightCom.type != LightType.Point)
            {
                RecordLightSetting(() =>
                {
                    lightObj.lightCom.type = LightType.Point;
                    lightObj.lightCom.range = 10;
                    lightObj.lightCom.renderMode = LightRenderMode.ForcePixel;
                    EngineSelection.Objects[0].GetComponentInChildren<EngineLightGizmo>().ChangeLightType(true);
                });
                // Set after the recorded action, so the slider handler finds range already 10 and
                // records nothing; the field text is written directly as in the Spot case.
                rangeSlider.value = 10f;
                rangeInputField.text = lightObj.lightCom.range.ToString();
            }
            AdvanceSettingRoot.SetActive(true);
            // Point lights have no spot angle, so that row is hidden while the shadow rows stay
            // shown.
            spotAngleRoot.SetActive(false);
            shadowEnableRoot.SetActive(true);
            shadowStrengthRoot.SetActive(shadowEnableRoot.activeSelf);
            shadowSpaceRoot.SetActive(shadowEnableRoot.activeSelf);
            shadowLineRoot.SetActive(shadowEnableRoot.activeSelf);
        }
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        lightTypeDropDown.onValueChanged.RemoveListener(LightTypeChange);
        intensitySlider.onValueChanged.RemoveListener(SetColorIntensity);
        intensityInputField.onValueChanged.RemoveListener(SetColorIntensity);
        rangeSlider.onValueChanged.RemoveListener(SetLightRange);
        rangeInputField.onValueChanged.RemoveListener(SetLightRange);
        spotAngleSlider.onValueChanged.RemoveListener(SetSpotAngle);
        spotAngleInputField.onValueChanged.RemoveListener(SetSpotAngle);
        shadowEnable.onValueChanged.RemoveListener(SetShowdowCasting);
        shadowStrengthSlider.onValueChanged.RemoveListener(SetShadowStrength);
        shadowStrengthInputField.onValueChanged.RemoveListener(SetShadowStrength);
        // OnUpdate is a static event, so this removal stops it from calling InitUI on a destroyed
        // editor.
        EngineUndoHelper.OnUpdate -= UndoRequest;
    }

    private void RecordLightSetting(Action update)
    {
        // Every change, whichever control made it, is recorded against the first selected object.
        var data = Engine.EngineSelection.Objects[0].GetComponent<Engine.EngineTag>().ObjectData;
        // typeAttr is refreshed from the light before each ToJson, so the two snapshots hold the
        // light's state on either side of update; this first one must come before update runs.
        data.typeAttr = lightObj.Back();
        var preJson = data.ToJson();
        update?.Invoke();
        data.typeAttr = lightObj.Back();
        var modify = new List<EngineUndoHelper.ModifyCatch>();
        modify.Add(new EngineUndoHelper.ModifyCatch() { obj = Engine.EngineSelection.Objects[0], preJSON = preJson, aftJSON = data.ToJson() });
        // One ModifyCatch per call, so each recorded change becomes its own undo entry.
        EngineUndoHelper.RecordModify(modify);
    }
}
