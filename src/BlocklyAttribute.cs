/*
 * Registers the object as a Blockly resource, with its main type parsed case-insensitively, when
 * its data asks for a reference and the object is not tagged missing.
 */
using Garmetor.Data;

using System.Threading.Tasks;

using UnityEngine;

public class BlocklyAttribute : IObjAttribute
{
    public async Task ModifyAttr(GameObject gameObject, ObjectData objectData)
    {
        // Expects an ObjTag already on the object, such as the one GeneralAttribute adds.
        if (objectData.blocklyAttr.reference && !gameObject.GetComponent<ObjTag>().isMissing)
        {
            BlocklyFactory.AddResourceToBlockly(
                        (MainType)System.Enum.Parse(typeof(MainType), objectData.resourceData.main_type, true),
                        gameObject,
                        objectData.blocklyAttr.uid
                    );
        }
        await Task.Yield();
    }
}
