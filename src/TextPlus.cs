/*
 * Shows a string in this Text and, when more characters exist than the text generator can show,
 * cuts it to the visible count and appends "...". The full string stays in originText. When the
 * object is active, the full text is set first and the cut is made one frame later, once the
 * generator has laid that text out; when inactive, the generator is filled at once from the rect
 * size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

//기존 Text 컴포넌트 기능과 동일하게 SetText 파라메터에 넣는 문장과 컴포넌트 영역 크기에 따라 ...으로 보여줌
public class TextPlus : Text
{
    public string originText;
    public void SetText(string text)
    {
        originText = text;
        if (this.gameObject.activeInHierarchy)
        {
            this.text = text;
            StartCoroutine(WaitForFrame(() =>
            {
                this.text = GetTextWithEllipsis(text);
            }));
        }
        else
        {
            this.text = GetTextWithEllipsis(text, true);
        }
    }


    /// <summary>
    /// Returns how many characters to drop before the ellipsis, judged by the UTF-8 length of one
    /// character: 1 or 2 bytes drops one, 3 bytes or any other length drops none.
    /// </summary>
    private int GetRemoveCharacterCount(string text)
    {
        int count = 0;
        var byteCount = Encoding.UTF8.GetByteCount(text);
        switch (byteCount)
        {
            case 1:
            case 2:
                count = 1;
                break;
            case 3://한글계열
                count = 0;
                break;
            default:
                break;
        }

        return count;
    }

    //최대 가능 한계치에 따라 문장 제한
    private string GetTextWithEllipsis(string text, bool recalculate = false)
    {
        if (recalculate)
        {
            // An inactive object is not laid out, so the generator is filled here with the rect's
            // current size.
            cachedTextGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
        }
        int charSize = cachedTextGenerator.characterCountVisible;
        var convertedText = text;

        // Example: 20 characters, 12 visible, ASCII at index 11 → first 11 kept plus "..."; a
        // 3-byte character there keeps 12. The charSize > 0 test skips cutting when nothing was
        // laid out.
        if (text.Length > charSize && charSize > 0)
        {
            var removeCount = GetRemoveCharacterCount(text.Substring(charSize - 1, 1));
            convertedText = text.Substring(0, charSize - removeCount);
            convertedText += "...";
        }

        return convertedText;
    }

    //https://forum.unity.com/threads/how-to-wait-1-frame.425490/ 에서 복사
    private IEnumerator WaitForFrame(Action callback)
    {
        yield return null;
        callback();
    }
}
