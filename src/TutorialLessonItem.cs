/*
 * Shows one tutorial lesson: its cover sprite, title and a button that opens the lesson URL. SetUp
 * fills these, then resizes the cover to match the sprite's proportions.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class TutorialLessonItem : MonoBehaviour
{
    public Image coverImage;
    public Text title;
    public Button link;

    private TutorialData tutorialData;

    public void SetUp(TutorialData _tutorialData)
    {
        tutorialData = _tutorialData;
        coverImage.sprite = tutorialData.sprite;
        title.text = tutorialData.title;

        link.onClick.AddListener(() =>
        {
            Application.OpenURL(tutorialData.url);
        });

        ResizeImg();
    }

    private void ResizeImg()
    {
        if (tutorialData.sprite != null)
        {
            // Keeps one side and stretches the other so the image covers the box. For a 200x100
            // box with a 300x100 sprite, the width becomes 300. With a 100x100 sprite, the height
            // becomes 200. A null sprite leaves the size unchanged.
            float originalAspectRatio = coverImage.rectTransform.sizeDelta.x / coverImage.rectTransform.sizeDelta.y;
            float newAspectRatio = tutorialData.sprite.rect.size.x / tutorialData.sprite.rect.size.y;

            if (newAspectRatio > originalAspectRatio)
            {
                coverImage.rectTransform.sizeDelta = new Vector2(coverImage.rectTransform.sizeDelta.y * newAspectRatio, coverImage.rectTransform.sizeDelta.y);
            }
            else
            {
                coverImage.rectTransform.sizeDelta = new Vector2(coverImage.rectTransform.sizeDelta.x, coverImage.rectTransform.sizeDelta.x / newAspectRatio);
            }
        }
    }
}
