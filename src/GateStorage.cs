/*
 * Holds at most one widget while its cell is Idle, and can switch only between Idle and Empty. A
 * click applies at once, or, while the game runs with a rhythm other than Halt, it is stored in
 * storageClicked and applied by the next metronome beat. The OnToggle callback registered in
 * OnEnable keeps the rendered frames and IsEnabled in step with the direction. Init must run
 * before beats arrive, since it creates and registers the beat. _ranOneFrame, set by the first
 * Update, keeps the toggle sound silent until then.
 */
using UnityEngine;
using System.Collections;

public class GateStorage : Junction, IWidgetWatcher
{
    /// <summary>
    /// Set only by OnWidgetEnter while it is null and the cell is Idle, so later arrivals are
    /// ignored until it is cleared.
    /// </summary>
    Widget heldWidget;
    /// <summary>
    /// Created on the first Init and reused with Reset on later ones, so PostBeat is wired once.
    /// </summary>
    Metronome.Beat myBeat;
    /// <summary>
    /// Pending click for the next beat; OnTrigger flips it, so a second click before the beat
    /// cancels the first.
    /// </summary>
    protected bool storageClicked;

    //Used to prevent sfx playing on the first frame when initialized
    private bool _ranOneFrame = false;

    // The CurrentlyStoring "Widget" is for debug purposes only. Identifies held widget when selecting an instance in Unity editor.
    [SerializeField]
    string DEBUG_CurrentlyStoring = "(NONE)";
    public string CurrentlyStoring
    {
        get
        {
            return DEBUG_CurrentlyStoring;
        }
    }

    public override bool IsEnabled
    {
        // Derived from the cell's direction on each read, so it is true only while Idle.
        get { return Cell.Direction == LogicCell.DirectionEnum.Idle; }
    }

    public void OnEnable()
    {
        // RegisterOnToggle runs the callback at once when a cell exists, so the frames match the
        // direction right after enabling.
        RegisterOnToggle(OnToggle);
        _ranOneFrame = false;
    }

    public override void OnDisable()
    {
        // Both the toggle callback and the beat are detached, so a disabled gate neither redraws
        // on toggles nor applies buffered clicks.
        UnregisterOnToggle(OnToggle);
        myBeat.UnregisterWithMetronome();
        _ranOneFrame = false;
        base.OnDisable();
    }

    /// <summary>
    /// Idle (storing) shows frame 1 and Empty frame 0, and IsEnabled is set to match.
    /// </summary>
    public void OnToggle(LogicCell.DirectionEnum currDir)
    {
        switch (currDir)
        {
            case LogicCell.DirectionEnum.Idle:
                cell.BroadcastRenderableMessage("SetAllFramesMessage", 1);
                IsEnabled = true;
                break;
            default:
                cell.BroadcastRenderableMessage("SetAllFramesMessage", 0);
                IsEnabled = false;
                break;
        }
    }

    public void OnWidgetEnter(Widget widget)
    {
        // The widget is captured only if nothing is held and the gate is Idle; the debug name is
        // kept up to date only in debug builds.
        if (heldWidget == null && cell != null && cell.Direction == LogicCell.DirectionEnum.Idle)
        {
            heldWidget = widget;
            if (Debug.isDebugBuild)
            {
                DEBUG_CurrentlyStoring = heldWidget.WidgetName;
            }
        }
    }

    public void ClearWidget(Widget widget)
    {
        // Matches by WidgetID, so passing a different widget leaves the held one in place; with
        // nothing held it does nothing.
        if (heldWidget && widget.WidgetID == heldWidget.WidgetID)
        {
            heldWidget = null;
            if (Debug.isDebugBuild)
            {
                DEBUG_CurrentlyStoring = "(NONE)";
            }
        }
    }

    #region IWidgetMerger interface
    public string GetContentName()
    {
        // Empty string when nothing is held.
        return CanMerge() ? heldWidget.WidgetName : string.Empty;
    }

