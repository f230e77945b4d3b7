using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A recycling list on a ScrollRect: it shows a subset of a data list, given as indexes into that
/// list, in index order, and makes rows only for the ones in view. A row is a copy of itemTemplate;
/// when a row is bound to an index it gets OnShow(index), when released OnHide(index) (sent as
/// messages, so any component of the row may take them). The rows follow the scrolling: they are
/// re-bound after any frame in which the content moved.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class InfinityScroll : MonoBehaviour
{
    /// <summary>
    /// The row to copy; kept hidden itself.
    /// </summary>
    public GameObject itemTemplate;
    public float itemHeight = 30f;
    public float spacing = 0f;

    private class Row
    {
        public GameObject obj;
        public int id = -1;
    }

    private ScrollRect scrollRect;
    private readonly List<int> ids = new List<int>();
    private readonly List<Row> rows = new List<Row>();
    private bool isInit;
    private float lastContentY;

    /// <summary>
    /// Gets the list ready (once) and then calls onInit. The object need not be active.
    /// </summary>
    public void Init(Action onInit)
    {
        if (!isInit)
        {
            scrollRect = GetComponent<ScrollRect>();
            if (itemTemplate != null)
            {
                itemTemplate.SetActive(false);
            }
            isInit = true;
        }
        onInit?.Invoke();
    }

    public bool IsInit()
    {
        return isInit;
    }

    public void AddItemWithIndex(int id)
    {
        AddItemWithIndexNoUpdate(id);
        UpdateAllItemPosAndStatus(false);
    }

    public void AddItemWithIndex(List<int> idList)
    {
        foreach (int id in idList)
        {
            AddItemWithIndexNoUpdate(id);
        }
        UpdateAllItemPosAndStatus(false);
    }

    /// <summary>
    /// Adds the index in its place in the order; an index already shown is not added twice. Rows
    /// are updated at the next UpdateAllItemPosAndStatus.
    /// </summary>
    public void AddItemWithIndexNoUpdate(int id)
    {
        int at = ids.BinarySearch(id);
        if (at < 0)
        {
            ids.Insert(~at, id);
        }
    }

    public void RemoveItemWithIndexNoUpdate(int id)
    {
        ids.Remove(id);
    }

    /// <summary>
    /// Empties the list and releases every row, and scrolls back to the top.
    /// </summary>
    public void RemoveAllItem()
    {
        ids.Clear();
        UpdateAllItemPosAndStatus(true);
    }

    /// <summary>
    /// The shown indexes, in the order shown.
    /// </summary>
    public List<int> GetIdList()
    {
        return new List<int>(ids);
    }

    private void LateUpdate()
    {
        if (isInit && scrollRect.content.anchoredPosition.y != lastContentY)
        {
            UpdateAllItemPosAndStatus(false);
        }
    }

    /// <summary>
    /// Sizes the content to the list, binds rows to the indexes in view and places them; with
    /// toTop it first scrolls back to the top.
    /// </summary>
    public void UpdateAllItemPosAndStatus(bool toTop)
    {
        if (!isInit)
        {
            return;
        }
        RectTransform content = scrollRect.content;
        float step = itemHeight + spacing;
        content.sizeDelta = new Vector2(content.sizeDelta.x, ids.Count * step);
        if (toTop)
        {
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0f);
        }

        lastContentY = content.anchoredPosition.y;
        int first = 0;
        int last = ids.Count;
        float viewHeight = ((RectTransform)transform).rect.height;
        // With no laid-out height yet every row counts as in view.
        if (viewHeight > 0f && step > 0f)
        {
            float top = Mathf.Max(0f, content.anchoredPosition.y);
            first = Mathf.Clamp(Mathf.FloorToInt(top / step), 0, ids.Count);
            last = Mathf.Clamp(Mathf.CeilToInt((top + viewHeight) / step), first, ids.Count);
        }

        Dictionary<int, int> shown = new Dictionary<int, int>();
        for (int position = first; position < last; position++)
        {
            shown[ids[position]] = position;
        }

        // Rows whose index left the view are released first, so they can be reused below.
        foreach (Row row in rows)
        {
            if (row.id != -1 && !shown.ContainsKey(row.id))
            {
                int id = row.id;
                row.id = -1;
                row.obj.SendMessage("OnHide", id, SendMessageOptions.DontRequireReceiver);
                row.obj.SetActive(false);
            }
        }

        if (itemTemplate == null)
        {
            return;
        }
        foreach (KeyValuePair<int, int> item in shown)
        {
            Row row = rows.Find(r => r.id == item.Key);
            bool isNew = row == null;
            if (isNew)
            {
                row = rows.Find(r => r.id == -1);
                if (row == null)
                {
                    row = new Row { obj = Instantiate(itemTemplate, content, false) };
                    rows.Add(row);
                }
                row.id = item.Key;
                row.obj.SetActive(true);
            }
            RectTransform rect = row.obj.transform as RectTransform;
            if (rect != null)
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -item.Value * step);
            }
            if (isNew)
            {
                row.obj.SendMessage("OnShow", item.Key, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
