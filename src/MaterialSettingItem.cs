/*
 * Shows one material's decoded name and preview texture, and passes that material to onSelete
 * whenever its toggle changes, whether it is switched on or off.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class MaterialSettingItem : MonoBehaviour
{
    public RawImage rawImage;
    public System.Action<MaterialData> onSelete;
    public Toggle settingToggle;
    public Text matText;

    public void SetUp(MaterialData materialData)
    {
        matText.text = StringExtension.UnicodeToString(materialData.name);
        rawImage.texture = materialData.previewTex;

        settingToggle.onValueChanged.AddListener((bool isOn) =>
        {
            onSelete?.Invoke(materialData);
        });
    }
}
