using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One square of the 16x12 playfield: the directions its belts route widgets in, the logics and
/// renderables that live on it, the widget that sits on it, and the beats it is blocked for.
/// North is up on screen, which is y - 1 in the grid.
/// </summary>
[System.Serializable]
public class LogicCell
{
    public enum DirectionEnum
    {
        North,
        South,
        East,
        West,
        Idle,   // Holds widgets where they are
        Empty,  // Imposes nothing, so widgets keep their heading
    }

    public enum NavTileEnum
    {
        Empty,
        Walkable,
        Portal,
    }

    public delegate void OnTriggeredCB(LogicCell cell);

    public Color DEBUG_ImmediateDrawColor = Color.black;
    public bool canToggleDir = true;
    public bool hasValidator = false;
    public Vector3 ScreenPos;
    public NavTileEnum NavState = NavTileEnum.Empty;

    public List<BaseLogic> logics = new List<BaseLogic>();
    public List<OgmoRenderable> renderables = new List<OgmoRenderable>();

    [System.NonSerialized]
    private OnTriggeredCB onTriggered;
    [System.NonSerialized]
    private LogicCell[,] myPlayfield;
    private List<DirectionEnum> dirs = new List<DirectionEnum>();
    private int currentDirIdx = 0;
    [System.NonSerialized]
    private Widget widget;

    // Block state, counted down by the grid beat
    private int blockBeatsTotal = 0;
    private int blockBeatsLeft = 0;
    private int repeatBeatsLeft = 0;
    private DirectionEnum blockDir = DirectionEnum.Idle;

    public int X { get; set; }
    public int Y { get; set; }

    /// <summary>
    /// Cells built by the LevelBuilder never set this, so they fall back to its playfield.
    /// </summary>
    public LogicCell[,] MyPlayfield
    {
        get
        {
            if (myPlayfield == null && LevelBuilder.Get() != null)
            {
                return LevelBuilder.Get().playfield;
            }
            return myPlayfield;
        }
        set { myPlayfield = value; }
    }

    public LogicCell()
    {
    }

    public LogicCell(int x, int y, OnTriggeredCB onTriggeredCB)
    {
        X = x;
        Y = y;
        onTriggered = onTriggeredCB;
    }

    #region Grid Beat
    /// <summary>
    /// One beat of the global rhythm shared by the whole grid, so blocks, widgets and spawn scripts
    /// step together. It sits in the ticker's pre-ticks, which Stop never clears.
    /// </summary>
    private static Metronome.Beat gridBeat;
    private static List<LogicCell> blockingCells = new List<LogicCell>();

    /// <summary>
    /// Raised on every grid beat, after blocks are counted down and widgets have moved.
    /// </summary>
    internal static event System.Action OnGridBeat;

    internal static Metronome.Beat GridBeat
    {
        get
        {
            if (gridBeat == null)
            {
                gridBeat = new Metronome.Beat("LogicCell::GridBeat");
                gridBeat.OnBeat = StepGrid;
            }
            Metronome ticker = GameStateManager.GetTicker();
            if (ticker != null && !ticker.activePreTicks.Contains(gridBeat))
            {
                ticker.activePreTicks.Add(gridBeat);
            }
            if (ticker != null)
            {
                gridBeat.currentMetronome = ticker;
            }
            return gridBeat;
        }
    }

    private static void StepGrid(Metronome ticker)
    {
        foreach (LogicCell blocked in blockingCells.ToArray())
        {
            blocked.repeatBeatsLeft = Mathf.Max(blocked.repeatBeatsLeft - 1, 0);
            if (--blocked.blockBeatsLeft <= 0)
            {
                blocked.ClearBlock();
            }
        }

        Conveyable.StepAll();

        if (OnGridBeat != null)
        {
            OnGridBeat();
        }
    }

    /// <summary>
    /// How far the grid beat is into its current beat, 0 to 1. It reads 0 while the beat itself is
    /// firing.
    /// </summary>
    internal static float GridBeatElapsed(bool blended)
    {
        Metronome.Beat beat = GridBeat;
        if (beat.CurrentBeat < 0)
        {
            return 0.0f;
        }
        return Mathf.Clamp01(1.0f - (blended ? beat.GetBlendedRemainingTime() : beat.GetRemainingTime()));
    }
    #endregion

    #region Life Cycle
    /// <summary>
    /// Clears what a build leaves behind; directions, logics and renderables stay, because callers
    /// add them around this.
    /// </summary>
    public virtual void Init()
    {
        ClearBlock();
        widget = null;
        canToggleDir = true;
        hasValidator = false;
        if (myPlayfield == null)
        {
            // The ticker was just stopped by the build, so this puts the grid beat back in phase.
            GridBeat.Reset();
        }
    }

    /// <summary>
    /// Drops a widget that died without leaving.
    /// </summary>
    public virtual void Update()
    {
        if (widget != null && (!widget.gameObject.activeInHierarchy || widget.MarkedForDeletion))
        {
            widget = null;
        }
    }

