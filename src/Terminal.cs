/*
 * Holds end-of-line terminals that ship, trash, recycle or kill-trigger each widget that enters.
 * Outside the introductory level, each arrival's name is logged. Arrivals are scored toward
 * end-of-game results until a ship terminal reaches its max, and recycling respawns the widget at
 * a named spawnpoint. Every arrival then gets sound, animation and speech bubble feedback, and is
 * killed at the end of OnWidgetEnter. The good and bad counters are reset in Init, and the arrival
 * log and spawnpoint cache are cleared in OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using GameStates;

public class Terminal : BaseLogic, IWidgetWatcher
{
    public TerminalEntity.ActionEnum action;
    public int idx = 0;
    public string target = string.Empty;
    public float failPenalty = -50.0f;

    /// <summary>
    /// Every arrival outside the introductory level is appended, including ones that arrive after
    /// the terminal is full.
    /// </summary>
    public List<string> consumedWidgets = new List<string>();

    public int quota = 1;
    public float quotaValue = 0.0f;
    public float surplusValue = 0.0f;
    public int max = 1;
    /// <summary>
    /// Capped at max, so arrivals past capacity never count as consumed.
    /// </summary>
    public int GetNumConsumed() { return Mathf.Min(consumedWidgets.Count, max); }
    public int GetNumMatched()
    {
        int ret = 0;
        // Only the first GetNumConsumed entries are checked, case-insensitively. For example, with
        // max 3, log [A, B, A, A] and target "a", entries 0 to 2 give 2 matches.
        for (int i = GetNumConsumed() - 1; i >= 0; --i)
        {
            if (consumedWidgets[i].Equals(target, StringComparison.OrdinalIgnoreCase))
            {
                ret++;
            }
        }
        return ret;
    }

    public int GoodCount { get; protected set; }
    public int BadCount { get; protected set; }

    public class OnTerminalTriggerKillFunc : UnityEvent<string> { };
    public OnTerminalTriggerKillFunc OnTerminalTriggerKillCB = new OnTerminalTriggerKillFunc();

    protected Spawnpoint[] spawnpoints = new Spawnpoint[0];
    public Spawnpoint[] Spawnpoints
    {
        get
        {
            // Found lazily across the scene and cached while the array is non-empty. OnDisable
            // empties the array so the next use searches again.
            if (spawnpoints.Length <= 0)
            {
                spawnpoints = FindObjectsOfType<Spawnpoint>();
            }
            return spawnpoints;
        }
    }

    [SerializeField]
    private AudioClip shipSound = null;
    [SerializeField]
    private AudioClip trashSound = null;
    [SerializeField]
    private AudioClip recycleSound = null;
    public AudioSource source = null;

    public SpeechRenderable speechBubble = null;

    void Start()
    {
        // Only ship terminals need a target. A missing one falls back to the junk widget name with
        // a warning.
        if (string.IsNullOrEmpty(target) && (action == TerminalEntity.ActionEnum.Ship))
        {
            Debug.LogWarning("[Terminal::Start] - Terminal missing a ship widget!  Using JUNK!", gameObject);
            target = GameStates.GameStateManager.Get(false).JunkWidget;
        }
    }

    public override void Init(LogicCell _cell)
    {
        if (speechBubble != null)
        {
            if (!speechBubble.TryToInit(_cell))
            {
                Debug.LogWarning("[Terminal::Init] - Unable to find appropriate SpeechBubble direction", speechBubble.gameObject);
            }
        }
        // The counters are zeroed before base.Init, so they start at zero for the new cell.
        GoodCount = 0;
        BadCount = 0;
        base.Init(_cell);
    }
    public override void OnDisable()
    {
        if (speechBubble)
        {
            speechBubble.Reset();
        }
        spawnpoints = new Spawnpoint[0];
        consumedWidgets.Clear();
        base.OnDisable();
    }

    public bool IsFull()
    {
        // Trash, recycle and kill-trigger terminals never fill.
        if (action != TerminalEntity.ActionEnum.Ship)
        {
            return false;
        }

        return GetNumConsumed() >= max;
    }

    private IEnumerator WaitAndProgressLevel()
    {
        // Polls once per frame until the bubble stops animating, so the level change waits for the
        // feedback to finish.
        while (speechBubble != null && speechBubble.IsAnimating())
        {
            yield return 0;
        }
        GameStateManager.Get(false).ProgressToNextLevel();
    }

    public void OnWidgetEnter(Widget widget)
    {
        var scorable = false;
        var passed = true;
        // The whole scoring block is skipped on the introductory level. scorable then stays false
        // and passed stays true, so feedback is neutral.
        if (!GameStateManager.Get(false).IsOOBELevel)
        {
            var valid = true;
            switch (action)
            {
                case TerminalEntity.ActionEnum.Ship:
                    break;
                case TerminalEntity.ActionEnum.Trash:
                    break;
                case TerminalEntity.ActionEnum.Recycle:
                    Spawnpoint[] points = Spawnpoints;
                    // Requires a target and at least one spawnpoint in the scene. Otherwise an
                    // error is logged and the widget is not respawned.
                    if (!string.IsNullOrEmpty(target) && points.Length >= 1)
                    {
                        Spawnpoint selectedSpawnpoint = null;
                        var found = false;
                        for (int i = 0; i < points.Length && !found; ++i)
                        {
                            // The first spawnpoint whose script name is "SS_" plus the target,
                            // ignoring case, respawns a widget with the entering widget's name.
                            // The loop then stops.
                            if (points[i].ScriptName.Equals("SS_" + target, StringComparison.OrdinalIgnoreCase))
                            {
                                selectedSpawnpoint = points[i];
                                found = true;
                                selectedSpawnpoint.Spawn(widget.WidgetName);
                            }
                        }
                        if (!found)
                        {
                            GameStates.GameStateManager.LogError("Unable to find spawnpoint SS_" + target + " requested by Recycle terminal " + gameObject.name + "!", this.gameObject);
                        }
                    }
                    else
                    {
                        GameStates.GameStateManager.LogError("Unable to recycle widget [" + widget.WidgetID + "] - \"" + widget.WidgetName + "\": no associated spawnpoint found!]");
                    }
                    break;
                case TerminalEntity.ActionEnum.KillTrigger:
                    // Kill triggers only raise their event and are never scored.
                    valid = false;
                    OnTerminalTriggerKillCB.Invoke(widget.WidgetName);
                    break;
                default:
                    Debug.LogWarning(ToString() + " - unknown Action " + action.ToString() + "!");
                    valid = false;
                    break;
            }
            // The widget may still be scored while the terminal is not yet full.
            scorable = valid && !IsFull();
            // Fullness is checked before this entry is logged, so the entry that fills the
            // terminal still scores. For example, with max 2 and one entry logged, this one scores
            // and the terminal becomes full.
            consumedWidgets.Add(widget.WidgetName);
            if (scorable)
            {
                var record = IGResults.AddWidgetToEOGRecord(widget.WidgetID, widget.WidgetName, action, this);
                // The result record decides pass or fail, and this terminal only tallies the
                // outcome.
                passed = record.IsSuccess();
                if (passed)
                {
                    GoodCount++;
                }
                else
                {
                    BadCount++;
                }
                // Asked after every scored arrival, so the game can react as soon as the last
                // terminal fills.
                GameStates.GameStateManager.Get(false).CheckIfAllTerminalsAreFull();
            }
        }

        AudioClip sound = null;

        switch (action)
        {
            case TerminalEntity.ActionEnum.Ship:
                if (scorable)
                {
                    // Only scored ship arrivals update the shippable state.
                    GameStateManager.Get(false).UpdateShippable(this);
                }
                sound = shipSound;
                break;
            case TerminalEntity.ActionEnum.Trash:
                sound = trashSound;
                break;
            case TerminalEntity.ActionEnum.Recycle:
                sound = recycleSound;
                break;
            default:
                break;
        }

        if (sound != null && source != null)
        {
            source.volume = GameStateManager.GetGlobalSfxVolume();
            source.Stop();
            source.clip = sound;
            source.pitch = 1.0f;
            source.Play();

            // Stops any pitch wobble from the previous arrival before the new clip plays. This
            // also stops any other coroutine running on this terminal.
            StopAllCoroutines();
            // A failed ship gets a wobbling pitch for as long as its clip plays.
            if (action == TerminalEntity.ActionEnum.Ship && !passed)
            {
                StartCoroutine(PitchAbout(source));
            }
        }

        cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.EnterPositive);
        if (action == TerminalEntity.ActionEnum.Ship)
        {
            if (scorable)
            {
                if (speechBubble)
                {
                    // The "FULL!" caption is added when this arrival has just filled the terminal,
                    // and is empty otherwise.
                    speechBubble.ShowBubble(passed, new string[] { IsFull() ? "FULL!" : string.Empty });
                }

                if (passed)
                {
                    GameStateManager.Get(false).TriggerOnGoodWork();
                }
                else
                {
                    Screenshake.ShakeMain(Screenshake.ShakeDir.RAND, 0.25f, 0.01f);
                }
            }
            else if (speechBubble && IsFull())
            {
                speechBubble.ShowBubble("FULL!");
            }
        }

        widget.Kill();
    }

    private IEnumerator PitchAbout(AudioSource source)
    {
        var timer = 0.0f;
        while (source.isPlaying)
        {
            // Swings the pitch between 0.3 and 0.5 once per second. For example, at timer 0.25 the
            // sine is 1, giving 0.5.
            source.pitch = Mathf.Sin(timer * Mathf.PI * 2.0f) * 0.1f + 0.4f;
            yield return 0;
            timer += Time.deltaTime;
        }
    }

    public string GetContentName()
    {
        return target;
    }

    private readonly char[] delims = new char[] { '_' };
    public string GetPrettyName()
    {
        // Returns the text between the first and second underscore, with hyphens turned into
        // spaces. For example, "X_Big-Box_Y" gives "Big Box". A name without an underscore is
        // returned unchanged.
        var segs = target.Split(delims);
        if (segs.Length > 1)
        {
            return segs[1].Replace('-', ' ').Trim();
        }
        return target;
    }

    public void ClearWidget(Widget widget)
    {
    }

    public bool CanMerge()
    {
        // A terminal never offers content to merge, so Merge and Consume have nothing to do.
        return false;
    }

    public IEnumerator Merge(string rhsWidgetName)
    {
        yield break;
    }

    public void Consume()
    {
    }

    public BaseLogic Logic { get { return this; } }
}
