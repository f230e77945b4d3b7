/*
 * Builds a fixed placeholder user record for guests, and SetUp passes that record to
 * User.Instance.SetUp. GetGuestData fills the same fields with the same values but only returns
 * the record, leaving the current user untouched.
 */
using UnityEngine;
using Garmetor.Data;
using Newtonsoft.Json;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.S3;
using Newtonsoft.Json.Linq;

public class GuestUser
{
    public void SetUp()
    {
        User.Instance.SetUp(InitGuestPaymentData());
    }

    /// <summary>
    /// Each call returns a new UserData, so changes made by the receiver don't reach later calls.
    /// </summary>
    UserData InitGuestPaymentData()
    {
        UserData paymentData = new UserData();
        paymentData.user_id = "guest";
        paymentData.shared_id = "guest";
        paymentData.email = "guest@guest.example";
        paymentData.password = "123";
        paymentData.name = "親愛的冒險家";
        paymentData.gender = "男";
        paymentData.birth = "1993/04/02";
        paymentData.head_pic = "https://www.app.example/assets/images/logo.png";
        paymentData.home_country = "TW";
        paymentData.update_shared_id = false;
        paymentData.cell_phone = "0200000000";
        paymentData.job = "學生";

        // editor_config is a new JObject with three keys; JObject.Add throws on a key that is
        // already present, which cannot happen on this fresh object.
        paymentData.editor_config = new JObject();
        paymentData.editor_config.Add("web_domain", new JArray("localhost"));
        paymentData.editor_config.Add("show_tips", false);
        paymentData.editor_config.Add("show_youtube", false);

        return paymentData;
    }

    public UserData GetGuestData()
    {
        // Builds a separate object on each call, so editing the result does not change the record
        // that SetUp handed to User.Instance.
        UserData paymentData = new UserData();
        paymentData.user_id = "guest";
        paymentData.shared_id = "guest";
        paymentData.email = "guest@guest.example";
        paymentData.password = "123";
        paymentData.name = "親愛的冒險家";
        paymentData.gender = "男";
        paymentData.birth = "1993/04/02";
        paymentData.head_pic = "https://www.app.example/assets/images/logo.png";
        paymentData.home_country = "TW";
        paymentData.update_shared_id = false;
        paymentData.cell_phone = "0200000000";
        paymentData.job = "學生";

        paymentData.editor_config = new JObject();
        paymentData.editor_config.Add("web_domain", new JArray("localhost"));
        paymentData.editor_config.Add("show_tips", false);
        paymentData.editor_config.Add("show_youtube", false);

        return paymentData;
    }
}
