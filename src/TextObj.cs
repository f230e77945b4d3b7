/*
 * Builds a text label with a rounded background, either in world space or inside a UI layout, and
 * keeps the background sized to the text every frame. SetUp3D or SetUp2D creates a child Text
 * object and an Image whose material takes a corner radius. Setup also parses the colours from
 * comma-separated strings, turns escape sequences into real line breaks and then sets isInit.
 * Update calls SetTextObjectSize, which in 3D estimates the text width from a per-character width
 * table and in 2D insets the text by the margin. ToJSON and Review write and read the same
 * settings.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TextObj : MonoBehaviour
{
    public GameObject textObj;
    public Image background;
    public Text textComponenet;
    public System.Action OnTextChange;

    public bool isInit;
    public bool is2D;
    public float margin = 20f;
    public float radious;
    public string contentForSave;

    public void SetUp3D(string content, string textColor, string backTextColor, float _margin, float _radious, int _anchorType)
    {
        // Kept false during setup so that Update does not size a half-built label.
        isInit = false;

        gameObject.transform.localScale = new Vector3(1f, 0.25f, 0.01f);
        // The object's own renderer is hidden and its scale is used only as a size; the text and
        // Image go onto its parent.
        gameObject.GetComponentInChildren<Renderer>().enabled = false;
        GameObject parent = gameObject.transform.parent.gameObject;

        textObj = new GameObject("textCompo");
        textObj.transform.parent = parent.transform;
        textObj.transform.localPosition = new Vector3(0f, 0f, -0.01f);
        textObj.transform.localRotation = Quaternion.identity;
        // This 0.005 scale matches the factor SetTextObjectSize uses to turn text units into the
        // background's size.
        textObj.transform.localScale = 0.005f * Vector3.one;

        background = parent.AddComponent<Image>();
        background.GetComponent<RectTransform>().sizeDelta = new Vector2(0.1f, 0.02f);
        background.color = ParseStringToColor(backTextColor);
        Material mat = new Material(Shader.Find("Garmetor/RoundMask"));
        background.material = mat;
        background.material.SetFloat("_RoundRadius", _radious);

        margin = _margin;
        radious = _radious;

        textComponenet = textObj.AddComponent<Text>();
        textComponenet.font = Resources.Load("Font/ARIAL") as Font;
        textComponenet.text = GetStringWithLineBreak(content.UnicodeToString());
        // Set from the input here, but SetTextObjectSize below overwrites it with the displayed
        // text.
        contentForSave = content.ContainsUnicodeFormat() ? content.UnicodeToString() : content;
        textComponenet.color = ParseStringToColor(textColor);
        textComponenet.resizeTextMinSize = 10;
        textComponenet.resizeTextMaxSize = 300;
        textComponenet.alignment = (TextAnchor)_anchorType;
        textComponenet.resizeTextForBestFit = true;
        textObj.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 40);

        isInit = true;
        is2D = false;
        SetTextObjectSize();
    }

    public void SetUp2D(string content, string textColor, string backTextColor, float _margin, float _radious, int _anchorType)
    {
        isInit = false;

        textObj = new GameObject("textCompo");
        // Here the text is a child of this object and, through the anchors set below, stretches
        // over this object's whole rect.
        textObj.transform.SetParent(gameObject.transform);

        background = gameObject.AddComponent<Image>();
        background.color = ParseStringToColor(backTextColor);
        Material mat = new Material(Shader.Find("Garmetor/RoundMask"));
        background.material = mat;
        background.material.SetFloat("_RoundRadius", _radious);

        margin = _margin;
        radious = _radious;

        textComponenet = textObj.AddComponent<Text>();
        textComponenet.font = Resources.Load("Font/ARIAL") as Font;
        textComponenet.text = GetStringWithLineBreak(content);
        contentForSave = content.ContainsUnicodeFormat() ? content.UnicodeToString() : content;
        textComponenet.color = ParseStringToColor(textColor);
        textComponenet.resizeTextMinSize = 10;
        textComponenet.resizeTextMaxSize = 300;
        textComponenet.alignment = (TextAnchor)_anchorType;
        textComponenet.resizeTextForBestFit = true;

        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMax = Vector2.one;
        textRect.anchorMin = Vector2.zero;
        textRect.anchoredPosition = Vector2.zero;
        textRect.sizeDelta = Vector2.zero;
        textRect.localEulerAngles = Vector3.zero;

        isInit = true;
        is2D = true;
        SetTextObjectSize();
    }

    void Update()
    {
        SetTextObjectSize();
    }

    void SetTextObjectSize()
    {
        if (!isInit || textComponenet == null)
            return;

        if (!is2D)   //3d
        {
            // Width comes from the longest line and height is 40 units per line; for example, "Hi"
            // measures 22 + 6 = 28 by the tables below.
            string[] textList = textComponenet.text.Split('\n');
            float maxLength = 0;
            foreach (var val in textList)
            {
                float length = GetProperLength(val);

                if (length > maxLength)
                {
                    maxLength = length;
                }
            }
            //相應調整text rect
            (textObj.transform as RectTransform).sizeDelta = new Vector2(maxLength, (textList.Length * 40));

            //調整背景圖與text一樣
            (background.transform as RectTransform).sizeDelta = new Vector2((maxLength + margin) * 0.005f, (textList.Length * 40 + margin) * 0.005f);
            // The shader size values are scaled by the parent's world scale.
            background.material.SetFloat("_Width", maxLength * 0.1f * (gameObject.transform.parent.lossyScale.x));
            background.material.SetFloat("_Height", textList.Length * 4 * (gameObject.transform.parent.lossyScale.y));
            // With margin 20 and the single line "Hi" (width 28), the background becomes 0.24 by
            // 0.3 and the local scale (0.24, 0.3, 0.01): (28 + 20) × 0.005 and (40 + 20) × 0.005,
            // or the same sums divided by 200.
            gameObject.transform.localScale = new Vector3((maxLength + margin) / 200.0f, ((textList.Length * 40 + margin) / 200.0f), 0.01f);
        }
        else   //2d
        {
            background.material.SetFloat("_Width", GetComponent<RectTransform>().sizeDelta.x * gameObject.transform.lossyScale.x);
            background.material.SetFloat("_Height", GetComponent<RectTransform>().sizeDelta.y * gameObject.transform.lossyScale.y);

            // A negative offsetMax insets the stretched text rect by margin on every side.
            textObj.GetComponent<RectTransform>().offsetMin = new Vector2(margin, margin);
            textObj.GetComponent<RectTransform>().offsetMax = new Vector2(-margin, -margin);
        }
        // ConvertToUnicode returns its input unchanged, so after each sizing pass contentForSave
        // equals the displayed text.
        contentForSave = ConvertToUnicode(textComponenet.text);
    }

    float GetProperLength(string text)
    {
        // Approximate widths in the same units as the 40-unit line height; characters not covered
        // by any table count as 18.
        float length = 0;
        foreach (char c in text)
        {
            if (IsChinese(c))
            {
                length += 36f;
            }
            else if (IsUpperCap(c))
            {
                length += GetUpperCapLength(c);
            }
            else if (IsLowerCap(c))
            {
                length += GetLowerCapLength(c);
            }
            else
            {
                length += GetOtherLength(c);
            }
        }
        return length;
    }

    bool IsChinese(char c)
    {
        bool result = false;
        // 0x4E00 to 0x9FFF is the main CJK Unified Ideographs block; a match on any of these
        // ranges makes the result true and the character count as 36.
        if (c >= 0x4E00 && c <= 0x9FFF)
            result = true;
        if (c >= 0x3400 && c <= 0x4DBF)
            result = true;
        if (c >= 0x20000 && c <= 0x2A6DF)
            result = true;
        if (c >= 0x2A700 && c <= 0x2B73F)
            result = true;
        if (c >= 0x2B740 && c <= 0x2B81F)
            result = true;
        if (c >= 0x2B820 && c <= 0x2CEAF)
            result = true;
        if (c >= 0xF900 && c <= 0xFAFF)
            result = true;
        if (c >= 0x3300 && c <= 0x33FF)
            result = true;
        if (c >= 0xFE30 && c <= 0xFE4F)
            result = true;
        if (c >= 0xF900 && c <= 0xFAFF)
            result = true;
        if (c >= 0x2F800 && c <= 0x2FA1F)
            result = true;
        return result;
    }

    bool IsUpperCap(char c)
    {
        return c >= 'A' && c <= 'Z';
    }

    bool IsLowerCap(char c)
    {
        return c >= 'a' && c <= 'z';
    }

    float GetUpperCapLength(char c)
    {
        float length = 0f;
        // Capitals not listed, such as 'A' or 'M', count as 23.
        switch (c)
        {
            case 'I':
                length = 8f;
                break;

            case 'J':
            case 'L':
                length = 18f;
                break;

            case 'E':
            case 'F':
                length = 20f;
                break;

            case 'B':
            case 'H':
            case 'N':
            case 'P':
                length = 22;
                break;

            case 'W':
                length = 30;
                break;

            default:
                length = 23f;
                break;
        }
        return length;
    }

    float GetLowerCapLength(char c)
    {
        float length = 0f;
        // Every lowercase letter has a case here, so input that passes IsLowerCap never gets the
        // initial 0.
        switch (c)
        {
            case 'a':
            case 'b':
            case 'c':
            case 'd':
            case 'e':
            case 'g':
            case 'h':
            case 'k':
            case 'n':
            case 'o':
            case 'p':
            case 'q':
            case 'x':
            case 'y':
            case 'z':
                length = 18;
                break;

            case 'i':
            case 'l':
            case 'j':
                length = 6;
                break;

            case 'f':
                length = 10;
                break;

            case 'r':
            case 't':
                length = 12;
                break;

            case 's':
            case 'u':
            case 'v':
                length = 16;
                break;

            case 'm':
            case 'w':
                length = 26;
                break;
        }

        return length;
    }

    float GetOtherLength(char c)
    {
        float length = 0f;
        // Digits, spaces and any other unlisted character fall through to 18.
        switch (c)
        {
            case '!':
            case '&':
            case ',':
            case '.':
            case ':':
            case ';':
                length = 8;
                break;

            case '"':
            case '(':
            case ')':
            case '*':
            case '-':
            case '/':
                length = 10;
                break;

            case '+':
                length = 16;
                break;

            case '@':
                length = 22;
                break;

            default:
                length = 18;
                break;
        }

        return length;
    }

    Color ParseStringToColor(string colorStr)
    {
        // Expects at least four comma-separated numbers; for example, "$1,0.5,0,1" gives r 1, g
        // 0.5, b 0, a 1. Fewer parts throw, and a part that fails to parse becomes 0.
        colorStr = colorStr.Contains("$") ? colorStr.Replace("$", "") : colorStr;
        string[] colorStrArray = colorStr.Split(',');
        Color result = Color.white;
        float.TryParse(colorStrArray[0], out result.r);
        float.TryParse(colorStrArray[1], out result.g);
        float.TryParse(colorStrArray[2], out result.b);
        float.TryParse(colorStrArray[3], out result.a);
        return result;
    }

    string GetStringWithLineBreak(string unicodeBody)
    {
        // Decodes through UnicodeToString only when ContainsUnicodeFormat returns true, then
        // expands escape sequences.
        unicodeBody = unicodeBody.ContainsUnicodeFormat() ? unicodeBody.UnicodeToString() : unicodeBody;
        return ConvertCharacterToLineBreak(unicodeBody);
    }

    string ConvertToUnicode(string rawStr)
    {
        return rawStr;
    }

    string UnicodeToString(string unicodeStr)
    {
        //檢查是否出現\\uxxxx
        return unicodeStr.UnicodeToString();//轉成一般string
    }

    string ConvertCharacterToLineBreak(string rawStr)
    {
        // Escaped backslashes are swapped for a placeholder first and restored last. A doubled
        // backslash followed by n therefore ends as one backslash and n, not a newline. The
        // two-character sequences for n, t, quote and r become the real characters.
        return rawStr.Replace(@"\\", "<sadhjh!dsjg4kfjk@ehjsak89>")
                     .Replace(@"\n", "\n")
                     .Replace(@"\t", "\t")
                     .Replace(@"\" + "\"", "\"")
                     .Replace(@"\r", "\r")
                     .Replace("<sadhjh!dsjg4kfjk@ehjsak89>", @"\"); // 結尾一定改完再說
    }

    public JObject ToJSON()
    {
        JObject jObject = new JObject();
        jObject.Add("content", contentForSave);
        // Colours are written through AsString on a Vector4, and Review reads them back with
        // AsColor, not ParseStringToColor.
        jObject.Add("color", ((Vector4)textComponenet.color).AsString());
        jObject.Add("back_color", ((Vector4)background.color).AsString());
        jObject.Add("margin", margin);
        jObject.Add("radious", radious);
        jObject.Add("anchor_type", (int)textComponenet.alignment);
        return jObject;
    }

    public void Review(JObject jobject)
    {
        // Only keys present in the object are applied; every other setting keeps its current
        // value.
        if (jobject["content"] != null)
        {
            textComponenet.text = GetStringWithLineBreak(jobject["content"].ToString().UnicodeToString());
            contentForSave = jobject["content"].ToString().UnicodeToString();
        }
        if (jobject["color"] != null)
        {
            textComponenet.color = jobject["color"].ToString().AsColor();
        }
        if (jobject["back_color"] != null)
        {
            background.color = jobject["back_color"].ToString().AsColor();
        }
        if (jobject["margin"] != null)
        {
            margin = (float)jobject["margin"];
        }
        if (jobject["radious"] != null)
        {
            radious = (float)jobject["radious"];
        }
        // The radius reaches the material only when a _RoundRadius key is present, and then it
        // uses the radious field, which the key above may have just set.
        if (jobject["_RoundRadius"] != null)
        {
            background.material.SetFloat("_RoundRadius", radious);
        }
        if (jobject["anchor_type"] != null)
        {
            textComponenet.alignment = (TextAnchor)(int)jobject["anchor_type"];
        }
        // Resizes at once so the new text and margin apply before the next Update.
        SetTextObjectSize();
    }
}
