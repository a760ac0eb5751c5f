/*
 * A BaseLogic cell that switches direction on trigger and tells a list of OnToggle callbacks the
 * new direction. While WidgetToValidate is non-empty, triggers do not toggle; each entering widget
 * is compared by name and the cell is assigned validDir or invalidDir, then OnValid or OnInvalid
 * runs. Init clears validation, fires the callbacks with the current direction and works out the
 * four rendered ports from the neighbouring cells and the level's junction metadata. Toggle also
 * plays a sound whose pitch depends on the new direction.
 */
using UnityEngine;
using System.Collections.Generic;

public class Junction : BaseLogic
{
    public delegate void OnToggleCB(LogicCell.DirectionEnum currDir);
    public delegate void OnValidatorCB();

    string widgetToValidate = string.Empty;
    public string WidgetToValidate { 
        get { return widgetToValidate; }
        // The renderable is redrawn with the current direction, so a change in validation shows at
        // once.
        set
        {
            widgetToValidate = value;
            JunctionRenderable renderable = transform.GetComponent<JunctionRenderable>();
            if (renderable)
                renderable.OnToggle(cell.Direction);
        }
    }
    public bool ShouldValidate { get { return !string.IsNullOrEmpty(WidgetToValidate); } }

    /// <summary>
    /// RegisterOnToggle keeps each callback in the list at most once.
    /// </summary>
    List<OnToggleCB> OnToggle = new List<OnToggleCB>();

    public LogicCell.DirectionEnum validDir;
    public LogicCell.DirectionEnum invalidDir;
    public OnValidatorCB OnValid;
    public OnValidatorCB OnInvalid;

    public AudioSource source;

    /// <summary>
    /// Linear search of the level's junction metadata by coordinates; false when the cell, builder
    /// or level definition is missing.
    /// </summary>
    private bool NeighborHasJunc(LogicCell cell)
    {
        if (cell != null && LevelBuilder.Get() != null && LevelBuilder.Get().currentLevelDef != null)
        {
            List<JunctionMeta> junctionMetas = LevelBuilder.Get().currentLevelDef.Logic.Junction_MetaData;
            for (int i = 0; i < junctionMetas.Count; i++)
            {
                if (junctionMetas[i].xIdx == cell.X && junctionMetas[i].yIdx == cell.Y)
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Example for to=North, from=South: a neighbour pointing South with no junction gives Entry
    /// unless this cell can also point North; this cell pointing North at a neighbour that does not
    /// point back and has no junction gives Exit; anything else gives Empty.
    /// </summary>
    private JunctionRenderable.PortType CheckNeighbourForPortStatus(LogicCell.DirectionEnum to, LogicCell.DirectionEnum from)
    {
        LogicCell neighbourCell = Cell.GetNeighbour(to);
        bool neighbourHasJunc = NeighborHasJunc(neighbourCell);

        if (neighbourCell != null || ShouldValidate)
        {
            if (neighbourCell.HasDirection(from))
            {
                if (Cell.HasDirection(to) || neighbourHasJunc)
                    return JunctionRenderable.PortType.Empty;
                return JunctionRenderable.PortType.Entry;
            }

            else if (Cell.HasDirection(to) && !neighbourHasJunc)
            {
                return JunctionRenderable.PortType.Exit;
            }
        }
        return JunctionRenderable.PortType.Empty;
    }
    public override void Init(LogicCell _cell)
    {
        // base.Init runs first so that cell is set before the callbacks and the port checks read
        // it.
        base.Init(_cell);
        WidgetToValidate = string.Empty;

        if (cell != null)
        {
            CallOnToggleCallbacks(cell.Direction);
        }

        JunctionRenderable renderable = transform.GetComponent<JunctionRenderable>();
        if (renderable != null)
        {
            renderable.NorthPort = CheckNeighbourForPortStatus(LogicCell.DirectionEnum.North, LogicCell.DirectionEnum.South);
            renderable.EastPort = CheckNeighbourForPortStatus(LogicCell.DirectionEnum.East, LogicCell.DirectionEnum.West);
            renderable.SouthPort = CheckNeighbourForPortStatus(LogicCell.DirectionEnum.South, LogicCell.DirectionEnum.North);
            renderable.WestPort = CheckNeighbourForPortStatus(LogicCell.DirectionEnum.West, LogicCell.DirectionEnum.East);
        }
    }

    public void RegisterOnToggle(OnToggleCB cb)
    {
        if (OnToggle.Contains(cb) == false)
        {
            OnToggle.Add(cb);
            // A new callback is called at once with the current direction so that it starts in
            // sync.
            if(cell != null)
                cb(cell.Direction);
        }
    }
    public void UnregisterOnToggle(OnToggleCB cb)
    {
        OnToggle.Remove(cb);
    }
    public void CallOnToggleCallbacks(LogicCell.DirectionEnum newDir)
    {
        foreach (OnToggleCB OnToggleCallback in OnToggle)
            OnToggleCallback(newDir);
    }
    public bool TryToAssignDir(LogicCell.DirectionEnum dir)
    {
        // Callbacks run only if the cell accepts the direction; a rejected assignment changes
        // nothing.
        if (cell.TryToAssign(dir))
        {
            CallOnToggleCallbacks(dir);
            return true;
        }
        return false;
    }
    public void Toggle()
    {
        if (Cell != null)
        {
            Cell.Switch();
            CallOnToggleCallbacks(cell.Direction);

            // Sound plays only in pre-game or a running game; example pitches: West 1.15, North
            // 1.30, East 1.45, and any other direction 1.00.
            if (source != null && GameStateManager.Get() != null &&  (GameStateManager.IsInPreGame() || GameStateManager.IsInGameRunning()))
            {
                source.volume = GameStateManager.GetGlobalSfxVolume();
                switch (cell.Direction)
                {
                    case LogicCell.DirectionEnum.West:
                        source.pitch = 1.15f;
                        break;
                    case LogicCell.DirectionEnum.North:
                        source.pitch = 1.30f;
                        break;
                    case LogicCell.DirectionEnum.East:
                        source.pitch = 1.45f;
                        break;
                    default:
                        source.pitch = 1.00f;
                        break;
                }
                source.Play();
            }

            // The React event fires even when no sound is played.
            Cell.BroadcastRenderableEvent(TweenDefinition.OccasionEnum.React);
        }
    }

    protected virtual void OnTrigger()
    {
        // Toggling by trigger is disabled while a widget name is set for validation.
        if (!ShouldValidate)
            Toggle();
    }
    public override void updateInput(InputManager.GameInput input)
    {
        
        if (input.state == InputManager.GameInput.eInputState.TRIGGERED)
        {
            // The trigger is handled before the base input handling runs.
            OnTrigger();
        }
        base.updateInput(input);
    }
    #region IValidator interface Definition
    public void OnWidgetEnter(Widget newWidget)
    {
        if (ShouldValidate == false)
            return;

        // Case-sensitive comparison; OnValid or OnInvalid is called whether or not the cell
        // accepted the new direction.
        if (WidgetToValidate.Equals(newWidget.WidgetName))
        {
            TryToAssignDir(validDir);
            if (OnValid != null)
                OnValid();
        }
        else
        {
            TryToAssignDir(invalidDir);
            if (OnInvalid != null)
                OnInvalid();
        }
    }
    #endregion
}
