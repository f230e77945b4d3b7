/*
 * Lets a project carry an optional GPS location, chosen by typing latitude and longitude or by
 * double-clicking the map. Setup copies loc and module_type from the given data, fills the fields
 * and toggle state in UpdateUI, then attaches map pointer triggers; UpdateDate writes the two
 * fields back. loc holds latitude at index 0 and longitude at index 1, while map calls and markers
 * take longitude first. Turning the toggle on adds "gps" to module_type and sets loc; turning it
 * off removes that entry and empties loc. Each placement removes all markers before adding one.
 */
using Garmetor.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using OnlineMapsExamples;
using System.Linq;
using Garmetor.Data;

public class GPSSetting : MonoBehaviour
{
    private Garmetor.Data.ProjectData projectData;
    public ScrollRect scrollRect;
    public Toggle showToggle;
    public InputField inputLongitude;
    public InputField inputLatitude;
    public Button recenterBtn;

    public GameObject mapRoot;
    public GameObject inputArea;
    public GameObject onlineMap;
    public GameObject warningText;
    public OnlineMaps onlineMaps; //地圖
    public Texture2D gpsTex2D; //標記的圖
    double makerX = 0; //做標記的X位置
    double makerY = 0; //做標記的Y位置

    private string gpsLng; //地點經度
    private string gpslat; //地點緯度

    public void Setup(Garmetor.Data.ProjectData _projectData)
    {
        projectData = new Garmetor.Data.ProjectData();
        SyncData(ref projectData, _projectData);
        UpdateUI();
        AddListener();
    }

    private void UpdateUI()
    {
        inputLongitude.onEndEdit.RemoveAllListeners();
        inputLongitude.onEndEdit.AddListener(InputLatitudeAndLongitude);
        inputLatitude.onEndEdit.RemoveAllListeners();
        inputLatitude.onEndEdit.AddListener(InputLatitudeAndLongitude);

        // Centres the map on the first marker and copies its x into the longitude field and its y
        // into the latitude field. loc itself is left as it is.
        recenterBtn.onClick.AddListener(() =>
        {
           var pos = OnlineMapsInteractiveElementManager<OnlineMapsMarkerManager, OnlineMapsMarker>.instance.items[0].position;
            onlineMaps.SetPosition(pos.x, pos.y);
            inputLongitude.text = pos.x.ToString();
            inputLatitude.text = pos.y.ToString();
        });

        // On the first Setup the toggle listener is not attached yet, since AddListener runs
        // later, so OnShowToggleChange is called directly here to apply the initial state.
        if (projectData.loc.Count == 2)
        {
            showToggle.isOn = true;
            OnShowToggleChange(true);
        }
        else
        {
            showToggle.isOn = false;
            OnShowToggleChange(false);
        }

        inputLatitude.placeholder.GetComponent<Text>().text =  I2.Loc.LocalizationManager.GetTranslation("Project/Latitude");
        inputLongitude.placeholder.GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Project/Longitude");

        // When loc is empty the fields show the configured default, x as latitude and y as
        // longitude, without writing loc. Turning the toggle on later parses these texts.
        if (projectData.loc.Count > 0)
        {
            inputLatitude.text = projectData.loc[0].ToString();
            inputLongitude.text = projectData.loc[1].ToString();
        }
        else
        {
            var config = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;
            inputLatitude.text = config.default_map_pos_value.x.ToString();
            inputLongitude.text = config.default_map_pos_value.y.ToString();
        }
    }
    private void AddListener()
    {
        ///對地圖使用偵聽

        //longClick控制地圖可在移動時不移動視窗
        //Entr控制拖曳地圖時有作用而不移動整個ui
        EventTrigger trigger = onlineMap.AddComponent<EventTrigger>();
        //虛擬地圖
        EventTrigger.Entry entryEnter = new EventTrigger.Entry();
        entryEnter.eventID = EventTriggerType.PointerDown;
        entryEnter.callback.AddListener((eventData) =>
        {
            scrollRect.enabled = false;
        });
        trigger.triggers.Add(entryEnter);

        EventTrigger.Entry entryExit = new EventTrigger.Entry();
        entryExit.eventID = EventTriggerType.PointerUp;
        entryExit.callback.AddListener((eventData) =>
        {
            scrollRect.enabled = true;
        });
        trigger.triggers.Add(entryExit);

        //控制雙擊定位
        EventTrigger.Entry entryDoubleClick = new EventTrigger.Entry();
        // Every click on the map reaches GpsDoubleClick, which acts only on the second click of a
        // double-click.
        entryDoubleClick.eventID = EventTriggerType.PointerClick;
        UnityEngine.Events.UnityAction<BaseEventData> _methodEventData = new UnityEngine.Events.UnityAction<BaseEventData>(GpsDoubleClick);
        entryDoubleClick.callback.AddListener(_methodEventData);
        trigger.triggers.Add(entryDoubleClick);

        showToggle.onValueChanged.AddListener(OnShowToggleChange);

    }

