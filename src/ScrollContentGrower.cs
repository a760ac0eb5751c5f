/*
 * Lays out the children of a content RectTransform in a row or column and resizes the content to
 * fit them, so a scroll mask can move over every item. AddToContent and RemoveFromContent reparent
 * a child, then RefreshPositioning places every child and calls RefreshDimensions to resize the
 * content. Spacing is bufferPercent of the mask's width or height along axisOfInterest, or zero
 * when no mask is set. Update only resizes, and only when the child count has changed since the
 * last refresh. GetPositionAtIdx computes item positions for callers and for the debug drawing.
 */
using UnityEngine;

public class ScrollContentGrower : MonoBehaviour
{
    #region Protected Class Variables
    [SerializeField]
    protected RectTransform maskRectXform;
    [SerializeField]
    protected RectTransform contentsRectXform;
    /// <summary>
    /// Lower bound on the content's length along the axis; the buffer is added on top of it.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 10000.0f)]
    protected float minSize = 0.0f;
    #endregion

    #region Public Class Variables
    public bool addToFront = false;
    /// <summary>
    /// When set, children are placed at whole buffer steps regardless of their own sizes.
    /// </summary>
    public bool oneItemPerSlide = false;
    [Range(0.0f, 1.0f)]
    public float bufferPercent = 0.0f;
    public RectTransform.Axis axisOfInterest = RectTransform.Axis.Horizontal;

    public bool tempDrawDebug = false;
    #endregion

    #region Private Class Variables
    /// <summary>
    /// Starts at -1, which never equals a real child count, so the first comparison in Update
    /// always refreshes.
    /// </summary>
    private int prevChildCount = -1;
    #endregion

    #region Protected Class Methods
    private void Start()
    {
        // With no content assigned, this object's own RectTransform is laid out.
        if (contentsRectXform == null)
        {
            contentsRectXform = GetComponent<RectTransform>();
        }

        RefreshDimensions();
    }

    public Vector2 GetLastItemPosition()
    {
        return GetPositionAtIdx(contentsRectXform.childCount - 1);
    }

    public Vector2 GetPositionAtIdx(int idx)
    {
        Vector2 pos = new Vector2();
        // The buffer is taken from the mask dimension along the chosen axis, so resizing the mask
        // changes the spacing on the next refresh.
        float offsetSize = maskRectXform == null ? 0 : bufferPercent * maskRectXform.rect.width;
        if (axisOfInterest == RectTransform.Axis.Vertical)
        {
            offsetSize = maskRectXform == null ? 0 : bufferPercent * maskRectXform.rect.height;
        }

        if (oneItemPerSlide)
        {
            // Slide mode reads the child before idx, clamped into range, so it needs at least one
            // child; the result is negated and offset by half that child's size.
            RectTransform currentRectTransform = contentsRectXform.GetChild(Mathf.Clamp(idx - 1, 0, contentsRectXform.childCount - 1)) as RectTransform;

            if (axisOfInterest == RectTransform.Axis.Horizontal)
            {
                pos.x = -(offsetSize * Mathf.Clamp(idx, 0, contentsRectXform.childCount - 1)) - (currentRectTransform != null ? (currentRectTransform.rect.width / 2.0f) : 0);
            }
            else
            {
                pos.y = -(offsetSize * Mathf.Clamp(idx, 0, contentsRectXform.childCount - 1)) - (currentRectTransform != null ? (currentRectTransform.rect.height / 2.0f) : 0);
            }
        }
        else
        {
            // Only half the buffer is used between items here, matching RefreshPositioning.
            offsetSize /= 2.0f;
            float extraOffsetSize = 0.0f;
            // Steps through the children up to idx (idx clamped to the last child) as
            // RefreshPositioning does: each one's position is the previous child's size plus half
            // buffer, scaled by its sibling index, plus half buffer.
            for (int i = 0; i <= Mathf.Clamp(idx, 0, contentsRectXform.childCount - 1); ++i)
            {
                RectTransform rectChild = contentsRectXform.GetChild(i) as RectTransform;
                float siblingIndex = rectChild.GetSiblingIndex();
                if (axisOfInterest == RectTransform.Axis.Horizontal)
                {
                    pos.x = siblingIndex * extraOffsetSize + offsetSize;
                    extraOffsetSize = rectChild.rect.width + offsetSize;
                }
                else
                {
                    pos.y = siblingIndex * extraOffsetSize + offsetSize;
                    extraOffsetSize = rectChild.rect.height + offsetSize;
                }
            }
        }

        return pos;
    }

