/*
 * Runs one speed toggle. speedToggleIdx picks a rhythm, from Semibreve at 1 to Semiquaver at 4,
 * for a beat that is registered with the metronome only while the game runs and this component is
 * enabled. Each beat pulses the toggle's colour while it is on. Turning the toggle on tells the
 * SidePanel to set that rhythm and lowers the top graphic onto the bottom one. Turning it off
 * stops the pulses, restores the colour and raises the graphic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class SpeedToggle : MonoBehaviour
{
    [SerializeField]
    private Toggle myToggle;
    [SerializeField]
    private SidePanel myPanel;
    public int speedToggleIdx = 0;
    [SerializeField]
    private RectTransform topXform;
    [SerializeField]
    private RectTransform botXform;
    /// <summary>
    /// Tracks registration so that enable, disable and state callbacks register or unregister the
    /// beat only once.
    /// </summary>
    private bool registeredWithTicker = false;
    private Metronome.Beat beatKeeper;
    [Range(0f, 1f)]
    public float pulseColorMag = 0.25f;
    // Start is called before the first frame update
    public void Start()
    {
        if(myToggle==null)
        {
            myToggle = GetComponent<Toggle>();
        }
        GameStateManager.RegisterOnGameStateChangeCallback(OnGameStateChanged);
    }

    private void OnEnable()
    {
        // Enabling and disabling re-run the state check, so registration follows this.enabled.
        OnGameStateChanged();
    }

    private void OnDisable()
    {
        OnGameStateChanged();
    }

    public void OnGameStateChanged()
    {
        // The beat is created lazily because OnEnable can run before Start, which is also why the
        // toggle may still need fetching here.
        if (beatKeeper == null)
        {
            if (myToggle == null)
            {
                myToggle = GetComponent<Toggle>();
            }
            Metronome.Rhythm rhy = Metronome.Rhythm.Halt;
            switch (speedToggleIdx)
            {
                case 1:
                    rhy = Metronome.Rhythm.Semibreve;
                    break;
                case 2:
                    rhy = Metronome.Rhythm.Minim;
                    break;
                case 3:
                    rhy = Metronome.Rhythm.Quaver;
                    break;
                case 4:
                    rhy = Metronome.Rhythm.Semiquaver;
                    break;
                default:
                    rhy = Metronome.Rhythm.Halt;
                    break;
            }
            beatKeeper = new Metronome.Beat(myToggle.name, rhy);
            beatKeeper.OnBeat = OnBeat;
        }
        if (GameStateManager.IsInGameRunning() && this.enabled)
        {
            if (!registeredWithTicker)
            {
                beatKeeper.RegisterWithMetronome();
                registeredWithTicker = true;
            }
            // Reapplied on each state change while the game runs, so an already selected toggle
            // sets the rhythm again.
            OnValueChanged(myToggle.isOn);
        }
        else
        {
            if (registeredWithTicker)
            {
                beatKeeper.UnregisterWithMetronome();
                registeredWithTicker = false;
            }
        }
    }

    public void OnBeat(Metronome ticker)
    {
        if (myToggle.isOn)
        {
            StartCoroutine(Pulse());
        }
    }

    public void OnValueChanged(bool _value)
    {
        if(_value)
        {            
            if(myPanel)
            {
                myPanel.OnToggleChanged(speedToggleIdx, myToggle);
            }
            Depress();
        }
        else
        {
            StopAllCoroutines();
            // Stopping the coroutines ends any running Pulse, and the colour is reset because a
            // pulse cut short leaves it part way.
            myToggle.targetGraphic.color = myToggle.colors.normalColor;
            Elate();
        }
    }

    public void Elate()
    {
        // Both transforms must be set, even though only the top one moves.
        if(topXform != null && botXform != null)
        {
            topXform.anchoredPosition = Vector2.zero;
        }
    }

    public void Depress()
    {
        if (topXform != null && botXform != null)
        {
            topXform.anchoredPosition = botXform.anchoredPosition;
        }
    }

    public IEnumerator Pulse()
    {
        if(myToggle.targetGraphic==null)
        {
            yield break;
        }
        // The pulse lasts three quarters of the metronome interval (0.3 s for a 0.4 s interval)
        // and fades from the pressed colour to the normal one.
        float pulseTime = GameStateManager.GetTicker().Interval * 0.75f;
        float timer = 0f;
        while (timer < pulseTime)
        {
            myToggle.targetGraphic.color = Color.Lerp(myToggle.colors.pressedColor, myToggle.colors.normalColor, timer / pulseTime);
            // Waits one frame; the timer advances after the wait, so the first frame shows the
            // full pressed colour.
            yield return 0;
            timer += Time.deltaTime;
        }

        myToggle.targetGraphic.color = myToggle.colors.normalColor;
    }
}
