/*
 * Keeps the signed-in user's account, license and payment records in one lazily created instance
 * and derives plan limits and usage from them. Getters return an empty string, zero or false while
 * the record they need is null, so callers can query before login data arrives. Where both records
 * define a limit the larger value wins, and a feature flag is on if either record sets it. Storage
 * usage adds the server-reported data size to the summed size of the online resources held in
 * DataStorage. Reset drops all three records but keeps the instance.
 */
using System;
using System.Linq;
using Garmetor.Data;

/// <summary>
/// 使用者
/// </summary>
public class User
{
    /// <summary>
    /// Created on the first read of Instance with a plain constructor.
    /// </summary>
    private static User instance;
    public UserData userData;
    public LicenseData licenseData;
    /// <summary>
    /// Written only through UpdatePayment and cleared by Reset; most limit getters return their
    /// fallback while it is null.
    /// </summary>
    private PaymentData paymentData;

    #region public property
    // singleton
    public static User Instance
    {
        get
        {
            if (instance == null)
                instance = new User();

            return instance;
        }
    }

    /// <summary>
    /// 使用者ID
    /// </summary>
    public string ID
    {
        get
        {
            // Returns "" rather than null before SetUp, like the other identity properties below.
            if (userData == null)
            {
                return "";
            }

            return userData.user_id;
        }
    }

    /// <summary>
    /// 共用使用者ID
    /// </summary>
    public string SHAREDID
    {
        get
        {
            if (userData == null)
            {
                return "";
            }

            return userData.shared_id;
        }
    }

    /// <summary>
    ///  GAME SERVER的LOGIN SESSION
    /// </summary>
    public string SESSION
    {
        get
        {
            if (userData == null)
            {
                return "";
            }

            return userData.session_key;
        }
    }

    /// <summary>
    /// 帳號類型
    /// </summary>
    public string ACCOUNTTYPE
    {
        get
        {
            if (userData == null)
            {
                return "";
            }

            return userData.account_type;
        }
    }

    /// <summary>
    /// 我的名字
    /// </summary>
    public string NAME
    {
        get
        {
            if (userData == null)
            {
                return "";
            }

            return userData.name;
        }
    }

    public string LICENSE
    {
        get
        {
            if (licenseData == null)
            {
                return "";
            }

            return licenseData.license_key;
        }
    }

    #endregion

    /// <summary>
    /// Reads the first entry of the setting store on every access, so the unlimited checks below
    /// need that store loaded with at least one SettingData entry.
    /// </summary>
    private SettingData CurrentSettingData => DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;

    /// <summary>
    /// 一開始等到拿到資料才初始化
    /// </summary>
    public void SetUp(UserData _userData)
    {
        // Only the account record is set here; payment and license data arrive through
        // UpdatePayment and UpdateLicenseData.
        userData = _userData;
    }

    /// <summary>
    /// 更新
    /// </summary>
    public void UpdatePayment(PaymentData _paymentData)
    {
        paymentData = _paymentData;
    }

    public PaymentData GetPaymentData()
    {
        return paymentData;
    }

    /// <summary>
    /// 更新使用者LICENSE DATA
    /// </summary>
    public void UpdateLicenseData(LicenseData _licenseData)
    {
        licenseData = _licenseData;
    }

    /// <summary>
    /// 取得KEY
    /// </summary>
    public string GetLicenseKey()
    {
        if (licenseData != null)
        {
            return licenseData.license_key;
        }

        return "";
    }

    /// <summary>
    /// 是否有使用LICENSE
    /// </summary>
    public bool GetLicenseAvailable()
    {
        if (licenseData == null)
        {
            return false;
        }

        // A missing or empty expiry counts as having no license.
        if (string.IsNullOrEmpty(licenseData.expire_date))
        {
            return false;
        }

        var tmp_expire_time = ParseSafeDataTime(licenseData.expire_date);
        // Compares the ticks of the parsed expiry with the current local time; an expiry exactly
        // equal to now gives zero seconds and counts as expired.
        TimeSpan remainder_time = new TimeSpan(tmp_expire_time.Ticks - DateTime.Now.Ticks);
        return remainder_time.TotalSeconds > 0;
    }

