/*
 * Menu for adding the scene-wide time and gyroscope triggers, each offered only while
 * TriggerBroker holds no event of that kind. Setup stores the target and inspector, sets both
 * buttons' visibility from the broker counts and wires the listeners. The plus button refreshes
 * that visibility, checks permission and toggles the list. Picking an entry hides it and the list
 * and asks InspectorWindow to create the matching editor.
 */
using System;
using static Behaviour.TriggerClick;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// 添加事件面板
/// </summary>
public class AddEventPanel : MonoBehaviour
{
    public Button addEventButton;
    public GameObject eventRoot;
    public Button specifyTimeButton;
    public Button gyroscopeButton;

    private InspectorWindow inspectorWindow;
	private GameObject target;
	/// <summary>
	/// Raised instead of opening the list when behaviour permission is missing.
	/// </summary>
	public event Action OnPromoteSubscribe;

	public void Setup(InspectorWindow _inspectorWindow, GameObject nowSelectObj)
	{
        target = nowSelectObj;
        inspectorWindow = _inspectorWindow;
        specifyTimeButton.gameObject.SetActive(TriggerBroker.Instance.timeTrigger.timeEvents.Count == 0);
		gyroscopeButton.gameObject.SetActive(TriggerBroker.Instance.gyroTrigger.gyroEvents.Count == 0);
		AddListeners();
    }

    private void AddListeners()
    {
        // 指定时间触发事件
        specifyTimeButton.onClick.AddListener(() => {
            specifyTimeButton.gameObject.SetActive(false);
            eventRoot.SetActive(false);
            // The count is checked again at click time, so no second editor is created if a time
            // event was added after the list opened.
            if(TriggerBroker.Instance.timeTrigger.timeEvents.Count == 0)
            {
                this.inspectorWindow.CreateSpecifyTimeEditor();
            }
        });

        // 陀螺仪触发事件
        gyroscopeButton.onClick.AddListener(() => {
            gyroscopeButton.gameObject.SetActive(false);
            eventRoot.SetActive(false);
            if(TriggerBroker.Instance.gyroTrigger.gyroEvents.Count == 0)
            {
                this.inspectorWindow.CreateGyroEditor();
            }
        });

        // 点击"加号按钮"触发事件
        addEventButton.onClick.AddListener(() =>
        {
            // Visibility is refreshed before the permission check, so it updates even when the
            // list then stays closed.
            specifyTimeButton.gameObject.SetActive(TriggerBroker.Instance.timeTrigger.timeEvents.Count == 0);
            gyroscopeButton.gameObject.SetActive(TriggerBroker.Instance.gyroTrigger.gyroEvents.Count == 0);
            if (!IsEnableObjBehav())
			{
				OnPromoteSubscribe?.Invoke();
				return;
			}

			// The trigger kinds are scene-wide, yet the list still stays closed when no object was
			// selected.
			if (target == null)
            {
                return;
            }
            // Flips the list: the first press opens it and the next closes it.
            eventRoot.SetActive(!eventRoot.activeSelf);
        });
    }

	/// <summary>
	/// 添加行为需要权限判断
	/// </summary>
	private bool IsEnableObjBehav()
	{
		return User.Instance.IsEnableObjBehav() || HyperComment.Instance.ignorePayment;
	}
}
