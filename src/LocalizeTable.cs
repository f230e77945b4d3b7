/// <summary>
/// Holds localization term keys as compile-time string constants, so callers use a named field
/// instead of retyping the path. Each value is a slash-separated path whose first segment is the
/// category: Generic, Project, Msg or Popup. The grouping comments only loosely match those
/// prefixes; for example, the Button keys sit under Generic. Because these are const, their values
/// are inlined into callers at compile time, so changing a value requires rebuilding every assembly
/// that uses it.
/// </summary>
public class LocalizeTable
{
    //System
    public const string SystemLanguage = "Generic/Language/SystemLanguage";
    /// <summary>
    /// Both language keys sit under Generic/Language, next to each other.
    /// </summary>
    public const string URlLanguage = "Generic/Language/URlLanguage";

    //Generic
    public const string TitleWarning = "Generic/TitleWarning";
    public const string TitleError = "Generic/TitleError";
    public const string TitleNormal = "Generic/TitleNormal";
    public const string TitleLoading = "Generic/TitleLoading";
    public const string TitleDeleteAccount = "Generic/TitleDeleteAccount";

    //Project
    public const string ProjectType = "Project/Type";
    /// <summary>
    /// These project-type keys share the Project prefix with ProjectType itself, one key per type
    /// name.
    /// </summary>
    public const string ProjectTypeAll = "Project/TypeAll";
    public const string ProjectTypeAR = "Project/TypeAR";
    public const string ProjectTypeVR = "Project/TypeVR";
    public const string ProjectTypeMR = "Project/TypeMR";
    public const string ProjectTypeHand = "Project/TypeHand";
    public const string ProjectTypeCustom = "Project/TypeCustom";

    //Button
    public const string ButtonOk = "Generic/ButtonOk";
    public const string ButtonFurther = "Generic/ButtonFurther";
    public const string ButtonCancel = "Generic/ButtonCancel";
    public const string ButtonAgree = "Generic/ButtonAgree";
    public const string ButtonSave = "Generic/ButtonSave";
    public const string ButtonContinue = "Generic/ButtonContinue";
    public const string ButtonExit = "Generic/ButtonExit";
    public const string ButtonUpdate = "Generic/ButtonUpdate";
    public const string ButtonRetry = "Generic/ButtonRetry";
    public const string ButtonSubscription = "Generic/ButtonSubscription";

    //Popup
    public const string UnbinedLicenseFailed = "Msg/UnbinedLicenseFailed";
    /// <summary>
    /// Binding and unbinding outcomes share the Msg prefix with the other popup messages.
    /// </summary>
    public const string UnbinedLicenseSuccess = "Msg/UnbinedLicenseSuccess";
    public const string BinedLicenseSuccess = "Msg/BinedLicenseSuccess";
    public const string AccountRequrstForceLogin= "Msg/AccountRequrstForceLogin";
    public const string SubscriptionPrompt= "Msg/SubscriptionPrompt";
    public const string DeleteAccountConfirm = "Msg/DeleteAccountConfirm";
    /// <summary>
    /// The third-party-login wording is a separate key beside the plain confirm message, so callers
    /// choose between the two.
    /// </summary>
    public const string DeleteAccountConfirm_ThirdPartyLogin = "Msg/DeleteAccountConfirm_ThirdPartyLogin";


    //DeleteAccount
    public const string DeletcAccount= "Popup/DeleteAccount/DeletcAccount";
    /// <summary>
    /// These delete-account texts live under Popup/DeleteAccount, apart from the Msg confirm keys
    /// above.
    /// </summary>
    public const string DeletcAccount_ThirdPartyLogin= "Popup/DeleteAccount/DeletcAccount_ThirdPartyLogin";
    public const string DeletcAccount_ThirdPartyLoginKey= "Popup/DeleteAccount/DeletcAccount_ThirdPartyLoginKey";
}
