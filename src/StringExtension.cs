using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// String的擴充方法集合
/// </summary>
public static class StringExtension
{
    #region [Unicode文字解析] 
    /// <summary>
    /// 包含Unicode 特殊字元, 以限制使用者輸入的字元是Unicode 特殊字元
    /// </summary>
    /// <param name="strText"></param>
    /// <returns></returns>
    public static bool ContainsUnicodeFormat(this string strText)
    {
        int unicodeLen = 5;
        if (string.IsNullOrEmpty(strText))
        {
            return false;
        }
        char[] chars = strText.ToCharArray();
        if (chars.Length >= unicodeLen)
        {
            for (var i = 0; i < chars.Length; i++)
            {
                if (i + unicodeLen >= chars.Length)
                {
                    break;
                }
                if (chars[i] == '\\' && chars[i + 1] == 'u' && chars[i + 2] != 'u' && chars[i + 2] != '\\' && chars[i + 3] != 'u' && chars[i + 3] != '\\' &&  chars[i + 4] != 'u' && chars[i + 4] != '\\' && chars[i + 5] != 'u' && chars[i + 5] != '\\')
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// string to unicode
    /// </summary>
    /// <param name="strText"></param>
    /// <returns></returns>
    public static string StringToUnicode(this string strText)
    {
        try
        {
            string temp = "";
            // A null strText throws here; the catch logs it and returns "?".
            char[] chars = strText.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Each UTF-16 unit on its own, so a surrogate pair becomes two escapes that
                // UnicodeToString joins back.
                string unicode = @"\u" + ((int)chars[i]).ToString("X4");
                temp += unicode;
            }
            return temp;
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.Message);
            Debug.LogException(ex);
            return "?";
        }
    }

    /// <summary>
    /// 取消Unicode轉碼, 但是顯示內容還是要透過文字解碼才會看的懂or跳出特殊文字
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static string UnicodeToString(this string source)
    {
        if (string.IsNullOrEmpty(source))
        {
            return "";
        }

        return new Regex(@"\\u([0-9A-F]{4})", RegexOptions.IgnoreCase)
            .Replace(source, x => string.Empty + System.Convert.ToChar(System.Convert.ToUInt16(x.Result("$1"), 16)));
    }
    #endregion

    #region [Quaternion]
    /// <summary>
    /// Quaternion解析
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Quaternion AsQuat(this string value)
    {
        float x = 0, y = 0, z = 0, w = 0;
        // Needs at least four comma-separated parts, or indexing throws. Extra parts are ignored,
        // and a part that fails to parse leaves its component at 0. Example: "0,0,0,1" gives the
        // identity rotation.
        string[] texts = value.Split (',');
        float.TryParse(texts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x);
        float.TryParse(texts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y);
        float.TryParse(texts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z);
        float.TryParse(texts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out w);
        return new Quaternion (x, y, z, w);
    }

    /// <summary>
    /// 四位元資料轉字串
    /// </summary>
    public static string AsString(this Quaternion value)
    {
        // Commas separate the components and the invariant culture keeps a dot as the decimal
        // mark, matching what AsQuat splits and parses.
        return System.FormattableString.Invariant($"{value.x},{value.y},{value.z},{value.w}");
    }
    #endregion

    #region [Vector2]
    /// <summary>
    /// 二維率向量解析
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Vector2 AsVec2(this string value)
    {
        float x = 0, y = 0;
        // Needs at least two parts; a part that fails to parse becomes 0.
        string[] texts = value.Split (',');
        float.TryParse(texts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x);
        float.TryParse(texts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y);
        return new Vector2 (x, y);
    }

    /// <summary>
    /// 二位元資料轉字串
    /// </summary>
    public static string AsString(this Vector2 value)
    {
        return System.FormattableString.Invariant($"{value.x},{value.y}");
    }
    #endregion

    #region [Vector3]
    /// <summary>
    /// 三維率向量解析
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Vector3 AsVec3(this string value)
    {
        float x = 0, y = 0, z = 0;
        // Needs at least three parts; a part that fails to parse becomes 0.
        string[] texts = value.Split (',');
        float.TryParse(texts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x);
        float.TryParse(texts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y);
        float.TryParse(texts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z);
        return new Vector3 (x, y, z);
    }

    /// <summary>
    /// 三位元資料轉字串
    /// </summary>
    public static string AsString(this Vector3 value)
    {
        return System.FormattableString.Invariant($"{value.x},{value.y},{value.z}");
    }
    #endregion

    #region [Vector4]
    /// <summary>
    /// 四維率向量解析
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Vector4 AsVec4(this string value)
    {
        float x = 0, y = 0, z = 0, w = 0;
        // Needs at least four parts; a part that fails to parse becomes 0.
        string[] texts = value.Split (',');
        float.TryParse(texts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x);
        float.TryParse(texts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y);
        float.TryParse(texts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z);
        float.TryParse(texts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out w);
        return new Vector4 (x, y, z, w);
    }

    /// <summary>
    /// 四位元資料轉字串
    /// </summary>
    public static string AsString(this Vector4 value)
    {
        return System.FormattableString.Invariant($"{value.x},{value.y},{value.z},{value.w}");
    }
    #endregion

    #region [Color]
    /// <summary>
    /// 色碼解析
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static Color AsColor(this string value)
    {
        // Alpha starts at 1, so three-part text such as "1,0,0" gives opaque red. A fourth part
        // replaces it, and if that part fails to parse, alpha becomes 0.
        float r = 0, g = 0, b = 0, a = 1;
        string[] texts = value.Split (',');
        float.TryParse(texts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r);
        float.TryParse(texts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out g);
        float.TryParse(texts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out b);
        if (texts.Count() > 3 )
            float.TryParse(texts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out a);

        return new Color (r, g, b, a);
    }

    /// <summary>
    /// 顏色值資料轉字串(RGB, (無alpha))
    /// </summary>
    public static string AsStringRGB(this Color value)
    {
        // Leaves out alpha, so reading this back with AsColor yields alpha 1.
        return System.FormattableString.Invariant($"{value.r},{value.g},{value.b}");
    }

    /// <summary>
    /// 顏色值資料轉字串(RGBA)
    /// </summary>
    public static string AsStringRGBA(this Color value)
    {
        return System.FormattableString.Invariant($"{value.r},{value.g},{value.b},{value.a}");
    }
    #endregion
}
