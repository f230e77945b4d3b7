/// <summary>
/// Each constant is a lookup key into the localization table, so the string value must match the
/// table entry exactly; renaming the constant is harmless, but editing the string breaks that
/// message.
/// </summary>
public class LocalizeTableEditor
{
    #region Generic
    /// <summary>
    /// 超連接
    /// </summary>
    public const string URlLanguage = "Generic/URlLanguage";
    /// <summary>
    /// 警告
    /// </summary>
    public const string TitleWarning = "Generic/TitleWarning";
    /// <summary>
    /// 錯誤
    /// </summary>
    public const string TitleError = "Generic/TitleError";
    /// <summary>
    /// 提示
    /// </summary>
    public const string TitleNormal = "Generic/TitleNormal";
    /// <summary>
    /// 刪除用戶
    /// </summary>
    public const string TitleDeleteAccount = "Popup/DeleteAccount";
    /// <summary>
    /// 關閉編輯器
    /// </summary>
    public const string EditExitWarning = "Msg/EditExitWarning";
    /// <summary>
    /// 複製連結
    /// </summary>
    public const string CopyUrl = "Msg/CopyUrl";
    /// <summary>
    /// 用戶不存在
    /// </summary>
    public const string UserNotExist = "Msg/UserNotExist";
    /// <summary>
    /// 刪除警告
    /// </summary>
    public const string DelectWarning = "Msg/DelectWarning";
    /// <summary>
    /// 專案不合法
    /// </summary>
    public const string NotMixProject = "Msg/NotMixProject";
    /// <summary>
    /// 訂閱提示
    /// </summary>
    public const string SubscriptionPromot = "Payment/SubscriptionPromot";
    /// <summary>
    /// 記憶體大小超過
    /// </summary>
    public const string MemoryOverSize = "Msg/MemoryOverSize";
    /// <summary>
    /// 記憶體大小超過，網頁
    /// </summary>
    public const string WebViewOverSize = "Msg/WebViewOverSize";
    /// <summary>
    /// 沒有設定著色目標
    /// </summary>
    public const string CategoryNotSetting = "Msg/CategoryNotSetting";
    /// <summary>
    /// 無法刪除本地資料 請登出後刪除或下載原始檔案
    /// </summary>
    public const string CanNotDeleteLocalResource = "Msg/CanNotDeleteLocalResource";
    /// <summary>
    /// 確定
    /// </summary>
    public const string ButtonOk = "Generic/ButtonOk";
    /// <summary>
    /// 繼續
    /// </summary>
    public const string ButtonFurther = "Generic/ButtonFurther";

    /// <summary>
    /// 取消
    /// </summary>
    public const string ButtonCancel = "Generic/ButtonCancel";
    /// <summary>
    /// 發布
    /// </summary>
    public const string ButtonPublish = "Generic/ButtonPublish";
    /// <summary>
    /// 重試
    /// </summary>
    public const string ButtonRetry = "Generic/ButtonRetry";
    /// <summary>
    /// 取消發布
    /// </summary>
    public const string ButtonCanceUnpublish = "Generic/ButtonCanceUnpublish";
    /// <summary>
    /// 儲存
    /// </summary>
    public const string ButtonSave = "Generic/ButtonSave";
    /// <summary>
    /// 繼續使用
    /// </summary>
    public const string ButtonContinue = "Generic/ButtonContinue";
    /// <summary>
    /// 退出
    /// </summary>
    public const string ButtonExit = "Generic/ButtonExit";
    /// <summary>
    /// 訂閱
    /// </summary>
    public const string ButtonSubscription = "Generic/ButtonSubscription";
    /// <summary>
    /// 無法下載本機所特有的資料
    /// </summary>
    public const string CanNotDownloadLocalResource = "Msg/CanNotDownloadLocalResource";

    /// <summary>
    /// 確定要離開嗎
    /// </summary>
    public const string QuitConfirm = "Msg/QuitConfirm";

