/*
 * Shows a pop-up list of click behaviours that can be attached to the selected scene object, and
 * creates the chosen one. Setup must run first: it caches the target, its object id, the list's
 * RectTransform and default position, then wires every button. Each press of the plus button
 * rebuilds the object's existing click events from TriggerBroker. It then shows only the behaviour
 * kinds not yet attached and allowed for the object's mainType, sums their heights into framHight
 * and toggles the list. Picking a kind hides its button, registers a new event through
 * clickTrigger.AddEvent and passes the result, wrapped in a one-item list, to the matching
 * InspectorWindow editor factory.
 */
using System;
using System.Collections.Generic;
using Engine;
using Behaviour;
using static Behaviour.TriggerClick;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 添加行为面板
/// </summary>
public class AddBehavPanel : MonoBehaviour
{
    public Button addBehavsButton;     // 加号按钮
    /// <summary>
    /// Container of all behaviour buttons; it opens and closes as one pop-up list, and its local
    /// position is moved when the list would not fit below the plus button.
    /// </summary>
    public GameObject behavsRoot;
	public Button skyboxSwitchButton;  //天空盒按钮
    public Button phoneCallButton;     // 电话按钮
    public Button sendEmailButton;     // 邮箱按钮
    public Button mattingButton;       // 抠图按钮
    public Button openWebButton;       // 打开网页
    public Button playMusicButton;     // 媒体
    public Button sceneChangeButton;   // 场景跳转
    public Button showObjButton;       // 显示
    public Button animationSwitchButton; // 动画切换
    public Button ttsButton;		   // 语音播报
    public Button lookAtButton;		   // 朝向
    /// <summary>
    /// Raised instead of opening the list when the plus button is pressed without behaviour
    /// permission.
    /// </summary>
    public event Action OnPromoteSubscribe;
    
    private InspectorWindow inspectorWindow;
    private GameObject target;
    /// <summary>
    /// The target's ObjTag.obj_id; it is used both to pick this object's click events from the
    /// broker and as the owner id of every new event.
    /// </summary>
    private string objID;
    /// <summary>
    /// Summed height of the buttons made visible on the last open; OnSetBehavsRootDirection uses it
    /// to decide where the list goes.
    /// </summary>
    private int framHight;
    /// <summary>
    /// Local position of the list captured in Setup, restored whenever the list fits in its default
    /// place.
    /// </summary>
    private Vector3 behavsRootDefault;
    private RectTransform behavsRootRect;
    /// <summary>
    /// Event objects already attached to the target, used to hide kinds that already exist;
    /// refilled on every plus-button press.
    /// </summary>
    private List<Behaviour.EventBase> clickEvents;


    /// <summary>
    /// nowSelectObj must carry an ObjTag, since its obj_id is read without a check; behavsRoot must
    /// have a RectTransform.
    /// </summary>
    public void Setup(InspectorWindow _inspectorWindow, GameObject nowSelectObj)
	{
        clickEvents = new List<Behaviour.EventBase>();
        target = nowSelectObj;
		inspectorWindow = _inspectorWindow;
        behavsRootRect = behavsRoot.GetComponent<RectTransform>();
        // Captured before any repositioning, so it keeps the layout position as set in the scene.
        behavsRootDefault = new Vector3(behavsRootRect.localPosition.x, behavsRootRect.localPosition.y, behavsRootRect.localPosition.z);
        objID = target.GetComponent<ObjTag>().obj_id;
        // Only click events whose objID matches this object are kept; events of other objects are
        // ignored.
        foreach (ClickEvent cEvent in TriggerBroker.Instance.clickTrigger.clickEvents)
        {
            if (cEvent.objID == objID)
            {
                clickEvents.Add(cEvent.ev);
            }
        }
        AddListeners();
    }

