/*
 * Holds the live palette as public static hex strings and translates between the ThemeColor enum
 * and those fields: GetColorCode reads one and SetColorCode overwrites one. Theme.Init rewrites
 * every field for the chosen mode and then fires Theme.Oninit. ColorMapper components answer that
 * event by calling GetColorCode again, so a palette change reaches the UI only through that event
 * or a later ApplyColor. GetColorCode runs Theme.Init(Standard) the first time it is called while
 * Theme.initTheme is false, which replaces any values written earlier by SetColorCode or by direct
 * assignment.
 */
using UnityEngine;

public class ColorMap
{
    #region 顔色規格
    /// <summary>
    /// These starting values are the same set that Theme.Init writes for Mode.Standard, so the
    /// palette looks the same before and after the first Init in Standard mode. The fields are
    /// mutable and read at call time, so any assignment here changes what the next GetColorCode
    /// returns.
    /// </summary>
    public static string Black1 = "#979ead";
    public static string Black2 = "#464b55";
    public static string Black3 = "#333841";
    public static string Black4 = "#2a2f37";
    public static string Black5 = "#1d222b";
    public static string Black6 = "#13171e";

    /// <summary>
    /// Reached through ThemeColor.White1; the field and the enum member have different names, so
    /// search for both when renaming either one.
    /// </summary>
    public static string White = "#ffffff";

    public static string Grey1 = "#C9CED6";
    public static string Grey2 = "#8A94A6";
    public static string Grey3 = "#636B7B";
    public static string Grey4 = "#535B6B";
    public static string Grey5 = "#3B424F";
    public static string Grey6 = "#25282F";


    public static string Blue1 = "#a3c0ff";
    public static string Blue2 = "#578cfb";
    public static string Blue3 = "#3973ed";
    public static string Blue4 = "#1e55c9";
    public static string Blue5 = "#113e9a";

    public static string Green1 = "#a2eee8";
    public static string Green2 = "#5ce1d7";
    public static string Green3 = "#00d1c1";
    public static string Green4 = "#33adad";
    public static string Green5 = "#009999";
    public static string Green6 = "#006666";
    public static string Green7 = "#004f4f";

    public static string Red1 = "#ec5351";
    public static string Red2 = "#f03d3d";

    public static string Yellow1 = "#ffecc7";
    public static string Yellow2 = "#ffca65";
    public static string Yellow3 = "#ffad0d";
    public static string Yellow4 = "#ff8f00";
    public static string Yellow5 = "#f07300";


    #endregion
    /// <summary>
    /// Has one member per palette field plus None. None comes first and so is the enum's default
    /// value, which means an enum field that is never set in the inspector or in code resolves to
    /// None. Unity serializes enums as their numbers, so inserting a member in the middle shifts
    /// every later member and changes what stored values point to.
    /// </summary>
    public enum ThemeColor
    {
        None, // 沒顏色
        Black1,
        Black2,
        Black3,
        Black4,
        Black5,
        Black6,
        White1,
        Grey1,
        Grey2,
        Grey3,
        Grey4,
        Grey5,
        Grey6,
        Blue1,
        Blue2,
        Blue3,
        Blue4,
        Blue5,
        Green1,
        Green2,
        Green3,
        Green4,
        Green5,
        Green6,
        Green7,
        Red1,
        Red2,
        Yellow1,
        Yellow2,
        Yellow3,
        Yellow4,
        Yellow5,
    }

