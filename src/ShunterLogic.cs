/*
 * Forwards player input from its own cell to an interactable logic on a nearby cell. Init chooses
 * the target cell in a fixed order: the configured offset, then North, South, East and West, then
 * four diagonals. It points Shunter.target at the first interactable logic there, using an
 * ActionLogic's actor instead of the ActionLogic itself. If no cell qualifies it logs a warning
 * and deactivates its GameObject. updateInput passes input to the target via SendMessage, or
 * handles it itself when there is none.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class ShunterLogic : BaseLogic {

    [UnityEngine.SerializeField]
    private UpdateInputShunter _shunter;

    public UpdateInputShunter Shunter {
        get {
            if (_shunter == null) {
                _shunter = GetComponentInChildren<UpdateInputShunter>();
            }
            return _shunter;
        }
    }

    public int horizOffset = 0, vertOffset = 0;

    /// <summary>
    /// Always reports false so it is never picked as an interactable target; the setter still
    /// stores the value in the base class.
    /// </summary>
    public override bool Interactable {
        get {
            return false; // Shunters are not interactable.
        } 
        set {
            base.Interactable = value; // Kind of pointless to set this, though.
        }
    }

    public override void Init(LogicCell _cell) {
        Shunter.target = null;
        LogicCell target = _cell;

        if (horizOffset != 0 || vertOffset != 0) {
            target = GetNeighborAt(horizOffset, vertOffset, _cell);
        }

        // A cell lookup that comes back as the same cell is treated as no neighbour. An offset
        // target without logic falls back to the cardinal search, and then to the diagonal search.
        if (target == _cell || !target.HasLogic()) {
            target = FindCardinalNeighbor(_cell);
            if (target == _cell || !IsCellValid(target)) {
                target = FindDiagonalNeighbor(_cell);
            }
        }

        if (target != _cell && IsCellValid(target)) {
            for (int i = 0; i < target.logics.Count; ++i) {
                // Takes the first interactable logic in list order. For an ActionLogic, input goes
                // to its actor's transform so the attached processor receives it. base.Init runs
                // only on this success path.
                if (target.logics[i].Interactable) {
                    if (target.logics[i].GetType() == typeof(ActionLogic)) {
                        ActionLogic actionLogic = target.logics[i] as ActionLogic;
                        Shunter.target = actionLogic.GetActor().transform;
                    }
                    else {
                        Shunter.target = target.logics[i].transform;
                    }
                    

                    base.Init(_cell);
                    return;
                }
            }
        }

        GameStateManager.LogWarning(string.Format("[ShunterLogic({0},{1})::Init] Couldn't find parent to attach to!", _cell.X, _cell.Y));
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the sign of each offset matters: it steps one cell east or west, then one north or
    /// south. For example, horizOffset 3 and vertOffset -1 move one east and one south. A failed
    /// horizontal step returns the original cell.
    /// </summary>
    private LogicCell GetNeighborAt(int xOffset, int yOffset, LogicCell target) {
        LogicCell result = target;

        // Check east/west first...
        if (xOffset != 0) {
            result = result.GetNeighbour(xOffset > 0 ? LogicCell.DirectionEnum.East : LogicCell.DirectionEnum.West);
            if (result == target) {
                // Couldn't find the neighbor in X, just return the cell.
                return target;
            }
        }

        if (yOffset != 0) {
            result = result.GetNeighbour(yOffset > 0 ? LogicCell.DirectionEnum.North : LogicCell.DirectionEnum.South);
        }

        return result;
    }

    /// <summary>
    /// A cell qualifies when any interactable logic is not exactly a Terminal or ActionLogic; a
    /// null cell never qualifies.
    /// </summary>
    private bool IsCellValid(LogicCell cell) {
        if (cell != null) {
            for (int i = 0; i < cell.logics.Count; ++i) {
                if (cell.logics[i].Interactable) {
                    if (cell.logics[i].GetType() != typeof(Terminal)
                        && cell.logics[i].GetType() != typeof(ActionLogic)) {
                        return true;    // Don't select mute processors, they are only for destroying widgets.
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Tries North, South, East, then West, and returns the last candidate even if it is invalid;
    /// the caller re-checks it.
    /// </summary>
    private LogicCell FindCardinalNeighbor(LogicCell target) {
        LogicCell result = target.GetNeighbour(LogicCell.DirectionEnum.North);
        if (result == target || !IsCellValid(result)) {
            result = target.GetNeighbour(LogicCell.DirectionEnum.South);
            if (result == target || !IsCellValid(result)) {
                result = target.GetNeighbour(LogicCell.DirectionEnum.East);
                if (result == target || !IsCellValid(result)) {
                    result = target.GetNeighbour(LogicCell.DirectionEnum.West);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Tries the two-direction neighbours North+East, South+West, East+South, then West+North. Like
    /// the cardinal search, it returns the last candidate unchecked.
    /// </summary>
    private LogicCell FindDiagonalNeighbor(LogicCell target) {
        LogicCell result = target.GetNeighbour(LogicCell.DirectionEnum.North, LogicCell.DirectionEnum.East);
        if (result == target || !IsCellValid(result)) {
            result = target.GetNeighbour(LogicCell.DirectionEnum.South, LogicCell.DirectionEnum.West);
            if (result == target || !IsCellValid(result)) {
                result = target.GetNeighbour(LogicCell.DirectionEnum.East, LogicCell.DirectionEnum.South);
                if (result == target || !IsCellValid(result)) {
                    result = target.GetNeighbour(LogicCell.DirectionEnum.West, LogicCell.DirectionEnum.North);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Clears the target and offsets before the base spawn handling, so a spawned shunter starts
    /// with no target and offsets of 0.
    /// </summary>
    public override void OnSpawn() {
        Shunter.target = null;
        horizOffset = 0;
        vertOffset = 0;
        base.OnSpawn();
    }

    public override void updateInput(InputManager.GameInput input) {
        if (Shunter == null || Shunter.target == null) {
            base.updateInput(input);
        }
        else {
            Shunter.target.SendMessage("updateInput", input);
        }
    }
} // end class
