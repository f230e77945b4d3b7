/*
 * Builds a breadcrumb bar of folder buttons in a horizontal scroll view. patchList records the
 * SortData entries in display order, and each button's GameObject name holds its entry's id.
 * GenerateRootPathObject clears everything and starts the path. AssignNewRoot appends the chosen
 * folder if it is new, trims every entry after it and recolors the bar so only the current folder
 * is green. After a frame it scrolls to the right end. Each button calls the given action with its
 * own SortData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class PathItemManager : MonoBehaviour
{
    public ScrollRect scrollViewPatch;
    public Button patchRoot;
    public Button patchItem;
    /// <summary>
    /// Must stay in step with the children of the scroll content: RefreshPathList uses this list to
    /// choose entries and their ids to find the children to remove.
    /// </summary>
    private List<Garmetor.Data.SortData> patchList = new List<Garmetor.Data.SortData>();
    public void GenerateRootPathObject(Garmetor.Data.SortData sortData, Action<Garmetor.Data.SortData> pathItemAction)
    {
        patchList = new List<Garmetor.Data.SortData>();
        // Reverse order so child indexes don't shift while the loop destroys them.
        for (int i = scrollViewPatch.content.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(scrollViewPatch.content.transform.GetChild(i).gameObject);
        }

        GameObject rootPatchObj = Instantiate(patchRoot.gameObject);
        Button patchRootButton = rootPatchObj.GetComponent<Button>();
        patchRootButton.onClick.AddListener(() =>
        {
            pathItemAction(sortData);
        });
        rootPatchObj.name = sortData.id;
        // The world position is kept on parenting, so the scale is then reset to one by hand.
        rootPatchObj.transform.SetParent(scrollViewPatch.content, true);
        rootPatchObj.transform.localScale = Vector3.one;
        rootPatchObj.SetActive(true);
        if (!string.IsNullOrEmpty(sortData.name))
        {
            // Child 2 of the button prefab must hold the label; RecolorPath expects the same
            // layout.
            rootPatchObj.transform.GetChild(2).gameObject.GetComponent<Text>().text = sortData.name;
        }
        patchList.Add(sortData);
        //重置顏色
        Color newCol;
        ColorUtility.TryParseHtmlString(ColorMap.Green3, out newCol);
        rootPatchObj.transform.GetChild(2).gameObject.GetComponent<Text>().color = newCol;
    }
    public void GeneratePathItem(Garmetor.Data.SortData sortData, Action<Garmetor.Data.SortData> pathItemAction)
    {
        GameObject textObj = Instantiate(patchItem.gameObject);
        Button patchItemButton = textObj.GetComponent<Button>();
        TextPlus patchItemButtonText = patchItemButton.transform.GetChild(2).GetComponent<TextPlus>();

        // The three built-in folders store a localization key as their name; other names are shown
        // after UnicodeToString. An empty name gets four spaces so the button still has width.
        if (!string.IsNullOrEmpty(sortData.name.UnicodeToString()))
        {

            if (sortData.id == "default_resource_folder" || sortData.id == "default_resource_3D_folder" || sortData.id == "default_resource_2D_folder")
            {
                patchItemButtonText.SetText(I2.Loc.LocalizationManager.GetTranslation(sortData.name));
            }
            else
            {
                patchItemButtonText.SetText(sortData.name.UnicodeToString());
            }
        }
        else
        {
            patchItemButtonText.SetText("    ");
        }
        textObj.name = sortData.id;
        patchItemButton.onClick.AddListener(() =>
        {
            pathItemAction(sortData);
        });
        var cachedTextGenertor = patchItemButtonText.cachedTextGeneratorForLayout;
        var generationSettings = patchItemButtonText.GetGenerationSettings(Vector2.zero);
        // Width = preferred text width + width of child 1, capped at the prefab's width. For
        // example, 80 + 20 = 100 against a 150 prefab gives 100; 200 + 20 is cut to 150.
        float width = cachedTextGenertor.GetPreferredWidth(patchItemButtonText.text, generationSettings) + textObj.transform.GetChild(1).GetComponent<RectTransform>().sizeDelta.x;
        RectTransform btnRect = textObj.GetComponent<RectTransform>();
        width = System.Math.Min(width, btnRect.sizeDelta.x);
        btnRect.sizeDelta = new Vector2(width, btnRect.sizeDelta.y);
        textObj.transform.SetParent(scrollViewPatch.content, false);
        textObj.SetActive(true);
        patchList.Add(sortData);
    }
    /// <summary>
    /// The list is trimmed even for a folder already in it, so going back to an earlier crumb
    /// removes everything after it.
    /// </summary>
    public void AssignNewRoot(Garmetor.Data.SortData sortData, Action<Garmetor.Data.SortData> pathItemAction)
    {
        if (!patchList.Contains(sortData))
        {
            GeneratePathItem(sortData, pathItemAction);
        }
        RefreshPathList(sortData);
        //固定滾動
        if (gameObject.activeInHierarchy)
            StartCoroutine(UpdateScrollViewPosition());
    }

    /// <summary>
    /// 重置路徑（使用者透過路徑切到上層時應該要把下層的路徑清掉)
    /// </summary>
    public void RefreshPathList(Garmetor.Data.SortData currentRootData)
    {
        // Collects every entry after the current one, but not the current one itself. For [root,
        // A, B, C] with A current, B and C are removed. An empty id sets the flag at index 0, so
        // everything but the first entry is removed.
        List<Garmetor.Data.SortData> currentPatchList = new List<Garmetor.Data.SortData>();
        bool findAssembleData = false;
        for (int i = 0; i < patchList.Count; i++)//記錄要刪除的路徑項目
        {
            if (findAssembleData)
            {
                currentPatchList.Add(patchList[i]);
            }
            if (patchList[i] == currentRootData || currentRootData.id == string.Empty)
            {
                findAssembleData = true;
            }
        }
        for (int i = 0; i < currentPatchList.Count; i++)//清除資料紀錄
        {
            for (int j = 0; j < patchList.Count; j++)
            {
                if (currentPatchList[i] == patchList[j])
                {
                    patchList.RemoveAt(j);
                    break;
                }
            }
        }
        // UI children are matched by GameObject name against id. DestroyImmediate takes each one
        // out at once, so later lookups and RecolorPath see the updated childCount.
        for (int i = 0; i < currentPatchList.Count; i++)//清除UI
        {
            for (int j = 0; j < scrollViewPatch.content.transform.childCount; j++)
            {
                if (currentPatchList[i].id == scrollViewPatch.content.transform.GetChild(j).gameObject.name)
                {
                    DestroyImmediate(scrollViewPatch.content.transform.GetChild(j).gameObject);
                    break;
                }
            }
        }
        RecolorPath(currentRootData);
    }
    private void RecolorPath(Garmetor.Data.SortData currentRootData)
    {
        //設定顏色
        Color newCol;
        ColorUtility.TryParseHtmlString(ColorMap.Green3, out newCol);
        Color oldCol;
        ColorUtility.TryParseHtmlString(ColorMap.Grey1, out oldCol);

        //重置顏色
        for (int i = 0; i < scrollViewPatch.content.transform.childCount; i++)
        {
            Transform parentTransform = scrollViewPatch.content.transform.GetChild(i).transform;
            if (parentTransform.GetChild(2).GetComponent<Text>() != null)
            {
                parentTransform.GetChild(2).GetComponent<Text>().color = oldCol;
            }
        }
        //將該節點設定為綠色
        for (int i = 0; i < scrollViewPatch.content.transform.childCount; i++)
        {
            // The checks are made per child, so an empty id makes child 0 green on every pass.
            if (scrollViewPatch.content.transform.GetChild(i).transform.name == currentRootData.id)
            {
                Transform parentTransform = scrollViewPatch.content.transform.GetChild(i).transform;
                if (parentTransform.GetChild(2).GetComponent<Text>() != null)
                {
                    parentTransform.GetChild(2).GetComponent<Text>().color = newCol;
                }
            }
            else if (currentRootData.id == string.Empty)
            {
                Transform parentTransform = scrollViewPatch.content.transform.GetChild(0).transform;
                if (parentTransform.GetChild(2).GetComponent<Text>() != null)
                {
                    parentTransform.GetChild(2).GetComponent<Text>().color = newCol;
                }
            }
        }
    }
    /// <summary>
    /// horizontalNormalizedPosition 1 is the right end, where the newest crumb is.
    /// </summary>
    IEnumerator UpdateScrollViewPosition()
    {
        //UI刷新要一點時間，因此等待一幀後才進行計算
        yield return null;
        //固定滾動
        scrollViewPatch.horizontalNormalizedPosition = 1;
    }
}
