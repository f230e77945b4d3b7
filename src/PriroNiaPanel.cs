/*
 * Shows one sensor's readings as a set of UI blocks. A caller maps a field name to a slot with
 * GetIdx and passes the reading to UpdateBlockValue. That method shows the block, draws the value
 * through a per-field method that resizes, rotates or moves an image, writes the value with its
 * unit, and finally sizes valvovexCollider to the panel. sensorType picks per-model scaling in
 * some drawers and hides temperature or humidity for some models. SetLoadingImg and CloseBlock
 * toggle the loading image and single blocks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PriroNiaPanel : MonoBehaviour
{
    /// <summary>
    /// -1 matches no case in UpdateTemperature or UpdateIllumination, so those images stay as they
    /// are until a type is set.
    /// </summary>
    public int sensorType = -1;

    public GameObject valvovexCollider;

    public Image panelRoot;

    public GameObject loadingImg;

    [System.Serializable]
    public class DataBlock
    {
        public Text valueText;
        public Transform root;
        public Image GraphImg;
    }

    public List<DataBlock> dataBlocks = new List<DataBlock>();

    /// <summary>
    /// The order here must match dataBlocks, since one index is used for both; GetIdx gives -1 for
    /// names not listed.
    /// </summary>
    string[] filedNameArray = new string[] { "Temperature", "Illumination", "TVOC", "BatteryLevel", "CO2", "Humidity", "WaterLevel", "WaterLeakage" };

    /// <summary>
    /// 取得與Unity內欄位相符的Index，
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public int GetIdx(string name)
    {
        return System.Array.IndexOf(filedNameArray, name);
    }

    /// <summary>
    /// T must be the exact type each case unboxes: float for Temperature and Humidity, bool for
    /// WaterLeakage and int for the rest; an int passed for Temperature throws
    /// InvalidCastException. idx must be a valid slot, so a -1 from GetIdx throws here.
    /// </summary>
    public void UpdateBlockValue<T>(int idx, T value)
    {
        // The block is shown first so the cases for hidden fields can switch it off again.
        dataBlocks[idx].root.gameObject.SetActive(true);
        switch (filedNameArray[idx])
        {
            case "Temperature":
                // Sensor type 8 has no temperature block; the early return also skips the collider
                // resize.
                if (sensorType == 8)
                {
                    dataBlocks[idx].root.gameObject.SetActive(false);
                    return;
                }
                UpdateTemperature((float)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + "℃";
                break;
            case "Illumination":
                UpdateIllumination((int)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + " lux";
                break;
            case "TVOC":
                UpdateTVOC((int)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + " ppb";
                break;
            case "BatteryLevel":
                UpdateBattery((int)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + "%";
                break;
            case "CO2":
                UpdateCO2((int)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + " ppm";
                break;
            case "Humidity":
                if (sensorType == 5)
                {
                    dataBlocks[idx].root.gameObject.SetActive(false);
                    return;
                }
                UpdateHumidity((float)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + "%";
                break;
            case "WaterLevel":
                UpdateWaterLevel((int)(object)value);
                dataBlocks[idx].valueText.text = value.ToString() + " cm";
                break;
            case "WaterLeakage":
                // Water leakage is shown only by images, so its text is left unchanged.
                UpdateWaterLeakage((bool)(object)value);
                break;
        }


        // The panel size becomes the collider's x and y scale, with z set to 0 by the Vector2 to
        // Vector3 conversion.
        valvovexCollider.transform.localScale = panelRoot.rectTransform.sizeDelta;
    }

    public void SetLoadingImg(bool active)
    {
        loadingImg.SetActive(active);
    }

    public void CloseBlock(int idx)
    {
        dataBlocks[idx].root.gameObject.SetActive(false);
    }

    /// <summary>
    /// 更新電量區
    /// </summary>
    /// <param name="value"></param>
    void UpdateBattery(int value)
    {
        foreach (GameObject g in batteryLevelImg)
        {
            if (g.activeSelf)
            {
                g.SetActive(false);
            }
        }

        // The number of bars shown is ((value - 1) / 25) + 1, with 0 treated as 1: 1 to 25 gives 1
        // bar, 26 gives 2, and 100 gives 4. A value of 101 or more needs a fifth entry in
        // batteryLevelImg.
        value = value == 0 ? 1 : value;
        for (int i = 0; i < ((value - 1) / 25) + 1; i++)
        {
            if (!batteryLevelImg[i].activeSelf)
            {
                batteryLevelImg[i].SetActive(true);
            }
        }

    }

    /// <summary>
    /// 更新溫度區
    /// </summary>
    /// <param name="value"></param>
    public GameObject[] batteryLevelImg;
    public Image temperatureImg;
    void UpdateTemperature(float value)
    {
        switch (sensorType)
        {
            case 0:
                // The height is 48 at 0 degrees. Above zero it gains 130 per 70 degrees, so 35
                // gives 113. Below zero it loses 42 per 20 degrees here (per 30 for types 1, 2 and
                // 6), so -10 gives 27.
                temperatureImg.rectTransform.sizeDelta = (value > 0 ? new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (130 * (value / 70f))) : new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (42 * (value / 20f))));
                break;
            case 1:
                temperatureImg.rectTransform.sizeDelta = (value > 0 ? new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (130 * (value / 70f))) : new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (42 * (value / 30f))));
                break;
            case 2:
                temperatureImg.rectTransform.sizeDelta = (value > 0 ? new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (130 * (value / 70f))) : new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (42 * (value / 30f))));
                break;
            case 4:
                // Type 4 uses one linear scale of 130 per 60 degrees for all values; types without
                // a case leave the height unchanged.
                temperatureImg.rectTransform.sizeDelta = new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (130 * (value / 60f)));
                break;
            case 6:
                temperatureImg.rectTransform.sizeDelta = (value > 0 ? new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (130 * (value / 70f))) : new Vector2(temperatureImg.rectTransform.sizeDelta.x, 48 + (42 * (value / 30f))));
                break;
        }
        
    }

    /// <summary>
    /// 更新亮度區
    /// </summary>
    /// <param name="value"></param>
    public Image illuminationImg;
    void UpdateIllumination(int value)
    {
        switch (sensorType)
        {
            //NS300
            case 0:
                // Five bands of 30.8 height each: 0-5, 6-50, 51-100, 101-400 and 401-700 lux each
                // fill one band linearly, and 701 or more is capped at 154. For 200 lux the height
                // is 30.8 × (3 + 99/300) ≈ 102.6.
                if (value < 6)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (0 + ((float)value / 5f)));
                }
                else if (value < 51)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (1 + (((value) - 6f) / 45f)));
                }
                else if (value < 101)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (2 + (((value) - 51f) / 50f)));
                }
                else if (value < 401)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (3 + (((value) - 101f) / 300f)));
                }
                else if (value < 701)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (4 + (((value) - 401f) / 300f)));
                }
                else
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * 5);
                }
                break;
            //NS700
            case 8:
                if (value < 6)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (0 + ((float)value / 5f)));
                }
                else if (value < 51)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (1 + (((value) - 6f) / 45f)));
                }
                else if (value < 101)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (2 + (((value) - 51f) / 50f)));
                }
                else if (value < 401)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (3 + (((value) - 101f) / 300f)));
                }
                else if (value < 701)
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * (4 + (((value) - 401f) / 300f)));
                }
                else
                {
                    illuminationImg.rectTransform.sizeDelta = new Vector2(illuminationImg.rectTransform.sizeDelta.x, 30.8f * 5);
                }
                break;
        }


    }

    /// <summary>
    /// 更新濕度區
    /// </summary>
    /// <param name="value"></param>
    public Image humidityImg;
    void UpdateHumidity(float value)
    {
        // Maps 0% to 150 degrees and 100% to -150 degrees, so 50% gives 0 degrees.
        humidityImg.rectTransform.localRotation = Quaternion.Euler(0, 0, 150 - (300f * (value / 100)));
    }


    /// <summary>
    /// 更新Co2區
    /// </summary>
    /// <param name="value"></param>
    public Image co2Img;
    public Image co2ExceedImg;
    void UpdateCO2(int value)
    {
        // The marker moves 42.67 units per band from x = -2, with bands below 650, 650-999 and
        // 1000-2499 ppm. For 800 ppm x is about -2 + 42.67 × 1.426 ≈ 58.8, and 2500 or more pins
        // it at 126.
        if (value < 650)
        {
            co2Img.rectTransform.anchoredPosition = new Vector2(-2 + (42.666668f * (0f + ((float)value / 650f))), 0);
        }
        else if (value < 1000)
        {
            co2Img.rectTransform.anchoredPosition = new Vector2(-2 + (42.666668f * (1f + ((float)((value) - 651) / 350))), 0);
        }
        else if (value < 2500)
        {
            co2Img.rectTransform.anchoredPosition = new Vector2(-2 + (42.666668f * (2 + ((float)((value) - 1001) / 1500))), 0);
        }
        else
        {
            co2Img.rectTransform.anchoredPosition = new Vector2(126, 0);
        }

        // The test is strictly above 2500, so a reading of exactly 2500 pins the marker at 126 but
        // leaves this image off.
        co2ExceedImg.enabled = value > 2500;

    }

    /// <summary>
    /// 更新Tvoc區
    /// </summary>
    /// <param name="value"></param>
    public TVOCManager tVOCManager;
    public Image tvocExceedImg;

    void UpdateTVOC(int value)
    {
        tVOCManager.UpdateTVOCParticle(value);
        // Particle counts come from TVOCManager; this warning image turns on strictly above 400
        // ppb.
        tvocExceedImg.enabled = value > 400;
    }

    /// <summary>
    /// 更新水位區
    /// </summary>
    /// <param name="value"></param>
    public Image waterLevleImg;
    void UpdateWaterLevel(int value)
    {
        // Four 60 cm bands of 32 height each, capped at 128 from 241 cm; 90 cm gives 32 × (1 +
        // 29/60) ≈ 47.5.
        if (value < 61)
        {
            waterLevleImg.rectTransform.sizeDelta = new Vector2(waterLevleImg.rectTransform.sizeDelta.x, 32f * (0 + ((float)value / 60f)));
        }
        else if (value < 121)
        {
            waterLevleImg.rectTransform.sizeDelta = new Vector2(waterLevleImg.rectTransform.sizeDelta.x, 32f * (1 + (((value) - 61f) / 60f)));
        }
        else if (value < 181)
        {
            waterLevleImg.rectTransform.sizeDelta = new Vector2(waterLevleImg.rectTransform.sizeDelta.x, 32f * (2 + (((value) - 121f) / 60f)));
        }
        else if (value < 241)
        {
            waterLevleImg.rectTransform.sizeDelta = new Vector2(waterLevleImg.rectTransform.sizeDelta.x, 32f * (3 + (((value) - 181f) / 60f)));
        }
        else
        {
            waterLevleImg.rectTransform.sizeDelta = new Vector2(waterLevleImg.rectTransform.sizeDelta.x, 32f * 4);
        }

    }

    /// <summary>
    /// 更新漏水區
    /// </summary>
    /// <param name="value"></param>
    public GameObject[] waterLeakageImg;
    public Image waterLeakageDetectedImg;
    void UpdateWaterLeakage(bool value)
    {
        // Needs at least two entries: the first is shown on a leak and the second otherwise.
        waterLeakageImg[0].SetActive(value);
        waterLeakageImg[1].SetActive(!value);
        waterLeakageDetectedImg.enabled = value;

    }
}
