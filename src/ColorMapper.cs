using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours one Image, Text or RawImage from a palette slot and recolours it on every theme change.
/// Only the first non-null target in that order is used.
/// </summary>
public class ColorMapper : MonoBehaviour
{
    public string colorCode = "";
    public Color targetColor = new Color(1, 0, 0.5f);

    public RawImage targetRawImage;
    public Image targetImage;
    public Text targetText;
    public Button targetButton;
    public ColorMap.ThemeColor ColotType;

    private bool isInit = false;

    void Start()
    {
        ApplyColor();
        // Unsubscribed in OnDestroy, so a destroyed mapper leaves the static event.
        Theme.Oninit += ApplyColor;
    }

    void OnDestroy()
    {
        Theme.Oninit -= ApplyColor;
    }

    public void ApplyColor()
    {
        colorCode = ColorMap.GetColorCode(ColotType);

        // TryParseHtmlString overwrites targetColor when parsing fails, so an empty code (None) takes
        // the target's own colour back and the target keeps it.
        if (!ColorUtility.TryParseHtmlString(colorCode, out targetColor))
        {
            targetColor = targetImage != null ? targetImage.color : targetText != null ? targetText.color : targetRawImage != null ? targetRawImage.color : targetColor;
        }

        if(targetImage != null)
        {
            // Keeps the target's own alpha, so themes change only the hue.
            targetColor.a = targetImage.color.a;
            targetImage.color = targetColor;
        }
        else if(targetText != null)
        {
            targetColor.a = targetText.color.a;
            targetText.color = targetColor;
        }
        else if(targetRawImage != null)
        {
            targetColor.a = targetRawImage.color.a;
            targetRawImage.color = targetColor;
        }
        isInit = true;
    }

    public Color GetDefaultColor()
    {
        if (!isInit)
        {
            ApplyColor();
            isInit = true;
        }
        return targetColor;
    }
}
