/*
 * Packs tag chips into a fixed set of rows and keeps the project's tag list in step with them. A
 * tag's cost is the measured text width of the shared input field plus a 40-unit margin. lengths
 * holds each row's remaining space, and the first row with more room than the cost gets the chip.
 * Setup waits one frame to read the row width, then GenerateUI feeds each stored tag through the
 * input field in turn, while user entries go through onEndEdit. Deleting a chip calls Reorder,
 * which repacks the rest, and UpdateDate writes the chips' contents back.
 */
using Garmetor.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TagSetting : MonoBehaviour
{
    ProjectData projectData;

    public InputField addTagInputField;
    public GameObject tagItem;

    public List<RectTransform> roots;
    public List<float> lengths;

    public ContentSizeFitter contentSizeFitter;
    public LayoutElement layoutElement;

    /// <summary>
    /// Index of the row holding the input field. It only moves forward while adding, can reach
    /// roots.Count once every row is full, and is recomputed from zero in Reorder.
    /// </summary>
    public int currentRaw;
    float addinglength;

    List<TagItem> tagItems;

    public List<GameObject> normalTag;

    /// <summary>
    /// Width of the first row, used as every row's starting space both in Setup and when Reorder
    /// refills lengths.
    /// </summary>
    float size;

    public void Setup(ProjectData _projectData)
    {
        // SyncData shares the caller's tags list rather than copying it, so from here on
        // this.projectData.tags and _projectData.tags are the same list.
        projectData = new ProjectData();
        SyncData(ref projectData, _projectData);
        AddListener();
        lengths = new List<float>();
        tagItems = new List<TagItem>();
        SwitchActive(currentRaw);
        // Row sizes are read one frame later, after the layout has run. Existing tags are placed
        // only after lengths is filled, because placement subtracts from it.
        StartCoroutine(YieldForUIUpdate(() =>
        {
            size = roots[0].rect.width;
            foreach (var item in roots)
            {
                this.lengths.Add(size);
            }

            UpdateUI();
        }));
    }

    void UpdateUI()
    {
        if (this.projectData.tags.Count > 0)
        {
            GenerateUI(this.projectData.tags, 0);
        }
    }

    void AddListener()
    {
        this.addTagInputField.onValueChanged.AddListener(arg =>
        {
            this.contentSizeFitter.enabled = false;
            StartCoroutine(YieldForUIUpdate(() =>
            {
                if (!string.IsNullOrEmpty(arg))
                {
                    layoutElement.minWidth = 0;
                }
                else
                {
                    layoutElement.minWidth = 16;
                }
                this.contentSizeFitter.enabled = true;
                addinglength = addTagInputField.textComponent.rectTransform.rect.width;
            }));
        });

        this.addTagInputField.onEndEdit.AddListener(arg =>
        {
            if (!string.IsNullOrEmpty(arg))
            {
                // Worked example: in a row 600 wide, text 100 wide costs 140 and leaves 460. If no
                // row has more than 140 left, index is -1 and nothing changes, so the text stays
                // in the field.
                int index = CheckValidableRow(addinglength + 40f);
                if (index != -1)
                {
                    this.lengths[index] -= addinglength + 40f;
                    if (index > currentRaw)
                    {
                        this.currentRaw = index;
                        this.SwitchActive(currentRaw);
                    }
                    CreateTagItem(arg, index, addinglength);

                    // A row with 50 or less left counts as full, and the input moves to the next
                    // row. If that runs past the last row, the input is hidden instead.
                    if (this.lengths[this.currentRaw] <= 50)
                    {
                        this.currentRaw += 1;
                        this.SwitchActive(currentRaw);
                    }

                    if (this.currentRaw < roots.Count)
                    {
                        this.addTagInputField.transform.parent.SetParent(roots[this.currentRaw]);
                    }
                    else
                    {
                        this.addTagInputField.transform.parent.gameObject.SetActive(false);
                    }
                    addTagInputField.text = "";
                    addinglength = 0;
                    addTagInputField.transform.parent.SetAsLastSibling();
                    layoutElement.minWidth = 16;
                }
            }
        });
    }

    void GenerateUI(List<string> tags, int index)
    {
        // Existing tags are measured by loading each one into the input field: one frame with the
        // fitter off, one with it on, then the width is read. The next tag is scheduled only after
        // this one is placed, so tags go in list order. Empty entries are skipped but still
        // advance the index.
        this.addTagInputField.text = tags[index];
        this.contentSizeFitter.enabled = false;
        StartCoroutine(YieldForUIUpdate(() =>
        {
            this.contentSizeFitter.enabled = true;
            StartCoroutine(YieldForUIUpdate(() =>
            {
                addinglength = addTagInputField.textComponent.rectTransform.rect.width;
                if (!string.IsNullOrEmpty(tags[index]))
                {
                    int index1 = CheckValidableRow(addinglength + 40f);
                    if (index1 != -1)
                    {
                        this.lengths[index1] -= addinglength + 40f;
                        if (index1 > currentRaw)
                        {
                            this.currentRaw = index1;
                            this.SwitchActive(currentRaw);
                        }
                        CreateTagItem(tags[index], index1, addinglength);

                        if (this.lengths[this.currentRaw] <= 50)
                        {
                            this.currentRaw += 1;
                            this.SwitchActive(currentRaw);
                        }

                        if (this.currentRaw < roots.Count)
                        {
                            this.addTagInputField.transform.parent.SetParent(roots[this.currentRaw]);
                        }
                        else
                        {
                            this.addTagInputField.transform.parent.gameObject.SetActive(false);
                        }
                        addTagInputField.text = "";
                        addinglength = 0;
                        addTagInputField.transform.parent.SetAsLastSibling();
                        layoutElement.minWidth = 16;
                    }
                }
                index += 1;

                if (index < tags.Count)
                {
                    GenerateUI(tags, index);
                }
            }));


        }));
    }

    int CheckValidableRow(float size)
    {
        // Returns the first row whose remaining space is strictly greater than size. IndexOf gives
        // that same row, because any earlier row with an equal value would have matched first.
        foreach (float item in lengths)
        {
            if (item > size)
            {
                return lengths.IndexOf(item);
            }
        }
        return -1;
    }

    void CreateTagItem(string tagName, int raw, float addinglength)
    {
        TagItem item = Instantiate(tagItem).GetComponent<TagItem>();

        item.gameObject.SetActive(true);
        item.transform.SetParent(roots[raw]);
        item.SetUp(tagName, addinglength, true);
        tagItems.Add(item);

        // Deleting the chip reports back through delCallback so Reorder can repack the rows,
        // reading item.length as the chip's width.
        item.delCallback += Reorder;
    }

    IEnumerator YieldForUIUpdate(System.Action callback)
    {
        yield return null;
        callback.Invoke();
    }

    void SyncData(ref Garmetor.Data.ProjectData newData, Garmetor.Data.ProjectData data)
    {
        newData.tags = data.tags;
    }

    public void UpdateDate(ref Garmetor.Data.ProjectData data)
    {
        // Because tags is the list passed to Setup, clearing it also clears the caller's list,
        // which is then refilled from the chips in tagItems order.
        this.projectData.tags.Clear();
        foreach (TagItem item in tagItems)
        {
            this.projectData.tags.Add(item.content);
        }

        SyncData(ref data, this.projectData);
    }

    void SwitchActive(int idx)
    {
        for (int i = 0; i < normalTag.Count; i++)
        {
            // Entries up to and including idx are turned on. With idx 1, entries 0 and 1 are
            // active and the rest are inactive.
            normalTag[i].SetActive(i <= idx);
        }
    }

    void Reorder(TagItem delItem)
    {
        tagItems.Remove(delItem);

        // Every row is reset to full size and every chip is detached. The chips are then placed
        // again in list order, using the same 40-unit margin and 50-unit full rule, so a later
        // chip can fill the gap left by the deleted one.
        currentRaw = 0;
        for (int i = 0; i < lengths.Count; i++)
        {
            lengths[i] = size;
        }

        foreach (TagItem item in tagItems)
        {
            item.transform.SetParent(null);
        }

        foreach (TagItem item in tagItems)
        {
            int index = CheckValidableRow(item.length + 40f);
            item.transform.SetParent(roots[index]);
            lengths[index] -= item.length + 40f;
            if (index > currentRaw)
            {
                this.currentRaw = index;
            }
            if (this.lengths[this.currentRaw] <= 50)
            {
                this.currentRaw += 1;
            }
        }
        if (this.currentRaw < roots.Count)
        {
            this.addTagInputField.transform.parent.SetParent(roots[this.currentRaw]);
            this.addTagInputField.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            this.addTagInputField.transform.parent.gameObject.SetActive(false);
        }
        addTagInputField.transform.parent.SetAsLastSibling();
        SwitchActive(currentRaw);
    }

    enum EduCategory
    {
        unselect,
        CHI,
        ENG,
        NAL,
        MAT,
        HIS,
        GEO,
        SOC,
        PHY,
        CHE,
        BIO,
        EAR,
        MUS,
        ART,
        LIFE,
        EDU,
        CAR,
        HOM,
        LIVE,
        INFO,
        NUR,
        PE,
        DEF,
        ALT,
    }
}
