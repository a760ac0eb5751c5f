/*
 * Base for components that register with a LogicCell. Init moves the registration from any
 * previous cell to the new one, OnDisable drops it, and triggered input is forwarded to the bound
 * cell. Subclasses can override the virtual Interactable and IsEnabled flags and the input
 * handling.
 */
using UnityEngine;

public class BaseLogic : PooledMonoBehaviour
{
    public Color DEBUG_ImmediateDrawColor = Color.magenta;

    protected LogicCell cell;
    protected bool interactable = true;
    protected bool isEnabled = true;

    public LogicCell Cell { get { return cell; } }

    public virtual bool Interactable
    {
        get
        {
            return interactable;
        }
        set
        {
            this.interactable = value;
        }
    }

    public virtual bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            this.isEnabled = value;
        }
    }

    /// <summary>
    /// _cell must be non-null, since RegisterLogic is called on it directly. Unregistering first
    /// keeps this object from staying registered with the old cell.
    /// </summary>
    public virtual void Init(LogicCell _cell)
    {
        if (cell != null)
        {
            cell.UnregisterLogic(this);
        }
        cell = _cell;
        cell.RegisterLogic(this);
    }

    public virtual void OnDisable()
    {
        // the object is being disabled - kill the cell binding.
        if (cell != null)
        {
            cell.UnregisterLogic(this);
            cell = null;
        }
    }

    public virtual void Update()
    {

    }

    protected void DEBUG_DrawBoxes()
    {
    }

    /// <summary>
    /// Needs a bound cell; with no cell, a TRIGGERED input throws a NullReferenceException.
    /// </summary>
    public virtual void updateInput(InputManager.GameInput input)
    {
        if (input.state == InputManager.GameInput.eInputState.TRIGGERED)
        {
            cell.OnBaseLogicTriggered();
        }
    }

    /// <summary>
    /// For example, an object named Gate in cell (3,4) prints [Gate] - POS(3,4).
    /// </summary>
    public override string ToString()
    {
        if (cell == null)
        {
            return string.Format("[{0}]", gameObject.name);
        }
        else
        {
            return string.Format("[{0}] - POS({1},{2})", gameObject.name, cell.X.ToString(), cell.Y.ToString());
        }
    }
}
