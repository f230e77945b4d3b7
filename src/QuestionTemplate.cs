/*
 * Drives one cell in the quiz order editor's list. The Setup overload that runs chooses one of two
 * modes: a question cell bound to a QuestionItem, or a display-order cell bound to an index into
 * editor.module.displayList. The mode decides what the switch, delete and rename handlers act on,
 * and isOrderItem records it. ChangeColor highlights the cell that matches a given question or
 * index and refreshes the preview for order cells.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class QuestionTemplate : MonoBehaviour
{
    public RightClickActivePanel rightClickActivePanel;
    public QuizOrderEditor editor;
    public QuestionItem item;
    public DisplayOrder order;
    public int index;
    public Image selectImage;
    public GameObject randomImage;
    public InputFieldPlus questionName;
    public Button switchBtn;
    public Button delBtn;
    public RawImage preViewImg;
    public bool isOrderItem;

    public void Setup(QuizOrderEditor _editor, QuestionItem _item)
    {
        rightClickActivePanel.isEnable = true;
        item = _item;
        editor = _editor;

        // The value -2 keeps question cells out of the index checks: it differs from ChangeColor's
        // -1 default and fails the index >= 0 test, so the displayList preview code is skipped.
        index = -2;
        selectImage.color = editor.normalColor;

        if (item.snapshot != null)
        {
            preViewImg.texture = item.snapshot;
            preViewImg.color = Color.white;
        }

        switchBtn.onClick.AddListener(() =>
        {
            editor.previewMode = false;
            editor.SwitchQuestion(item, true);
        });

        delBtn.onClick.AddListener(() =>
        {
            editor.DelectQuestion(this);
        });

        questionName.onEndEdit.AddListener((value) =>
        {
            questionName.text = value;
            item.name = questionName.text;
        });

        isOrderItem = false;
    }

    public void Setup(QuizOrderEditor _editor, DisplayOrder _order, int _index)
    {
        rightClickActivePanel.isEnable = false;
        order = _order;
        editor = _editor;
        index = _index;

        selectImage.color = editor.normalColor;

        // For a Fixed entry the preview shows the snapshot of the question at the entry's index.
        // An index of -1, or one at or past the end of questionList, leaves the preview unchanged.
        // Any other sort type shows the random image instead.
        if (index >= 0)
        {
            if (editor.module.displayList[index].sortType == SortType.Fixed)
            {
                randomImage.SetActive(false);
                preViewImg.gameObject.SetActive(true);
                if (editor.module.questionList.Count > editor.module.displayList[index].index)
                {
                    if (editor.module.displayList[index].index > -1)
                    {
                        // The Unity object test is false for a texture that is null or destroyed.
                        if (editor.module.questionList[editor.module.displayList[index].index].snapshot)
                        {
                            preViewImg.texture = editor.module.questionList[editor.module.displayList[index].index].snapshot;
                            preViewImg.color = Color.white;
                        }
                    }
                }
            }
            else
            {
                randomImage.SetActive(true);
                preViewImg.gameObject.SetActive(false);
            }
        }

        switchBtn.onClick.AddListener(() =>
        {
            editor.previewMode = true;
            editor.OpenQuizOrderSetting(this);
        });

        delBtn.onClick.AddListener(() =>
        {
            editor.DelectQuestion(this);
        });

        questionName.onEndEdit.AddListener((value) =>
        {
            questionName.text = value;
            // Writes the new name into the displayList entry at the index captured in Setup, so
            // that index must still point at the same entry when editing ends.
            editor.module.displayList[index].name = questionName.text;
        });

        isOrderItem = true;
    }

    /// <summary>
    /// Question cells pass the selected item and order cells pass an index; with neither argument
    /// every cell returns to the normal colour. The preview refresh afterwards repeats the Setup
    /// logic, so an order cell picks up a changed sort type or snapshot.
    /// </summary>
    public void ChangeColor(QuestionItem _item = null, int _index = -1)
    {
        if (_item != null)
        {
            if (item == _item)
                selectImage.color = editor.selectlColor;
            else
                selectImage.color = editor.normalColor;
        }
        else if (_index != -1)
        {
            if (index == _index)
                selectImage.color = editor.selectlColor;
            else
                selectImage.color = editor.normalColor;
        }
        else
            selectImage.color = editor.normalColor;

        if (index >= 0)
        {
            if (editor.module.displayList[index].sortType == SortType.Fixed)
            {
                randomImage.SetActive(false);
                preViewImg.gameObject.SetActive(true);
                if (editor.module.questionList.Count > editor.module.displayList[index].index)
                {
                    if (editor.module.displayList[index].index > -1)
                    {
                        if (editor.module.questionList[editor.module.displayList[index].index].snapshot)
                        {
                            preViewImg.texture = editor.module.questionList[editor.module.displayList[index].index].snapshot;
                            preViewImg.color = Color.white;
                        }
                    }
                }
            }
            else
            {
                randomImage.SetActive(true);
                preViewImg.gameObject.SetActive(false);
            }
        }
    }

    public void Copy()
    {
        editor.CopyCell(item);
    }

    public void Rename()
    {
        questionName.Select();
    }

}
