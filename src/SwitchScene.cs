/*
 * Edits a click-triggered scene switch event. It lists every project scene other than the current
 * one in two mirrored dropdowns and writes the chosen scene's id into the EventScene. SetUp takes
 * the event from the ClickEvent wrapper, records the detail panel's position, subscribes to
 * EngineStatus.OnSceneChange and fills the dropdowns; OnDestroy removes that subscription. The
 * fold state is stored in the inspector window's openScene so that Start can restore it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Behaviour;
using Engine;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class SwitchScene : CanFoldEditor
{
    /// <summary>
    /// Icons by scene type: ar 0, vr 1, ar_slam 2, hand 3, mix 4.
    /// </summary>
    public List<Sprite> sprites;
    public Action<GameObject> OnDelete;
    public Behaviour.TriggerClick.ClickEvent clickEvent;
    public object wrapEvent;
    //---------------------------------------

    public Button deleteButton;
    public Button detailBtn;
    public Button deleteCloseButton;
    public GameObject detailRoot;

    public Dropdown sceneNamesShortCutDropdown;
    public Dropdown sceneNamesDropdown;

    public GameObject delayRoot;
    public Toggle eventImmediately;
    public Toggle eventDelay;

    private List<SceneData> sceneDatas;
    private EventScene eventScene;

    /// <summary>
    /// Detail panel's anchored position as first laid out, restored when the panel needs no
    /// lifting.
    /// </summary>
    private Vector2 initPos;

    private InspectorWindow inspectorWindow; // 只需要储存这点状态信息

    protected override void Start()
    {
        base.Start();
        if (inspectorWindow != null)
        {
            foldToggle.isOn = inspectorWindow.openScene;
        }
    }

    public void SetUp(InspectorWindow _inspectorWindow, object _wrapEvent)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvent = _wrapEvent;

        if (wrapEvent is Behaviour.TriggerClick.ClickEvent)
        {
            clickEvent = wrapEvent as Behaviour.TriggerClick.ClickEvent;
            eventScene = (wrapEvent as Behaviour.TriggerClick.ClickEvent).ev as EventScene;
        }

        // Coroutines can't start on an inactive object, so an inactive editor reads the position
        // at once instead of after one frame of layout.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(YieldForUIRefresh(() =>
            {
                initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
            }));
        }
        else
        {
            initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
        }

        EngineStatus.OnSceneChange += OnVrSceneUpdate;

        OnVrSceneUpdate();

        AssignAction();
    }

    override protected void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        inspectorWindow.openScene = b;
    }

    /// <summary>
    /// Rebuilds the scene list on every scene change, since the excluded current scene changes with
    /// it.
    /// </summary>
    void OnVrSceneUpdate()
    {
        sceneDatas = EngineStatus.currentProjectData.scenes.Where(item => (item!= EngineStatus.currentSceneData)).ToList();


        RefreshAllSceneName();
        UpdateUIValuesByObj();
    }

    void RefreshAllSceneName()
    {
        List<Dropdown.OptionData> _items = new List<Dropdown.OptionData>();
        Sprite _sprite = null;
        // _sprite is kept across iterations, so a scene of an unlisted type reuses the previous
        // scene's icon, or none if it comes first.
        foreach (var _sceneData in sceneDatas)
        {
            switch (_sceneData.info.type)
            {
                case "ar":
                    _sprite = sprites[0];
                    break;
                case "vr":
                    _sprite = sprites[1];
                    break;
                case "ar_slam":
                    _sprite = sprites[2];
                    break;
                case "hand":
                    _sprite = sprites[3];
                    break;
                case "mix":
                    _sprite = sprites[4];
                    break;

            }
            _items.Add(new Dropdown.OptionData() { text = _sceneData.info.name.UnicodeToString(), image = _sprite });
        }

        // Both dropdowns get the same options, so an index means the same scene in sceneDatas and
        // in either dropdown.
        sceneNamesDropdown.ClearOptions();
        sceneNamesDropdown.AddOptions(_items);


        sceneNamesShortCutDropdown.ClearOptions();
        sceneNamesShortCutDropdown.AddOptions(_items);
    }

    void UpdateUIValuesByObj()
    {
        // 不应该把不应存在的选项加进去，应该强制调整数据与容器内相符
        bool _find = false;
        for (int i = 0; i < sceneDatas.Count; i++)
        {
            var _tag = sceneDatas[i];
            if (eventScene.sceneID == _tag.info.id)
            {
                sceneNamesDropdown.value = i;
                sceneNamesShortCutDropdown.value = i;
                _find = true;
                break;
            }
        }

        // With at most one scene in the project there is nothing to switch to, so the event is
        // removed and the editor destroyed.
        if (!_find)// 找不到就随便启用一个
        {

            if (EngineStatus.currentProjectData.scenes.Count <= 1)
            {
                PopupView.ShowSimpleAlarmPopup("EditPage/Inspector/SceneLimit");
                TriggerBroker.Instance.clickTrigger.RemoveEvent(eventScene);
                OnDelete?.Invoke(gameObject);
                Destroy(this.gameObject);
            }

            // sceneDatas already leaves out the current scene, so this picks its first entry
            // (index 0) and writes that scene's id into the event.
            for (int i = 0; i < sceneDatas.Count; i++)
            {
                var _tag = sceneDatas[i];
                if (EngineStatus.currentSceneData != _tag)
                {
                    eventScene.sceneID = _tag.info.id;
                    sceneNamesDropdown.value = i;
                    sceneNamesShortCutDropdown.value = i;
                    break;
                }
            }
        }

        // Delay options exist only for click events; the two toggles are set as opposites.
        delayRoot.SetActive(clickEvent != null);
        if (clickEvent!=null)
        {
            eventImmediately.isOn = !clickEvent.delay;
            eventDelay.isOn = clickEvent.delay;
        }        
    }

    void AssignAction()
    {
        detailBtn.onClick.AddListener(DetailBtnClick);
        deleteCloseButton.onClick.AddListener(DetailBtnClick);
        deleteButton.onClick.AddListener(DeleteBtnClick);
        sceneNamesDropdown.onValueChanged.AddListener(OnSceneIdDropdownChanged);
        sceneNamesShortCutDropdown.onValueChanged.AddListener(OnSceneIdDropdownChanged);

        eventImmediately.onValueChanged.AddListener((bool isOn) =>
        {
            this.clickEvent.delay = !isOn;
        });
        eventDelay.onValueChanged.AddListener((bool isOn) =>
        {
            this.clickEvent.delay = isOn;
        });
    }

    void DetailBtnClick()
    {
        detailRoot.SetActive(!detailRoot.activeSelf);

        StartCoroutine(YieldForUIRefresh(() =>
        {
            var _rect = detailRoot.GetComponent<RectTransform>();
            // One frame after toggling, a panel whose y position is below its own height is raised
            // to y equal to that height. For example, y 120 with height 300 becomes 300; otherwise
            // the panel returns to initPos.
            if (_rect.position.y < _rect.sizeDelta.y)
            {
                _rect.position = new Vector2(_rect.position.x, _rect.sizeDelta.y);
            }
            else
            {
                _rect.anchoredPosition = initPos;
            }
        }));
    }

    IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;
        callback();
    }

    void DeleteBtnClick()
    {
        TriggerBroker.Instance.clickTrigger.RemoveEvent(eventScene);
        DestroyImmediate(this.gameObject);
    }

    /// <summary>
    /// Setting a dropdown to the value it already has sends no callback, so mirroring stops after
    /// the other dropdown echoes once.
    /// </summary>
    void OnSceneIdDropdownChanged(int idx)
    {
        sceneNamesDropdown.value = idx;
        sceneNamesShortCutDropdown.value = idx;

        eventScene.sceneID = sceneDatas[idx].info.id;
    }

    void OnDestroy()
    {
        base.OnDestroy();
        EngineStatus.OnSceneChange -= OnVrSceneUpdate;
    }
}
