/*
 * Resizes a UI element for each language. The position of the current language in the first
 * localization source picks a width and a height from two parallel arrays. These are applied as
 * the LayoutElement's minimums and, optionally, as the RectTransform's size. The update runs once
 * in Start and again on every language change, and the handler is removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeDynamicSize : MonoBehaviour
{

    public LayoutElement layoutElement;
    public float[] lengthList;
    public float[] heightList;
    public bool UpdateWithoutLayoutElement;

    // Start is called before the first frame update
    void Start()
    {
        UpdateSize();
        I2.Loc.LocalizationManager.OnLanguageChange += UpdateSize;
    }

    void UpdateSize()
    {
        for (int i = 0; i < I2.Loc.LocalizationManager.Sources[0].mLanguages.Count; i++)
        {
            if (I2.Loc.LocalizationManager.Sources[0].mLanguages[i].Name == I2.Loc.LocalizationManager.CurrentLanguage)
            {
                // Index i follows the language order in Sources[0]. For example, with languages
                // English and Chinese, Chinese current and lengthList {120, 150}, minWidth becomes
                // 150. An array shorter than i+1 leaves that dimension unchanged.
                if (lengthList.Length > i)
                {
                    layoutElement.minWidth = lengthList[i];
                    if (UpdateWithoutLayoutElement)
                    {
                        // Only the x of sizeDelta changes; the y is read back so the height stays
                        // as it was.
                        layoutElement.GetComponent<RectTransform>().sizeDelta = new Vector2(lengthList[i], layoutElement.GetComponent<RectTransform>().sizeDelta.y);
                    }
                }
                if (heightList.Length > i)
                {
                    layoutElement.minHeight = heightList[i];
                    if (UpdateWithoutLayoutElement)
                    {
                        layoutElement.GetComponent<RectTransform>().sizeDelta = new Vector2(layoutElement.GetComponent<RectTransform>().sizeDelta.x, heightList[i]);
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        I2.Loc.LocalizationManager.OnLanguageChange -= UpdateSize;
    }
}