    /// <summary>
    /// 創建SESSION檔案時發生例外
    /// </summary>
    public const string SessionFaild = "Msg/SessionFaild";

    /// <summary>
    /// 上傳檔案中，請等待...
    /// </summary>
    public const string UploadingFile = "Msg/UploadingProgress";

    /// <summary>
    /// 檢查用量
    /// </summary>
    public const string CheckDataUsage = "Msg/CheckDataUsage";

    /// <summary>
    /// 準備中
    /// </summary>
    public const string PrepareingFile = "Msg/PrepareingFile";
    /// <summary>
    /// 更新用戶資料表
    /// </summary>
    public const string UpdateUserDB = "Msg/UpdateUserDB";
    /// <summary>
    /// 上傳完成
    /// </summary>
    public const string UploadingFinished = "Msg/UploadingFinished";

    /// <summary>
    /// 預計時間超過
    /// </summary>
    public const string UploadingEstimatedTimeOver = "UploadItem/UploadingEstimatedTimeOver";
    /// <summary>
    /// 預計時間未滿
    /// </summary>
    public const string UploadingEstimatedTimeLess = "UploadItem/UploadingEstimatedTimeLess";
    /// <summary>
    /// 下載完成
    /// </summary>
    public const string DownloadFinished = "Msg/DownloadFinished";
    /// <summary>
    ///  確定要取消下載嗎
    /// </summary>
    public const string CancelDownloadConfirm = "Msg/CancelDownloadConfirm";

    #endregion

    #region Edit Resources

    /// <summary>
    /// 編輯頁/區域設定/辨識目標
    /// </summary>
    public const string Target = "EditPage/Resources/Target";
    /// <summary>
    /// 編輯頁/區域設定/背景
    /// </summary>
    public const string Skybox = "EditPage/Resources/Skybox";

    /// <summary>
    /// 編輯頁/多場景連結設定，未使用的時間軸
    /// </summary>
    public const string NoUseTime = "Msg/NoUseTime";

    /// <summary>
    /// 編輯頁/多場景連結設定，全景角度
    /// </summary>
    public const string NoUseAngle = "Msg/NoUseAngle";

    /// <summary>
    /// 編輯頁/多場景連結設定，重複相同的連結點
    /// </summary>
    public const string TimeRepeat = "Msg/TimeRepeat";
    /// <summary>
    /// 編輯頁/多場景連結設定，重複相同的記憶點
    /// </summary>
    public const string AngleRepeat = "Msg/AngleRepeat";
    /// <summary>
    /// 下載編輯教學檔案，辨識目標
    /// </summary>
    public const string DownloadTemplateTarget = "Msg/DownloadTemplateTarget";

    /// <summary>
    /// 下載編輯教學檔案，背景
    /// </summary>
    public const string DownloadTemplateSkybox = "Msg/DownloadTemplateSkybox";

    /// <summary>
    /// 下載編輯教學檔案，邏輯模組
    /// </summary>
    public const string DownloadTemplateLogic = "Msg/DownloadTemplateLogic";

    /// <summary>
    /// 下載編輯教學檔案，素材
    /// </summary>
    public const string DownloadTemplateResource = "Msg/DownloadTemplateResource";

    /// <summary>
    /// 共1M
    /// </summary>
    public const string Down = "Msg/Down";
    #endregion

    #region EditState
    /// <summary>
    /// 從使用者記憶體移除指定檔案
    /// </summary>
    public const string UpdateUserSortTable = "Msg/UpdateUserSortTable";
    /// <summary>
    /// 刷新編譯器
    /// </summary>
    public const string ImportingProject = "Msg/ImportingProject";

    /// <summary>
    /// 載入編輯器資料
    /// </summary>
    public const string ImportingSceneObj = "Msg/ImportingSceneObj";

    /// <summary>
    /// 取得廣告資訊
    /// </summary>
    public const string GetAdvertise = "Msg/GetAdvertise";

    /// <summary>
    /// 取得教學影片
    /// </summary>
    public const string GetTutorial = "Msg/GetTutorial";

