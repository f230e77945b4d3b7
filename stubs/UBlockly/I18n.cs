// Stand-in for UBlockly (the Unity block-coding library): I18n, the language of the block editor's
// texts. The texts are drawn by the editor view, so only the chosen language is held.
namespace UBlockly
{
    public static class I18n
    {
        public enum Loc
        {
            en,
            cht,
            chs,
            jp,
            kr
        }

        public static Loc CurrentLoc { get; private set; } = Loc.en;

        public static void ChangeLoc(Loc loc)
        {
            CurrentLoc = loc;
        }
    }
}
