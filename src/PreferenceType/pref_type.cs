/*
 * Declares the preference choice sets: colour theme, language, log sending on or off, quality
 * level, full screen or window, and VR view mode.
 */
namespace PreferenceType
{
    public enum ThemeType
    {
        Standard,
        Blue,
        Pink,
        Dark
    }

    public enum LanguageType
    {
        English,
        Chinese_TW,
        Chinese_CN
    }

    public enum SendLog
    {
        Active,
        Disable
    }

    public enum QuallityType
    {
        Fantasty,
        Good,
        Fast
    }

    public enum ScreenModeType
    {
        FullScreen,
        Window
    }

    public enum VrModeType
    {
        FPView,  //第一人稱
        TPView,  //第三人稱
    }
}