    public bool CanMerge()
    {
        return heldWidget != null;
    }

    /// <summary>
    /// rhsWidgetName is not used: the held widget is consumed and the coroutine ends without
    /// yielding a frame.
    /// </summary>
    public IEnumerator Merge(string rhsWidgetName)
    {
        Consume();
        yield break;
    }

    /// <summary>
    /// Needs a held widget, as reported by CanMerge; the widget is killed first and then released
    /// from storage.
    /// </summary>
    public void Consume()
    {
        heldWidget.Kill();
        ClearWidget(heldWidget);
    }
    #endregion

    void OnBeat(Metronome beat)
    {
        // Runs after each beat, so a buffered click takes effect on the beat rather than on the
        // click.
        if(storageClicked)
            OnStorageToggle();
    }

    void OnStorageToggle()
    {
        // The direction is read before and after Toggle so the extra sound and frame update happen
        // only when the switch really changed it.
        LogicCell.DirectionEnum oldDir = cell.Direction;
        Toggle();
        storageClicked = false;

        LogicCell.DirectionEnum newDir = cell.Direction;
        if (oldDir != newDir)
        {
            oldDir = cell.Direction;
            //clear our held widget if we close the gate for safety?
            switch (oldDir)
            {
                case (LogicCell.DirectionEnum.North):
                    ClearWidget(heldWidget);
                    break;
                default:
                    break;
            }

            // make sure we've run at least one frame, else there is a startup sfx.
            if (_ranOneFrame && GameStateManager.Get() != null && GameStateManager.IsInGameRunning() && source != null)
            {
                source.volume = GameStateManager.GetGlobalSfxVolume();
                source.Play();
            }
            // Idle (storing) shows frame 1 and Empty frame 0.
            cell.BroadcastRenderableMessage("SetFrameMessage", (oldDir == LogicCell.DirectionEnum.Idle) ? 1 : 0);
        }
    }

    public override void Init(LogicCell _cell)
    {
        if (_cell == null)
            return;

        // The directions are reduced to Idle and Empty before base.Init, so the base setup and
        // port checks see only these two.
        _cell.ClearDirs();
        _cell.AddDir(LogicCell.DirectionEnum.Idle);
        _cell.AddDir(LogicCell.DirectionEnum.Empty);
        base.Init(_cell);

        if(myBeat == null)
        {
            // Named by the cell's coordinates, e.g. a cell at 3,5 gives "GATESTORAGE[3,5]".
            myBeat = new Metronome.Beat("GATESTORAGE[" + _cell.X + "," + _cell.Y + "]");
            myBeat.PostBeat = OnBeat;
        }
        else
        {
            myBeat.Reset("GATESTORAGE[" + _cell.X + "," + _cell.Y + "]");
        }
        
        storageClicked = false;
        myBeat.RegisterWithMetronome(null);
    }

    public override void Update()
    {
        base.Update();

        // Set after base.Update so that any toggle during the first frame stays silent.
        _ranOneFrame = true;
    }

    protected override void OnTrigger()
    {
        // A non-interactable gate gives only the Tink feedback and leaves the gate and the buffer
        // unchanged.
        if (!Interactable)
        {
            Logic.Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.Tink);
            return;
        }

        bool inputBufferable = GameStateManager.IsInGameRunning() && GameStateManager.GetTicker().GlobalRhythm != Metronome.Rhythm.Halt;
        if (!inputBufferable)
        {
            OnStorageToggle();
        }
        else
        {
            storageClicked = !storageClicked;
        }

        // The feedback event tells the player whether the click was buffered or applied at once.
        Logic.Cell.BroadcastRenderableEvent((inputBufferable) ? (TweenDefinition.OccasionEnum.InputBuffered) : (TweenDefinition.OccasionEnum.React));
    }
    #region IWidgetWatcher interface Definition
    public BaseLogic Logic { get { return this; } }
    #endregion
}