    /// <summary>
    /// 取得資源資料
    /// </summary>
    public const string GetUserResources = "Msg/GetUserResources";

    /// <summary>
    /// 下載與樣板整理
    /// </summary>
    public const string AboutFinished = "Msg/AboutFinished";
    #endregion

    #region State
    /// <summary>
    /// 載入中

    /// </summary>
    public const string Loading = "Msg/Loading";

    /// <summary>
    /// 無法複製場景內的目標

    /// </summary>
    public const string FailedCopyMultiTargetScene = "Msg/FailedCopyMultiTargetScene";
    /// <summary>
    /// 場景內的目標已滿
    /// </summary>
    public const string OverMaxTargetScene = "Msg/OverMaxTargetScene";

    #endregion

    #region Project Info

    /// <summary>
    /// 編輯頁、專案檢閱等地方
    /// Lat
    /// </summary>
    public const string Latitude = "Project/Latitude";

    /// <summary>
    /// 編輯頁、專案檢閱等地方
    /// Lng
    /// </summary>
    public const string Longitude = "Project/Longitude";

    #endregion

    #region Project Update
    /// <summary>
    /// 專案/影片過期
    /// </summary>
    public const string ProjectHasExpired = "Payment/ProjectHasExpired";
    /// <summary>
    /// 專案/影片過期- 大於一天 - 2
    /// </summary>
    public const string ProjectHoursExpired = "Payment/ProjectHoursExpired";
    /// <summary>
    /// 專案/影片過期- 大於1小時- 小於一天- 3
    /// </summary>
    public const string ProjectDaysExpired = "Payment/ProjectDaysExpired";
    /// <summary>
    /// 訂閱方案/即將過期
    /// </summary>
    public const string SubscriptionExpiredSoon = "Payment/SubscriptionExpiredSoon";
    /// <summary>
    /// 訂閱方案/過期
    /// </summary>
    public const string ProjectSubscriptionExpired = "Payment/ProjectSubscriptionExpired";
    /// <summary>
    /// 專案用量上限
    /// </summary>
    public const string ProjectUsage = "Payment/ProjectUsage";
    /// <summary>
    /// 前後比較次數
    /// </summary>
    public const string TargetUsage = "Payment/TargetUsage";
    /// <summary>
    /// 不限製
    /// </summary>
    public const string ProjectUsageUnlimited = "Payment/ProjectUsageUnlimited";
    /// <summary>
    /// 專案發布過期
    /// </summary>
    public const string PublishProjectExpired = "Payment/PublishProjectExpired";

    /// <summary>
    /// 無上限
    /// </summary>
    public const string Unlimited = "Payment/Unlimited";
    #endregion

    #region Edit Page Warming

    /// <summary>
    /// 超過圖層限制
    /// </summary>
    public const string OverMaxLayerLimit = "EditPage/Warming/OverMaxLayerLimit";

    /// <summary>
    /// 取消選擇科技感
    /// </summary>
    public const string UnLikeIt = "EditPage/Inspector/UnLikeIt";

    /// <summary>
    /// 選取科技感
    /// </summary>
    public const string AddLikeIt = "EditPage/Inspector/AddLikeIt";

    #region Inspector

    /// <summary>
    /// 超過動畫上限
    /// </summary>
    public const string AnimationLimit = "EditPage/Inspector/AnimationLimit";

    /// <summary>
    /// 超過物件上限
    /// </summary>
    public const string ObjectLimit = "EditPage/Inspector/ObjectLimit";

    /// <summary>
    /// 尚未指定主角
    /// </summary>
    public const string LookAtTargetWarning = "EditPage/Behaviour/LookAtTargetWarning";

    /// <summary>
    /// 超過場景上限
    /// </summary>
    public const string SceneLimit = "EditPage/Inspector/SceneLimit";

    /// <summary>
    /// Player/啟動策略/自動播放
    /// </summary>
    public const string AutoPlay = "EditPage/Inspector/AutoPlay";