    /// <summary>
    /// All behaviour buttons follow one pattern: close the list, hide their own button so the same
    /// kind cannot be added twice, create the event, then open its editor.
    /// </summary>
    private void AddListeners()
    {
        //天空盒编辑器
        skyboxSwitchButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            skyboxSwitchButton.gameObject.SetActive(false);            
            EventSkybox ev = new EventSkybox();
            // AddEvent registers the event with the click trigger for this object right away,
            // before the editor is shown; its return value is what the editor receives.
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreateSkyboxSwitchEditor(clickEventList);
        });

        //场景跳转编辑器
        sceneChangeButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            sceneChangeButton.gameObject.SetActive(false);
            EventScene ev = new EventScene();            
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreateSceneChangeEditor(clickEventList);
        });

        //打电话编辑器
        phoneCallButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            phoneCallButton.gameObject.SetActive(false);
            EventDial ev = new EventDial();
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreatePhoneCallEditor(clickEventList);
        });

        //发送邮件编辑器
        sendEmailButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            sendEmailButton.gameObject.SetActive(false);
            EventEmail ev = new EventEmail();
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreateSendEmailEditor(clickEventList);
        });

        //打开网页编辑器
        openWebButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            openWebButton.gameObject.SetActive(false);
            EventURL ev = new EventURL();
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreateOpenWebEditor(clickEventList);
        });

        //抠图一键开启
        mattingButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            mattingButton.gameObject.SetActive(false);
            EventTransparent ev = new EventTransparent();
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreateTransparentEditor(clickEventList);
        });

        //动画切换行为
        animationSwitchButton.onClick.AddListener(() => {
            // The scan covers every engine object in the scene, not just the target, so one
            // animated object anywhere is enough to allow this behaviour.
            bool hasAnim = false;
            foreach (Engine.EngineTag item in EngineObject.objects)
            {
                if (item.animationComponent != null)
                {
                    hasAnim = true;
                    break;
                }
            }

            // With no animated object, the list closes and a localized alert appears; the button
            // stays visible and no event is created.
            if (!hasAnim)
            {
                behavsRoot.SetActive(false);
                //弹框提示              
                PopupView.ShowSimpleAlarmPopup(I2.Loc.LocalizationManager.GetTranslation("EditPage/Inspector/AnimationLimit"));

                return;
            }

            behavsRoot.SetActive(false);
            animationSwitchButton.gameObject.SetActive(false);
            EventAnimation ev = new EventAnimation();
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreatePlayAnimationEditor(clickEventList);
        });

        //启动媒体
        playMusicButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            playMusicButton.gameObject.SetActive(false);
            // EventMedia and EventDisplay are built with the object id, unlike the other event
            // kinds here, which use parameterless constructors.
            EventMedia ev = new EventMedia(objID);
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreatePlayMusicEditor( clickEventList);
        });

        //显示/隐藏编辑器
        showObjButton.onClick.AddListener(() => {
            behavsRoot.SetActive(false);
            showObjButton.gameObject.SetActive(false);
            EventDisplay ev = new EventDisplay(objID);
            object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> clickEventList = new List<object>() { cEvent };
            this.inspectorWindow.CreateShowObjectEditor( clickEventList);
        });

		//TTS编辑器
		ttsButton.onClick.AddListener(() => {
			behavsRoot.SetActive(false);
			ttsButton.gameObject.SetActive(false);
			EventTTS ev = new EventTTS();
			object cEvent = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
			List<object> clickEventList = new List<object>() { cEvent };
			this.inspectorWindow.CreateTTSEditor(clickEventList);
		});

        // 朝向其他物体
        lookAtButton.onClick.AddListener(() => {
            // Look-at needs a second object to face: one that is not light, audio or curve, not of
            // mainType "module", and not the target itself.
            bool existTargetObj = false;
            foreach (Engine.EngineTag item in EngineObject.objects)
            {
                // IsAbstractObj and the mainType check both read ObjTag from each engine object,
                // so every object in EngineObject.objects is expected to have one.
                if (!IsAbstractObj(item.gameObject) && item.gameObject.GetComponent<ObjTag>().mainType != "module" && item.gameObject != target)
                {
                    existTargetObj = true;
                    break;
                }
            }

            if (!existTargetObj)
            {
                behavsRoot.SetActive(false);
                PopupView.ShowSimpleAlarmPopup(I2.Loc.LocalizationManager.GetTranslation("EditPage/Behaviour/LookAtTargetWarning"));

                return;
            }
            
            behavsRoot.SetActive(false);
            lookAtButton.gameObject.SetActive(false);
            EventFacing ev = new EventFacing();
            object objLookAt = TriggerBroker.Instance.clickTrigger.AddEvent(objID, true, ev);
            List<object> lookAtList = new List<object>() { objLookAt };
            this.inspectorWindow.CreateLookAtEditor(lookAtList);
        });

        // 点击"加号按钮"触发事件
        addBehavsButton.onClick.AddListener(() =>
        {
            // The permission check comes first; without permission only OnPromoteSubscribe fires,
            // and the list and buttons are left as they were.
            if (!IsEnableObjBehav())
            {
                OnPromoteSubscribe?.Invoke();
                return;
            }

            // Reset before the checks below, which each add the height of a button they show;
            // without it heights would grow on every open.
            framHight = 0;
            if (target == null)
            {
                return;
            }

            // Rebuilt on each open so behaviours added since Setup, or since the last open, hide
            // their buttons.
            clickEvents = new List<Behaviour.EventBase>();
            objID = target.GetComponent<ObjTag>().obj_id;
            foreach (ClickEvent cEvent in TriggerBroker.Instance.clickTrigger.clickEvents)
            {
                if (cEvent.objID == objID)
                {
                    clickEvents.Add(cEvent.ev);
                }
            }

            // Each block below finds out whether an event of exactly that type already exists;
            // GetType equality means a subclass instance does not count as the same kind.
            bool existEventScene = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventScene))
                {
                    existEventScene = true;
                    break;
                }
            }

            // Scene change is hidden when one already exists, for light/audio/curve objects, and
            // for webview objects.
            if (existEventScene || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                sceneChangeButton.gameObject.SetActive(false);
            }
            else
            {
                sceneChangeButton.gameObject.SetActive(true);
                // activeSelf is true right after SetActive(true), so the height is always added
                // here; e.g. a 40-unit button adds 40 to framHight.
                if (sceneChangeButton.gameObject.activeSelf)
                {
                    framHight += (int)sceneChangeButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            bool existEventSkybox = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventSkybox))
                {
                    existEventSkybox = true;
                    break;
                }
            }

            // The skybox switch has one extra condition: the current scene's info.type must be
            // "vr".
            if (existEventSkybox || IsAbstractObj(target) || EngineStatus.currentSceneData.info.type != "vr" || target.GetComponent<ObjTag>().mainType == "webview")
            {
                skyboxSwitchButton.gameObject.SetActive(false);
            }
            else
            {
                skyboxSwitchButton.gameObject.SetActive(true);
                if (skyboxSwitchButton.gameObject.activeSelf)
                {
                    framHight += (int)skyboxSwitchButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            bool existEventURL = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventURL))
                {
                    existEventURL = true;
                    break;
                }
            }

            if (existEventURL || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                openWebButton.gameObject.SetActive(false);
            }
            else
            {
                openWebButton.gameObject.SetActive(true);
                if (openWebButton.gameObject.activeSelf)
                {
                    framHight += (int)openWebButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            bool existEventDial = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventDial))
                {
                    existEventDial = true;
                    break;
                }
            }

            if (existEventDial || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                phoneCallButton.gameObject.SetActive(false);
            }
            else
            {
                phoneCallButton.gameObject.SetActive(true);
                if (phoneCallButton.gameObject.activeSelf)
                {
                    framHight += (int)phoneCallButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            bool existEventEmail = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventEmail))
                {
                    existEventEmail = true;
                    break;
                }
            }

            if (existEventEmail || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                sendEmailButton.gameObject.SetActive(false);
            }
            else
            {
                sendEmailButton.gameObject.SetActive(true);
                if (sendEmailButton.gameObject.activeSelf)
                {
                    framHight += (int)sendEmailButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            bool existEventAnimation = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventAnimation))
                {
                    existEventAnimation = true;
                    break;
                }
            }

            if (existEventAnimation || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                animationSwitchButton.gameObject.SetActive(false);
            }
            else
            {
                animationSwitchButton.gameObject.SetActive(true);
                if (animationSwitchButton.gameObject.activeSelf)
                {
                    framHight += (int)animationSwitchButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            // Matting is only considered for video, image and webview objects, so webview is
            // allowed here though excluded from the other kinds; for other types the button's
            // state is not touched and its height is not counted.
            if (target.GetComponent<ObjTag>().mainType == "video" || target.GetComponent<ObjTag>().mainType == "image" || target.GetComponent<ObjTag>().mainType == "webview")
            {
                bool existEventTransparent = false;
                foreach (Behaviour.EventBase evTemp in clickEvents)
                {
                    if (evTemp.GetType() == typeof(Behaviour.EventTransparent))
                    {
                        existEventTransparent = true;
                        break;
                    }
                }

                if (existEventTransparent || IsAbstractObj(target))
                {
                    mattingButton.gameObject.SetActive(false);
                }
                else
                {
                    mattingButton.gameObject.SetActive(true);
                    if (mattingButton.gameObject.activeSelf)
                    {
                        framHight += (int)mattingButton.gameObject.GetComponent<RectTransform>().rect.height;
                    }
                }
            }

            bool existEventDisplay = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventDisplay))
                {
                    existEventDisplay = true;
                    break;
                }
            }

            if (existEventDisplay || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                showObjButton.gameObject.SetActive(false);
            }
            else
            {
                showObjButton.gameObject.SetActive(true);
                if (showObjButton.gameObject.activeSelf)
                {
                    framHight += (int)showObjButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

            bool existEventMedia = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventMedia))
                {
                    existEventMedia = true;
                    break;
                }
            }

            // This block has no SetActive(true): the media button is hidden when the rule applies
            // and otherwise only counted if it is already active.
            if (existEventMedia || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                playMusicButton.gameObject.SetActive(false);
            }
            else if (playMusicButton.gameObject.activeSelf)
            {
                framHight += (int)playMusicButton.gameObject.GetComponent<RectTransform>().rect.height;
            }

            bool existLookAt = false;
            foreach (Behaviour.EventBase evTemp in clickEvents)
            {
                if (evTemp.GetType() == typeof(Behaviour.EventFacing))
                {
                    existLookAt = true;
                    break;
                }
            }

            if (existLookAt || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
            {
                lookAtButton.gameObject.SetActive(false);
            }
            else
            {
                lookAtButton.gameObject.SetActive(true);
                if (lookAtButton.gameObject.activeSelf)
                {
                    framHight += (int)lookAtButton.gameObject.GetComponent<RectTransform>().rect.height;
                }
            }

			bool existTTS = false;
			foreach (Behaviour.EventBase evTemp in clickEvents)
			{
				if (evTemp.GetType() == typeof(Behaviour.EventTTS))
				{
					existTTS = true;
					break;
				}
			}

			if (existTTS || IsAbstractObj(target) || target.GetComponent<ObjTag>().mainType == "webview")
			{
				ttsButton.gameObject.SetActive(false);
			}
			else
			{
				ttsButton.gameObject.SetActive(true);
				if (ttsButton.gameObject.activeSelf)
				{
					framHight += (int)ttsButton.gameObject.GetComponent<RectTransform>().rect.height;
				}
			}

			// The plus button toggles the list; the position check runs only when opening, after
			// framHight is final.
			if (behavsRoot.activeSelf)
            {
                behavsRoot.SetActive(false);
            }
            else
            {
                behavsRoot.SetActive(true);
                OnSetBehavsRootDirection();
            }
        });
    }

    /// <summary>
    /// 添加行为需要权限判断
    /// </summary>
    private bool IsEnableObjBehav()
    {
        // Allowed when the user has behaviour permission or when HyperComment's ignorePayment flag
        // is set.
        return User.Instance.IsEnableObjBehav() || HyperComment.Instance.ignorePayment;
    }

    /// <summary>
    /// 是否是抽象容器
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    private bool IsAbstractObj(GameObject target)
    {
        // light, audio and curve objects count as abstract and get no click behaviours; the object
        // must carry an ObjTag.
        var tag = target.GetComponent<ObjTag>();
        return tag.mainType == "light" || tag.mainType == "audio" || tag.mainType == "curve";
    }

    private void OnSetBehavsRootDirection()
    {
        // Compares the plus button's world y with the list height plus 26; e.g. y 200 with
        // framHight 200 gives 200 - 226 = -26, which is below zero.
        if (addBehavsButton.transform.position.y - (framHight + 26) < 0)
        {
            // In that case the list's local y becomes framHight + 26, 226 in the example, and x
            // and z are kept.
            behavsRootRect.localPosition = new Vector3(behavsRootRect.localPosition.x, framHight + 26, behavsRootRect.localPosition.z);
        }else
        {
            // Otherwise the position captured in Setup is restored, undoing an earlier shift.
            behavsRootRect.localPosition = behavsRootDefault;
        }
    }
}
