/*
 * Holds per-object tooltip settings, which TooltipHandler reads when the pointer rests on an
 * object carrying this component. The settings cover text, alignment, padding, font size, textures
 * and a hyperlink keyword.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmetor.UI
{
    public class TooltipChild : MonoBehaviour
    {
        public string tipStr = "";
        public bool isMultiLanguage = true;

        public TextAnchor textAnchor = TextAnchor.MiddleCenter;
        /// <summary>
        /// When both borders are 0 or less, TooltipHandler adds 20 to the tip's width and height;
        /// otherwise it adds each border twice.
        /// </summary>
        public float borderWidth;
        public float borderHeight;

        /// <summary>
        /// A value of 0 or less makes TooltipHandler fall back to its 12-point default.
        /// </summary>
        public int fontSize;
        public Color hyperKeyColor = Color.blue;

        /// <summary>
        /// GIF Icon URL
        /// </summary>
        public string gifIconUrl;

        /// <summary>
        /// 提示語句中的超連結關鍵字
        /// </summary>
        public string hyperKeyword;

        /// <summary>
        /// 超連結目標網址
        /// </summary>
        public string openUrl;

        /// <summary>
        /// A null background or icon texture clears the previous one on the shared tip; a null icon
        /// also hides the icon.
        /// </summary>
        public Texture tipBGTex;
        public Texture tipIconTex;

        public bool clickImgToOpenUrl;
        public bool clickWordToOpenUrl;
        public Texture2D[] frames;

        public string TipStr
        {
            get
            {
                string LangKeyText = "";
                tipStr = string.IsNullOrEmpty(LangKeyText) ? tipStr : LangKeyText;
                return tipStr;
            }
            set
            {
                tipStr = value;
            }
        }

        /// <summary>
        /// TooltipHandler replaces MiddleCenter with LowerCenter while an icon is shown.
        /// </summary>
        public TextAnchor StrAnchor => textAnchor;

        public void Start()
        {
        }
    }
}
