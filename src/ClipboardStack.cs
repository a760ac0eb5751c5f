using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// A clipboard of pages that the player swipes away one at a time (the level briefing, the
/// credits). A drag longer than swipeDistance, or a press of the clipboard's continue button,
/// throws the top page off the board in the drag's direction. Swiping the last page leaves it on
/// the board and raises OnFinalSwipe; the owning state then slides the whole clipboard away. Swipes
/// are ignored while Lock is set (the owner sets it while the clipboard slides).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ClipboardStack : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// The pages, top page first.
    /// </summary>
    [SerializeField]
    private List<RectTransform> pages = new List<RectTransform>();
    public float swipeDistance = 100f;
    public float throwDistance = 1500f;
    public float throwDuration = 0.3f;

    public event Action OnFinalSwipe;
    public bool Lock { get; set; }
    public RectTransform Rect { get { return (RectTransform)transform; } }

    private int topPage;
    private Vector2 dragged;
    private Vector2[] restPositions;

    /// <summary>
    /// Puts every page back on the board, the first on top.
    /// </summary>
    public void Init()
    {
        StopAllCoroutines();
        if (restPositions == null)
        {
            restPositions = new Vector2[pages.Count];
            for (int i = 0; i < pages.Count; i++)
            {
                restPositions[i] = pages[i].anchoredPosition;
            }
        }
        for (int i = 0; i < pages.Count; i++)
        {
            pages[i].anchoredPosition = restPositions[i];
            pages[i].gameObject.SetActive(true);
        }
        topPage = 0;
    }

    /// <summary>
    /// Swipes the top page to the left; the continue button calls this.
    /// </summary>
    public void Swipe()
    {
        Swipe(Vector2.left);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragged = Vector2.zero;
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragged += eventData.delta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (dragged.magnitude >= swipeDistance)
        {
            Swipe(dragged.normalized);
        }
    }

    private void Swipe(Vector2 direction)
    {
        if (Lock)
        {
            return;
        }
        if (topPage >= pages.Count - 1)
        {
            if (OnFinalSwipe != null)
            {
                OnFinalSwipe();
            }
            return;
        }
        StartCoroutine(Throw(pages[topPage], direction));
        topPage++;
    }

    private IEnumerator Throw(RectTransform page, Vector2 direction)
    {
        Vector2 from = page.anchoredPosition;
        Vector2 to = from + direction * throwDistance;
        for (float t = 0f; t < throwDuration; t += Time.unscaledDeltaTime)
        {
            page.anchoredPosition = Vector2.Lerp(from, to, t / throwDuration);
            yield return null;
        }
        page.gameObject.SetActive(false);
    }
}
