/*
 * Binds a codable sound to the first AudioSource on the object or its children and copies
 * BlocklyExt name changes into DisplayName. Reset and Dispose defer to the base, and Dispose also
 * releases the extension.
 */
using UnityEngine;

using UBlockly.Codable;

public class ValvovexCodableSound : CodableSound
{

    protected AudioSource audioSource;
    public override AudioSource Audio => audioSource;

    private BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        audioSource = gameObject.GetComponentsInChildren<AudioSource>()[0];
        ext = new BlocklyExt();
        ext.Setup(gameObject);
        ext.OnNameChanged += (newName) =>
        {
            DisplayName = newName;
        };
        base.SetUp(gameObject, blocklyID);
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
