/*
 * Drives a clock hand and countdown audio from the game state manager's timer. Each frame a PID
 * controller reads the visible hand progression and the target derived from normalized time, then
 * writes the smoothed value back. Update turns that value into a rotation about the chosen axis.
 * The same loop beeps once per second during the last five seconds, and a registered state-change
 * callback plays an end sound when results are shown.
 */
using UnityEngine;

public class Clock : MonoBehaviour
{
    public enum Axis
    {
        XAxis,
        YAxis,
        ZAxis
    }

    [Range(0.0f, 360.0f)]
    [SerializeField]
    protected float startingRotation = 180f;

    [SerializeField]
    protected PID.InitParams pidParams = new PID.InitParams();

    public Transform hand;
    [SerializeField]
    protected Axis axis = Axis.ZAxis;
    protected int prevSecondsRemaining;
    public bool flipDirection;

    #region PID_stuff
    private PID _controller;
    /// <summary>
    /// Created lazily on first use and wired to the getter and setter below. In debug builds every
    /// access reapplies pidParams, so inspector edits take effect while the game is running.
    /// </summary>
    private PID Controller
    {
        get
        {
            if (_controller == null)
                _controller = new PID(pidParams, new PID.Getfloat(GetVisibleProgression), new PID.Getfloat(GetTargetProgression), new PID.Setfloat(SetProgression));
            else if (Debug.isDebugBuild)
                _controller.Reassign(pidParams); // Debug Only! - Hotswapping params.
            return _controller;
        }
    }

    public AudioClip countDownSound;
    public AudioClip endOfGameSound;
    public AudioClip earlyEndOfGameSound;
    public AudioSource source;

    float progression = 0.0f; // The visible position of the clock hand in degrees. Not to be confused with remaining time.
    #endregion // PID_stuff

    #region Logic
    private Vector3 axisVec
    {
        get
        {
            switch (axis)
            {
                case Axis.XAxis:
                    return Vector3.right;
                case Axis.YAxis:
                    return Vector3.up;
                default:
                    return Vector3.forward;
            }
        }
    }

    public void OnGameStateChanged()
    {
        if (!isActiveAndEnabled || source == null || endOfGameSound == null || GameStateManager.Get(false) == null)
            return;

        // Stops any countdown beep, then plays the end sound for time running out or for the
        // terminals filling.
        if (GameStateManager.IsInGameResults() && source != null)
        {
            source.Stop();
            if (GameStateManager.Get(false).HasTimeRanOut() && endOfGameSound != null)
            {
                source.volume = GameStateManager.GetGlobalSfxVolume();
                source.clip = endOfGameSound;
                source.Play();
            }
            if (GameStateManager.Get(false).AreTerminalsFull() && earlyEndOfGameSound != null)
            {
                source.volume = GameStateManager.GetGlobalSfxVolume();
                source.clip = earlyEndOfGameSound;
                source.Play();
            }
        }
    }

    private float GetVisibleProgression()
    {
        return progression;
    }

    /// <summary>
    /// Snaps to whole sixtieths of the dial, 6 degrees each: TimeNormalized 0.5 gives floor(30) * 6
    /// = 180 degrees.
    /// </summary>
    private float GetTargetProgression() // The clock hand position
    {
        return Mathf.FloorToInt((GameStateManager.Get(false).TimeNormalized * 60f)) * 6f;
    }

    private void SetProgression(float value)
    {
        progression = value;
    }
    #endregion // Logic

    #region Events
    // Use this for initialization
    void Start()
    {
        GameStateManager.RegisterOnGameStateChangeCallback(OnGameStateChanged);
    }

    private void OnEnable()
    {
        // Previous second is reset to MaxValue to ensure the first 5 second beep is played at all times.
        prevSecondsRemaining = int.MaxValue;
        // Progression is zeroed before the controller reset, so the smoothed hand starts again
        // from the zero position when re-enabled.
        progression = 0.0f;
        Controller.Reset();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameStateManager.Get(false) == null)
            return;

        Controller.Compute();

        // With progression 90, flipDirection off and startingRotation 180, the hand is set to 270
        // degrees about the axis.
        if (hand)
            hand.localEulerAngles = axisVec * (GetVisibleProgression() * (flipDirection ? -1.0f : +1.0f) + startingRotation); // Direction is magic

        if (source != null && !GameStateManager.Get(false).IsOOBELevel)
        {
            int seconds = Mathf.FloorToInt(GameStateManager.Get(false).TimeRemaining);
            // Only acts when the floored second changes, so each second plays at most one beep;
            // seconds 4 down to 0 qualify.
            if (prevSecondsRemaining != seconds)
            {
                prevSecondsRemaining = seconds;
                if (seconds >= 0 && seconds < 5 && countDownSound != null)
                {
                    source.volume = GameStateManager.GetGlobalSfxVolume();
                    source.clip = countDownSound;
                    source.Play();
                }
            }
        }
    }
    #endregion // Events
}
