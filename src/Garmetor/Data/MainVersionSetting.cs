namespace Garmetor.Data
{
    /// <summary>
    /// The editor's version. Project files store the version that wrote them (editor_ver), and a
    /// file written by a newer editor is refused, so the dots are dropped and the digits compared as
    /// one number.
    /// </summary>
    public static class MainVersionSetting
    {
        public const string VERSION = "3.5.4.0";
    }
}