    /// <summary>
    /// 拿到目前已發佈的專案數
    /// </summary>
    public int GetCurrentProjPublishCount()
    {
        // Counts stored projects whose isPublish flag is set, casting each entry to ProjectData
        // first.
        var allItems = DataStorage.Instance.ProjectData.GetAllData().Select(item => item as ProjectData).Where(item => item.isPublish).ToList();
        return allItems.Count();
    }

    /// <summary>
    /// 拿到目前已儲存的專案數
    /// </summary>
    public int GetCurrentProjSavedCount()
    {
        // Counts every stored project, published or not.
        return DataStorage.Instance.ProjectData.DataCount();
    }

    /// <summary>
    /// 取得已使用空間
    /// </summary>
    public long GetUsedStorageSize()
    {
        // Without payment data this returns zero even if online resources are stored;
        // GetUserOnlineResourceSize has no such check.
        if (paymentData == null)
        {
            return 0;
        }

        //計算線上資源大小
        var onlineResouece = DataStorage.Instance.OnlineResource.GetAllData().Select(item => item as ResourceData);
        // Each resource size string is first turned into a byte string and then parsed into a
        // number before summing. For example, sizes worth 1024 and 2048 bytes add 3072 to
        // total_data_size.
        var onlineResourceSize = onlineResouece.Select(item => MeasuresTools.ConvertOtherUnitToBytes(item.size)).Select(byteStr => MeasuresTools.ConverSizeToByte(byteStr)).Sum();
        var total = (long)paymentData.total_data_size + onlineResourceSize;
        return total;
    }

    /// <summary>
    /// 取得線上資源大小
    /// </summary>
    public long GetUserOnlineResourceSize()
    {
        //計算線上資源大小
        var onlineResouece = DataStorage.Instance.OnlineResource.GetAllData().Select(item => item as ResourceData);
        var onlineResourceSize = onlineResouece.Select(item => MeasuresTools.ConvertOtherUnitToBytes(item.size)).Select(byteStr => MeasuresTools.ConverSizeToByte(byteStr)).Sum();
        return onlineResourceSize;
    }

    public DateTime GetCurrentExpiredDate()
    {
        // Free users get default(DateTime), a valid license uses its own expiry, and every other
        // type uses the payment record's expiry. GetUserType reads paymentData whenever no license
        // is valid, so payment data must be loaded in that case.
        switch (GetUserType())
        {
            case UserType.Free:
                return new DateTime();
            case UserType.License:
                return ParseSafeDataTime(licenseData.expire_date);
            default:
                return ParseSafeDataTime(paymentData.user_type_expire_date);
        }
    }

    /// <summary>
    /// 取得使用者類型
    /// </summary>
    public UserType GetUserType()
    {
        if (!GetLicenseAvailable())
        {
            // Case-insensitive parse of the payment user_type string onto UserType; a value
            // matching no member throws ArgumentException. An unexpired license overrides this
            // result.
            return (UserType)Enum.Parse(typeof(UserType), paymentData.user_type, true);
        }
        else
        {
            return UserType.License;
        }
    }

    public int GetMaxProjPublishCount()
    {
        if (paymentData == null)
        {
            return 0;
        }

        // The larger limit wins, e.g. a plan allowing 3 and a license allowing 10 give 10; the
        // other max getters below follow the same rule.
        if (licenseData == null)
        {
            return paymentData.max_proj_publish;
        }
        else
        {
            return (int)Math.Max(licenseData.max_proj_publish, paymentData.max_proj_publish);
        }
    }