    /// <summary>
    /// Player/啟動策略/手動播放
    /// </summary>
    public const string ManuallyPlay = "EditPage/Inspector/ManuallyPlay";

    /// <summary>
    /// VWInspector/Image/不透明
    /// </summary>
    public const string ImageOptionOpaque = "EditPage/Inspector/ImageOptionOpaque";

    /// <summary>
    /// VWInspector/Image/鏤空裁切
    /// </summary>
    public const string ImageOptionCutOut = "EditPage/Inspector/ImageOptionCutOut";

    /// <summary>
    /// VWInspector/Image/淡入淡出
    /// </summary>
    public const string ImageOptionFade = "EditPage/Inspector/ImageOptionFade";

    /// <summary>
    /// VWInspector/Image/透明
    /// </summary>
    public const string ImageOptionTransparent = "EditPage/Inspector/ImageOptionTransparent";

    /// <summary>
    /// VWInspector/Image/固定不動
    /// </summary>
    public const string ImageOptionFixed = "EditPage/Inspector/ImageOptionFixed";

    /// <summary>
    /// VWInspector/Material/標準
    /// </summary>
    public const string MaterialStanderd = "EditPage/Inspector/MaterialStanderd";

    /// <summary>
    /// VWInspector/Material/頂點
    /// </summary>
    public const string MaterialVertex = "EditPage/Inspector/MaterialVertex";

    /// <summary>
    /// VWInspector/Material/遮罩
    /// </summary>
    public const string MaterialMask = "EditPage/Inspector/MaterialMask";

    /// <summary>
    /// VWInspector/Material/單色
    /// </summary>
    public const string MaterialUnlitColor = "EditPage/Inspector/MaterialUnlitColor";

    /// <summary>
    /// VWInspector/Material/透明著色器
    /// </summary>
    public const string MaterialTransparent = "EditPage/Inspector/MaterialTransparent";

    /// <summary>
    /// VWInspector/Material/透明裁切著色器
    /// </summary>
    public const string MaterialTransparentCutOut = "EditPage/Inspector/MaterialTransparentCutOut";

    /// <summary>
    /// VWInspector/Material/單色貼圖
    /// </summary>
    public const string MaterialUnlitTexture = "EditPage/Inspector/MaterialUnlitTexture";

    /// <summary>
    /// VWInspector/Material/說明/Standard
    /// </summary>
    public const string MaterialInfoOpaque = "EditPage/Inspector/MaterialInfoOpaque";
    /// <summary>
    /// VWInspector/Material/說明/裁切著色器
    /// </summary>
    public const string MaterialInfoCutout = "EditPage/Inspector/MaterialInfoCutout";
    /// <summary>
    /// VWInspector/Material/說明/Fade
    /// </summary>
    public const string MaterialInfoFade = "EditPage/Inspector/MaterialInfoFade";
    /// <summary>
    /// VWInspector/Material/說明/Transparent
    /// </summary>
    public const string MaterialInfoTransparent = "EditPage/Inspector/MaterialInfoTransparent";
    /// <summary>
    /// VWInspector/CurvePoint/超過點數上限
    /// </summary>
    public const string CurvePointLimit = "EditPage/Inspector/CurvePointLimit";

    /// <summary>
    /// 超過可記憶的標記數量
    /// </summary>
    public const string ReachPointCardLimit = "EditPage/Module/ReachPointCardLimit";

    /// <summary>
    /// 問題題庫的題目
    /// </summary>
    public const string QuestionUsing = "EditPage/Module/Quiz/QuestionUsing";

    /// <summary>
    /// 超過可新增的隨機獲得心得數量
    /// </summary>
    public const string RandomQuestionLimit = "EditPage/Module/Quiz/RandomQuestionLimit";

    /// <summary>
    /// 計時不穩定錯過題目
    /// </summary>
    public const string FixedQuestionLimit = "EditPage/Module/Quiz/FixedQuestionLimit";
    #endregion

    #region inspector

