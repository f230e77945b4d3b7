/*
 * Keeps a single scene-wide component whose inspector-set flags and theme mode other code reads
 * through the static Instance.
 */
using UnityEngine;

public class HyperComment : MonoBehaviour
{
    /// <summary>
    /// The setter is private, so only Awake assigns Instance.
    /// </summary>
    public static HyperComment Instance { get; private set; }

    [Header("繞過網路連線方法")]
    public bool offlineMode;

    /// <summary>
    /// Ghost Login
    /// </summary>
    [Header("開啟Ghost登入方法")]
    public bool allowGhost;

    [Header("繞過付費機制(客製化方案)")]
    public bool ignorePayment;

    [Header("開啟專案分享功能")]
    public bool allowShareProject;

    [Header("模擬舊版本VR模式")]
    public bool simulateCamera;

    [Header("開啟平面移動控制器")]
    public bool activePlainPositionHandle;

    [Header("主題色")]
    public Theme.Mode themeMode;

    [Header("他人專案讀取")]
    public bool extraUserDataReader;

    [Header("動態物件位置")]
    public bool objectProjector = true;

    [Header("幸運馬卡龍即將造訪你的電腦")]
    public bool visitingDragon = true;

    [Header("Debug Mode")]
    public bool debugMode = true;

    [Header("把排序表印到桌面")]
    public bool print_sort_table;

    [Header("教育版")]
    public bool is_edu = true;

    /// <summary>
    /// Registers the first enabled copy as Instance. A disabled component returns without
    /// registering, and any later enabled copy disables and destroys itself, so Instance keeps
    /// pointing at the first one.
    /// </summary>
    private void Awake()
    {
        if (!enabled)
        {
            return;
        }

        if(Instance != null)
        {
            enabled = false;
            Destroy(this);
            return;
        }

        Instance = this;
    }
}
