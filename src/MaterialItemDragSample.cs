/*
 * Fills a drag preview with the source graphic's texture and a name decoded through
 * UnicodeToString.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaterialItemDragSample : MonoBehaviour
{
    public RawImage cardTargetImage;
    public Text cardProjectName;

    public void Setup(Graphic graphic, string name)
    {
        cardTargetImage.texture = graphic.mainTexture;
        cardProjectName.text = name.UnicodeToString();
    }
}