    /// <summary>
    /// 取得最大專案數
    /// </summary>
    public int GetMaxProjSavedCount()
    {
        if (paymentData == null)
        {
            return 0;
        }

        if (licenseData == null)
        {
            return paymentData.max_proj_saved;
        }
        else
        {
            return (int)Math.Max(licenseData.max_proj_saved, paymentData.max_proj_saved);
        }
    }

    public int GetMaxVRProjScene()
    {
        if (paymentData == null)
        {
            return 0;
        }

        if (licenseData == null)
        {
            return paymentData.max_vr_proj_scene;
        }
        else
        {
            return (int)Math.Max(licenseData.max_vr_proj_scene, paymentData.max_vr_proj_scene);
        }
    }

    /// <summary>
    ///  是否為可無限發布項目
    /// </summary>
    /// <returns></returns>
    public bool IsUnlimitedPublishCount()
    {
        // unlimited_number is the threshold: a limit equal to it already counts as unlimited here
        // and for saved projects.
        return GetMaxProjPublishCount() >= CurrentSettingData.unlimited_number;
    }

    /// <summary>
    ///  是否為保存無限發布項目
    /// </summary>
    /// <returns></returns>
    public bool IsUnlimitedSavedCount()
    {
        return GetMaxProjSavedCount() >= CurrentSettingData.unlimited_number;
    }

    public bool IsUnlimitedVRProjScene()
    {
        // This check uses strict greater-than, so a scene limit equal to unlimited_number is not
        // treated as unlimited.
        return GetMaxVRProjScene() > CurrentSettingData.unlimited_number;
    }


    /// <summary>
    /// 取得目標圖像數量
    /// </summary>
    public int GetTargetsUsage()
    {
        if (paymentData == null)
        {
            return 0;
        }
        else
        {
            // Usage comes from payment data alone; license data plays no part in it.
            return paymentData.total_targets;
        }
    }

    /// <summary>
    /// 取得目標圖像最大可使用數量
    /// </summary>
    /// <returns></returns>
    public int GetMaxTargetsUsage()
    {
        if (paymentData == null)
        {
            return 0;
        }

        if (licenseData == null)
        {
            return paymentData.max_targets;
        }
        else
        {
            return (int)Math.Max(licenseData.max_targets, paymentData.max_targets);
        }
    }

    /// <summary>
    /// 取得FBX大小
    /// </summary>
    public long GetMaxSingleFbxFileSize()
    {
        if (paymentData == null)
        {
            return 0;
        }
        else
        {
            // Size strings are converted to bytes, and a missing license contributes 0, so the
            // plan value stands alone. The video, image, audio and storage limits below use the
            // same pattern.
            var temp = MeasuresTools.ConverSizeToByte(paymentData.max_fbx_size);
            var licenseTemp = licenseData != null ? MeasuresTools.ConverSizeToByte(licenseData.max_fbx_size) : 0;
            return Math.Max(temp, licenseTemp);
        }
    }

    /// <summary>
    /// 取得影片大小
    /// </summary>
    public long GetMaxSingleVideoFileSize()
    {
        if (paymentData == null)
        {
            return 0;
        }
        else
        {
            var temp = MeasuresTools.ConverSizeToByte(paymentData.max_video_size);
            var licenseTemp = licenseData != null ? MeasuresTools.ConverSizeToByte(licenseData.max_video_size) : 0;
            return Math.Max(temp, licenseTemp);
        }
    }

    /// <summary>
    /// 取得圖片大小
    /// </summary>
    public long GetMaxSingleImageFileSize()
    {
        if (paymentData == null)
        {
            return 0;
        }
        else
        {
            var temp = MeasuresTools.ConverSizeToByte(paymentData.max_image_size);
            var licenseTemp = licenseData != null ? MeasuresTools.ConverSizeToByte(licenseData.max_image_size) : 0;
            return Math.Max(temp, licenseTemp);
        }
    }

