/*
 * Blockly adaptor for the first LightObj on the object or its children. The getters read
 * LightObj's lightColor and lightIntensity fields, while the setters write straight to its
 * lightCom light. A BlocklyExt copies name changes into DisplayName.
 */
using UBlockly.Codable;
using UnityEngine;

public class ValvovexCodableLight : CodableLight
{
    LightObj lightComponenet;
    BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        lightComponenet = gameObject.GetComponentInChildren<LightObj>();

        ext = new BlocklyExt();
        ext.Setup(gameObject);
        ext.OnNameChanged += (newName) =>
        {
            DisplayName = newName;
        };

        base.SetUp(gameObject, blocklyID);
    }

    public override void Init()
    {
        base.Init();
    }

    public override Color GetColor()
    {
        return lightComponenet.lightColor;
    }

    public override void SetColor(Color color)
    {
        lightComponenet.lightCom.color = color;
    }

    public override float GetIntensity()
    {
        return lightComponenet.lightIntensity;
    }

    public override void SetIntensity(float intensity)
    {
        lightComponenet.lightCom.intensity = intensity;
    }

    public override void Reset()
    {
         base.Reset();
    }

    public override void Dispose()
    {
        base.Dispose();
        ext?.Dispose();
    }
}