    public void Reset()
    {
        ClearDirs();
        ClearBlock();
        widget = null;
        canToggleDir = true;
        hasValidator = false;
        NavState = NavTileEnum.Empty;
        logics.Clear();
        renderables.Clear();
    }
    #endregion

    #region Logics and Renderables
    public void RegisterLogic(BaseLogic logic)
    {
        if (!logics.Contains(logic))
        {
            logics.Add(logic);
        }
    }

    public void UnregisterLogic(BaseLogic logic)
    {
        logics.Remove(logic);
    }

    public void RegisterRenderable(OgmoRenderable renderable)
    {
        if (!renderables.Contains(renderable))
        {
            renderables.Add(renderable);
        }
    }

    public void UnregisterRenderable(OgmoRenderable renderable)
    {
        renderables.Remove(renderable);
    }

    public bool HasLogic()
    {
        return logics.Count > 0;
    }

    public bool HasRenderables()
    {
        return renderables.Count > 0;
    }

    public T GetLogicOfType<T>() where T : BaseLogic
    {
        foreach (BaseLogic logic in logics)
        {
            T found = logic as T;
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public void OnBaseLogicTriggered()
    {
        if (onTriggered != null)
        {
            onTriggered(this);
        }
    }

    public void BroadcastRenderableEvent(TweenDefinition.OccasionEnum occasion)
    {
        foreach (OgmoRenderable renderable in renderables.ToArray())
        {
            renderable.CurrentOccasion = occasion;
        }
    }

    public void BroadcastRenderableMessage(string message, object param)
    {
        foreach (OgmoRenderable renderable in renderables.ToArray())
        {
            renderable.gameObject.BroadcastMessage(message, param, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void BroadcastLogicMessage(string message, object param)
    {
        foreach (BaseLogic logic in logics.ToArray())
        {
            logic.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Wobbles this cell's renderables at full strength and those up to two cells away at less.
    /// </summary>
    public void TriggerMistakeShockwave(float magnitude = 1.0f)
    {
        LogicCell[,] playfield = MyPlayfield;
        for (int dy = -2; dy <= 2; ++dy)
        {
            for (int dx = -2; dx <= 2; ++dx)
            {
                int distance = Mathf.Abs(dx) + Mathf.Abs(dy);
                LogicCell other = (0 == distance) ? this : LevelBuilder.GetCell(X + dx, Y + dy, playfield);
                if (distance > 2 || other == null)
                {
                    continue;
                }
                foreach (OgmoRenderable renderable in other.renderables.ToArray())
                {
                    renderable.TriggerMistake(magnitude / (1 + distance));
                }
            }
        }
    }
    #endregion

    #region Directions
    /// <summary>
    /// A cell with no directions imposes none.
    /// </summary>
    public DirectionEnum Direction
    {
        get { return (dirs.Count > 0) ? dirs[currentDirIdx] : DirectionEnum.Empty; }
    }

    public bool HasDirection(DirectionEnum dir)
    {
        return dirs.Contains(dir);
    }

    /// <summary>
    /// The first direction added is the current one.
    /// </summary>
    public void AddDir(DirectionEnum dir)
    {
        if (!dirs.Contains(dir))
        {
            dirs.Add(dir);
        }
    }

    public void ClearDirs()
    {
        dirs.Clear();
        currentDirIdx = 0;
    }

    public bool TryToAssign(DirectionEnum dir)
    {
        int idx = dirs.IndexOf(dir);
        if (idx < 0)
        {
            return false;
        }
        currentDirIdx = idx;
        return true;
    }

    public DirectionEnum GetNextDir()
    {
        return (dirs.Count > 0) ? dirs[(currentDirIdx + 1) % dirs.Count] : DirectionEnum.Empty;
    }

    public void Switch()
    {
        if (canToggleDir && dirs.Count > 0)
        {
            currentDirIdx = (currentDirIdx + 1) % dirs.Count;
        }
    }

    /// <summary>
    /// Where belts cross, more than one heading leads out.
    /// </summary>
    internal bool IsCrossing()
    {
        int headings = 0;
        foreach (DirectionEnum dir in dirs)
        {
            if (dir != DirectionEnum.Idle && dir != DirectionEnum.Empty)
            {
                ++headings;
            }
        }
        return headings > 1;
    }

    /// <summary>
    /// Null off the grid; Idle and Empty give this cell.
    /// </summary>
    public LogicCell GetNeighbour(DirectionEnum dir)
    {
        switch (dir)
        {
            case DirectionEnum.North: return LevelBuilder.GetCell(X, Y - 1, MyPlayfield);
            case DirectionEnum.South: return LevelBuilder.GetCell(X, Y + 1, MyPlayfield);
            case DirectionEnum.East: return LevelBuilder.GetCell(X + 1, Y, MyPlayfield);
            case DirectionEnum.West: return LevelBuilder.GetCell(X - 1, Y, MyPlayfield);
            default: return this;
        }
    }

    public LogicCell GetNeighbour(DirectionEnum dir, DirectionEnum dir2)
    {
        LogicCell first = GetNeighbour(dir);
        return (first != null) ? first.GetNeighbour(dir2) : null;
    }
    #endregion

    #region Widgets
    public Widget GetWidget()
    {
        return widget;
    }

    /// <summary>
    /// Takes a widget onto the cell and tells the logics on it.
    /// </summary>
    public void OnWidgetEnter(Widget newWidget)
    {
        widget = newWidget;
        foreach (BaseLogic logic in logics.ToArray())
        {
            IWidgetWatcher watcher = logic as IWidgetWatcher;
            if (watcher != null)
            {
                watcher.OnWidgetEnter(newWidget);
            }
            else if (logic is Junction)
            {
                ((Junction)logic).OnWidgetEnter(newWidget);
            }
        }
    }

    /// <summary>
    /// A widget left the cell or died on it.
    /// </summary>
    public void ClearWidget(Widget oldWidget)
    {
        if (widget == oldWidget)
        {
            widget = null;
        }
        foreach (BaseLogic logic in logics.ToArray())
        {
            IWidgetWatcher watcher = logic as IWidgetWatcher;
            if (watcher != null)
            {
                watcher.ClearWidget(oldWidget);
            }
        }
    }

    /// <summary>
    /// A widget that appears on the cell without entering it.
    /// </summary>
    internal void PlaceWidget(Widget newWidget)
    {
        if (widget == null)
        {
            widget = newWidget;
        }
    }
    #endregion

    #region Blocking
    public bool IsBlocking
    {
        get { return blockBeatsLeft > 0; }
    }

    public void BlockForBeats(int beats, DirectionEnum dir)
    {
        blockBeatsTotal = beats;
        blockBeatsLeft = beats;
        repeatBeatsLeft = 0;
        blockDir = dir;
        if (beats > 0 && !blockingCells.Contains(this))
        {
            blockingCells.Add(this);
        }
    }

    /// <summary>
    /// Holds the cell a few beats longer, or starts a block if none is running.
    /// </summary>
    public void IncBlockForBeats(int beats)
    {
        if (!IsBlocking)
        {
            BlockForBeats(0, Direction);
        }
        blockBeatsTotal += beats;
        blockBeatsLeft += beats;
        repeatBeatsLeft = beats;
        if (blockBeatsLeft > 0 && !blockingCells.Contains(this))
        {
            blockingCells.Add(this);
        }
    }

    public bool IsBlockingOnRepeat()
    {
        return IsBlocking && repeatBeatsLeft > 0;
    }

    /// <summary>
    /// 0 to 1 across the block, following the blended beat; negative when nothing blocks.
    /// </summary>
    public float GetBlockDirTimeNormalized()
    {
        return GetBlockTime(true);
    }

    /// <summary>
    /// The same, following the unblended beat.
    /// </summary>
    public float GetRemainingBlockDirTimeNormalized()
    {
        return GetBlockTime(false);
    }

    private float GetBlockTime(bool blended)
    {
        if (!IsBlocking || blockBeatsTotal <= 0)
        {
            return -1.0f;
        }
        return Mathf.Clamp01((blockBeatsTotal - blockBeatsLeft + GridBeatElapsed(blended)) / blockBeatsTotal);
    }

    private void ClearBlock()
    {
        blockBeatsTotal = 0;
        blockBeatsLeft = 0;
        repeatBeatsLeft = 0;
        blockingCells.Remove(this);
    }
    #endregion

    #region Debug
    public void DEBUG_DrawBoxes()
    {
        if (dirs.Count <= 0 && logics.Count <= 0)
        {
            return;
        }
        Vector3 right = Vector3.right;
        Vector3 down = Vector3.down;
        Debug.DrawLine(ScreenPos, ScreenPos + right, DEBUG_ImmediateDrawColor);
        Debug.DrawLine(ScreenPos + right, ScreenPos + right + down, DEBUG_ImmediateDrawColor);
        Debug.DrawLine(ScreenPos + right + down, ScreenPos + down, DEBUG_ImmediateDrawColor);
        Debug.DrawLine(ScreenPos + down, ScreenPos, DEBUG_ImmediateDrawColor);
    }

    /// <summary>
    /// One arrow per direction from the cell's centre, in the holder's space; the current one is
    /// drawn brightest and a blocked one red.
    /// </summary>
    public void DEBUG_DrawArrows(Transform holder)
    {
        Matrix4x4 toWorld = holder.localToWorldMatrix;
        Vector3 centre = new Vector3(X + 0.5f, Y + 0.5f, 0.0f);
        foreach (DirectionEnum dir in dirs)
        {
            LogicCell next = GetNeighbour(dir);
            if (next == null || next == this)
            {
                continue;
            }
            Vector3 tip = centre + (new Vector3(next.X - X, next.Y - Y, 0.0f) * 0.4f);
            Color color = (dir == Direction) ? Color.white : Color.grey;
            if (IsBlocking && dir == blockDir)
            {
                color = Color.red;
            }
            Debug.DrawLine(toWorld.MultiplyPoint(centre), toWorld.MultiplyPoint(tip), color);
        }
    }
    #endregion
}