    /// <summary>
    /// 取得音訊大小
    /// </summary>
    public long GetMaxSingleAudioFileSize()
    {
        if (paymentData == null)
        {
            return 0;
        }
        else
        {
            var temp = MeasuresTools.ConverSizeToByte(paymentData.max_audio_size);
            var licenseTemp = licenseData != null ? MeasuresTools.ConverSizeToByte(licenseData.max_audio_size) : 0;
            return Math.Max(temp, licenseTemp);
        }
    }

    /// <summary>
    /// 取得最大容量空間
    /// </summary>
    public long GetMaxStorageSize()
    {
        if (paymentData == null)
        {
            return 0;
        }
        else
        {
            var temp = MeasuresTools.ConverSizeToByte(paymentData.max_storage);
            var licenseTemp = licenseData != null ? MeasuresTools.ConverSizeToByte(licenseData.max_storage) : 0;
            return Math.Max(temp, licenseTemp);
        }
    }

    /// <summary>
    /// 取得方案額度
    /// </summary>
    public int GetPlanPointRemaining()
    {
        if (paymentData == null)
        {
            return 0;
        }

        return paymentData.plan_point_remaining;
    }

    /// <summary>
    /// 取得使用者額度
    /// </summary>
    public int GetUserPointRemaining()
    {
        if (paymentData == null)
        {
            return 0;
        }

        return paymentData.user_point_remaining;
    }

    /// <summary>
    /// 減少方案額度
    /// </summary>
    /// <param name="count"></param>
    public void DecreasePointRemaining(int count)
    {
        // Plan points are spent first and the rest comes from user points. For example, with plan
        // 5, user 20 and count 8, the plan drops to 0, count becomes 3 and user ends at 17. User
        // points have no lower bound here, so a large count can leave them negative. Without
        // payment data nothing changes.
        if (paymentData != null)
        {
            //先扣方案，再扣個人額度
            if (paymentData.plan_point_remaining >= count)
            {
                paymentData.plan_point_remaining -= count;
            }
            else
            {
                count -= paymentData.plan_point_remaining;
                paymentData.plan_point_remaining = 0;
                paymentData.user_point_remaining -= count;
            }
        }
    }

    /// <summary>
    /// 物件行為
    /// </summary>
    public bool IsEnableObjBehav()
    {
        if (paymentData == null)
        {
            return false;
        }

        if (licenseData == null)
        {
            return paymentData.has_obj_behav;
        }
        else
        {
            // On if either record enables it; WebAR below follows the same rule.
            return licenseData.has_obj_behav || paymentData.has_obj_behav;
        }
    }

    /// <summary>
    /// 是否啟用WEB_AR
    /// </summary>
    public bool IsEnableWebAR()
    {
        if (paymentData == null)
        {
            return false;
        }

        if (licenseData == null)
        {
            return paymentData.web_ar;
        }
        else
        {
            return licenseData.web_ar || paymentData.web_ar;
        }
    }

    public string GetUsedStorageSizeUnit()
    {
        // Formats the byte count with two decimal places in a larger unit; GetMaxStorageSizeUnit
        // below does the same for the limit.
        return MeasuresTools.ConvertBytesToOtherUnit(GetUsedStorageSize().ToString(), 2);
    }

    public string GetMaxStorageSizeUnit()
    {
        return MeasuresTools.ConvertBytesToOtherUnit(GetMaxStorageSize().ToString(), 2);
    }

    private DateTime ParseSafeDataTime(string parseTime)
    {
        // Drops everything from the first '.' onward, which removes a fractional-seconds part,
        // then parses the rest with DateTime.Parse under the current culture. A null string throws
        // on Split, and an unparsable one throws FormatException.
        return DateTime.Parse(parseTime.Split('.')[0]);
    }

    public void Reset()
    {
        // The getters then fall back to their empty values until new data is set.
        userData = null;
        paymentData = null;
        licenseData = null;
    }
}
