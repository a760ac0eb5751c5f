using UnityEngine;

public class SparkleMask : MonoBehaviour
{
    [System.Serializable]
    public struct Gap
    {
        [Range(0.0f, 1.0f)]
        public float startPos;
        [Range(0.0f, 1.0f)]
        public float endPos;

        /// <summary>
        /// Start and End widen the gap by buffer on each side, clamped to 0..1; startPos and endPos
        /// may be given in either order.
        /// </summary>
        public float Start { get { return Mathf.Max(Min - buffer, 0.0f); } }
        public float End { get { return Mathf.Min(Max + buffer, 1.0f); } }
        float Max { get { return Mathf.Max(startPos, endPos); } }
        float Min { get { return Mathf.Min(startPos, endPos); } }
        public const float buffer = 0.02f; // Prevents symmetry in the frequencies of the darkness without being visually noticeable.

        /// <summary>
        /// Determines the opaqueness of the mask at a given point in time.
        /// Gaps break the opaqueness in around t.
        /// Returns true if this gap is 'in range'.
        /// </summary>
        public bool GetAlphaAt(float t, out float retVal)
        {
            // Outside the widened range the mask stays fully opaque and the caller keeps looking
            // at later gaps.
            if (t < Start || t > End)
            {
                retVal = 1.0f;
                return false;
            }

            // Alpha ramps 1 to 0 across the leading buffer, stays 0 inside Min..Max, then ramps
            // back to 1 across the trailing buffer. For Min 0.5, t 0.49 gives 0.5.
            if (t < Min && t >= Start)
                retVal = Mathf.Lerp(1.0f, 0.0f, (t - Start) / buffer);
            else if (t > Max && t <= End)
                retVal = Mathf.Clamp01((t - Max) / buffer);
            else
                retVal = 0.0f;
            return true;
        }
    }

    public float timer;
    public RectTransform mover;
    public RectTransform flareRect;
    public RectTransform maskRect;
    public RectTransform startPos;
    public RectTransform endPos;
	public bool loop;
    public bool isAnimating;

    public float duration = 3.0f;
    public Vector2 dimensions = new Vector2(64f, 64f);

    public Vector2 flickerRange = new Vector2(0.85f, 1.0f);
    public float offset = 0.3f;
    public Ease.EaseTypes easeFunc = Ease.EaseTypes.CircEaseIn;
    public Gap[] gaps = new Gap[0];

    public void Start()
    {
        maskRect.gameObject.SetActive(false);
    }

    public void Play()
    {
        isAnimating = true;
        // A negative start delays the visible motion by offset seconds, since t is clamped to 0
        // until the timer passes zero.
        timer = -offset;
        UpdateSprites(0.0f);
        maskRect.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // Once the timer reaches duration nothing runs again until Play resets it.
        if (isAnimating && flareRect != null && maskRect != null && mover != null && timer < duration)
        {
            timer += Time.deltaTime;

            if (timer > duration)
            {
                // Without looping the whole object is deactivated, so Update stops being called.
                if (loop)
                    timer = 0.0f;
                else
                    gameObject.SetActive(false);
                return;
            }

            float t = Ease.EnumToFunc(easeFunc)(Mathf.Clamp01(timer / duration), 0.0f, 1.0f, 1.0f);

            UpdateSprites(t);
        }
    }

    private void UpdateSprites(float t)
    {
        // The inner gaps cause darker flickering.
        // Outer gaps are troublesome and cause the area outside the gap in a certain subset to flicker instead (combined with the scaling).
        // We want the outer gaps to fade the mask, so we can handle that separately.
        float alpha = 1.0f;
        var it = 0;
        // The loop index is kept after it ends; if no gap matches it equals gaps.Length and alpha
        // holds 1.
        for (; it < gaps.Length; it++)
        {
            if (gaps[it].GetAlphaAt(t, out alpha))
                break; // Takes priority on overlaps
        }

        // Actual positioning.
        mover.transform.position = Vector3.Lerp(startPos.position, endPos.position, t);

        // The first and last gap scale the mask by alpha so it fades; any other match, or no
        // match, scales it randomly within flickerRange.
        if (it == 0 || it == gaps.Length - 1)
            maskRect.transform.localScale = new Vector3(alpha, alpha, 1.0f);
        else
        {
            float f = Random.Range(flickerRange.x, flickerRange.y);
            maskRect.transform.localScale = new Vector3(f, f, 1.0f);
        }

        flareRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, dimensions.x * alpha);
        flareRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, dimensions.y * alpha);
        // A fresh random spin every frame makes the flare shimmer.
        flareRect.transform.localRotation = Quaternion.Euler(Vector3.forward * Random.value * 360.0f);
    }

    void OnDrawGizmos()
    {
    }
}
