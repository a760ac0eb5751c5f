using UnityEngine;

/// <summary>
/// The television of the cutscene gallery. Reset switches it off; it then turns on like an old
/// set, opening from a thin line to full height over turnOnDuration seconds. The gallery takes
/// input once the animation is complete.
/// </summary>
public class DVDSourceScreen : MonoBehaviour
{
    public float turnOnDuration = 0.5f;

    private float timer;

    public void Reset()
    {
        timer = 0f;
        SetOpen(0f);
    }

    public bool IsAnimationComplete()
    {
        return timer >= turnOnDuration;
    }

    private void Update()
    {
        if (timer < turnOnDuration)
        {
            timer += Time.deltaTime;
            SetOpen(Mathf.Clamp01(timer / turnOnDuration));
        }
    }

    private void SetOpen(float open)
    {
        transform.localScale = new Vector3(1f, Ease.CircEaseOut(open, 0.01f, 0.99f, 1f), 1f);
    }
}