    /// <summary>
    /// 超過可新增的模式數量
    /// </summary>
    public const string SwitchMode = "EditPage/Behaviour/SwitchMode";

    /// <summary>
    /// 直接顯示Mode
    /// </summary>
    public const string ShowMode = "EditPage/Behaviour/ShowMode";

    /// <summary>
    /// 直接關閉Mode
    /// </summary>
    public const string CloseMode = "EditPage/Behaviour/CloseMode";

    /// <summary>
    /// 群組行為 第一群組
    /// </summary>
    public const string GroupOne = "EditPage/Inspector/GroupOne";

    /// <summary>
    /// 群組行為 第二群組
    /// </summary>
    public const string GroupTwo = "EditPage/Inspector/GroupTwo";

    /// <summary>
    /// 群組行為 第三群組
    /// </summary>
    public const string GroupThree = "EditPage/Inspector/GroupThree";

    /// <summary>
    /// 群組行為 第四群組
    /// </summary>
    public const string GroupFour = "EditPage/Inspector/GroupFour";

    /// <summary>
    /// 群組行為 第五群組
    /// </summary>
    public const string GroupFive = "EditPage/Inspector/GroupFive";

    /// <summary>
    /// 群組行為 第六群組
    /// </summary>
    public const string GroupSix = "EditPage/Inspector/GroupSix";

    /// <summary>
    /// 群組行為 第七群組
    /// </summary>
    public const string GroupSeven = "EditPage/Inspector/GroupSeven";
    #endregion
    #endregion

    #region Resource

    /// <summary>
    /// 語系- 英文
    /// </summary>
    public const string English = "Generic/Language/English";

    /// <summary>
    /// 語系- 繁體中文
    /// </summary>
    public const string TraditionalChinese = "Generic/Language/TraditionalChinese";

    /// <summary>
    /// 語系- 簡體中文
    /// </summary>
    public const string SimplifiedChinese = "Generic/Language/SimplifiedChinese";

    /// <summary>
    /// 語系- 日本
    /// </summary>
    public const string Japan = "Generic/Language/Japan";
    /// <summary>
    /// 語系- 韓國
    /// </summary>
    public const string Korean = "Generic/Language/Korean";
    #endregion

    #region Module



    #region VirtualVREdit
    /// <summary>
    /// 色彩屬性配對-HSV
    /// </summary>
    public const string HSV = "EditPage/Inspector/HSV";

    /// <summary>
    /// 色彩屬性配對-RGB
    /// </summary>
    public const string RGB = "EditPage/Inspector/RGB";

    /// <summary>
    /// HSV說明
    /// </summary>
    public const string HSVInfo = "EditPage/Inspector/HSＦVInfo";

    /// <summary>
    /// RGB說明
    /// </summary>
    public const string RGBInfo = "EditPage/Inspector/RGBInfo";

    #endregion

    #endregion

    #region Information

    /// <summary>
    /// 超過專案上限
    /// </summary>
    public const string OverMaxProjects = "License/OverMaxProjects";

    /// <summary>
    /// 超過辨識目標上限
    /// </summary>
    public const string OverMaxTargets = "Resource/OverMaxTargets";

    /// <summary>
    /// 超過僅能使用VR場景的上限
    /// </summary>
    public const string OverMaxVRScene = "License/OverMaxVRScene";

    /// <summary>
    /// _1.obj無法解析
    /// </summary>
    public const string InvalidObjForWeb = "Resource/InvalidObjForWeb";

    /// <summary>
    /// XX檔案格式不正確支援JPG、PNG
    /// </summary>
    public const string AssetFileFormatNotCorrect = "Resource/FileFormatNotCorrect";

    /// <summary>
    /// XX檔案大小不可超過XXGB
    /// </summary>
    public const string AssetOverFileSize = "Resource/OverFileSize";

    /// <summary>
    /// XX檔案解析度不可超過 XX
    /// </summary>
    public const string AssetOverResolutionSize = "Resource/OverResolutionSize";

