/*
 * Shows the speed as an image fill that moves smoothly toward a target. On each semiquaver beat of
 * its own ticker, which Init adds to the metronome's activePreTicks, OnBeat sets targetProgress
 * from the global rhythm. Each frame a PID moves visibleProgress toward that target, and Update
 * writes it to the fill, shaking near the top when doLimitShake is set. Init needs Start to have
 * created the ticker.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedGradient : MonoBehaviour
{
    [SerializeField]
    private Image gradientImage;
    [SerializeField]
    private Text debugText;
    private PID fluidFiller;
    [SerializeField]
    private PID.InitParams fluidFillerParams = new PID.InitParams();
    [SerializeField]
    [ShowOnly]
    private float visibleProgress = 0f;
    [SerializeField]
    [ShowOnly]
    private float targetProgress = 0f;
    public bool doLimitShake = false;
    private Metronome.Beat ticker;

    private PID FluidFiller
    {
        get
        {
            if(fluidFiller == null)
            {
                // The PID reads visibleProgress and targetProgress and writes visibleProgress
                // through these three methods.
                fluidFiller = new PID(fluidFillerParams, GetVisibleProgress, GetTargetProgress, SetVisibleProgress);
            }
            return fluidFiller;
        }
    }

    public float GetVisibleProgress()
    {
        return visibleProgress;
    }

    public void SetVisibleProgress(float value)
    {
        visibleProgress = value;
    }

    public float GetTargetProgress()
    {
        return targetProgress;
    }

    public void Init(float initProgress)
    {
        AssignProgress(initProgress);
        // The Contains check keeps repeated Init calls from adding the ticker twice.
        if(!GameStateManager.GetTicker().activePreTicks.Contains(ticker))
        {
            GameStateManager.GetTicker().activePreTicks.Add(ticker);
        }
    }

    public void Reset()
    {
        AssignProgress(0f);
    }

    public void AssignProgress(float progress)
    {
        targetProgress = progress;
        FluidFiller.Reset();
    }
    
    void Start()
    {
        if(gradientImage == null)
        {
            gradientImage = GetComponent<Image>();
        }
        if(ticker == null)
        {
            ticker = new Metronome.Beat("SpeedGradientTicker", Metronome.Rhythm.Semiquaver, Metronome.Rhythm.Semiquaver);
            ticker.OnBeat = OnBeat;
        }
    }

    void OnBeat(Metronome ticker)
    {
        if (GameStateManager.GetTicker().GlobalRhythm != Metronome.Rhythm.Halt)
        {
            float fhigh = RhythmToHeight(GameStateManager.GetTicker().GlobalRhythm);
            float flow = RhythmToHeight(Metronome.GetInterstitialRhythm(GameStateManager.GetTicker().GlobalRhythm, GameStateManager.GetTicker().TargetGlobalRhythm));
            // At normalized time 0 the target is the current rhythm's height, and it moves toward
            // the interstitial rhythm's height as the value reaches 1.
            targetProgress = Mathf.Lerp(fhigh, flow, GameStateManager.GetTicker().GetNormalizedTimeUntilTransition());
        }
        else
        {
            targetProgress = 0;
        }
    }

    float RhythmToHeight(Metronome.Rhythm rhythm)
    {
        switch (rhythm)
        {
            case Metronome.Rhythm.Semibreve:
                return 0.1665f;
            case Metronome.Rhythm.Minim:
                return 0.333f;
            case Metronome.Rhythm.Quaver:
                return 0.666f;
            case Metronome.Rhythm.Semiquaver:
                return 1f;
        }
        // Halt and any rhythm not listed give 0.
        return 0;
    }

    void Update()
    {
        FluidFiller.Compute();
        // The shake grows from nothing at 0.9 to its full random range of -0.015 to 0.01 at 1. At
        // 0.95 the offset is half of a random value from that range.
        gradientImage.fillAmount = Mathf.Clamp01(visibleProgress + ((doLimitShake && visibleProgress > 0.9f)?Mathf.Lerp(0f, Random.Range(-0.015f, 0.01f), Mathf.Clamp01((visibleProgress - 0.9f) * 10)):0f));
        if(debugText != null)
        {
            debugText.text = targetProgress.ToString();
        }
    }
}
