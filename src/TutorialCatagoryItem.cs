/*
 * Fills one tutorial category block: its title, a "more" button that opens the category's link,
 * and one lesson item per tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class TutorialCatagoryItem : MonoBehaviour
{
    private TutorialCategoryData tutorialCategoryData;
    public Text title;
    public Button moreBtn;

    public TutorialLessonItem sample;
    public Transform lessonRoot;
    public void SetUp(TutorialCategoryData _tutorialCategoryData)
    {
        tutorialCategoryData = _tutorialCategoryData;
        title.text = tutorialCategoryData.title;
        // The lambda reads the field when clicked, so it opens the link of whatever category data
        // is stored at that time.
        moreBtn.onClick.AddListener(()=>
        {
            Application.OpenURL(tutorialCategoryData.more);
        });
        GenerateLessonItem();
    }

    private void GenerateLessonItem()
    {
        foreach(TutorialData tutorialData in tutorialCategoryData.tutorialDatas)
        {
            // Each lesson is a clone of the sample under lessonRoot, switched active after setup,
            // so the sample itself can stay inactive.
            TutorialLessonItem tutorialLessonItem = Instantiate(sample, lessonRoot);
            tutorialLessonItem.SetUp(tutorialData);
            tutorialLessonItem.gameObject.SetActive(true);
        }
    }
}