    /// <summary>
    /// XX檔案格式不正確
    /// </summary>
    public const string FailedReadModel = "Resource/FailedReadModel";
    /// <summary>
    /// XX檔案截圖失敗，請換另一張圖
    /// </summary>
    public const string FailedTakeSnapshotForModel = "Resource/FailedTakeSnapshotForModel";

    /// <summary>
    /// 不支援的檔案格式
    /// </summary>
    public const string UnsupportFileFormate = "Resource/UnsupportFileFormate";

    /// <summary>
    /// Youtube
    /// 沒有使用權限
    /// </summary>
    public const string YoutubeNoPermission = "Resource/YoutubeNoPermission";

    /// <summary>
    /// 子資料夾
    /// </summary>
    public const string NewFolder = "Resource/NewFolder";

    /// <summary>
    /// 不足
    /// </summary>
    public const string Insufficient = "Resource/Insufficient";

    /// <summary>
    /// Youtube
    /// 使用youtube的權限
    /// </summary>
    public const string YoutubeWarming = "Resource/YoutubeWarming";

    #endregion


    #region Errors
    /// <summary>
    /// 辨識照片特徵不足
    /// </summary>
    public const string RecognizeFeatureTooLess = "Msg/Target/RecognizeFeatureTooLess";

    /// <summary>
    /// 未預期之例外
    /// </summary>
    public const string UnExpectException = "Msg/Target/UnExpectException";

    /// <summary>
    /// 無法轉換為辨識目標資料
    /// </summary>
    public const string FailedToGenerateTargetData = "Msg/Target/FailedToGenerateTargetData";

    /// <summary>
    /// GCSS的語法錯誤
    /// </summary>
    public const string FailedToProcessGCSS = "Msg/Target/FailedToProcessGCSS";

    /// <summary>
    /// 資料量已超過Hololens2的負荷上限
    /// </summary>
    public const string OutOfMemory = "Msg/Target/OutOfMemory";

    /// <summary>
    /// 影象大小比例過小 無法辨認
    /// </summary>
    public const string ImageSizeTooSmall = "Msg/Target/ImageSizeTooSmall";

    /// <summary>
    /// 影像長寬比例過大
    /// </summary>
    public const string RatioTooLarge = "Msg/Target/RatioTooLarge";

    /// <summary>
    /// 沒有權限
    /// </summary>
    public const string NoAccessPermision = "Msg/Target/NoAccessPermision";

    /// <summary>
    /// 目標物正在其他市集中被使用，無法進行編輯
    /// </summary>
    public const string TargetDataisInUse = "Msg/TargetDataisInUse";

    #endregion

    #region Help
    #region MyResources
    /// <summary>
    /// 重製資源文件夾排序
    /// </summary>
    public const string ResetResourceSortWarning = "Popup/FAQ/ResetResourceSort";
    /// <summary>
    /// 修正資源文件夾
    /// </summary>
    public const string FixResourceSortWarning = "Popup/FAQ/FixResourceSort";
    /// <summary>
    /// 如果檔案為黑色代表優化修正中，請等待數十秒後重新整理此頁面即可
    /// </summary>
    public const string DeleteCacheFile = "Popup/FAQ/DeleteCacheFile";
    /// <summary>
    /// 高品質設定
    /// </summary>
    public const string HighQuallity = "Popup/FAQ/HighQuallitySetting";
    /// <summary>
    /// 由於AR眼鏡過熱可能會導致不預期之錯誤
    /// 請拿下眼鏡等待幾分鐘重新配戴

    /// </summary>
    public const string PleaseReturnHomePage = "Popup/FAQ/PleaseReturnHomePage";


    #endregion
    #endregion

