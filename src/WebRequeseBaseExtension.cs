/*
 * Extension methods for request classes. Each ignores its receiver and reads either the user
 * singleton or the first stored setting record.
 */
using Garmetor.Data;

public static class WebRequeseBaseExtension
{
    static public bool HasUserData(this WebRequestBase myBase)
    {
        return !string.IsNullOrEmpty(User.Instance.ID);
    }

    static public string GetCurrectUserId(this WebRequestBase myBase)
    {
        return User.Instance.userData.user_id;
    }

    static public string GetTemplateId(this WebRequestBase myBase)
    {
        return ( DataStorage.Instance.SettingData.GetAllData()[0] as SettingData ).template_id;
    }
}
