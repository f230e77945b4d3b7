/*
 * Shows one text tag that can be removed: the delete button calls delCallback and then destroys
 * the tag. The minimum width is set one frame later, from the measured text width.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TagItem : MonoBehaviour
{
    public Action<TagItem> delCallback;
    public Text tagName;
    public Button DelBtn;
    public LayoutElement layoutElement;
    public float length;

    public string content;
    public void SetUp(string _content,float _length,bool activeDel=true)
    {
        content = _content;
        length = _length;
        tagName.text = content;
        DelBtn.onClick.AddListener(() => {
            delCallback?.Invoke(this);
            Destroy(gameObject);
        });
        DelBtn.gameObject.SetActive(activeDel);
        StartCoroutine(YieldForUIUpdate(() =>
        {
            // The minimum width is the laid-out text width plus 30.
            layoutElement.minWidth = tagName.rectTransform.rect.width+ 30;
        }));

    }

    System.Collections.IEnumerator YieldForUIUpdate(Action callback)
    {
        // Waits one frame so the text rect has its laid-out width before it is read.
        yield return null;
        callback();
    }
}
