/*
 * Shows a randomly chosen arm sprite and slides it in from the side and back out along editor-set
 * curves, with a constant vertical bob added on top. Init must run first: it caches the rect's
 * size, which every position depends on, and picks the sprite. AnimateIn and AnimateOut set the
 * direction and reset a countdown. Update counts down an optional start delay and then that
 * countdown, and repositions the arm every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Arm : MonoBehaviour {

    public static int MAX_ARMS = 12;

    public RectTransform rect;
    public Image target;
    public Sprite[] potentialArms = new Sprite[0];
    public Sprite[] rareArms = new Sprite[0];
    public AnimationCurve xTransitionIn = new AnimationCurve();
    public AnimationCurve yTransitionIn = new AnimationCurve();
    public float durationIn = 1.0f;
    public AnimationCurve xTransitionOut = new AnimationCurve();
    public AnimationCurve yTransitionOut = new AnimationCurve();
    public float durationOut = 0.5f;
    public float bobDuration = 2.5f;
    public float bobAmplitude = 0.1f;

    private bool transitionIn;
    private float offset = -1.0f;
    private float timer = -1.0f;
    private float bobTimer;
    public int armsIdx = -1;
    public bool lhs = true;
    protected Vector2 _cachedDims = new Vector2();

    public bool IsVisible() {
        // Only true once an entry countdown has reached zero; Update stops decrementing at the
        // first value below zero.
        return transitionIn && timer <= 0.0f;
    }

    public void AnimateIn(float offset = -1.0f) {
        this.offset = offset;
        transitionIn = true;
        timer = durationIn;
        // Records the combined sprite index from Init, and only when a sprite was picked and save
        // data exists.
        if(armsIdx >= 0 && GameStateManager.HasSaveData()) {
            GameStateManager.Get(false).saveData.SetArmSeen(armsIdx);
        }

        UpdatePositions();
    }

    public void AnimateOut() {
        transitionIn = false;
        timer = durationOut;

        UpdatePositions();
    }

    private void UpdatePositions() {
        // Turns the remaining countdown into progress from 0 to 1, e.g. durationIn 1 with timer
        // 0.25 gives 0.75; a negative timer gives 1.
        float val = 1.0f - Mathf.Clamp01(timer / (transitionIn ? durationIn : durationOut));
        Vector2 anchoredPosition = new Vector2();
        if (transitionIn) {
            float curve = xTransitionIn.Evaluate(val);
            // Progress 0 puts the arm one full width beyond the left edge when lhs is set, or the
            // right edge otherwise, and 0 is the resting spot.
            anchoredPosition.x = Mathf.LerpUnclamped(_cachedDims.x * (lhs ? -1.0f : 1.0f), 0.0f, curve);
            curve = yTransitionIn.Evaluate(val);
            anchoredPosition.y = Mathf.LerpUnclamped(0.0f, _cachedDims.y, curve);
        } else {
            float curve = xTransitionOut.Evaluate(val);
            anchoredPosition.x = Mathf.LerpUnclamped(_cachedDims.x * (lhs ? -1.0f : 1.0f), 0.0f, curve);
            curve = yTransitionOut.Evaluate(val);
            anchoredPosition.y = Mathf.LerpUnclamped(0.0f, _cachedDims.y, curve);
        }
        // Unscaled time keeps the bob moving even when the countdowns, which use scaled time, are
        // paused.
        bobTimer += Time.unscaledDeltaTime;
        // One cosine cycle per bobDuration, scaled by the height, e.g. amplitude 0.1 on a 200-high
        // rect moves up to 20 units either way.
        anchoredPosition.y += bobAmplitude * _cachedDims.y * Mathf.Cos(Mathf.Clamp01((bobTimer % bobDuration) / bobDuration) * 2.0f * Mathf.PI);
        rect.anchoredPosition = anchoredPosition;
    }

    public void Init() {
        _cachedDims = new Vector2(rect.rect.width, rect.rect.height);
        transitionIn = false;
        timer = -1.0f;
        offset = -1.0f;
        bobTimer = Random.value * bobDuration;
        armsIdx = -1;
        if (potentialArms.Length > 0 && target != null) {
            // Small chance to get a rare arm
            if (rareArms.Length > 0 && Random.value < 0.00833f) {
                armsIdx = Random.Range(0, rareArms.Length);
                target.sprite = rareArms[armsIdx];
                // Rare indices follow the common ones, e.g. with 10 common sprites rare index 1
                // becomes 11.
                armsIdx += potentialArms.Length;
            } else {
                armsIdx = Random.Range(0, potentialArms.Length);
                target.sprite = potentialArms[armsIdx];
            }
        }
        UpdatePositions();
    }

    public void Update() {
        if (timer >= 0.0f) {
            // A positive offset delays the start of the countdown; the default of -1 means no
            // delay.
            if (offset > 0) {
                offset -= Time.deltaTime;
            } else {
                timer -= Time.deltaTime;
            }
        }
        UpdatePositions();
    }
}
