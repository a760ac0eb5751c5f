using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Carries its widget across the playfield, one cell per grid beat, in the direction of the cell
/// it stands on. Arriving widgets enter their new cell and leave the old one; widgets that meet
/// are turned into junk.
/// </summary>
public class Conveyable : MonoBehaviour
{
    private static List<Conveyable> active = new List<Conveyable>();

    [SerializeField]
    protected SpriteRenderer mySprite;
    public SpriteRenderer MySprite
    {
        get
        {
            if (mySprite == null)
            {
                mySprite = GetComponentInChildren<SpriteRenderer>(true);
            }
            return mySprite;
        }
    }

    public float jiggleDecay = 1.0f;
    public float jiggleAngle = 90.0f;

    private Widget widget;
    private LogicCell cell;
    private LogicCell target;
    private LogicCell from;
    private bool arrived;
    private bool dead;
    private bool forcedBlock;
    private float jiggle;
    private LogicCell.DirectionEnum direction = LogicCell.DirectionEnum.Idle;
    // The last way it moved, kept through cells that impose nothing; new widgets fall.
    private LogicCell.DirectionEnum heading = LogicCell.DirectionEnum.South;

    /// <summary>
    /// The way the widget is moving this beat, Idle while it stands.
    /// </summary>
    public LogicCell.DirectionEnum Direction
    {
        get { return direction; }
    }

    private bool OnGrid
    {
        get { return (this != null) && isActiveAndEnabled && !dead && (cell != null) && (widget != null) && !widget.MarkedForDeletion; }
    }

    public void OnWidgetSpawned()
    {
        cell = null;
        target = null;
        from = null;
        arrived = false;
        dead = false;
        forcedBlock = false;
        jiggle = 0.0f;
        direction = LogicCell.DirectionEnum.Idle;
        heading = LogicCell.DirectionEnum.South;
    }

    public void OnWidgetRecycled()
    {
        Leave();
        dead = true;
    }

    public void OnKill()
    {
        Leave();
        dead = true;
        forcedBlock = false;
        direction = LogicCell.DirectionEnum.Idle;
    }

    public bool IsClockBlocked()
    {
        return !dead && (forcedBlock || ((cell != null) && cell.IsBlocking));
    }

    /// <summary>
    /// Holds the widget where it is until the next beat, instead of setting off at once.
    /// </summary>
    public void ForceBlockingUntilNextBeat()
    {
        forcedBlock = true;
        target = cell;
        direction = LogicCell.DirectionEnum.Idle;
    }

    /// <summary>
    /// Widgets crossing a junction pass each other.
    /// </summary>
    public bool IsJunctionInvul()
    {
        return (cell != null) && cell.IsCrossing();
    }

    public void JiggleMessage(float amount)
    {
        jiggle = Mathf.Max(jiggle, amount);
    }

    void OnEnable()
    {
        widget = GetComponent<Widget>();
        if (!active.Contains(this))
        {
            active.Add(this);
        }

        // A widget appearing on a cell enters it, as if it had arrived there, and sets off at
        // once, so it reaches the next cell on the next beat.
        GameStateManager gsm = GameStateManager.Get(false);
        if (cell == null && !dead && (gsm == null || !gsm.IsInPreviewMode))
        {
            cell = CellAt(transform.position);
            target = cell;
            if (cell != null)
            {
                cell.OnWidgetEnter(widget);
            }
            if (OnGrid)
            {
                ChooseNext();
            }
        }
    }

    void OnDisable()
    {
        active.Remove(this);
        Leave();
    }

    void Update()
    {
        if (OnGrid)
        {
            Vector3 start = cell.ScreenPos;
            Vector3 end = (target != null) ? target.ScreenPos : start;
            transform.position = Vector3.Lerp(start, end, LogicCell.GridBeatElapsed(true));
        }

        if (jiggle > 0.0f && MySprite != null)
        {
            jiggle = Mathf.Max(jiggle - Time.deltaTime * jiggleDecay, 0.0f);
            MySprite.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Sin(Time.time * 60.0f) * jiggle * jiggleAngle);
        }
    }

    private void Leave()
    {
        if (cell != null && widget != null)
        {
            cell.ClearWidget(widget);
        }
        cell = null;
        target = null;
    }

    private static LogicCell CellAt(Vector3 pos)
    {
        LevelBuilder builder = (Camera.main != null) ? LevelBuilder.Get() : null;
        if (builder == null || builder.beltRends == null)
        {
            return null;
        }
        // Widgets sit on cell corners, so rounding forgives a position caught mid-move.
        Vector3 local = builder.beltRends.transform.worldToLocalMatrix.MultiplyPoint(pos);
        return builder.GetCell(Mathf.RoundToInt(local.x), Mathf.RoundToInt(local.y));
    }

    #region Stepping
    /// <summary>
    /// One grid beat: every moving widget arrives, widgets sharing a cell or swapping cells meet,
    /// the arrivals enter their cells, and then each widget picks its next cell.
    /// </summary>
    internal static void StepAll()
    {
        Conveyable[] movers = active.ToArray();
        foreach (Conveyable mover in movers)
        {
            mover.arrived = false;
            if (mover.OnGrid && mover.target != null && mover.target != mover.cell)
            {
                mover.Arrive();
            }
        }

        for (int i = 0; i < movers.Length; ++i)
        {
            for (int j = i + 1; j < movers.Length; ++j)
            {
                Conveyable lhs = movers[i], rhs = movers[j];
                if (lhs.OnGrid && rhs.OnGrid &&
                    ((lhs.cell == rhs.cell) || (lhs.arrived && rhs.arrived && lhs.from == rhs.cell && rhs.from == lhs.cell)))
                {
                    Guard(lhs, () => lhs.widget.TriggerTrash(rhs.gameObject));
                    Guard(rhs, () => rhs.widget.TriggerTrash(lhs.gameObject));
                }
            }
        }

        foreach (Conveyable mover in movers)
        {
            if (mover.arrived && mover.OnGrid)
            {
                Guard(mover, () => mover.cell.OnWidgetEnter(mover.widget));
            }
        }

        foreach (Conveyable mover in movers)
        {
            if (mover.OnGrid)
            {
                Guard(mover, mover.ChooseNext);
            }
        }
    }

    // A fault in one widget's handlers must not stop the clock that moves all of them.
    private static void Guard(Conveyable mover, System.Action step)
    {
        try
        {
            step();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e, mover);
        }
    }

    private void Arrive()
    {
        from = cell;
        cell.ClearWidget(widget);
        cell = target;
        transform.position = cell.ScreenPos;
        widget.JustSpawned = false;
        arrived = true;
    }

    private void ChooseNext()
    {
        forcedBlock = false;
        target = cell;
        direction = LogicCell.DirectionEnum.Idle;
        if (cell.IsBlocking || cell.Direction == LogicCell.DirectionEnum.Idle)
        {
            return;
        }

        LogicCell.DirectionEnum dir = (cell.Direction == LogicCell.DirectionEnum.Empty) ? heading : cell.Direction;
        LogicCell next = cell.GetNeighbour(dir);
        if (next == null)
        {
            // Off the edge of the playfield.
            widget.Kill();
            return;
        }
        target = next;
        direction = dir;
        heading = dir;
    }
    #endregion
}