    ///雙擊定位事件
    private void GpsDoubleClick(BaseEventData eventData)
    {
        PointerEventData pointerData = eventData as PointerEventData;
        if (pointerData.clickCount == 2)
        {
            Vector2 location;
            RectTransform rect = onlineMap.GetComponent<RectTransform>();
            Vector2 screenPoint = pointerData.position;
            // A null camera is what this method expects for a screen-space overlay canvas. When it
            // returns false, nothing changes.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out location))
            {
                return;
            }
            // The local point is measured from the rect's pivot. Adding half the width and height
            // turns it into an offset from the bottom-left corner when the pivot is centred.
            float localPointX = location.x;
            float localPointY = location.y;
            //得到點擊位置距中心的坐標
            if (localPointX < 0)
            {
                localPointX = localPointX + rect.rect.width / 2;
            }
            else
            {
                localPointX = localPointX + rect.rect.width / 2;
            }
            if (localPointY > 0)
            {
                localPointY = localPointY + rect.rect.height / 2;
            }
            else
            {
                localPointY = localPointY + rect.rect.height / 2;
            }
            //得到百分比
            float percentageX = localPointX / rect.rect.width;
            // percentageX runs 0 to 1 from the left edge and percentageY 0 to 1 from the top. For
            // example, a 400x300 map clicked at local (100, -50) gives offsets 300 and 100, so
            // 0.75 and about 0.667.
            float percentageY = 1 - (localPointY / rect.rect.height);


            double currentLeftLog, currentTopLat; //目前位置的經緯度
            double maxJinLog = 0; //最大經 = currentLeftLog - 左上的經度
            double maxWeiLog = 0; //最大緯 = currentTopLat - 右下的緯度

            double currentJinLog, currentWeiLog;
            onlineMaps.GetPosition(out currentJinLog, out currentWeiLog); //目前的經緯度 ： 例如－日本 139.7671 35.68138 

            onlineMaps.GetTopLeftPosition(out currentLeftLog, out currentTopLat); //console :左上： 139.7640349795103 35.68617943826127

            // The visible longitude span is twice the distance from the left edge to the centre.
            // For example, left 139.7640 and centre 139.7671 give about 0.0061.
            if (currentJinLog > currentLeftLog)
            {
                maxJinLog = currentJinLog - currentLeftLog;
                maxJinLog = maxJinLog * 2;
            }
            else  //當目前的經度小於左上的經度的時候，此時說明左上的經度在東經
            {
                // A centre west of the left edge means the view crosses the 180th meridian. Left
                // 179 and centre -179 give 180 - 179 + 1 = 2 for the half span, so 4 degrees in
                // all.
                double dongjing = 180 + currentJinLog;
                maxJinLog = 180 - currentLeftLog + dongjing;
                maxJinLog = maxJinLog * 2;
            }

            // When the top edge is not north of the centre, the latitude span stays 0 and the
            // marker takes the top latitude.
            if (currentTopLat > currentWeiLog)
            {
                maxWeiLog = currentTopLat - currentWeiLog;
                maxWeiLog = maxWeiLog * 2;

            }

            // Continuing the wrap example, 179 + 4 × 0.75 = 182, which the next check brings back
            // to -178.
            makerX = currentLeftLog + maxJinLog * percentageX;
            makerY = currentTopLat - maxWeiLog * percentageY;

            if (makerX > 180)
            {
                makerX -= 360f;
            }
            OnlineMapsInteractiveElementManager<OnlineMapsMarkerManager, OnlineMapsMarker>.RemoveAllItems();
            OnlineMapsMarker marker = new OnlineMapsMarker()
            {
                texture = gpsTex2D,
                position = new Vector2((float)makerX, (float)makerY)
            };
            marker.range.max = 20f;
            marker.range.min = 3;
            OnlineMapsInteractiveElementManager<OnlineMapsMarkerManager, OnlineMapsMarker>.AddItem(marker);

            inputLongitude.text = makerX.ToString();
            inputLatitude.text = makerY.ToString();
            gpsLng = makerX.ToString();
            gpslat = makerY.ToString();
            // The doubles are narrowed to float in loc, latitude first, while the fields keep the
            // full double text.
            projectData.loc.Clear();
            projectData.loc.Add((float)makerY);
            projectData.loc.Add((float)makerX);
        }
    }


