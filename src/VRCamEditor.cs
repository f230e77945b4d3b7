/*
 * Sets up a playback panel for a VideoSkybox: when GetTargetObj leaves targetSkybox set, Start
 * initialises the controls and wires their actions.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRCamEditor : CanFoldEditor
{
    public VideoSkybox targetSkybox;
    public Dropdown projectionMode;
    public SliderPlus progressSlider;
    public Button playBtn, retrieveBtn;
    public Slider volumeSlider;
    public Sprite playImg, pauseImg;

    protected override void Start()
    {
        base.Start();
        GetTargetObj();

        if (targetSkybox != null)
        {
            InitUI();
            AssignAction();
        }
        else
        {
            // Without a skybox, every control is disabled, the volume reads zero and the play
            // button shows the pause sprite.
            volumeSlider.interactable = false;
            volumeSlider.value = 0;

            playBtn.interactable = false;

            retrieveBtn.interactable = false;

            playBtn.image.sprite = pauseImg;
            projectionMode.interactable = false;
        }
    }

    private void GetTargetObj()
    {
    }

    private void InitUI()
    {
    }

    private void AssignAction()
    {
    }

    private void Update()
    {
    }

    void OnProgressBtnPressed()
    {
    }

    void OnProgressBtnRelease()
    {
    }
}
