/*
 * Binds a codable text item to the label and background of the first TextObj on the object or its
 * children. Init records the decoded text, the text colour and the background colour as origin
 * values before the base Init runs.
 */
using UnityEngine;
using UnityEngine.UI;

using UBlockly.Codable;

public class ValvovexCodableText : CodableTextItem
{
    protected Image background;
    protected override Image Background => background;

    protected Text label;
    protected override Text Label => label;

    private BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        // Needs at least one TextObj, since indexing an empty array throws.
        var textObj = gameObject.GetComponentsInChildren<TextObj>()[0];
        label = textObj.textComponenet;
        background = textObj.background;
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
        // The origin string is stored decoded, the same way GeneralAttribute decodes object names.
        originStr = label.text.UnicodeToString();
        originCol = label.color;
        originBgCol = background.color;
        base.Init();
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