    private void RefreshPositioning()
    {
        Vector2 pos = new Vector2();
        float extraOffsetSize = 0;
        // Each call recomputes the half buffer, so no spacing is cached between refreshes.
        float offsetSize = maskRectXform == null ? 0 : bufferPercent * maskRectXform.rect.width;
        if (axisOfInterest == RectTransform.Axis.Vertical)
        {
            offsetSize = maskRectXform == null ? 0 : bufferPercent * maskRectXform.rect.height;
        }
        offsetSize /= 2.0f;

        for (int i = 0; i < contentsRectXform.childCount; ++i)
        {
            RectTransform rectChild = contentsRectXform.GetChild(i) as RectTransform;
            float siblingIndex = rectChild.GetSiblingIndex();
            if (oneItemPerSlide)
            {
                if (axisOfInterest == RectTransform.Axis.Horizontal)
                {
                    // Example: mask width 400 and bufferPercent 0.5 give offsetSize 100, so child
                    // 1 of width 80 sits at 100 * 4 - 40 = 360.
                    pos.Set(offsetSize * ((i + 1.0f) * 2.0f) - (rectChild != null ? (rectChild.rect.width / 2.0f) : 0), 0.0f);
                }
                else
                {
                    pos.Set(0.0f, offsetSize * ((i + 1.0f) * 2.0f) - (rectChild != null ? (rectChild.rect.height / 2.0f) : 0));
                }
            }
            else if (axisOfInterest == RectTransform.Axis.Horizontal)
            {
                // Example: half buffer 20 and children 100 wide give x = 20, then 1 * 120 + 20 =
                // 140, then 2 * 120 + 20 = 260; the step uses the previous child's size, so it is
                // even only when sizes match.
                pos.Set(siblingIndex * extraOffsetSize + offsetSize, 0.0f);
                extraOffsetSize = rectChild.rect.width + offsetSize;
            }
            else
            {
                pos.Set(0.0f, siblingIndex * extraOffsetSize + offsetSize);
                extraOffsetSize = rectChild.rect.height + offsetSize;
            }

            rectChild.anchoredPosition = pos;
        }

        // Positions change the children's offsets, so the content is resized only after every
        // child has moved.
        RefreshDimensions();
    }

    private void RefreshDimensions()
    {
        // Recorded first so Update sees the count this size was computed for.
        prevChildCount = contentsRectXform.childCount;

        // Starts as a zero rect, so the measured bounds always include the content's origin.
        Rect testSize = new Rect();
        for (int i = 0; i < contentsRectXform.childCount; ++i)
        {
            RectTransform child = contentsRectXform.GetChild(i) as RectTransform;
            if (child != null)
            {
                testSize.xMin = Mathf.Min(child.offsetMin.x, testSize.xMin);
                testSize.yMin = Mathf.Min(child.offsetMin.y, testSize.yMin);
                testSize.xMax = Mathf.Max(child.offsetMax.x, testSize.xMax);
                testSize.yMax = Mathf.Max(child.offsetMax.y, testSize.yMax);
            }
        }

        if (axisOfInterest == RectTransform.Axis.Horizontal)
        {
            float offset = maskRectXform == null ? 0 : bufferPercent * maskRectXform.rect.width;
            // Example: children spanning 500, minSize 300 and a 40 buffer give a width of 540; the
            // full buffer is added here, not the half used between items.
            contentsRectXform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(testSize.width, minSize) + offset);
        }
        else
        {
            float offset = maskRectXform == null ? 0 : bufferPercent * maskRectXform.rect.height;
            contentsRectXform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(testSize.height, minSize) + offset);
        }
    }
    #endregion

    #region Public Class Methods
    public void AddToContent(Transform xForm)
    {
        // False keeps the child's local values instead of preserving its world position, since it
        // is repositioned right after.
        xForm.SetParent(contentsRectXform, false);
        if (addToFront)
        {
            // Adding to the front shifts every other child's sibling index and therefore its
            // position.
            xForm.SetAsFirstSibling();
        }
        else
        {
            xForm.SetAsLastSibling();
        }

        RefreshPositioning();
    }

    public Transform GetContent(int idx)
    {
        return contentsRectXform.GetChild(idx);
    }

    public Transform RemoveFromContent(int idx)
    {
        Transform retVal = contentsRectXform.GetChild(idx);
        RemoveFromContent(retVal);
        return retVal;
    }

    public void RemoveFromContent(Transform xForm)
    {
        if (xForm == null)
        {
            return;
        }

        // The child is detached to the scene root; the caller owns it afterwards.
        xForm.transform.SetParent(null);

        RefreshPositioning();
    }
    #endregion

    #region Unity Events
    private void Update()
    {
        if (contentsRectXform != null)
        {
            // Children added or removed by other code only trigger a resize here, not a re-layout.
            if (prevChildCount != contentsRectXform.childCount)
            {
                RefreshDimensions();
            }
        }

        if (Debug.isDebugBuild && tempDrawDebug)
        {
            for (int i = 0; i < contentsRectXform.childCount; ++i)
            {
                Vector2 currentPosition = GetPositionAtIdx(i);
                // The x is mirrored and each computed position gets a 10-unit red vertical tick,
                // drawn only in debug builds.
                Vector3 pointA = contentsRectXform.localToWorldMatrix.MultiplyPoint(new Vector3(-currentPosition.x, currentPosition.y));
                Debug.DrawLine(pointA + Vector3.up * 5.0f, pointA - Vector3.up * 5.0f, Color.red);
            }
        }
    }
    #endregion
}
