/*
 * Builds an underline from a second Text filled with underscores, as wide as a reference Text
 * whose font, size and color it copies; Start uses the Text on this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextUnderline : MonoBehaviour
{
    public Text underline;
    private void Start()
    {
        Text text = GetComponent<Text>();
        setup(text);
    }
    public void setup(Text refText, bool clear = false, float underlineVerticalOffsetScale = 1.0f)
    {
        // clear empties the underline and skips all measuring.
        if (clear)
        {
            underline.text = "";
            return;
        }

        var underlineRT = underline.GetComponent<RectTransform>();
        underline.font = refText.font;
        underline.fontSize = refText.fontSize;
        underline.color = refText.color;
        underline.text = "_";
        float underlineWidth = underline.preferredWidth * underlineRT.localScale.x;
        // Example: reference width 100, one "_" 7 wide after scale → round(14.29) = 14
        // underscores; a count of 0 or 1 leaves the single "_" set above.
        int underlineCount = (int)Mathf.Round(refText.preferredWidth / underlineWidth);
        for (int i = 1; i < underlineCount; i++)
        {
            underline.text += "_";
        }

        var position = new Vector2(
            0,
            0
        );
        underlineRT.localPosition = position;
        underline.rectTransform.anchoredPosition = new Vector2(0, 0);

    }
}
