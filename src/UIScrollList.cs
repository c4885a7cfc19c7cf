using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of itemCount cells laid out from its first child (the template): segment cells a row,
/// CellSize apart, rows going down (or columns going right when the scroll view above it moves
/// horizontally). Scrolling moves this object so the first index's row starts at the origin.
/// With trim, cells beyond the count are destroyed instead of hidden.
/// </summary>
public class UIScrollList : MonoBehaviour
{
    public int CellSize = 100;
    public int segment = 1;
    public int itemCount = 0;
    public bool trim = false;

    private GameObject m_template;
    private readonly List<Transform> m_items = new List<Transform>();
    private int m_firstIndex = 0;

    private bool Horizontal
    {
        get
        {
            UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
            return sv != null && sv.movement == UIScrollView.Movement.Horizontal;
        }
    }

    private int Segment
    {
        get { return segment < 1 ? 1 : segment; }
    }

    public void setCount(int count)
    {
        itemCount = count < 0 ? 0 : count;
        forceUpdate();
    }

    public Transform getItem(int index)
    {
        return (index >= 0 && index < itemCount && index < m_items.Count) ? m_items[index] : null;
    }

    /// <summary>Makes itemCount cells from the template and puts each at its row and column.</summary>
    public void forceUpdate()
    {
        if (m_template == null)
        {
            if (transform.childCount == 0)
            {
                return;
            }
            m_template = transform.GetChild(0).gameObject;
            m_template.SetActive(false);
        }
        while (m_items.Count < itemCount)
        {
            GameObject go = NGUITools.AddChild(gameObject, m_template);
            go.name = m_template.name + m_items.Count;
            m_items.Add(go.transform);
        }
        for (int i = m_items.Count - 1; i >= itemCount && trim; --i)
        {
            Destroy(m_items[i].gameObject);
            m_items.RemoveAt(i);
        }
        bool horizontal = Horizontal;
        for (int i = 0; i < m_items.Count; ++i)
        {
            int row = i / Segment, col = i % Segment;
            m_items[i].gameObject.SetActive(i < itemCount);
            m_items[i].localPosition = horizontal ? new Vector3(row * CellSize, -col * CellSize, 0) : new Vector3(col * CellSize, -row * CellSize, 0);
        }
        setFirstIndex(m_firstIndex);
    }

    public int getFirstIndex()
    {
        return m_firstIndex;
    }

    /// <summary>Scrolls so the row holding index comes first; clamped to the list.</summary>
    public void setFirstIndex(int index)
    {
        index = Mathf.Clamp(index, 0, Mathf.Max(itemCount - 1, 0));
        int row = index / Segment;
        m_firstIndex = row * Segment;
        float offset = row * CellSize;
        transform.localPosition = Horizontal ? new Vector3(-offset, 0, 0) : new Vector3(0, offset, 0);
    }

    public void scrollToBegin()
    {
        setFirstIndex(0);
    }

    public void scrollToEnd()
    {
        setFirstIndex(itemCount - 1);
    }
}
