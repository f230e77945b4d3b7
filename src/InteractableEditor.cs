/*
 * Binds one toggle to the interactable flag of the first selected object's data: the toggle shows
 * the flag, and each toggle change writes back.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractableEditor : CanFoldEditor
{
    private Garmetor.Data.ObjectData objectData;
    public Toggle interactableEnable;

    protected override void Start()
    {
        base.Start();
        // With no object in the first selection slot, setup stops and the toggle is neither filled
        // nor wired.
        if (Engine.EngineSelection.Objects[0] == null)
        {
            return;
        }
        objectData = Engine.EngineSelection.Objects[0].GetComponent<Engine.EngineTag>().ObjectData;
        InitUI();
        AssignAction();
    }
    private void InitUI()
    {
        interactableEnable.isOn = objectData.generalAttr.interactable;
    }
    private void AssignAction()
    {
        interactableEnable.onValueChanged.AddListener(SetInteractable);
    }
    private void SetInteractable(bool active)
    {
        objectData.generalAttr.interactable = active;
    }
    private void OnDestroy()
    {
        base.OnDestroy();
        interactableEnable.onValueChanged.RemoveListener(SetInteractable);
    }
}
