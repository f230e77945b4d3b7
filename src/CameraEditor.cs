/*
 * Drives a camera panel that edits the selected camera object's field of view and controls a video
 * skybox. Start finds the target and the skybox, then either fills the playback controls from the
 * skybox or disables them when there is none. It maps the camera FOV onto a 0–1 slider, subscribes
 * to the orbit camera's FOV event and wires the listeners. Each frame, Update mirrors the play
 * state and progress into the controls unless the progress slider is being dragged. Releasing the
 * drag seeks the video, and OnDestroy unsubscribes from the FOV event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Engine;
using static Engine.EngineSelection;
using System.Linq;


public class CameraEditor : CanFoldEditor
{
    public VideoSkybox videoSkybox;

    public Dropdown projectionMode;

    public SliderPlus progressSlider;
    public GameObject target;

    public Slider volumeSlider;

    public Button playBtn;
    public Button retrieveBtn;
    public Sprite playImg;
    public Sprite pauseImg;
    /// <summary>
    /// Set between pointer down and pointer up on the progress slider, so that Update does not
    /// overwrite the value being dragged.
    /// </summary>
    private bool isDrag = false;

    public Button resetFovBtn;
    public Slider fovSlider;
    public Button minusFovBtn;
    public Button addFovBtn;

    protected override void Start()
    {
        base.Start();
        GetTargetObj();
        if (videoSkybox != null)
            InitUI();
        else
        {
            progressSlider.interactable = false;
            progressSlider.value = 0;
            volumeSlider.interactable = false;
            volumeSlider.value = 0;
            playBtn.interactable = false;
            retrieveBtn.interactable = false;
            playBtn.image.sprite = pauseImg;
            projectionMode.interactable = false;
        }
        // Maps 40..120 degrees onto 0..1, so a FOV of 72 gives 0.4.
        fovSlider.value = (target.GetComponent<DrawCameraPortSystem>().sceneCamera.fieldOfView - 40) / 80;
        EngineCamera.Instance.mouseOrbit.OnFovChange += OnFovChange;
        AssignAction();
    }

    private void GetTargetObj()
    {
        target = Objects[0];
        // With no skybox object the null-conditional leaves videoSkybox null, and Start takes the
        // disabled branch.
        videoSkybox = RenderingSkybox.videoSkyboxObj?.GetComponent<VideoSkybox>();
    }

    #region UI数据初始化绑定
    /// <summary>
    /// 初始化参数
    /// </summary>
    private void InitUI()
    {
        progressSlider.value = 0;
        // Projection is editable in any mode except Texture, while progress and volume are
        // editable only in Video mode.
        projectionMode.interactable = EngineStatus.currentSkyboxMode != SkyboxMode.Texture;
        progressSlider.interactable = EngineStatus.currentSkyboxMode == SkyboxMode.Video;
        volumeSlider.interactable = EngineStatus.currentSkyboxMode == SkyboxMode.Video;
        volumeSlider.value = videoSkybox.GetVolume();
        // Only these two shader names select a dropdown entry; any other name leaves the dropdown
        // as it is. This runs before AssignAction, so no listener fires.
        switch (videoSkybox.GetShaderName())
        {
            case "Skybox/Panoramic":
                projectionMode.value = 0;
                break;
            case "Skybox/Equi-Angular Cubemap Panorama":
                projectionMode.value = 1;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 视野改变事件
    /// </summary>
    /// <param name="fov"></param>
    private void OnFovChange(float fov)
    {
        // Setting the slider runs its listener, which writes the same FOV back to the camera and
        // to the object's data.
        fovSlider.value = (fov - 40) / 80;
    }

    /// <summary>
    /// 事件设置
    /// </summary>
    private void AssignAction()
    {
        playBtn.onClick.AddListener(() =>
        {
            // The button sprite shows the action the next click will take: pause while playing,
            // play otherwise.
            if (videoSkybox.videoStatus == VideoSkybox.VideoStatus.Playing)
            {
                videoSkybox.PauseVideo();
                playBtn.image.sprite = playImg;
            }
            else
            {
                videoSkybox.PlayVideo();
                playBtn.image.sprite = pauseImg;
            }
        });

        retrieveBtn.onClick.AddListener(() =>
        {
            videoSkybox.StopVideo();
            progressSlider.value = 0;
        });

        volumeSlider.onValueChanged.AddListener(value =>
        {
            videoSkybox.SetVolume(value);
        });

        projectionMode.onValueChanged.AddListener(value =>
        {
            #region record
            // Index 0 stores the Panoramic shader name in the scene data, and any other index
            // stores the cubemap name. The skybox itself gets a separate short name.
            EngineStatus.currentSceneData.environment.shader = value == 0 ? "Skybox/Panoramic" : "Skybox/Equi-Angular Cubemap Panorama";
            videoSkybox.SetShader(value == 0 ? "Panoramic" : "Fourpiece");
            #endregion
        });

        fovSlider.onValueChanged.AddListener(value =>
        {
            // Inverse of the Start mapping: slider 0.4 gives 72 degrees, which is also stored as
            // text under "fov".
            target.GetComponent<DrawCameraPortSystem>().sceneCamera.fieldOfView = value * 80 + 40;
            target.GetComponent<ObjTag>().objectData.typeAttr["fov"] = (value * 80 + 40).ToString();
            // In first-person view the main camera copies the engine camera's FOV. The event is
            // then raised, which calls OnFovChange here and sets the slider again.
            if (EngineStatus.currentViewAspect == ViewAspect.First)
            {
                Camera.main.fieldOfView = EngineObject.cameraObj.GetComponent<Camera>().fieldOfView;
                EngineCamera.Instance.mouseOrbit.OnFovChange.Invoke(Camera.main.fieldOfView);
            }
        });
        // 0.4 is 72 degrees. The optional minus and plus buttons step by 0.1, which is 8 degrees.
        resetFovBtn.onClick.AddListener(() => { fovSlider.value = 0.4f; });
        if (minusFovBtn != null)
            minusFovBtn.onClick.AddListener(() => { fovSlider.value -= 0.1f; });
        if (addFovBtn != null)
            addFovBtn.onClick.AddListener(() => { fovSlider.value += 0.1f; });
        progressSlider.OnPointDown += OnProgressBtnPressed;
        progressSlider.OnPointUp += OnProgressBtnRelease;
    }

    private void Update()
    {
        // While not playing, only the sprite is refreshed and the progress slider keeps its value.
        if (videoSkybox != null && !isDrag)
            if (videoSkybox.videoStatus == VideoSkybox.VideoStatus.Playing)
            {
                if (playBtn.image.sprite != pauseImg)
                {
                    playBtn.image.sprite = pauseImg;
                }
                progressSlider.value = videoSkybox.GetProgress();
            }
            else
            {
                if (playBtn.image.sprite != playImg)
                {
                    playBtn.image.sprite = playImg;
                }
            }
    }

    private void OnProgressBtnPressed()
    {
        isDrag = true;
    }

    private void OnProgressBtnRelease()
    {
        isDrag = false;
        // Seeking happens only on release, using the slider value the user left.
        videoSkybox.SetProgress((float)progressSlider.value);
    }
    private void OnDestroy()
    {
        base.OnDestroy();
        if (EngineCamera.Instance.mouseOrbit != null)
            EngineCamera.Instance.mouseOrbit.OnFovChange -= OnFovChange;
    }
    #endregion
}
