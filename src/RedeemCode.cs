/*
 * Shows a popup for entering a redeem code and submits it through APISender. On success it reports
 * the coupon type to the caller and removes the popup. Hotkeys are disabled while the popup exists
 * and are turned back on in OnDestroy, whichever way it closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RedeemCode : BasicUI
{
    private System.Action<string> callback;

    /// <summary>
    /// Invoked only when the popup is closed with the close or back button, not after a successful
    /// redeem.
    /// </summary>
    public System.Action OnDispose;

    public Button closeBtn;
    public Button okBtn;
    public Button backBtn;

    public InputField redeemCode;
    public Image frame;
    public Color defaultColor;
    public Color errorColor;
    public void Setup(System.Action<string> _callback)
    {
        callback = _callback;
        HotKey.HotKeyReader.Instance.allowHotKey = false;

        okBtn.onClick.AddListener(OnOkBtnClick);
        closeBtn.onClick.AddListener(OnDestroySelf);
        backBtn.onClick.AddListener(OnDestroySelf);
        // Typing clears any error highlight left by an empty submission.
        redeemCode.onValueChanged.AddListener((string value) =>
        {
            frame.color = defaultColor;
        });

        InitUI();
    }
    /// <summary>
    /// Overwrites the colors set in the inspector with theme colors.
    /// </summary>
    private void InitUI()
    {
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Grey4), out defaultColor);
        ColorUtility.TryParseHtmlString(ColorMap.GetColorCode(ColorMap.ThemeColor.Red2), out errorColor);
    }
    private async void OnOkBtnClick()
    {
        // An empty code is not sent. The frame is turned red instead.
        if (!string.IsNullOrEmpty(redeemCode.text))
        {
            var jj = await APISender.Instance.RedeemCode(redeemCode.text);
            // An empty "error" field in the response counts as success.
            if (string.IsNullOrEmpty(jj["error"].ToString()))
            {
                PopupView.ShowSimpleAlarmPopup("TTM/RedeemSuccess", "Generic/TitleNormal");
                callback(jj["data"]["coupon_type"].ToString());
                // Destroying the parent also destroys this object, which runs OnDestroy and turns
                // hotkeys back on.
                Destroy(gameObject.transform.parent.gameObject);
            }
            else
            {
                switch (jj["error"].ToString())
                {
                    case "coupon expired":
                        PopupView.ShowSimpleAlarmPopup("TTM/CouponExpired");
                        break;
                    case "coupon no more":
                        PopupView.ShowSimpleAlarmPopup("TTM/CouponNoMore");
                        break;
                    case "coupon exchanged":
                        PopupView.ShowSimpleAlarmPopup("TTM/CouponUsed");
                        break;
                    case "coupon not exist":
                        PopupView.ShowSimpleAlarmPopup("TTM/CouponNotExist");
                        break;
                    // Any error string not listed above shows the expired-coupon message.
                    default:
                        PopupView.ShowSimpleAlarmPopup("TTM/CouponExpired");
                        break;
                }
            }
        }
        else
        {
            frame.color = errorColor;
        }
    }
    private void OnDestroySelf()
    {
        OnDispose?.Invoke();
        Destroy(gameObject.transform.parent.gameObject);
    }
    private void OnDestroy()
    {
        HotKey.HotKeyReader.Instance.allowHotKey = true;
    }
}