    ///輸入經緯度對點跳轉
    private void InputLatitudeAndLongitude(string str = null)
    {
        // The string argument is ignored and both fields are read, so either field's end-edit or a
        // plain call from OnShowToggleChange works. Nothing happens until both fields hold text.
        if (string.IsNullOrEmpty(inputLongitude.text.Trim()) || string.IsNullOrEmpty(inputLatitude.text.Trim()))
        {
            return;
        }
        else
        {
            double latitude = Convert.ToDouble(inputLatitude.text); //緯度
            double latitudeResult = Math.Max(-90, Math.Min(90, latitude));
            double longitude = Convert.ToDouble(inputLongitude.text); //經度
            double longitudeResult = Math.Max(-180, Math.Min(180, longitude));
            //更新經緯度標記ui值，進行地標標記
            SetMapView(latitudeResult, longitudeResult);
            gpsLng = longitudeResult.ToString(); //經度
            gpslat = latitudeResult.ToString(); //緯度
            projectData.loc.Clear();
            projectData.loc.Add((float)latitudeResult);
            projectData.loc.Add((float)longitudeResult);
        }
    }


    private void SetMapView(double lat, double lng)
    {
        // Uses the zoom of the first SettingData entry, and passes longitude before latitude to
        // both the map and the marker.
        var config = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;
        onlineMaps.SetPositionAndZoom(lng, lat, config.default_map_zoom);
        OnlineMapsInteractiveElementManager<OnlineMapsMarkerManager, OnlineMapsMarker>.RemoveAllItems();
        OnlineMapsMarker marker = new OnlineMapsMarker()
        {
            texture = gpsTex2D,
            position = new Vector2((float)lng, (float)lat)
        };
        marker.range.max = 20f;
        marker.range.min = 3f;
        OnlineMapsInteractiveElementManager<OnlineMapsMarkerManager, OnlineMapsMarker>.AddItem(marker);
    }

    private void OnShowToggleChange(bool isOn)
    {
        mapRoot.SetActive(isOn);
        inputArea.SetActive(isOn) ;
        warningText.SetActive(isOn);
        inputLongitude.gameObject.SetActive(isOn);
        inputLatitude.gameObject.SetActive(isOn);

        if (isOn)
        {
            // The check keeps module_type holding a single "gps" entry however often the toggle
            // turns on.
            if (!projectData.module_type.Contains("gps"))
            {
                projectData.module_type.Add("gps");   
            }
            //這裡的判斷是因為有可能直接輸入里個數值結果跟地圖不一致，此時以輸入的為主
            if (projectData.loc.Count == 2)
            {
                // A saved pair is pushed back through the fields and InputLatitudeAndLongitude,
                // which clamps it again and rebuilds loc.
                gpslat = projectData.loc[0].ToString();
                gpsLng = projectData.loc[1].ToString();
                inputLatitude.text = projectData.loc[0].ToString();
                inputLongitude.text = projectData.loc[1].ToString();
                InputLatitudeAndLongitude();
            }
            else if (string.IsNullOrEmpty(inputLatitude.text) || string.IsNullOrEmpty(inputLongitude.text))
            {
                //經緯度沒設定的情況下才會顯示預設的經緯度
                var config = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;
                // Default x is latitude and y is longitude, matching UpdateUI.
                float defaultLatitude = config.default_map_pos_value.x;
                float defaultLongitude = config.default_map_pos_value.y;
                inputLatitude.text = defaultLatitude.ToString();
                inputLongitude.text = defaultLongitude.ToString();
                SetMapView(defaultLatitude, defaultLongitude);
                projectData.loc.Clear();
                projectData.loc.Add(defaultLatitude);
                projectData.loc.Add(defaultLongitude);
            }
            else
            {
                // Here the fields already hold text, so it is parsed as typed, without the
                // clamping that InputLatitudeAndLongitude applies.
                double latitude = Convert.ToDouble(inputLatitude.text); //緯度
                double longitude = Convert.ToDouble(inputLongitude.text); //經度
                SetMapView(latitude, longitude);
                projectData.loc.Clear();
                projectData.loc.Add((float)latitude);
                projectData.loc.Add((float)longitude);
            }
        }
        else
        {
            // Only the first "gps" entry is removed; the loop stops there.
            for(int i=0;i<projectData.module_type.Count; i ++) 
            {
                if (projectData.module_type[i] == "gps")
                {
                    projectData.module_type.RemoveAt(i);
                    break;
                }
            }
            projectData.loc.Clear();
        }
    }

    /// <summary>
    /// Assigns the caller's loc and module_type collections rather than copying them, so Clear, Add
    /// and RemoveAt in this class change the caller's collections straight away.
    /// </summary>
    private void SyncData(ref Garmetor.Data.ProjectData newData, Garmetor.Data.ProjectData data)
    {
        newData.loc = data.loc;
        newData.module_type = data.module_type;
    }

    public void UpdateDate(ref Garmetor.Data.ProjectData data)
    {
        SyncData(ref data, projectData);
    }
}
