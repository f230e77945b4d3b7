/*
 * Binds an IOT component on the first selected object to a brand dropdown, a sensor dropdown,
 * domain and update-rate fields, and two lists of labelled input rows for URL parameters and
 * headers. Option lists and row labels come from IOTMapper arrays indexed by the module's
 * brandType, so the brand and sensor values also serve as indexes into those arrays. Start fills
 * the dropdowns, pushes the module's values into the UI and only then attaches listeners. Each
 * listener writes edits straight back to the module or calls its SwitchModule, SwitchView, Init,
 * Go or Dispose.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class IOTEditor : CanFoldEditor
{
    public Button openEditorBtn;

    public GameObject target;
    public IOT module;
    public Dropdown brandDropDown;
    public Dropdown sensorDropDown;
    public InputField domainInputField;
    public InputField updateRateInputField;
    public List<InputValueObj> inputUrlParaValueList;
    public List<InputValueObj> inputHeaderValueList;

    /// <summary>
    /// Pairs the label showing a parameter or header name with the field that edits its value; a
    /// row's position in its list is the index into the matching module list.
    /// </summary>
    [System.Serializable]
    public class InputValueObj
    {
        public Text name;
        public InputField inputField;
    }

    protected override void Start()
    {
        base.Start();
        GetTargetObj(Engine.EngineSelection.Objects[0]);
        AddCompanyDropdownOption();
        AddsensorDropdownOption();
        UpdateUIValue();
        AssignAction();
    }

    public void GetTargetObj(GameObject obj)
    {
        target = obj;
        module = target.GetComponent<IOT>();
    }

    private void UpdateUIValue()
    {
        // The dropdown options must already be built for these indexes to show the right entries.
        brandDropDown.value = module.brandType;
        sensorDropDown.value = module.sensorType;

        // Each brand defines its own parameter names. The UI row at the same index gets the label,
        // and the module list is padded with empty strings up to that count. For example, with
        // three parameter names and one stored value, row 0 shows the value and two empty entries
        // are appended, while the text of the other two fields is left as it was.
        for (int i = 0; i < IOTMapper.sensorUrlParaArray[module.brandType].Length; i++)
        {
            inputUrlParaValueList[i].name.text = IOTMapper.sensorUrlParaArray[module.brandType][i];

            if (i < module.inputURLParaList.Count)
                inputUrlParaValueList[i].inputField.text = module.inputURLParaList[i].ToString();
            else
                module.inputURLParaList.Add("");
        }

        for (int i = 0; i < IOTMapper.sensorHeaderArray[module.brandType].Length; i++)
        {
            inputHeaderValueList[i].name.text = IOTMapper.sensorHeaderArray[module.brandType][i];

            if (i < module.inputHeaderList.Count)
                inputHeaderValueList[i].inputField.text = module.inputHeaderList[i].ToString();
            else
                module.inputHeaderList.Add("");
        }

        // Both flags show the button as pressed while the module has a live iotItem.
        openEditorBtn.gameObject.GetComponent<UIColorHandler>().isOn = module.iotItem != null;
        openEditorBtn.gameObject.GetComponent<UIColorHandler>().isPressed = module.iotItem != null;

        domainInputField.text = module.domain;
        updateRateInputField.text = module.updateRate.ToString();
    }


    void AddCompanyDropdownOption()
    {
        brandDropDown.options.Clear();

        foreach (string sensorType in IOTMapper.brandTypeArray)
        {
            Dropdown.OptionData option = new Dropdown.OptionData
            {
                text = sensorType
            };
            brandDropDown.options.Add(option);
        }

        brandDropDown.RefreshShownValue();
    }

    /// <summary>
    /// Rebuilt from scratch for the current brandType, so it must run after brandType changes.
    /// </summary>
    void AddsensorDropdownOption()
    {
        sensorDropDown.options.Clear();

        foreach (string sensorType in IOTMapper.sensorTypeArray[module.brandType])
        {
            Dropdown.OptionData option = new Dropdown.OptionData
            {
                text = sensorType
            };
            sensorDropDown.options.Add(option);
        }

        sensorDropDown.RefreshShownValue();
    }

    private void AssignAction()
    {
        openEditorBtn.onClick.AddListener(() =>
        {
            // With no iotItem yet, the object's first renderer, its outline material and its first
            // child BoxCollider are switched off before Init and Go build the item; this hiding is
            // skipped when there are no renderers.
            if (module.iotItem == null)
            {
                if (target.GetComponent<Engine.EngineTag>().renderers.Count > 0)
                {
                    target.GetComponent<Engine.EngineTag>().renderers[0].enabled = false;
                    target.GetComponent<Engine.OutlineMaterial>().enabled = false;
                    target.GetComponentInChildren<BoxCollider>().enabled = false;
                }

                var projectData = Engine.EngineStatus.currentProjectData;
                module.Init();
                module.Go();
            }
            else
            {
                // Turning the editor off restores the renderer, its Outline and the collider, then
                // disposes the module.
                if (target.GetComponent<Engine.EngineTag>().renderers.Count > 0)
                {
                    target.GetComponent<Engine.EngineTag>().renderers[0].enabled = true;
                    target.GetComponent<Engine.EngineTag>().renderers[0].gameObject.GetComponent<Engine.Outline>().enabled =
                        true;
                    target.GetComponentInChildren<BoxCollider>().enabled = true;
                }

                module.Dispose();
            }
        });

        // On a brand change the sensor list is rebuilt before the stored sensorType is checked,
        // and an index past the new list resets to 0, for example 4 when the brand has three
        // sensors. UpdateUIValue then relabels the rows and pads the module lists for the new
        // brand.
        brandDropDown.onValueChanged.AddListener((value) =>
        {
            module.brandType = value;
            AddsensorDropdownOption();
            if (module.sensorType >= sensorDropDown.options.Count)
                module.sensorType = 0;
            UpdateUIValue();
            module.SwitchModule();
        });

        sensorDropDown.onValueChanged.AddListener((value) =>
        {
            module.sensorType = value;
            module.SwitchView();
        });

        // Empty text is never written to the module, so clearing the field keeps the previous
        // domain, and ending the edit with the field empty puts that value back.
        domainInputField.onValueChanged.AddListener((value) =>
        {
            if (!string.IsNullOrEmpty(value))
                module.domain = value;
        });

        domainInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
                domainInputField.text = module.domain;
        });

        // Only text that parses as a float replaces the rate: 2.5 is stored, while 2.5x leaves the
        // previous rate.
        updateRateInputField.onValueChanged.AddListener((value) =>
        {
            if (!string.IsNullOrEmpty(value))
            {
                float updateRateCache = module.updateRate;
                if (float.TryParse(value, out updateRateCache))
                {
                    module.updateRate = updateRateCache;
                }
            }
        });

        updateRateInputField.onEndEdit.AddListener((value) =>
        {
            if (string.IsNullOrEmpty(value))
                updateRateInputField.text = module.updateRate.ToString();
        });

        // Each row finds its own index by reference with FindIndex and writes to the same index in
        // inputURLParaList, which UpdateUIValue has padded to the brand's parameter count. As with
        // the domain, empty text is skipped and restored when the edit ends.
        foreach (var inputUrlParaValue in inputUrlParaValueList)
        {
            inputUrlParaValue.inputField.onValueChanged.AddListener((value) =>
            {
                if (!string.IsNullOrEmpty(value))
                    module.inputURLParaList[
                            inputUrlParaValueList.FindIndex(item => item == inputUrlParaValue)] =
                        value;
            });

            inputUrlParaValue.inputField.onEndEdit.AddListener((value) =>
            {
                if (string.IsNullOrEmpty(value))
                    inputUrlParaValue.inputField.text = module.inputURLParaList[
                        inputUrlParaValueList.FindIndex(item => item == inputUrlParaValue)].ToString();
            });
        }

        // Header rows follow the same index mapping into inputHeaderList.
        foreach (var inputHeaderValue in inputHeaderValueList)
        {
            inputHeaderValue.inputField.onValueChanged.AddListener((value) =>
            {
                if (!string.IsNullOrEmpty(value))
                    module.inputHeaderList[inputHeaderValueList.FindIndex(item => item == inputHeaderValue)] =
                        value;
            });

            inputHeaderValue.inputField.onEndEdit.AddListener((value) =>
            {
                if (string.IsNullOrEmpty(value))
                    inputHeaderValue.inputField.text = module.inputHeaderList[
                        inputHeaderValueList.FindIndex(item => item == inputHeaderValue)].ToString();
            });
        }
    }
}
