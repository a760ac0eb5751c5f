/*
 * Holds a count of one widget type and releases or rejects widgets in time with a metronome beat.
 * Matching widgets that enter add to the count up to maxCount, and any other widget is destroyed
 * and queues a junk spawn. A tap queues a release. OnBeat then does the queued work, so input and
 * arrivals only set flags and the spawning happens on the beat. Every change to Count or
 * Interactable is pushed to the registered callbacks, which Init fills and OnDisable clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using GameStates;

public class StockStorage : BaseLogic, IWidgetWatcher
{
    public delegate void OnStockChangedCB(int newCount);
    /// <summary>
    /// Listeners for stock changes, each called with the current Count. Register refuses
    /// duplicates, and OnDisable empties the list, so listeners must register again after the
    /// object is re-enabled.
    /// </summary>
    private List<OnStockChangedCB> OnStockChanged = new List<OnStockChangedCB>();

    /// <summary>
    /// Created on the first Init and reused by later ones, which relabel it with the current stored
    /// widget name.
    /// </summary>
    Metronome.Beat myBeat;
    public ParticleSystem badJobEmitter;
    /// <summary>
    /// When set, this object reports the actor's Interactable instead of its own. Each Init clears
    /// it.
    /// </summary>
    private Processor actor = null;

    [SerializeField]
    private AudioSource source = null;
    [SerializeField]
    private AudioClip spawnClip = null;
    [SerializeField]
    private AudioClip enterClip = null;

    protected int _count = 0;
    /// <summary>
    /// Set by a tap on a stocked storage and handled on the next beat, which spawns one stored
    /// widget.
    /// </summary>
    protected bool releaseToggle = false;
    /// <summary>
    /// Set when a foreign widget enters. It takes priority over releaseToggle on the next beat and
    /// turns one unit of stock into junk.
    /// </summary>
    protected bool pukeToggle = false;

    protected string widgetToStore = string.Empty;
    public string WidgetToStore
    {
        get { return widgetToStore; }
        set
        {
            // Child components are told only on a real change, so setting the same name again
            // sends no message.
            if (!widgetToStore.Equals(value))
            {
                widgetToStore = value;
                gameObject.BroadcastMessage("OnWidgetToStoreChanged", widgetToStore, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public int maxCount = 5;
    public int Count
    {
        get { return _count; }
        set
        {
            // Negative values and unchanged values are ignored without notifying anyone. For
            // example, with Count at 0, setting -1 or 0 does nothing.
            if ((_count != value) && (value >= 0))
            {
                _count = value;
                CallOnStockChangedCallbacks();
            }
        }
    }

    public override bool Interactable
    {
        get
        {
            if (actor != null)
            {
                return actor.Interactable;
            }
            return base.Interactable;
        }
        set
        {
            // Compares against the local backing field even when an actor supplies the getter's
            // value, then notifies listeners so they can redraw.
            if (interactable != value)
            {
                base.Interactable = value;
                CallOnStockChangedCallbacks();
            }
        }
    }

    public StockStorage()
    {
    }

    public void PlaySound(AudioClip clip, float pitch = 1.0f)
    {
        // Plays nothing when the source or clip is unassigned, or when the game state is absent or
        // not running. Each call stops the previous clip first, so sounds on this source never
        // overlap.
        if (source != null && clip != null && GameStateManager.Get(false) != null && GameStateManager.IsInGameRunning())
        {
            source.Stop();
            source.volume = GameStateManager.GetGlobalSfxVolume();
            source.clip = clip;
            source.pitch = pitch;
            source.Play();
        }
    }

    public void RegisterOnStockChanged(OnStockChangedCB cb)
    {
        if (!OnStockChanged.Contains(cb))
        {
            OnStockChanged.Add(cb);
            // A new listener gets the current count at once, but only after Init has attached a
            // cell.
            if (cell != null)
            {
                cb(Count);
            }
        }
    }
    public void UnregisterOnStockChanged(OnStockChangedCB cb) { OnStockChanged.Remove(cb); }
    public void CallOnStockChangedCallbacks() { foreach (var cb in OnStockChanged) cb(Count); }

    public void AssignActor(Processor _actor) { actor = _actor; }

    /// <summary>
    /// The actor is cleared before base.Init and the count is reset after it. The toggles and the
    /// particle emitter are also cleared, so nothing queued before the reset fires on the first
    /// beat.
    /// </summary>
    public override void Init(LogicCell _cell)
    {
        actor = null;
        base.Init(_cell);
        Count = 0;
        releaseToggle = false;
        pukeToggle = false;
        if (badJobEmitter)
        {
            badJobEmitter.Stop();
            badJobEmitter.Clear();
        }
        if (myBeat == null)
        {
            myBeat = new Metronome.Beat("STOCKSTORAGE[" + widgetToStore + "]");
            myBeat.OnBeat = OnBeat;
        }
        else
        {
            myBeat.Reset("STOCKSTORAGE[" + widgetToStore + "]");
        }
        // The beat is registered only when a ticker exists. Without one, OnBeat never runs and
        // queued releases stay pending.
        if (GameStateManager.GetTicker() != null)
        {
            myBeat.RegisterWithMetronome();
        }
        // Count = 0 does not notify when the count was already 0, so listeners are told here as
        // well.
        CallOnStockChangedCallbacks();
    }

    public override void OnDisable()
    {
        OnStockChanged.Clear();
        if (GameStateManager.GetTicker() != null)
        {
            myBeat.UnregisterWithMetronome();
        }
        // Resetting through the property broadcasts the change to children when the name was not
        // already empty.
        WidgetToStore = string.Empty;
        base.OnDisable();
    }

    private void Start()
    {
        // An empty configured type falls back to the game's junk widget name.
        if (string.IsNullOrEmpty(widgetToStore))
        {
            widgetToStore = GameStateManager.Get(false).JunkWidget;
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void updateInput(InputManager.GameInput input)
    {
        if (input.state == InputManager.GameInput.eInputState.TRIGGERED)
        {
            // A tap on a non-interactable or empty storage only plays the refusal animation.
            if (Interactable && CanMerge())
            {
                releaseToggle = true;
                Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tap);
            }
            else
            {
                Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tink);
            }
        }
    }

    void OnBeat(Metronome beat)
    {
        // Both toggles are cleared here, so a release queued in the same beat is dropped when a
        // foreign widget also entered.
        if (pukeToggle)
        {
            Consume();
            Cell.TriggerMistakeShockwave();
            ResourceManager.Get().SpawnJunk(transform.position);
            if (badJobEmitter)
            {
                badJobEmitter.Play();
            }
            pukeToggle = false;
            releaseToggle = false;
        }
        else if (releaseToggle)
        {
            // Stock is checked again because it may have been merged away since the tap. The sound
            // and the React event play even when nothing is spawned.
            if (CanMerge())
            {
                SpawnMyWidget();
                Consume();
            }
            releaseToggle = false;
            PlaySound(spawnClip, 1.1f);
            Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.React);
        }
    }

    protected void SpawnMyWidget()
    {
        // In preview mode nothing is spawned, but callers still consume stock.
        if (!GameStateManager.Get(false).IsInPreviewMode)
        {
            ResourceManager.Get().Spawn(widgetToStore, transform.position);
        }
    }

    public void OnWidgetEnter(Widget widget)
    {
        // A widget still flagged as just spawned is ignored. This includes one this storage
        // spawned on its own cell.
        if (widget.JustSpawned) return;

        // Names are compared without regard to case.
        bool isSameType = (widgetToStore.Equals(widget.WidgetName, System.StringComparison.OrdinalIgnoreCase));

        if (isSameType)
        {
            var newCount = Count + 1;
            // The widget is destroyed in both branches. Past capacity, a fresh copy is spawned, so
            // the widget in effect passes straight through. For example, with maxCount 5 and Count
            // 5, newCount is 6, so Count stays 5 and one widget is respawned.
            widget.Kill();

            if (newCount <= maxCount)
            {
                Count = newCount;
                Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.EnterPositive);
                PlaySound(enterClip);
            }
            else
            {
                SpawnMyWidget();
                Cell.TriggerMistakeShockwave();
                if (badJobEmitter)
                {
                    badJobEmitter.Play();
                }
                Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.EnterNegative);
                PlaySound(spawnClip, 0.75f);
            }
        }
        else
        {
            // The foreign widget is lost, and the next beat turns one unit of stock into junk.
            widget.Kill();
            pukeToggle = true;
            Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.EnterNegative);
        }
    }

    public string GetContentName()
    {
        // Reports the stored type only while the count is positive, so empty storage looks empty
        // to other code.
        return (CanMerge() ? widgetToStore : string.Empty);
    }

    public void ClearWidget(Widget widget)
    {
    }

    public bool CanMerge()
    {
        return (Count > 0);
    }

    /// <summary>
    /// Iterator bodies run lazily, so the unit is consumed only when the caller first advances the
    /// enumerator.
    /// </summary>
    public IEnumerator Merge(string rhsWidgetName)
    {
        Consume();
        yield break;
    }

    public void Consume()
    {
        // At 0 this sets 0 again, so no callbacks fire.
        Count = Mathf.Max(Count - 1, 0);
    }

    public BaseLogic Logic { get { return this; } }
}
