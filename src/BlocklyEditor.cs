/*
 * Keeps the first selected object's logic flag in sync with a toggle and adds or removes that
 * object's blocks when the flag changes. Start copies the flag into the toggle before subscribing,
 * so the initial value does not trigger the handler.
 */
using UnityEngine;
using Garmetor.Data;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Engine;
using static Engine.EngineSelection;


public class BlocklyEditor : CanFoldEditor
{
    public GameObject target;

    public Toggle blocklyToggle;

    protected override void Start()
    {
        base.Start();
        if (GetTargetObj())
        {
            var objData = target.GetComponent<EngineTag>().ObjectData;
            blocklyToggle.isOn = objData.generalAttr.logic;
            blocklyToggle.onValueChanged.AddListener(BlocklySettingChange);
        }
    }

    private bool GetTargetObj()
    {
        target = Objects[0];
        return target != null;
    }


    private void BlocklySettingChange(bool value)
    {
        var objData = target.GetComponent<EngineTag>().ObjectData;
        objData.generalAttr.logic = value;
        if (value == false)
        {
            // Turning logic off clears the uid and reference first. The main type string is then
            // parsed case-insensitively into MainType, and a string matching no name makes
            // Enum.Parse throw.
            objData.blocklyAttr.uid = "";
            objData.blocklyAttr.reference = false;
            //删除积木
            BlocklyFactory.RemoveResourceToBlockly((MainType)Enum.Parse(typeof(MainType), objData.resourceData.main_type, true), target);
        }
        else
        {
            // An existing uid is kept. Only an empty one falls back to the object id, so uid ""
            // with obj_id "a1" becomes "a1".
            if (string.IsNullOrEmpty(objData.blocklyAttr.uid))
            {
                objData.blocklyAttr.uid = objData.generalAttr.obj_id;
            }
            objData.blocklyAttr.reference = true;
            //增加积木
            BlocklyFactory.AddResourceToBlockly((MainType)Enum.Parse(typeof(MainType), objData.resourceData.main_type, true), target, objData.generalAttr.obj_id);
        }
    }
}
