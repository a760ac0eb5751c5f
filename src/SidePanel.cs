/*
 * Turns a speed counter into the global metronome rhythm and tints the speed buttons to match.
 * sidePanelCounter runs from 0 to maxSidePanel, and GetQuantValue cuts it into as many bands as
 * there are tinting images. OnCounterChanged maps bands 1 and 2 to Minim and Quaver, bands 3 and 4
 * to Semiquaver, and anything else to Halt. The counter rises on the panel's own beats, on
 * successes and while speed-up is held, falls on junk, and jumps on the speed keys.
 * OnGameStateChanged attaches the beat, junk and success callbacks on entering a running game and
 * removes them on reaching results or begin.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SidePanel : MonoBehaviour
{
    [SerializeField]
    private Canvas panelCanvas;
    public TimingLights lights;
    /// <summary>
    /// Created in Start and registered with the metronome only while a game runs; its beats drive
    /// OnBeat.
    /// </summary>
    private Metronome.Beat speedManagerTicker;
    public SpeedGradient gradient;
    public IsButtonPressed speedUpButton;

    public enum SpeedUpMode
    {
        OnBeat,
        OnSuccess,
        ButtonsOnly
    }

    public SpeedUpMode mode = SpeedUpMode.OnBeat;

    /// <summary>
    /// True from entering a running game until results or begin, so the callbacks are registered
    /// once and removed once.
    /// </summary>
    private bool wasInGame = false;

    public int maxSidePanel = 100;
    /// <summary>
    /// Counter gain per beat; a held speed-up button multiplies it by onPressSpeedUp, and OnSuccess
    /// adds three times that product.
    /// </summary>
    public int perBeatIter = 1;    
    public int onPressSpeedUp = 5;
    public int sidePanelInit = 25;
    [SerializeField]
    [ShowOnly]
    protected int sidePanelCounter = 25;

    public Image[] buttonsForTinting = new Image[0];
    public Image[] buttonsForClicking = new Image[3];
    public Sprite[] idleSprite = new Sprite[3];
    public Sprite[] pressedSprite = new Sprite[3];

    [SerializeField]
    protected GameObject[] elementsToHideOnOOBE = new GameObject[0];

    public Color SelectedOnBeat = new Color(1f, 1f, 1f, 1f);
    public Color SelectedOffBeat = new Color(1f, 1f, 1f, 0.75f);
    public Color UnselectedOnBeat = new Color(1f, 1f, 1f, 0.25f);
    public Color UnselectedOffBeat = new Color(1f, 1f, 1f, 0f);
    public Ease.EaseTypes buttonColorEasingFunc = Ease.EaseTypes.CircEaseOut;
    public float PregameFlashDuration = 5f;
    /// <summary>
    /// Reads the ticker created in Start, so Start must have run first.
    /// </summary>
    public bool HasTickerTriggeredBeat()
    {
        return speedManagerTicker.BeatTriggered;
    }

    protected bool IsSpeedUpButtonPressed()
    {
        if(speedUpButton != null)
        {
            return speedUpButton.IsPressed;
        }
        return false;
    }

    public void SetVisibilityOnOOBE(bool isOOBE)
    {
        foreach(GameObject obj in elementsToHideOnOOBE)
        {
            obj.SetActive(!isOOBE);
        }
    }

    private Metronome.Rhythm ToggleIndexToRhythm(int toggleIdx)
    {
        Metronome.Rhythm targetRhythm = Metronome.Rhythm.Halt;
        // Indices 1 to 4 run from slowest to fastest; 0 and any other value give Halt.
        switch (toggleIdx)
        {
            case 4:
                targetRhythm = Metronome.Rhythm.Semiquaver;
                break;
            case 3:
                targetRhythm = Metronome.Rhythm.Quaver;
                break;
            case 2:
                targetRhythm = Metronome.Rhythm.Minim;
                break;
            case 1:
                targetRhythm = Metronome.Rhythm.Semibreve;
                break;
                
        }
        return targetRhythm;
    }

    public void PressButton(int idx=-1)
    {        
        for(int i=0;i<buttonsForClicking.Length;++i)
        {
            // The default -1 matches no index and leaves every button idle; both sprite arrays
            // must be at least as long as buttonsForClicking.
            buttonsForClicking[i].sprite = (i == idx) ? pressedSprite[i] : idleSprite[i];
        }
    }

    public void AssignSpeed(int speed)
    {
        OnCounterChanged(speed);
        // The replay event follows the band of the new speed: bands 3 and 4 are both recorded as
        // semiquaver, matching OnCounterChanged.
        switch (GetQuantValue(speed))
        {
            case 4:
            case 3:
                GameStateManager.Get().replays.RecordEvent(Replay.GameEvent.SetSemiQuaver);
                break;
            case 2:
                GameStateManager.Get().replays.RecordEvent(Replay.GameEvent.SetQuaver);
                break;
            case 1:
                GameStateManager.Get().replays.RecordEvent(Replay.GameEvent.SetMinim);
                break;
            default:
                GameStateManager.Get().replays.RecordEvent(Replay.GameEvent.SetHalt);
                break;
        }
    }

    public void OnHalt()
    {
        if(GameStateManager.Get().IsOOBELevel)
        {
            return;
        }
        // A counter of 0 is band 0, so the rhythm becomes Halt.
        OnCounterChanged(0);
    }

    public void OnJunk()
    {
        if (GameStateManager.Get().IsOOBELevel)
        {
            return;
        }
        int bandStep = buttonsForTinting.Length > 0 ? Mathf.RoundToInt(maxSidePanel / buttonsForTinting.Length) : 0;
        // Drops the counter to the start of the band below, but never below band 1, and forces the
        // change through SetGlobalRhythm. With maxSidePanel 100 and four tinting images the step
        // is 25: a counter of 80 (band 3) becomes 50 (Quaver), and both 30 (band 1) and 10 (band
        // 0) become 25. With no tinting images the counter becomes 0.
        OnCounterChanged(Mathf.Clamp(bandStep * Mathf.Max(GetQuantValue(sidePanelCounter) - 1, 1), 0, maxSidePanel),true);
    }

    public void OnSuccess()
    {
        if(GameStateManager.Get().IsOOBELevel)
        {
            return;
        }
        if(mode!=SpeedUpMode.OnSuccess)
        {
            return;
        }
        // With the defaults of 1 and 5, each success adds 15, capped at maxSidePanel.
        OnCounterChanged(Mathf.Min(sidePanelCounter + perBeatIter * onPressSpeedUp*3, maxSidePanel));
    }

    public void OnBeat(Metronome beat)
    {
        // Beats never move the counter in ButtonsOnly mode; junk, halt and the speed keys still
        // do.
        if(mode==SpeedUpMode.ButtonsOnly)
        {
            return;
        }
        if(GameStateManager.Get().IsOOBELevel)
        {
            return;
        }
        // A held speed-up button adds perBeatIter × onPressSpeedUp (5 by default). A halted
        // metronome climbs by perBeatIter. Otherwise only OnBeat mode climbs, and OnSuccess mode
        // adds 0 but still reapplies the current band's rhythm. Every step is capped at
        // maxSidePanel.
        if(IsSpeedUpButtonPressed())
        {            
            OnCounterChanged(Mathf.Min(sidePanelCounter + perBeatIter * onPressSpeedUp, maxSidePanel));
        }
        else if(GameStateManager.GetTicker().GlobalRhythm == Metronome.Rhythm.Halt)
        {
            OnCounterChanged(Mathf.Min(sidePanelCounter + perBeatIter, maxSidePanel));
        }
        else
        {                                    
            OnCounterChanged(Mathf.Min(sidePanelCounter + perBeatIter * ((mode == SpeedUpMode.OnBeat) ? 1 : 0), maxSidePanel));
        }
    }

    protected int GetQuantValue(int value)
    {
        // The band width is an integer division before rounding. With 100 and four images, 0–24 is
        // band 0, 25–49 band 1, 50–74 band 2, 75–99 band 3, and exactly 100 the top band 4. With
        // three images the width is 33, so 99 and 100 both give band 3; with no images every value
        // gives 0.
        float bandStep = buttonsForTinting.Length > 0 ? Mathf.Round(maxSidePanel / buttonsForTinting.Length) : 0f;
        if (value == maxSidePanel)
        {            
            return buttonsForTinting.Length;
        }
        else if(bandStep > 0)
        {            
            return Mathf.FloorToInt((float)value / bandStep);
        }
        return 0;
    }

    private void OnCounterChanged(int input, bool force=false)
    {
        int band = GetQuantValue(input);
        Metronome.Rhythm targetRhythm = Metronome.Rhythm.Halt;
        // Band 4, reached only at exactly max, is full speed like band 3; bands above it fall
        // through to Halt.
        switch (band)
        {
            case 4:
            case 3:
                targetRhythm = Metronome.Rhythm.Semiquaver;
                break;
            case 2:
                targetRhythm = Metronome.Rhythm.Quaver;
                break;
            case 1:
                targetRhythm = Metronome.Rhythm.Minim;
                break;
            default:
                targetRhythm = Metronome.Rhythm.Halt;
                break;
        }
        // Forced changes go through SetGlobalRhythm; ordinary ones assign the GlobalRhythm
        // property.
        if (force)
        {
            GameStateManager.GetTicker().SetGlobalRhythm(targetRhythm);
        }
        else
        {
            GameStateManager.GetTicker().GlobalRhythm = targetRhythm;
        }
        // Every counter change returns all click sprites to idle. The counter is stored only after
        // the band has been taken from input.
        PressButton();
        sidePanelCounter = input;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Only the beat is set up here; it is registered with the metronome when a running game
        // starts.
        speedManagerTicker = new Metronome.Beat("GlobalRhythmManager");
        speedManagerTicker.OnBeat = OnBeat;
        GameStateManager.RegisterOnGameStateChangeCallback(OnGameStateChanged);
    }
    // Update is called once per frame
    void Update()
    {
        if(GameStateManager.Get()==null)
        {
            return;
        }
        if (GameStateManager.IsInPreGame() && PregameFlashDuration > 0)
        {
            // Buttons still showing the idle sprite flash, while a pressed button loses its tint
            // and its click image is shown in white.
            for (int i = 0; i < Mathf.Min(buttonsForTinting.Length, buttonsForClicking.Length); ++i)
            {
                if (buttonsForClicking[i].sprite == idleSprite[i])
                {
                    // The fade takes the first half of each period and then holds: with a 5 second
                    // period the factor is 0.5 at 1.25 s and stays at 1 from 2.5 s to 5 s.
                    Color flashColor = Color.Lerp(SelectedOffBeat, UnselectedOffBeat, Mathf.Clamp01(2 * (Time.time % PregameFlashDuration) / PregameFlashDuration));
                    buttonsForTinting[i].color = flashColor;
                    flashColor.a = 1 - flashColor.a;
                }
                else
                {
                    buttonsForTinting[i].color = Color.clear;
                    buttonsForClicking[i].color = Color.white;
                }
            }
        }
        else if(GameStateManager.IsInGameRunning())
        {
            Ease.EaseFunc easingFn = Ease.EnumToFunc(buttonColorEasingFunc);
            // The first tinting image stands for Semiquaver, and each next image for
            // Metronome.PrevRhythm of the one before, with Semibreve replaced by Halt.
            Metronome.Rhythm ctr = Metronome.Rhythm.Semiquaver;
            // Both factors ease the ticker's remaining time. The blended one is used for the
            // images of the current and target rhythms while those differ; otherwise the plain one
            // is used.
            float elapsedFac = easingFn(speedManagerTicker.GetRemainingTime(), 0f, 1f, 1f);
            float preElapsedFac = easingFn(speedManagerTicker.GetBlendedRemainingTime(), 0f, 1f, 1f);
            for (int i = 0; i < buttonsForTinting.Length; ++i)
            {
                if (GameStateManager.GetTicker().GlobalRhythm == ctr)
                {
                    if (ctr == Metronome.Rhythm.Halt)
                    {
                        buttonsForTinting[i].color = SelectedOffBeat;
                    }
                    if (speedManagerTicker.GetTargetRhythm() != ctr)
                    {
                        buttonsForTinting[i].color = Color.Lerp(UnselectedOffBeat, SelectedOnBeat, preElapsedFac);
                    }
                    else
                    {
                        buttonsForTinting[i].color = Color.Lerp(SelectedOffBeat, SelectedOnBeat, elapsedFac);
                    }
                }
                else
                {
                    if (speedManagerTicker.GetTargetRhythm() == ctr)
                    {
                        buttonsForTinting[i].color = Color.Lerp(SelectedOffBeat, UnselectedOnBeat, preElapsedFac);
                    }
                    else
                    {
                        buttonsForTinting[i].color = Color.Lerp(UnselectedOffBeat, UnselectedOnBeat, elapsedFac);
                    }
                }
                ctr = Metronome.PrevRhythm(ctr);
                if (ctr == Metronome.Rhythm.Semibreve) ctr = Metronome.Rhythm.Halt;
            }
        }
        else
        {
            //all tints inactive, so this it resting off time
            for (int i = 0; i < buttonsForTinting.Length; ++i)
            {
                buttonsForTinting[i].color = Color.clear;
            }
        }

        if(Input.anyKeyDown)
        {
            // Keys are ignored outside pregame and the running game, and while an overlay is
            // shown.
            if ((GameStateManager.IsInGameRunning() || (GameStateManager.IsInPreGame())) && !GameStateManager.Get().HasOverlay())
            {
                // The three keys set the counter to the start of bands 1, 2 and 3 (Minim, Quaver
                // and Semiquaver), one band step apart as OnJunk counts them.
                int bandStep = buttonsForTinting.Length > 0 ? Mathf.RoundToInt(maxSidePanel / buttonsForTinting.Length) : 0;
                if (Input.GetButtonDown("SpeedLow"))
                {
                    AssignSpeed(bandStep);
                    GameStateManager.Get().SignalPregameOver(0.5f);
                }
                else if (Input.GetButtonDown("SpeedMed"))
                {
                    AssignSpeed(bandStep * 2);
                    GameStateManager.Get().SignalPregameOver(0.75f);
                }
                else if (Input.GetButtonDown("SpeedHigh"))
                {
                    AssignSpeed(bandStep * 3);
                    GameStateManager.Get().SignalPregameOver(1f);
                }
            }
        }
    }

    public void OnToggleChanged(int toggleIdx, Toggle toggle)
    {
        Metronome.Rhythm targetRhythm = ToggleIndexToRhythm(toggleIdx);
        // Sets the rhythm directly without touching sidePanelCounter, so the next counter change
        // replaces it.
        GameStateManager.GetTicker().GlobalRhythm = targetRhythm;
    }

    private void OnDestroy()
    {
        // Only the state callback is unregistered here; the junk and success callbacks are dropped
        // on leaving the game.
        if(GameStateManager.Get(true))
        {
            GameStateManager.UnregisterOnGameStateChangeCallback(OnGameStateChanged);
        }
    }

    private void OnGameStateChanged()
    {
        // Without a panel canvas, the panel never attaches to the game or its metronome.
        if (panelCanvas)
        {
            if (!wasInGame && GameStateManager.IsInGameRunning())
            {
                // Each game starts from sidePanelInit with a forced change. The gradient starts at
                // that value's fraction of the maximum, 25 / 100 = 0.25 with the defaults.
                OnCounterChanged(sidePanelInit, true);
                if (gradient != null)
                {
                    gradient.Init((float)sidePanelInit / this.maxSidePanel);
                }
                speedManagerTicker.RegisterWithMetronome();
                GameStateManager.RegisterOnJunkMadeCallback(OnJunk);
                GameStateManager.RegisterOnGoodWorkCallback(OnSuccess);
                if (lights != null && lights.gameObject.activeSelf)
                {
                    lights.Play();
                }
                wasInGame = true;
            }
            else if(wasInGame)
            {
                // In any other state the callbacks stay registered and wasInGame stays true.
                if(GameStateManager.IsInGameResults() || GameStateManager.IsInGameBegin())
                {
                    GameStateManager.UnregisterOnGoodWorkCallback(OnSuccess);
                    GameStateManager.UnregisterOnJunkMadeCallback(OnJunk);
                    speedManagerTicker.UnregisterWithMetronome();
                    if (lights != null && lights.gameObject.activeSelf)
                    {
                        lights.Stop();
                    }
                    if (gradient != null)
                    {
                        gradient.Reset();
                    }
                    wasInGame = false;
                }
            }
        }
    }

    private void ResizeSidePanel(float newWidth)
    {
        // Has no effect when this object has no LayoutElement.
        LayoutElement e = GetComponent<LayoutElement>();
        if(e)
        {
            e.preferredWidth = newWidth;
        }
    }
}
