/*
 * Fills a drag preview card with the source graphic's texture, a name decoded through
 * UnicodeToString, and a date reformatted from "YYYY-MM-DDThh:mm:ss" to "YYYY.MM.DD".
 */
using UnityEngine;
using UnityEngine.UI;

public class ProjectItemDragSample : MonoBehaviour
{

    public RawImage cardTargetImage;
    public Text cardProjectName;
    public Text cardProjectDate;

    public void Setup(Graphic graphic, string name, string date)
    {
        cardTargetImage.texture = graphic.mainTexture;
        cardProjectName.text = name.UnicodeToString();

        date = date.Split('T')[0];
        cardProjectDate.text = date.Split('-')[0] + "." + date.Split('-')[1] + "." + date.Split('-')[2];
    }
}