    /// <summary>
    /// Returns the hex string held in the matching field at the moment of the call, so the same
    /// member can give different codes before and after Theme.Init changes mode. For example, after
    /// Theme.Init(Mode.Dark), Red1 returns the Dark set's code rather than the field's starting
    /// one.
    /// </summary>
    public static string GetColorCode(ThemeColor value)
    {
        // Lazy first-time setup. The flag is set before Init runs, and Init fires Oninit, whose
        // ColorMapper listeners call back into this method; because the flag is already true,
        // those calls skip this block instead of starting Init again.
        if (!Theme.initTheme)
        {
            Theme.initTheme = true;
            Theme.Init(Theme.Mode.Standard);
        }

        // None, and any numeric value outside the listed cases, fall through the switch and return
        // this empty string unchanged.
        string colorCode = "";
        switch (value)
        {
            case ThemeColor.None:
                colorCode = "";
                break;
            case ThemeColor.Black1:
                colorCode = Black1;
                break;
            case ThemeColor.Black2:
                colorCode = Black2;
                break;
            case ThemeColor.Black3:
                colorCode = Black3;
                break;
            case ThemeColor.Black4:
                colorCode = Black4;
                break;
            case ThemeColor.Black5:
                colorCode = Black5;
                break;
            case ThemeColor.Black6:
                colorCode = Black6;
                break;
            case ThemeColor.White1:
                colorCode = White;
                break;
            case ThemeColor.Grey1:
                colorCode = Grey1;
                break;
            case ThemeColor.Grey2:
                colorCode = Grey2;
                break;
            case ThemeColor.Grey3:
                colorCode = Grey3;
                break;
            case ThemeColor.Grey4:
                colorCode = Grey4;
                break;
            case ThemeColor.Grey5:
                colorCode = Grey5;
                break;
            case ThemeColor.Grey6:
                colorCode = Grey6;
                break;
            case ThemeColor.Blue1:
                colorCode = Blue1;
                break;
            case ThemeColor.Blue2:
                colorCode = Blue2;
                break;
            case ThemeColor.Blue3:
                colorCode = Blue3;
                break;
            case ThemeColor.Blue4:
                colorCode = Blue4;
                break;
            case ThemeColor.Blue5:
                colorCode = Blue5;
                break;
            case ThemeColor.Green1:
                colorCode = Green1;
                break;
            case ThemeColor.Green2:
                colorCode = Green2;
                break;
            case ThemeColor.Green3:
                colorCode = Green3;
                break;
            case ThemeColor.Green4:
                colorCode = Green4;
                break;
            case ThemeColor.Green5:
                colorCode = Green5;
                break;
            case ThemeColor.Green6:
                colorCode = Green6;
                break;
            case ThemeColor.Green7:
                colorCode = Green7;
                break;
            case ThemeColor.Red1:
                colorCode = Red1;
                break;
            case ThemeColor.Red2:
                colorCode = Red2;
                break;
            case ThemeColor.Yellow1:
                colorCode = Yellow1;
                break;
            case ThemeColor.Yellow2:
                colorCode = Yellow2;
                break;
            case ThemeColor.Yellow3:
                colorCode = Yellow3;
                break;
            case ThemeColor.Yellow4:
                colorCode = Yellow4;
                break;
            case ThemeColor.Yellow5:
                colorCode = Yellow5;
                break;
        }

        return colorCode;
    }

    /// <summary>
    /// Overwrites one palette field in place; None is ignored. No event fires, so components
    /// already painted keep their colour until they call ColorMapper.ApplyColor or until
    /// Theme.Reset raises Oninit. The new value lasts only until the next Theme.Init, which
    /// rewrites every field. That includes the lazy Init that GetColorCode runs while
    /// Theme.initTheme is still false, so a value set before the first lookup is lost.
    /// </summary>
    public static void SetColorCode(ThemeColor value, string color)
    {
        switch (value)
        {
            case ThemeColor.None:
                break;
            case ThemeColor.Black1:
                Black1 = color;
                break;
            case ThemeColor.Black2:
                Black2 = color;
                break;
            case ThemeColor.Black3:
                Black3 = color;
                break;
            case ThemeColor.Black4:
                Black4 = color;
                break;
            case ThemeColor.Black5:
                Black5 = color;
                break;
            case ThemeColor.Black6:
                Black6 = color;
                break;
            // White1 writes the White field, the same pairing that GetColorCode uses when reading.
            case ThemeColor.White1:
                White = color;
                break;
            case ThemeColor.Grey1:
                Grey1 = color;
                break;
            case ThemeColor.Grey2:
                Grey2 = color;
                break;
            case ThemeColor.Grey3:
                Grey3 = color;
                break;
            case ThemeColor.Grey4:
                Grey4 = color;
                break;
            case ThemeColor.Grey5:
                Grey5 = color;
                break;
            case ThemeColor.Grey6:
                Grey6 = color;
                break;
            case ThemeColor.Blue1:
                Blue1 = color;
                break;
            case ThemeColor.Blue2:
                Blue2 = color;
                break;
            case ThemeColor.Blue3:
                Blue3 = color;
                break;
            case ThemeColor.Blue4:
                Blue4 = color;
                break;
            case ThemeColor.Blue5:
                Blue5 = color;
                break;
            case ThemeColor.Green1:
                Green1 = color;
                break;
            case ThemeColor.Green2:
                Green2 = color;
                break;
            case ThemeColor.Green3:
                Green3 = color;
                break;
            case ThemeColor.Green4:
                Green4 = color;
                break;
            case ThemeColor.Green5:
                Green5 = color;
                break;
            case ThemeColor.Green6:
                Green6 = color;
                break;
            case ThemeColor.Green7:
                Green7 = color;
                break;
            case ThemeColor.Red1:
                Red1 = color;
                break;
            case ThemeColor.Red2:
                Red2 = color;
                break;
            case ThemeColor.Yellow1:
                Yellow1 = color;
                break;
            case ThemeColor.Yellow2:
                Yellow2 = color;
                break;
            case ThemeColor.Yellow3:
                Yellow3 = color;
                break;
            case ThemeColor.Yellow4:
                Yellow4 = color;
                break;
            case ThemeColor.Yellow5:
                Yellow5 = color;
                break;
        }
    }

}
