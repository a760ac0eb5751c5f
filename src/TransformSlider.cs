using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Slides a UI element between startPos (hidden) and destPos (shown), as anchored positions, over
/// duration seconds of unscaled time, so it also moves while the game is paused. Play starts a
/// slide in from startPos and raises onFinished when it arrives; Hide slides back from wherever
/// the element is. Until the first Play the element sits at startPos.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class TransformSlider : MonoBehaviour
{
    public Vector2 startPos;
    public Vector2 destPos;
    public float duration = 0.5f;
    public Ease.EaseTypes easing = Ease.EaseTypes.QuadEaseOut;
    /// <summary>
    /// Slides in whenever the component is enabled (OOBEDecider enables the title this way).
    /// </summary>
    public bool playOnEnable;
    public UnityEvent onFinished = new UnityEvent();

    /// <summary>
    /// Linear progress along the slide, 0 at startPos and 1 at destPos, and where it is heading.
    /// </summary>
    private float progress;
    private float target;
    /// <summary>
    /// A copy of progress for NormalizedStatePos, which the audio thread calls; it reads nothing else.
    /// </summary>
    private volatile float statePos;

    private void OnEnable()
    {
        if (playOnEnable)
        {
            Play();
        }
    }

    private void Start()
    {
        Apply();
    }

    public void Play()
    {
        progress = 0f;
        target = 1f;
        Apply();
    }

    public void Hide()
    {
        target = 0f;
    }

    public bool IsPlaying()
    {
        return progress != target;
    }

    public bool IsDoneAnimating()
    {
        return progress == target;
    }

    /// <summary>
    /// 0 when at startPos, 1 when at destPos. Safe to call from the audio thread.
    /// </summary>
    public float NormalizedStatePos()
    {
        return statePos;
    }

    private void Update()
    {
        if (progress == target)
        {
            return;
        }
        progress = duration > 0f ? Mathf.MoveTowards(progress, target, Time.unscaledDeltaTime / duration) : target;
        Apply();
        if (progress == target && target == 1f)
        {
            onFinished.Invoke();
        }
    }

    private void Apply()
    {
        statePos = progress;
        ((RectTransform)transform).anchoredPosition = Vector2.LerpUnclamped(startPos, destPos, Ease.EnumToFunc(easing)(progress, 0f, 1f, 1f));
    }
}
