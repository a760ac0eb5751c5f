using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws the tick marks that split a progress bar into one segment per widget: SetTickCount(n)
/// shows n - 1 marks evenly across this RectTransform, copied from the tick prefab.
/// </summary>
public class TickManager : MonoBehaviour
{
    public RectTransform tickPrefab = null;

    private List<RectTransform> ticks = new List<RectTransform>();

    public void SetTickCount(int count)
    {
        if (tickPrefab == null)
        {
            return;
        }

        int marks = Mathf.Max(count - 1, 0);
        while (ticks.Count < marks)
        {
            ticks.Add(Instantiate(tickPrefab, transform, false));
        }
        for (int i = 0; i < ticks.Count; ++i)
        {
            bool shown = i < marks;
            ticks[i].gameObject.SetActive(shown);
            if (shown)
            {
                // Each mark is anchored at its fraction of the bar's width.
                float x = (float)(i + 1) / count;
                ticks[i].anchorMin = new Vector2(x, 0.0f);
                ticks[i].anchorMax = new Vector2(x, 1.0f);
                ticks[i].anchoredPosition = Vector2.zero;
            }
        }
    }
}