    /// <summary>
    /// The last path segment of these category keys does not always match the constant name, so
    /// keep each value as it stands rather than aligning it to the name.
    /// </summary>
    public const string CategoryAll = "Popup/ExternalResource/Category/All";
    /// <summary>
    /// The key ends in "Person", not "People".
    /// </summary>
    public const string CategoryPeople = "Popup/ExternalResource/Category/Person";
    public const string CategoryAnimal = "Popup/ExternalResource/Category/Animals";
    public const string CategoryVehicle = "Popup/ExternalResource/Category/Vehicle";
    public const string CategoryBuilding = "Popup/ExternalResource/Category/Building";
    public const string CategoryFurniture = "Popup/ExternalResource/Category/Furniture";
    public const string CategoryPlant = "Popup/ExternalResource/Category/Plant";
    public const string CategoryFood = "Popup/ExternalResource/Category/Food";
    public const string CategoryEducation = "Popup/ExternalResource/Category/Education";
    public const string CategoryOther = "Popup/ExternalResource/Category/Other";
    public const string CategoryCreature = "Popup/ExternalResource/Category/Creature";
    public const string CategoryPets = "Popup/ExternalResource/Category/Pets";
    public const string CategoryNatural = "Popup/ExternalResource/Category/Natural";
    public const string CategoryTechnology = "Popup/ExternalResource/Category/Technology";
    public const string CategoryArt = "Popup/ExternalResource/Category/Art";
    /// <summary>
    /// The Cultural category reads the "History" entry.
    /// </summary>
    public const string CategoryCultural = "Popup/ExternalResource/Category/History";
    /// <summary>
    /// The Electronics category reads the "Electrics" entry.
    /// </summary>
    public const string CategoryElectronics = "Popup/ExternalResource/Category/Electrics";
    public const string CategoryFashion = "Popup/ExternalResource/Category/Fashion";
    public const string CategoryMusic = "Popup/ExternalResource/Category/Music";
    /// <summary>
    /// The Politics category reads the "News" entry.
    /// </summary>
    public const string CategoryPolitics = "Popup/ExternalResource/Category/News";
    public const string CategoryPlace = "Popup/ExternalResource/Category/Place";
    public const string CategorySports = "Popup/ExternalResource/Category/Sport";
    public const string CategoryWeapons = "Popup/ExternalResource/Category/Weapon";

    #region Mydesktop

    /// <summary>
    /// 已有名稱相同模組
    /// </summary>
    public const string AnotherModuleContent = "Msg/Module/AnotherModuleContent";
    /// <summary>
    /// Home page labels for the project list and the current selection.
    /// </summary>
    public const string YourProject = "HomePage/YourProject";
    public const string ProjectsSelected = "HomePage/ProjectsSelected";

    #endregion

    #region Text To 3D - TTM
    /// <summary>
    /// Text-to-3D keys: prompt and name validation, queue limit and point balance messages.
    /// </summary>
    public const string TTMGeneratingPleaseWait = "TTM/GeneratingPleaseWait";
    public const string TTMPleaseEnterModelName = "TTM/PleaseEnterModelName";
    public const string TTMPleaseEnterPrompt = "TTM/PleaseEnterPrompt";
    public const string TTMPromptLengthTooLong = "TTM/PromptLengthTooLong";
    public const string TTMNegativePromptLengthTooLong = "TTM/NegativePromptLengthTooLong";
    public const string TTMOverMaxQueue = "TTM/OverMaxQueue";
    public const string TTMInfo = "TTM/Info";
    public const string TTMInsufficientPoint = "TTM/InsufficientPoint";

    /// <summary>
    /// Generation stage labels, shown in order from holding through generating and saving to done.
    /// </summary>
    public const string TTMHolding = "TTM/Holding";
    public const string TTMGenerating = "TTM/Generating";
    public const string TTMSaving = "TTM/Saving";
    public const string TTMDown = "TTM/Down";

    /// <summary>
    /// Coupon redemption results, one key per outcome.
    /// </summary>
    public const string RedeemSuccess = "TTM/RedeemSuccess";
    public const string CouponExpired = "TTM/CouponExpired";
    public const string CouponNoMore = "TTM/CouponNoMore";
    public const string CouponUsed = "TTM/CouponUsed";
    public const string CouponNotExist = "TTM/CouponNotExist";

    #endregion
}
