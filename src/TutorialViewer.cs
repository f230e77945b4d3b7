/*
 * Builds the tutorial page from a list of categories. For each category it downloads every lesson
 * image, turns it into a sprite or falls back to missingSprite, then creates and activates a
 * category item. Categories therefore appear one at a time, in list order, each once its images
 * are ready. RemoveTutorialCategoryItems destroys the created items so the page can be rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Garmetor.Data;
using System.Threading.Tasks;

public class TutorialViewer : MonoBehaviour, IHomeSubView
{
    public List<TutorialCategoryData> tutorialCategoryDatas;
    public Transform tutorialRoot;
    public Sprite missingSprite;
    public TutorialCatagoryItem catagorySample;
    private List<TutorialCatagoryItem> tutorialCatagoryItems;

    public async void SetUp(List<TutorialCategoryData> _tutorialCategoryDatas)
    {
        tutorialCategoryDatas = _tutorialCategoryDatas;
        await DownloadImgs();
    }

    private async Task DownloadImgs()
    {
        // A new list on each run, so only the items created by this run are tracked.
        tutorialCatagoryItems = new List<TutorialCatagoryItem>();
        foreach (TutorialCategoryData tutorialCategoryData in tutorialCategoryDatas)
        {
            foreach (TutorialData tutorialData in tutorialCategoryData.tutorialDatas)
            {
                try
                {
                    string imgPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(tutorialData.img);
                    await Downloader.Instance.DownloadFileAsync(tutorialData.img, imgPath);
                    byte[] img = await FileTools.ReadFile(imgPath);
                    // The component may be destroyed during the awaits. Unity's overloaded bool
                    // check then stops the whole build before any destroyed object is used.
                    if (!this)
                    {
                        return;
                    }
                    Texture2D tex = new Texture2D(2, 2);
                    if (tex.LoadImage(img))
                    {
                        tutorialData.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    }
                    else
                    {
                        // Failed decodes and any thrown error both fall back to missingSprite, so
                        // every lesson reaches its item with a sprite.
                        tutorialData.sprite = missingSprite;
                    }
                }
                catch
                {
                    tutorialData.sprite = missingSprite;
                }
            }
            TutorialCatagoryItem tutorialCatagoryItem = Instantiate(catagorySample, tutorialRoot);
            tutorialCatagoryItem.SetUp(tutorialCategoryData);
            tutorialCatagoryItem.gameObject.SetActive(true);
            tutorialCatagoryItems.Add(tutorialCatagoryItem);
        }
    }

    public void RemoveTutorialCategoryItems()
    {
        // Destroys every tracked category item, then starts a new empty list for the next build.
        for(int i = tutorialCatagoryItems.Count - 1; i >= 0; i--)
        {
            Destroy(tutorialCatagoryItems[i].gameObject);
        }
        tutorialCatagoryItems = new List<TutorialCatagoryItem>();
    }

    public void Open()
    {
        
    }
}
