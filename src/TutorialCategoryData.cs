/*
 * Plain data for tutorial categories and lessons; TutorialViewer fills sprite after downloading
 * img.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialCategoryData
{
    public string title;
    public string more;
    public List<TutorialData> tutorialDatas;
}

public class TutorialData
{
    public string url;
    public string title;
    public string img;
    public Sprite sprite;
}
