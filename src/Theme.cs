/*
 * Switches the whole palette between four modes by assigning every ColorMap field and then
 * notifying listeners through Oninit. Init and Reset both end by invoking Oninit, but only Init
 * rewrites the palette first. ColorMap.GetColorCode calls Init(Standard) itself the first time it
 * is used while initTheme is false.
 */
using UnityEngine;

public class Theme
{
    /// <summary>
    /// False until the first Init. ColorMap.GetColorCode checks it to decide whether to run
    /// Init(Standard) lazily.
    /// </summary>
    public static bool initTheme = false;
    public enum Mode
    {
        Standard,
        Blue,
        Pink,
        Dark,
    }

    /// <summary>
    /// The mode last passed to Init. It is set before the palette is written, and Reset leaves it
    /// unchanged.
    /// </summary>
    public static Mode ThemeMode = Mode.Standard;

    /// <summary>
    /// A static event. ColorMapper subscribes ApplyColor in Start and removes it in OnDestroy, so
    /// every live mapper repaints when this fires. Any subscriber that never unsubscribes stays
    /// referenced by this static field.
    /// </summary>
    public static System.Action Oninit;
    /// <summary>
    /// Each of the four branches assigns all thirty-two ColorMap fields, so no value from the
    /// previous mode survives a switch. The ThemeColor names don't fix a colour across modes: Blue
    /// mode gives Blue1–5 and Yellow1–5 the codes that Standard gives Green1–5, and Dark keeps
    /// Standard's Green set. White is the same code in all four modes.
    /// </summary>
    public static void Init(Mode mode = Mode.Standard)
    {
        ThemeMode = mode;
        initTheme = true;
        if(ThemeMode == Mode.Standard)
        {
            #region 一般顏色規格
            // These match ColorMap's field initialisers, so Init(Standard) restores the starting
            // palette.
            ColorMap.Black1 = "#979ead";
            ColorMap.Black2 = "#464b55";
            ColorMap.Black3 = "#333841";
            ColorMap.Black4 = "#2a2f37";
            ColorMap.Black5 = "#1d222b";
            ColorMap.Black6 = "#13171e";

            ColorMap.White = "#ffffff";

            ColorMap.Grey1 = "#C9CED6";
            ColorMap.Grey2 = "#8A94A6";
            ColorMap.Grey3 = "#636B7B";
            ColorMap.Grey4 = "#535B6B";
            ColorMap.Grey5 = "#3B424F";
            ColorMap.Grey6 = "#25282F";

            ColorMap.Blue1 = "#a3c0ff";
            ColorMap.Blue2 = "#578cfb";
            ColorMap.Blue3 = "#3973ed";
            ColorMap.Blue4 = "#1e55c9";
            ColorMap.Blue5 = "#113e9a";

            ColorMap.Green1 = "#a2eee8";
            ColorMap.Green2 = "#5ce1d7";
            ColorMap.Green3 = "#00d1c1";
            ColorMap.Green4 = "#33adad";
            ColorMap.Green5 = "#009999";
            ColorMap.Green6 = "#006666";
            ColorMap.Green7 = "#004f4f";

            ColorMap.Red1 = "#ec5351";
            ColorMap.Red2 = "#f03d3d";

            ColorMap.Yellow1 = "#ffecc7";
            ColorMap.Yellow2 = "#ffca65";
            ColorMap.Yellow3 = "#ffad0d";
            ColorMap.Yellow4 = "#ff8f00";
            ColorMap.Yellow5 = "#f07300";
            #endregion
        }
        // BLUE 主題規格
        else if (ThemeMode == Mode.Blue)
        {
            #region 藍色主題規格
            ColorMap.Black1 = "#EBF3FF";
            ColorMap.Black2 = "#B7C3D7";
            ColorMap.Black3 = "#7788A6";
            ColorMap.Black4 = "#56627B";
            ColorMap.Black5 = "#313B4D";
            ColorMap.Black6 = "#29354D";

            ColorMap.White = "#ffffff";

            ColorMap.Grey1 = "#ffffff";
            ColorMap.Grey2 = "#c9ced6";
            ColorMap.Grey3 = "#8a94a6";
            ColorMap.Grey4 = "#636b7b";
            ColorMap.Grey5 = "#3b424f";
            ColorMap.Grey6 = "#25282f";

            ColorMap.Blue1 = "#a2eee8";
            ColorMap.Blue2 = "#5ce1d7";
            ColorMap.Blue3 = "#00d1c1";
            ColorMap.Blue4 = "#33adad";
            ColorMap.Blue5 = "#009999";

            ColorMap.Green1 = "#C7DFFF";
            ColorMap.Green2 = "#65A9FF";
            ColorMap.Green3 = "#0D7AFF";
            ColorMap.Green4 = "#0069FF";
            ColorMap.Green5 = "#0057F0";
            ColorMap.Green6 = "#0058C6";
            ColorMap.Green7 = "#0046C6";

            ColorMap.Red1 = "#ec5351";
            ColorMap.Red2 = "#f03d3d";

            ColorMap.Yellow1 = "#a2eee8";
            ColorMap.Yellow2 = "#5ce1d7";
            ColorMap.Yellow3 = "#00d1c1";
            ColorMap.Yellow4 = "#33adad";
            ColorMap.Yellow5 = "#009999";
            #endregion
        }
        // Pink 主題規格
        else if (ThemeMode == Mode.Pink)
        {
            #region 粉色主題規格
            // Pink keeps Standard's Red and Yellow codes and changes every other group except
            // White.
            ColorMap.Black1 = "#CCB9B6";
            ColorMap.Black2 = "#D19FA6";
            ColorMap.Black3 = "#D19DA6";
            ColorMap.Black4 = "#C8899C";
            ColorMap.Black5 = "#A65D75";
            ColorMap.Black6 = "#7D4561";

            ColorMap.White = "#ffffff";

            ColorMap.Grey1 = "#ffffff";
            ColorMap.Grey2 = "#DBBFD3";
            ColorMap.Grey3 = "#A86B97";
            ColorMap.Grey4 = "#B2619F";
            ColorMap.Grey5 = "#9C488A";
            ColorMap.Grey6 = "#802E68";

            ColorMap.Blue1 = "#F1E1FD";
            ColorMap.Blue2 = "#C88FFA";
            ColorMap.Blue3 = "#B373EC";
            ColorMap.Blue4 = "#924FC5";
            ColorMap.Blue5 = "#873AC3";

            ColorMap.Green1 = "#C0AFB6";
            ColorMap.Green2 = "#BE879E";
            ColorMap.Green3 = "#BC6D8C";
            ColorMap.Green4 = "#D1648F";
            ColorMap.Green5 = "#C34577";
            ColorMap.Green6 = "#C0346D";
            ColorMap.Green7 = "#932250";

            ColorMap.Red1 = "#ec5351";
            ColorMap.Red2 = "#f03d3d";

            ColorMap.Yellow1 = "#ffecc7";
            ColorMap.Yellow2 = "#ffca65";
            ColorMap.Yellow3 = "#ffad0d";
            ColorMap.Yellow4 = "#ff8f00";
            ColorMap.Yellow5 = "#f07300";
            #endregion
        }
        else if(ThemeMode == Mode.Dark)
        {
            #region 夜間色彩
            ColorMap.Black1 = "#787878";
            ColorMap.Black2 = "#575757";
            ColorMap.Black3 = "#464646";
            ColorMap.Black4 = "#302F2F";
            ColorMap.Black5 = "#242424";
            ColorMap.Black6 = "#000000";

            ColorMap.White = "#ffffff";

            ColorMap.Grey1 = "#E7E7E7";
            ColorMap.Grey2 = "#C3C3C3";
            ColorMap.Grey3 = "#6A6A6A";
            ColorMap.Grey4 = "#525252";
            ColorMap.Grey5 = "#3A3A3A";
            ColorMap.Grey6 = "#302F2F";

            ColorMap.Blue1 = "#9FC3D1";
            ColorMap.Blue2 = "#729BAD";
            ColorMap.Blue3 = "#588295";
            ColorMap.Blue4 = "#447089";
            ColorMap.Blue5 = "#2C697D";

            ColorMap.Green1 = "#a2eee8";
            ColorMap.Green2 = "#5ce1d7";
            ColorMap.Green3 = "#00d1c1";
            ColorMap.Green4 = "#33adad";
            ColorMap.Green5 = "#009999";
            ColorMap.Green6 = "#006666";
            ColorMap.Green7 = "#004f4f";

            ColorMap.Red1 = "#D94F4F";
            ColorMap.Red2 = "#9A3434";

            ColorMap.Yellow1 = "#CBEEA2";
            ColorMap.Yellow2 = "#B2E15C";
            ColorMap.Yellow3 = "#80D427";
            ColorMap.Yellow4 = "#78AD33";
            ColorMap.Yellow5 = "#5A9900";
            #endregion
        }

        // Fired only after all fields are written, so listeners that call GetColorCode read the
        // new mode's codes. initTheme is already true by then, so those calls do not re-enter
        // Init.
        Oninit?.Invoke();
    }

    
    /// <summary>
    /// Raises Oninit without touching the palette, so mappers repaint with the current values, for
    /// example after ColorMap.SetColorCode has changed one field.
    /// </summary>
    public static void Reset()
    {
        Oninit?.Invoke();
    }
}
