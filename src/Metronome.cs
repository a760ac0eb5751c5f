/*
 * Runs a fixed-interval tick loop in the Tick coroutine and passes each tick to registered Beat
 * listeners, each of which counts down its own number of ticks per beat. Rhythms map to ticks per
 * beat, from Semibreve at 8 down to Semiquaver at 1, with Halt at 0. The clock moves its current
 * rhythm one level at a time toward a target once a countdown in refreshRhythmTimingAfter has run
 * out, and that countdown drops at measure boundaries. Listeners join and leave through pending
 * lists that Tick flushes after each tick, and two flag fields make the register and unregister
 * coroutines wait during a flush. Only Play starts Tick, so nothing steps before it, and Stop
 * resets the counters and drops queued changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Security.Cryptography;
using System.Text;

public class Metronome : MonoBehaviour, IEventSystemHandler
{
    #region Enums
    /// <summary>
    /// The enum runs from stopped to fastest, and RhythmToNum gives the tick count per beat for
    /// each value.
    /// </summary>
    public enum Rhythm { Halt, Semibreve, Minim, Crotchet, Quaver, Semiquaver };
    // Utility methods for converting between enums and index
    public static int RhythmToNum(Rhythm note)
    {
        // Returns ticks per beat, so a higher number is slower, and Halt's 0 means no beat. For
        // example, Minim gives 4, so a listener at Minim fires on every fourth tick.
        switch (note)
        {
            case Rhythm.Halt: return 0;
            case Rhythm.Semibreve: return 8;
            case Rhythm.Minim: return 4;
            case Rhythm.Quaver: return 2;
            case Rhythm.Semiquaver: return 1;
            default: return 0;
        }
    }
    /// <summary>
    /// Reverses RhythmToNum. Any count other than 8, 4, 2 or 1 maps to Halt, so 3 gives Halt.
    /// </summary>
    public static Rhythm NumToRhythm(int num)
    {
        switch (num)
        {
            case 8: return Rhythm.Semibreve;
            case 4: return Rhythm.Minim;
            case 2: return Rhythm.Quaver;
            case 1: return Rhythm.Semiquaver;
            default: return Rhythm.Halt;
        }
    }
    /// <summary>
    /// Returns whichever rhythm has fewer ticks per beat and treats Halt as slower than everything.
    /// Minim and Quaver give Quaver, Quaver and Halt give Quaver, and only Halt with Halt gives
    /// Halt.
    /// </summary>
    public static Rhythm FasterRhythm(Rhythm lhs, Rhythm rhs)
    {
        int l = RhythmToNum(lhs), r = RhythmToNum(rhs);
        if ((l > r && rhs != Rhythm.Halt) || lhs == Rhythm.Halt)
        {
            return rhs;
        }
        return lhs;
    }
    /// <summary>
    /// Steps one level faster. Semiquaver falls to the default case and stays Semiquaver.
    /// </summary>
    public static Rhythm NextRhythm(Rhythm note)
    {
        switch (note)
        {
            case Rhythm.Halt: return Rhythm.Semibreve;
            case Rhythm.Semibreve: return Rhythm.Minim;
            case Rhythm.Minim: return Rhythm.Quaver;
            default: return Rhythm.Semiquaver;
        }
    }
    /// <summary>
    /// Steps one level slower. Semibreve and Halt both give Halt.
    /// </summary>
    public static Rhythm PrevRhythm(Rhythm note)
    {
        switch (note)
        {
            case Rhythm.Semiquaver: return Rhythm.Quaver;
            case Rhythm.Quaver: return Rhythm.Minim;
            case Rhythm.Minim: return Rhythm.Semibreve;
            default: return Rhythm.Halt;
        }
    }

    /// <summary>
    /// Moves one level from from toward to: a larger count for from means it is slower, so it steps
    /// faster, and otherwise it steps slower. For example, Semibreve toward Quaver gives Minim.
    /// </summary>
    public static Rhythm GetInterstitialRhythm(Rhythm from, Rhythm to)
    {
        if(from == to)
        {
            return to;
        }
        else if(RhythmToNum(from) > RhythmToNum(to))
        {
            return NextRhythm(from);
        }
        return PrevRhythm(from);
    }
    /// <summary>
    /// Maps a 0..1 level to a rhythm in quarter bands, with higher values faster. For example, 0.6
    /// gives Minim, and anything from 1 up gives Semiquaver.
    /// </summary>
    public static Rhythm FloatToRhythm(float num)
    {
        if (num >= 1.0f) return Rhythm.Semiquaver;
        if (num >= 0.75f) return Rhythm.Quaver;
        if (num >= 0.5f) return Rhythm.Minim;
        if (num >= 0.25f) return Rhythm.Semibreve;
        return Rhythm.Halt;
    }
    #endregion

    #region Variables
    public bool IsTicking { get; protected set; }
    public bool IsPaused { get; protected set; }
    /// <summary>
    /// Counts ticks since the last Reset, and Tick adds one per tick.
    /// </summary>
    [SerializeField,ShowOnly]
    protected int ticksElapsed = 0;
    /// <summary>
    /// Counts ticks into the current measure and wraps to 0 when it reaches Step.
    /// </summary>
    [SerializeField,ShowOnly]
    protected int currentStep = 0;
    /// <summary>
    /// Counts completed measures.
    /// </summary>
    [SerializeField,ShowOnly]
    protected int currentMeasure = 0;
    /// <summary>
    /// Seconds per tick, set only in Start from BPM and Base. A value of 0 makes TickRemaining
    /// report 1.
    /// </summary>
    [SerializeField,ShowOnly]
    protected float interval = 0.0f;
    public bool forceUpdateTiming = false;

    //State variables
    protected bool registerTickMutex = false, unregisterTickMutex = false;
    /// <summary>
    /// Handles to the latest register and unregister coroutines, so that each new call can stop the
    /// previous one. Tick sets the matching flag above while it flushes a pending list, and the
    /// coroutines wait while that flag is set. tickThread is the running Tick, which Play stops
    /// before it starts another.
    /// </summary>
    Coroutine registerThread = null, unregisterThread = null, tickThread = null;
    public bool playOnStart = false;

    //Overlapping variables
    [SerializeField]
    private AudioSource tickingNoise = null;
    /// <summary>
    /// Time.time at which the next tick is due. Tick advances it by exactly interval per tick, so
    /// rounding in the wait does not add up to drift, and a pause shifts it forward.
    /// </summary>
    [SerializeField, ShowOnly]
    private float tickNext = 0;
    /// <summary>
    /// Sum of the intervals of completed ticks. ElapsedTime adds the progress into the current tick
    /// to it.
    /// </summary>
    protected float elapsedTimeIntervals = 0;

    //Rhythmic variables
    [SerializeField, Range(1, 100)]
    protected int _base = 8;
    /// <summary>
    /// The rhythm applied now. Change it through CurrentRhythm so that listeners receive
    /// OnRhythmChanged.
    /// </summary>
    protected Rhythm currentRhythm = Rhythm.Minim;
    /// <summary>
    /// The rhythm that the current rhythm moves toward.
    /// </summary>
    [SerializeField]
    protected Rhythm targetRhythm = Rhythm.Minim;
    /// <summary>
    /// The setter notifies listeners only on a real change, so assigning the same value does
    /// nothing.
    /// </summary>
    protected Rhythm CurrentRhythm
    {
        get { return currentRhythm; }
        set
        {
            if (currentRhythm != value) {
                currentRhythm = value;
                OnRhythmChanged();
            }
        }
    }

    /// <summary>
    /// Reading returns the current rhythm, but writing only sets the target. In pre-game the change
    /// applies at once. Otherwise, if no countdown is running, it arms one of GetRhythmDelay() + 1
    /// measures, and Tick steps the rhythm after that. A write during a running countdown only
    /// changes the target.
    /// </summary>
    public Rhythm GlobalRhythm
    {
        get { return CurrentRhythm; }
        set
        {
            targetRhythm = value;
            if(CurrentRhythm != value)
            {
                if(GameStateManager.IsInPreGame())
                {
                    CurrentRhythm = value;
                }
                else if (refreshRhythmTimingAfter <= 0)
                {
                    refreshRhythmTimingAfter = GetRhythmDelay() + 1;
                    refreshRhythmDelay = GetRhythmDelay();
                }
            }
        }
    }

    /// <summary>
    /// Applies a rhythm at once and skips both the countdown and the step-by-step approach.
    /// </summary>
    public void SetGlobalRhythm(Rhythm rhythm)
    {
        targetRhythm = rhythm;
        CurrentRhythm = rhythm;
    }

    public Rhythm TargetGlobalRhythm
    {
        get { return targetRhythm; }
    }
    /// <summary>
    /// UpdateRhythm rewrites this with the tick count of the current rhythm.
    /// </summary>
    [SerializeField, Range(1, 100)]
    protected int step = 8;
    [SerializeField, Range(60, 240)]
    protected float bpm = 120;
    /// <summary>
    /// Measures left before UpdateRhythm runs again. Tick lowers it on measure boundaries and calls
    /// UpdateRhythm on every tick while it is 0 or below, so -1 and 0 both mean no countdown.
    /// </summary>
    [ShowOnly]
    public int refreshRhythmTimingAfter = -1;
    /// <summary>
    /// The length the countdown started from, which GetNormalizedTimeUntilTransition uses to
    /// measure progress.
    /// </summary>
    public int refreshRhythmDelay = 2;
    public int Base
    {
        get { return _base; }
    }
    /// <summary>
    /// Ticks per measure. Halt borrows Semibreve's 8, so measures keep counting while the rhythm is
    /// stopped.
    /// </summary>
    public int Step
    {
        get {
            if(CurrentRhythm == Rhythm.Halt)
            {
                return RhythmToNum(Rhythm.Semibreve);
            }
            return RhythmToNum(GlobalRhythm);
        }
    }
    /// <summary>
    /// The setter also arms a two-measure countdown before UpdateRhythm runs again.
    /// </summary>
    public float BPM
    {
        get { return bpm; }
        set {
            bpm = value;
            refreshRhythmTimingAfter = 2;
        }
    }
    public int Ticks { get { return ticksElapsed; } }
    public float Interval { get { return interval; } }
    #endregion

    #region Methods
    /// <summary>
    /// Moves the current rhythm one level toward the target on each call, except for Halt, which
    /// applies at once and restarts the measure. For example, with current Semibreve (8) and target
    /// Quaver (2), 2 &lt; 8 so it steps to Minim. The target is not yet reached, so the countdown
    /// is rearmed and a later call steps to Quaver.
    /// </summary>
    protected void UpdateRhythm()
    {
        if (CurrentRhythm != targetRhythm)
        {
            if (targetRhythm == Rhythm.Halt)
            {
                CurrentRhythm = Rhythm.Halt;
                refreshRhythmTimingAfter = GetRhythmDelay();
                step = RhythmToNum(Rhythm.Semibreve);
                currentStep = 0;
            }
            else {
                int target = RhythmToNum(targetRhythm),
                    current = RhythmToNum(CurrentRhythm);
                // A Halt current of 0 always steps faster, to Semibreve, because no target count
                // is below 0.
                if (target < current || current == 0)
                {
                    CurrentRhythm = NextRhythm(CurrentRhythm);
                }
                else
                {
                    CurrentRhythm = PrevRhythm(CurrentRhythm);
                }
                step = RhythmToNum(CurrentRhythm);
            }
            // Rearms only while the target is still not reached, so the next level waits for the
            // countdown.
            if (CurrentRhythm != targetRhythm)
            {
                refreshRhythmTimingAfter = GetRhythmDelay();
                refreshRhythmDelay = GetRhythmDelay();
            }
        }
    }

    /// <summary>
    /// Notifies pre-tick listeners first and regular ones after, synchronously inside the
    /// CurrentRhythm setter.
    /// </summary>
    protected void OnRhythmChanged()
    {
        for (int i = 0; i < activePreTicks.Count; ++i)
        {
            if(activePreTicks[i].OnRhythmChanged != null)
            {
                activePreTicks[i].OnRhythmChanged();
            }
        }

        for (int i = 0; i < activeTicks.Count; ++i)
        {
            if (activeTicks[i].OnRhythmChanged != null)
            {
                activeTicks[i].OnRhythmChanged();
            }
        }
    }

    /// <summary>
    /// Delay in measures before a rhythm step. It is 0 outside running play, so steps there do not
    /// wait.
    /// </summary>
    public int GetRhythmDelay()
    {
        if (!GameStateManager.IsInGameRunning()) return 0;
        return GetRhythmDelay(CurrentRhythm);
    }

    /// <summary>
    /// Returns 0 for every rhythm, so the instance overload also yields 0.
    /// </summary>
    public static int GetRhythmDelay(Rhythm rhythm)
    {
        return 0;
    }

    /// <summary>
    /// Gives progress toward the next rhythm step on a 0..1 scale, counting 8 units per countdown
    /// measure already done, and returns 0 when no countdown is running. For example, with a delay
    /// of 2 here and on the ticker, 1 measure left, currentStep 3 and half a tick elapsed, the
    /// result is (0.5 + 3 + 1 * 4) / 8 = 0.9375.
    /// </summary>
    public float GetNormalizedTimeUntilTransition()
    {
        if(refreshRhythmTimingAfter > 0) return Mathf.Clamp01((TickElapsed + currentStep + (refreshRhythmDelay - refreshRhythmTimingAfter) * (8.0f / GameStateManager.GetTicker().refreshRhythmDelay)) / 8.0f);
        return 0.0f;
    }
    #endregion

    #region OnTick Handling
    #region Beat
    /// <summary>
    /// A listener that fires OnBeat once every CurrentTempo ticks of its metronome. Its tempo
    /// follows the global rhythm or its own tempo, but never slower than minTempo. The tempo is
    /// re-read only when a beat fires, so a rhythm change takes effect from the beat after. GUID
    /// comes from DebugName and drives hashing and ordering.
    /// </summary>
    [Serializable]
    public class Beat : IComparable<Beat>
    {
        #region Events
        /// <summary>
        /// OnBeat runs during Step, and PostBeat runs in PostStep after every active listener has
        /// stepped. Both receive currentMetronome.
        /// </summary>
        public UnityAction<Metronome> OnBeat;
        public UnityAction<Metronome> PostBeat;
        public UnityAction<Metronome> OnRegister;
        public UnityAction<Metronome> OnUnregister;
        public UnityAction OnRhythmChanged;
        #endregion

        #region Fields
        /// <summary>
        /// Set this through DebugName so that GUID stays matched to it.
        /// </summary>
        [SerializeField]
        string _debugName = "UNNAMED_BEAT";
        /// <summary>
        /// When true and a ticker exists, the beat follows the ticker's GlobalRhythm instead of
        /// tempo.
        /// </summary>
        public bool useGlobalTempo = true;
        public Rhythm tempo = Rhythm.Semiquaver;
        /// <summary>
        /// Lower bound on speed, where Halt means no bound.
        /// </summary>
        public Rhythm minTempo = Rhythm.Halt;
        /// <summary>
        /// Set when registration completes and cleared on unregistration.
        /// </summary>
        public Metronome currentMetronome;
        /// <summary>
        /// The metronome asked to register this beat before registration completed.
        /// </summary>
        private Metronome pendingMetronome;
       
        #endregion

        #region Properties
       
        /// <summary>
        /// Easing curves for GetBlendedRemainingTime: ksFaster after the tempo sped up, and
        /// ksSlower after it slowed down.
        /// </summary>
        Maths.KeySpline ksFaster = new Maths.KeySpline(new Vector2(0.5f, 0.25f), Vector2.one * 0.5f);
        Maths.KeySpline ksSlower = new Maths.KeySpline(new Vector2(0.25f, 0.5f), Vector2.one * 0.5f);

        public Beat(string name)
        {
            Reset(name);
        }

        public Beat(string name, Rhythm initTempo, Rhythm initMinTempo = Rhythm.Halt)
        {
            Reset(name, initTempo, initMinTempo);
        }

        public int GUID { get; private set; }
        /// <summary>
        /// The setter hashes the UTF-8 name with MD5 and folds the bytes into an int, shifting 8
        /// bits per byte. Each shift pushes older bytes out, so GUID ends up as the last four hash
        /// bytes read big-endian. Equal names give equal GUIDs.
        /// </summary>
        public string DebugName
        {
            get { return _debugName; }
            set
            {
                _debugName = value;

                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(_debugName));
                    int result = 0;
                    for (int i = 0; i < data.Length; ++i)
                    {
                        result = result << 8 | data[i];
                    }
                    GUID = result;
                }
            }
        }
        #endregion
        #region Public Methods
        public override string ToString()
        {
            return "[" + GUID + "] - " + _debugName;
        }
        
        /// <summary>
        /// The hash is the GUID, so beats with the same name hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return GUID;
        }
        
        public int RhythmToNum()
        {
            return Metronome.RhythmToNum(GetCurrentRhythm());
        }
     
        /// <summary>
        /// Combines the source tempo with minTempo. For example, with minTempo Minim, a global
        /// Semibreve gives Minim and a global Quaver gives Quaver.
        /// </summary>
        public Rhythm GetTargetRhythm()
        {
            Rhythm TargetTempo = GameStateManager.GetTicker() != null && useGlobalTempo ? GameStateManager.GetTicker().GlobalRhythm : tempo;
            return FasterRhythm(minTempo, TargetTempo);
        }
        
        public int GetTargetTempo()
        {
            int target = Metronome.RhythmToNum(GetTargetRhythm());
            return target;
        }
        
        public Rhythm GetCurrentRhythm()
        {
            return NumToRhythm(CurrentTempo);
        }
        
        /// <summary>
        /// CurrentTempo is the ticks per beat fixed at the last beat, and PrevTempo is the one
        /// before it, kept for blending. CurrentBeat is the ticks left in the beat minus one.
        /// </summary>
        public int CurrentTempo { get; protected set; }
        public int PrevTempo { get; protected set; }
        public int CurrentBeat { get; protected set; }
        public int TotalBeatCount { get; protected set; }
        /// <summary>
        /// Flips on each delivered OnBeat, which gives alternating beat parity.
        /// </summary>
        public bool Osscilate { get; protected set; }
        /// <summary>
        /// Re-reads the target and starts the countdown at tempo - 1, because Step fires when the
        /// count drops below 0. For example, Minim (4) sets 3, and steps take it to 2, 1, 0 and
        /// then -1, firing on the fourth tick.
        /// </summary>
        void UpdateTempoAndBeat()
        {
            PrevTempo = CurrentTempo;
            CurrentTempo = GetTargetTempo();
            CurrentBeat = CurrentTempo - 1;
        }
        /// <summary>
        /// Clears the counts and takes the target tempo with no blend, since PrevTempo is matched
        /// to it. A global-tempo beat falls back to Minim as its own tempo, and every call ends
        /// with useGlobalTempo true.
        /// </summary>
        public void Reset()
        {
            if (useGlobalTempo)
            {
                tempo = Rhythm.Minim;
            }
            TotalBeatCount = 0;
            Osscilate = false;
            UpdateTempoAndBeat();
            PrevTempo = CurrentTempo;
            useGlobalTempo = true;
        }
        public void Reset(string name)
        {
            DebugName = name;
            Reset();
        }
        /// <summary>
        /// Setting useGlobalTempo to false first keeps initTempo through the inner Reset, and again
        /// after it keeps the beat on initTempo rather than the global rhythm.
        /// </summary>
        public void Reset(string name, Rhythm initTempo, Rhythm initMinTempo = Rhythm.Halt)
        {
            tempo = initTempo;
            minTempo = initMinTempo;
            useGlobalTempo = false;
            Reset(name);
            useGlobalTempo = false;
        }
        
        /// <summary>
        /// A one-shot OnRegister handler that removes itself, so it runs once per registration.
        /// </summary>
        protected void ClearPendingOnRegister(Metronome metronome)
        {
            pendingMetronome = null;
            OnRegister -= ClearPendingOnRegister;
        }
        
        /// <summary>
        /// Registers with the given metronome, or else with the GameStateManager ticker, and logs
        /// and returns if there is none. Only the explicit path hooks ClearPendingOnRegister to
        /// clear pendingMetronome when registration completes.
        /// </summary>
        public void RegisterWithMetronome(Metronome metronomeToUse = null)
        {
            if (metronomeToUse != null)
            {
                OnRegister += ClearPendingOnRegister;
                metronomeToUse.RegisterOnTick(this);
                pendingMetronome = metronomeToUse;
                return;
            }

            if (GameStateManager.GetTicker() == null)
            {
                GameStateManager.LogError("Could not register beat " + DebugName + " with metronome!", null);
                return;
            }
            GameStateManager.GetTicker().RegisterOnTick(this);
            pendingMetronome = GameStateManager.GetTicker();
        }
       
        /// <summary>
        /// Asks the metronome that holds the beat first, then the one it is pending with (dropping
        /// the one-shot handler), then the ticker. It does nothing if none exists.
        /// </summary>
        public void UnregisterWithMetronome()
        {
            if (currentMetronome != null)
            {
                currentMetronome.UnregisterOnTick(this);
            }
            else if(pendingMetronome != null)
            {
                OnRegister -= ClearPendingOnRegister;
                pendingMetronome.UnregisterOnTick(this);
            }
            else if (GameStateManager.GetTicker() == null)
                return;
            else GameStateManager.GetTicker().UnregisterOnTick(this);
        }
        public bool BeatTriggered { get; protected set; }
        /// <summary>
        /// Counts down one tick, and does nothing while both the current and target tempo are
        /// halted. When halted with a new target, the count goes from -1 to -2, so the beat
        /// triggers at once without OnBeat, takes the new tempo and counts a beat.
        /// </summary>
        public void Step()
        {
            // Short-circuiting means the decrement runs only when the first clause holds.
            if ((CurrentTempo > 0 || CurrentTempo != GetTargetTempo()) && --CurrentBeat < 0)
            {
                BeatTriggered = true;
                if (OnBeat != null && CurrentTempo > 0)
                {
                    Osscilate = !Osscilate;
                    OnBeat(currentMetronome);
                }

                UpdateTempoAndBeat();
                ++TotalBeatCount;
            }
            else
                BeatTriggered = false;
        }
        
        /// <summary>
        /// Runs PostBeat only on ticks where Step triggered.
        /// </summary>
        public void PostStep()
        {
            if(!BeatTriggered || PostBeat == null)
                return;
            PostBeat(currentMetronome);
        }
        public float GetElapsedTime()
        {
            return 1.0f - GetRemainingTime();
        }
        /// <summary>
        /// Fraction of the current beat left: the whole ticks left plus the metronome's fraction of
        /// the tick, divided by the tempo. For example, with tempo 4, CurrentBeat 2 and
        /// TickRemaining 0.5, the result is 2.5 / 4 = 0.625. It returns 1 with no metronome, with
        /// Base not positive, or when halted.
        /// </summary>
        public float GetRemainingTime()
        {
            if (currentMetronome == null || currentMetronome.Base <= 0 || CurrentTempo <= 0)
            {
                return 1.0f;
            }
            float currentBeat = Mathf.Max(0f, CurrentBeat + currentMetronome.TickRemaining);
            return currentBeat / CurrentTempo;
        }
        /// <summary>
        /// The same fraction, eased by a key spline on the first beat after a tempo change. On the
        /// next beat at an unchanged tempo PrevTempo equals CurrentTempo, so the easing lasts one
        /// beat.
        /// </summary>
        public float GetBlendedRemainingTime()
        {
            if (CurrentTempo == PrevTempo || GetCurrentRhythm() == Rhythm.Halt)
            {
                return GetRemainingTime();
            }
            if (currentMetronome == null || currentMetronome.Base <= 0 || CurrentTempo <= 0)
            {
                return 1.0f;
            }
            float currentBeat = Mathf.Max(0f, CurrentBeat + currentMetronome.TickRemaining) / CurrentTempo;
            return (CurrentTempo < PrevTempo) ? ksFaster.Bezier(currentBeat) : ksSlower.Bezier(currentBeat);
        }
        /// <summary>
        /// Converts beats to ticks using the current tempo only.
        /// </summary>
        public float GetTotalTicks()
        {
            return GetTotalBeats() * CurrentTempo; 
        }
        /// <summary>
        /// Whole beats plus the elapsed fraction of the current one, or 0 without a usable
        /// metronome.
        /// </summary>
        public float GetTotalBeats()
        {
            if(currentMetronome == null || currentMetronome.Base <= 0) return 0f;
            return TotalBeatCount + GetElapsedTime();
        }
        public float GetTotalBlendedBeats()
        {
            if (currentMetronome == null || currentMetronome.Base <= 0) return 0f;
            return TotalBeatCount + (1.0f - GetBlendedRemainingTime());
        }

        /// <summary>
        /// Sorts by GUID in descending order because it compares other's GUID to this one. A null
        /// other gives -1.
        /// </summary>
        public int CompareTo(Beat other)
        {
            if (other != null && this != null)
            {
                return other.GUID.CompareTo(GUID);
            }
            else
            {
                return -1;
            }
        }
        #endregion
    }
    #endregion

    #region Variables
    /// <summary>
    /// The coroutines change the pending lists, and Tick flushes them after TriggerTicks.
    /// activeTicks changes only in that flush and in Reset.
    /// </summary>
    protected List<Beat> pendingOnTickRegister = new List<Beat>(), 
                      pendingOnTickUnregister = new List<Beat>(),
                      activeTicks = new List<Beat>();
    /// <summary>
    /// Public and edited directly, with no pending queue. These beats step before the tick counters
    /// advance and never get PostStep.
    /// </summary>
    public List<Beat> activePreTicks = new List<Beat>();
    /// <summary>
    /// When set, Tick holds while GameStateManager.IsInGameRunning() is false.
    /// </summary>
    public bool pauseWhenOutOfGame = true;
    #endregion

    #region Methods
    /// <summary>
    /// Waits while Tick is flushing registrations. If the beat is queued to leave, cancelling that
    /// keeps it active, so OnRegister fires here. Otherwise the beat is queued for the next flush.
    /// </summary>
    IEnumerator RegisterOnTickThread(Beat newBeat)
    {
        while (registerTickMutex)
        {
            yield return 0;
        }
        if (!pendingOnTickUnregister.Remove(newBeat))
        {
            pendingOnTickRegister.Add(newBeat);
        }
        else
        {
            if (newBeat.OnRegister != null)
            {
                newBeat.OnRegister(this);
            }
            newBeat.currentMetronome = this;
        }
    }

    /// <summary>
    /// Does nothing while the GameObject is inactive. Only the latest registration coroutine is
    /// kept, so an earlier one still waiting is stopped.
    /// </summary>
    public void RegisterOnTick(Beat newBeat)
    {
        if (gameObject.activeSelf)
        {
            if (registerThread != null)
            {
                StopCoroutine(registerThread);
            }
            registerThread = StartCoroutine(RegisterOnTickThread(newBeat));
        }
    }
    
    /// <summary>
    /// Mirrors the register coroutine: a beat still queued to join is dropped and gets OnUnregister
    /// at once, and otherwise it is queued for removal.
    /// </summary>
    IEnumerator UnregisterOnTickThread(Beat oldBeat)
    {
        while (unregisterTickMutex)
        {
            yield return 0;
        }
        if (!pendingOnTickRegister.Remove(oldBeat))
        {
            pendingOnTickUnregister.Add(oldBeat);
        }
        else
        {
            if (oldBeat.OnUnregister != null)
            {
                oldBeat.OnUnregister(this);
            }
            oldBeat.currentMetronome = null;
        }
    }

    public void UnregisterOnTick(Beat oldBeat)
    {
        if (gameObject.activeSelf)
        {
            if (unregisterThread != null)
            {
                StopCoroutine(unregisterThread);
            }
            unregisterThread = StartCoroutine(UnregisterOnTickThread(oldBeat));
        }
    }

    #endregion
    #endregion

    // Use this for initialization
    void Start()
    {
        // interval = (60 / BPM) * (4 / Base). For example, Base 8 at 120 BPM gives 0.5 * 0.5 =
        // 0.25 seconds per tick.
        if (_base > 0)
        {
            float noteValue = 4.0f / (float)_base;//4 is a crotchet which is one beat normally, 2 is a minim, 8 is a quaver etc.
            float secondsPerBeat = 60.0f / BPM;
            interval = secondsPerBeat * noteValue;
        }
        else
        {
            interval = 0;
        }
        UpdateRhythm();
        if (playOnStart)
        {
            Play();
        }
    }

    /// <summary>
    /// Clears the active listeners and counters but keeps the pending lists. The rhythm ends at
    /// Semiquaver because SetGlobalRhythm runs last.
    /// </summary>
    void Reset()
    {
        activeTicks.Clear();

        CurrentRhythm = targetRhythm;
        ticksElapsed = 0;
        currentStep = 0;
        currentMeasure = 0;
        IsPaused = false;

        SetGlobalRhythm(Rhythm.Semiquaver);
    }

    public void Play()
    {
        Reset();

        UpdateRhythm();
        if (tickThread != null)
        {
            StopCoroutine(tickThread);
        }
        tickThread = StartCoroutine(Tick());
    }
    /// <summary>
    /// StopAllCoroutines ends Tick and any waiting register or unregister coroutine, and their
    /// queued changes are cleared with it.
    /// </summary>
    public void Stop()
    {
        Reset();
        
        StopAllCoroutines();
        pendingOnTickRegister.Clear();
        pendingOnTickUnregister.Clear();
        IsTicking = false;
    }

    public float TickElapsed
    {
        get { return 1.0f - TickRemaining; }
    }
    /// <summary>
    /// Fraction of the current interval still to run. It is not clamped, so it drops below 0 if
    /// Time.time passes tickNext before Tick runs. For example, with interval 0.25 and 0.1 seconds
    /// left, it gives 0.4.
    /// </summary>
    public float TickRemaining
    {
        get { return interval > 0 ? (tickNext - Time.time) / interval : 1; }
    }

    public float SecondsRemaining
    {
        get
        {
            return Mathf.Max(tickNext - Time.time, 0);
        }
    }

    public float TicksTotal
    {
        get
        {
            return ticksElapsed + TickElapsed;
        }
    }
    /// <summary>
    /// After n ticks, elapsedTimeIntervals is n * interval and tickNext is start + (n + 1) *
    /// interval, so this reduces to Time.time minus the start. Pauses push tickNext forward, which
    /// removes them from the total.
    /// </summary>
    public float ElapsedTime
    {
        get
        {
            return elapsedTimeIntervals + interval - Mathf.Max(tickNext - Time.time, 0);
        }
    }

    public void TriggerPreTicks()
    {
        for (int i = 0; i < activePreTicks.Count; ++i)
        {
            activePreTicks[i].Step();
        }
    }

    /// <summary>
    /// Every listener steps before any PostStep, so PostBeat handlers see every listener's state
    /// for this tick.
    /// </summary>
    public void TriggerTicks()
    {
        int i = 0;
        for (; i < activeTicks.Count; ++i)
        {
            activeTicks[i].Step();
        }
        i = 0;
        for (; i < activeTicks.Count; ++i)
        {
            activeTicks[i].PostStep();
        }
    }

    #region Ticking
    /// <summary>
    /// Each loop is one tick: wait until tickNext, step the pre-ticks, advance the counters, step
    /// the listeners, flush the removals and then the additions, and run the rhythm countdown. A
    /// beat registered during a tick first steps on the next one.
    /// </summary>
    IEnumerator Tick()
    {
        IsTicking = true;

        elapsedTimeIntervals = 0;
        tickNext = Time.time + interval;
        bool measureTriggered = false;
        float delta = 0;
        Beat oldListener = null;

        // Caches WaitForSeconds objects per delay rounded to hundredths, so repeated delays reuse
        // one instance.
        Dictionary<float, WaitForSeconds> _cachedWaits = new Dictionary<float, WaitForSeconds>(100);
        while (true)
        {
            do
            {
                // While paused, tickNext is held at now plus the time that was left, so the
                // interrupted tick resumes with the same remainder. The inner loop waits for
                // running play and a positive Base whatever pauseWhenOutOfGame is.
                if ((pauseWhenOutOfGame && !GameStateManager.IsInGameRunning()) || Base <= 0)
                {
                    IsPaused = true;
                    delta = tickNext - Time.time;
                    while (!GameStateManager.IsInGameRunning() || Base <= 0)
                    {
                        tickNext = Time.time + delta;
                        yield return 0;
                    }
                    IsPaused = false;
                }
                // Rounds to hundredths, so 0.2468 seconds waits 0.25. A tick may land a few
                // milliseconds off, but tickNext advances by interval, so the error does not build
                // up.
                delta = Mathf.Round(Mathf.Max(tickNext - Time.time, 0) * 100.0f) / 100.0f;

                if (!_cachedWaits.ContainsKey(delta))
                {
                    _cachedWaits.Add(delta, new WaitForSeconds(delta));
                }
                yield return _cachedWaits[delta];
            } while (Base <= 0);

            TriggerPreTicks();
            tickNext += interval;
            elapsedTimeIntervals += interval;
            ++ticksElapsed;
            ++currentStep;
            // A measure ends when currentStep reaches Step, which at Minim is every fourth tick.
            measureTriggered = currentStep >= Step;
            if (measureTriggered)
            {
                currentStep = 0;
                ++currentMeasure;
            }
            TriggerTicks();

            // Removals flush before additions, and the flags hold waiting coroutines off until the
            // lists are settled.
            if (pendingOnTickUnregister.Count > 0)
            {
                unregisterTickMutex = true;
                for (int i = 0; i < pendingOnTickUnregister.Count; ++i)
                {
                    oldListener = pendingOnTickUnregister[i];

                    if (oldListener != null)
                    {
                        activeTicks.Remove(oldListener);
                    }
                    if (oldListener.OnUnregister != null)
                    {
                        oldListener.OnUnregister(this);
                    }
                    oldListener.currentMetronome = null;
                }
                oldListener = null;
                pendingOnTickUnregister.Clear();
                unregisterTickMutex = false;
            }

            if (pendingOnTickRegister.Count > 0)
            {
                registerTickMutex = true;
                Beat newListener;
                for (int i = 0; i < pendingOnTickRegister.Count; ++i)
                {
                    newListener = pendingOnTickRegister[i];
                    activeTicks.Add(newListener);
                    if (newListener.OnRegister != null)
                    {
                        newListener.OnRegister(this);
                    }
                    newListener.currentMetronome = this;
                }

                newListener = null;
                pendingOnTickRegister.Clear();
                registerTickMutex = false;
            }

            // The countdown moves only on measure boundaries. A Halt target ends it at once, so
            // UpdateRhythm halts on this tick. Otherwise the ticking noise plays at pitch (2d - r
            // + 1) / (d + 1), where d is the delay and r the measures left, so the pitch rises by
            // 1 / (d + 1) per measure, and then r drops by one.
            if (refreshRhythmTimingAfter > 0 && measureTriggered)
            {
                if (targetRhythm == Rhythm.Halt)
                {
                    if (CurrentRhythm != Rhythm.Halt)
                    {
                        refreshRhythmTimingAfter = 0;
                    }
                }
                else
                {
                    if (tickingNoise != null)
                    {
                        tickingNoise.volume = GameStateManager.GetGlobalSfxVolume();
                        tickingNoise.pitch = (float)(2 * GetRhythmDelay() - refreshRhythmTimingAfter + 1) / (float)(GetRhythmDelay() + 1);
                        tickingNoise.Play();
                    }
                    --refreshRhythmTimingAfter;
                }
            }
            // With no countdown running, UpdateRhythm runs on every tick and does nothing once the
            // target is reached.
            if (refreshRhythmTimingAfter <= 0)
            {
                UpdateRhythm();
            }
        }
    }
    #endregion
}
