using UnityEngine;

/// <summary>
/// The menu panel of the pause and settings overlays. Show fades the panel in and Hide fades it out
/// over fadeDuration seconds of unscaled time (the game is paused under it); a hidden panel is
/// switched off, so its buttons cannot be pressed. The settings mode shows the settings items
/// (volumes, credits, quit) in place of the in-game pause items (resume, restart, instructions,
/// quit to hub). The buttons call the overlay's handlers (OLPaused.OnResumeClicked, ...).
/// </summary>
public class PauseScreen : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup panel;
    [SerializeField]
    private GameObject[] pauseItems = new GameObject[0];
    [SerializeField]
    private GameObject[] settingsItems = new GameObject[0];
    public float fadeDuration = 0.3f;

    /// <summary>
    /// True from Show until Hide, transition included.
    /// </summary>
    public bool IsShowing { get; private set; }

    public bool IsTransitioning
    {
        get { return panel.alpha != (IsShowing ? 1f : 0f); }
    }

    public void Show(bool settingsMode = false)
    {
        for (int i = 0; i < pauseItems.Length; i++)
        {
            pauseItems[i].SetActive(!settingsMode);
        }
        for (int i = 0; i < settingsItems.Length; i++)
        {
            settingsItems[i].SetActive(settingsMode);
        }
        IsShowing = true;
        panel.gameObject.SetActive(true);
    }

    public void Hide()
    {
        IsShowing = false;
    }

    private void Start()
    {
        if (!IsShowing)
        {
            panel.alpha = 0f;
            panel.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        float target = IsShowing ? 1f : 0f;
        if (panel.alpha == target)
        {
            return;
        }
        panel.alpha = fadeDuration > 0f ? Mathf.MoveTowards(panel.alpha, target, Time.unscaledDeltaTime / fadeDuration) : target;
        if (!IsShowing && panel.alpha == 0f)
        {
            panel.gameObject.SetActive(false);
        }
    }
}
