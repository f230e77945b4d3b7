/*
 * Confirmation before publishing: OK disposes and then runs the caller's callback, and close only
 * disposes. The toggle writes show_target into the current project on every change, so the change
 * stays even after close.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Engine;

using I2.Loc;

public class PublishProjectPopup : BasicUI
{
    public Toggle showTargetToggle;

    public Button okbutton;
    public Button closeButton;

    public void Setup(System.Action callback)
    {
        okbutton.onClick.AddListener(() =>
        {
            Dispose();
            callback?.Invoke();
        });

        closeButton.onClick.AddListener(() =>
        {
            Dispose();
        });

        showTargetToggle.isOn = EngineStatus.currentProjectData.show_target;
        showTargetToggle.onValueChanged.AddListener(isOn =>
        {
            EngineStatus.currentProjectData.show_target = isOn;
        });
    }
}
