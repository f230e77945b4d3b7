using I2.Loc;

/// <summary>
/// String helpers of the UI: a term's translation, and a name not yet taken.
/// </summary>
public static class LocalizeExtension
{
    /// <summary>
    /// The term's text in the current language; the term itself when it has no translation.
    /// </summary>
    public static string Localize(this string term)
    {
        string translation = LocalizationManager.GetTranslation(term);
        return string.IsNullOrEmpty(translation) ? term : translation;
    }

    /// <summary>
    /// name, or "name (n)" with the first n that none of the names takes (NameTo.DefaultName).
    /// </summary>
    public static string DefaultName(this string[] names, string name)
    {
        return NameTo.DefaultName(names, name);
    }
}
