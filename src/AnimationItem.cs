/*
 * One row of the animation list, showing a clip's name, start time and end time. Setup fills the
 * fields and routes each user action back to the owning AnimationEditor under this row's uid.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// 动画模块
/// </summary>
public class AnimationItem : MonoBehaviour
{
    //动画切换按钮
    public Button switchBtn;
    //动画名
    public InputFieldPlus animationName;
    //动画起始时间
    public Text startTime;
    //动画终止时间  
    public Text endTime;
    /// <summary>
    /// Key under which the editor identifies this row; empty until Setup runs.
    /// </summary>
    public string uid = "";
    AnimationEditor editor;
    public void Setup(string uid, string name, float start, float end, AnimationEditor editor)
    {
        this.uid = uid;
        this.editor = editor;
        animationName.text = name;
        animationName.garmetorText.text = name;
        if (start >= 10)
        {
            startTime.text = start.ToString();
        }
        else
        {
            startTime.text = start.ToString();
        }
        if (end >= 10)
        {
            endTime.text = end.ToString();
        }
        else
        {
            endTime.text = end.ToString();
        }
        // The switch button and starting to select the name field both make this clip the current
        // one.
        switchBtn.onClick.AddListener(delegate {
            editor.SwitchAnimationByItem(uid);
        });
        // Renaming is reported on end of edit with the full new text, not on every keystroke.
        animationName.onEndEdit.AddListener(delegate (string value) {
            editor.SwitchAnimationClipName(uid, value);
        });
        animationName.StartSelect += delegate {
            editor.SwitchAnimationByItem(uid);
        };
    }
}
