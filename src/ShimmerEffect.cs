/*
 * Sweeps a mask down over a UI element in a repeating cycle: a pause of bookendPauseDuration, then
 * a slide lasting animationDuration. Progress derives from the timer, UpdateMaskRect turns it into
 * the mask's height, and UpdateImageRect keeps the image matching this element's position and
 * size. In the editor outside play mode only the image sizing runs.
 */
using UnityEngine;
using UnityEngine.UI;

// to use, simply set things up in a prefab, put an instance of that prefab in your canvas, and turn on isShimmering.

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class ShimmerEffect : MonoBehaviour {
    // Props
    public Mask mask;
    RectTransform maskRect;

    public Image image;
    RectTransform imageRect;

    RectTransform myRect;

    bool isShimmering;
    public bool IsShimmering {
        get { return isShimmering; }
        set {
            if (value != isShimmering) {
                // Starting puts the timer at the end of the pause so the first sweep begins at
                // once; stopping resets it and moves the mask back to the top.
                timer = value ? bookendPauseDuration : 0;
                UpdateMaskRect();
                UpdateImageRect();
            }
            isShimmering = value;
        }
    }

    // Animation
    public float bookendPauseDuration = 1.5f;
    public float animationDuration = 0.75f;

    public float maxShimmerHeight = 25;

    protected float timer;
    public float Progress {
        get {
            // Example: pause 1.5, slide 0.75 and timer 1.875 give progress 0.5, halfway from
            // maxShimmerHeight to minus the element's height.
            return Mathf.Max(timer - bookendPauseDuration, 0) / animationDuration;
        }
    }

    public RectTransform MaskRect {
        get {
            if (maskRect == null && mask != null)
                maskRect = mask.GetComponent<RectTransform>();
            return maskRect;
        }
    }
    public RectTransform ImageRect {
        get {
            if (imageRect == null && image != null)
                imageRect = image.GetComponent<RectTransform>();
            return imageRect;
        }
    }
    public RectTransform MyRect {
        get {
            if (myRect == null)
                myRect = GetComponent<RectTransform>();
            return myRect;
        }
    }

    // Updaters
    void UpdateMaskRect() {
        float newY = Mathf.Lerp(maxShimmerHeight, -MyRect.rect.height, Progress);

        MaskRect.anchoredPosition = new Vector2(0, newY);
    }
    void UpdateImageRect() {
        ImageRect.position = MyRect.position;
        ImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, MyRect.rect.width);
        ImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, MyRect.rect.height);
    }

    void Start() {
        if (MaskRect == null) return;
        MaskRect.anchoredPosition = new Vector2(0, maxShimmerHeight);
        MaskRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, maxShimmerHeight);
    }

    void Update() {
        // Missing mask or image references skip the frame.
        if (MaskRect == null || ImageRect == null || MyRect == null) return;

        if (Application.isEditor && !Application.isPlaying) {
            UpdateImageRect();
            return;
        }

        if (isShimmering) {
            timer += Time.deltaTime;
            if (timer >= bookendPauseDuration) {
                // Wrapping subtracts one whole cycle, so the next frames fall inside the pause and
                // progress reads 0, parking the mask at the top.
                if (timer >= animationDuration + bookendPauseDuration)
                    timer -= animationDuration + bookendPauseDuration;
                UpdateMaskRect();
                UpdateImageRect();
            }
        }
    }
}
