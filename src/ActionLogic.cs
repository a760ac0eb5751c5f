/*
 * Binds a named action to a logic cell. It reports the action name as its content to widget
 * watchers, accepts every merge without doing any work, and ignores input. An assigned Processor
 * decides whether it is interactable.
 */
using UnityEngine;
using System.Collections;

public class ActionLogic : BaseLogic, IWidgetWatcher
{
    public BoxCollider2D collision;
    private Processor actor;
    public string action = string.Empty;
    public Color effectColor = Color.white;
    public float duration = 1.0f;

    /// <summary>
    /// While an actor is assigned, the actor's interactability replaces this object's own flag.
    /// </summary>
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
    }

    public void SetCollisionActive(bool isActive)
    {
        collision.enabled = isActive;
    }

    public void AssignActor(Processor _actor)
    {
        actor = _actor;
    }

    public Processor GetActor()
    {
        return actor;
    }

    /// <summary>
    /// Clears the actor before rebinding to the new cell, so a reused instance does not keep the
    /// previous one.
    /// </summary>
    public override void Init(LogicCell _cell)
    {
        actor = null;
        base.Init(_cell);
    }

    #region IWidgetWatcher Impl
    public BaseLogic Logic { get { return this; } }

    public void OnWidgetEnter(Widget widget)
    {
        
    }

    public string GetContentName()
    {
        return this.action;
    }

    public void ClearWidget(Widget widget)
    {
        // not handled.
    }

    public bool CanMerge()
    {
        return true;
    }

    public IEnumerator Merge(string rhsWidgetName)
    {
        yield break;
    }

    public void Consume()
    {
        
    }
    #endregion // IWidgetWatcher Impl

    /// <summary>
    /// Overrides the base handler so TRIGGERED input never reaches the cell.
    /// </summary>
    public override void updateInput(InputManager.GameInput input)
    {
        // do nothing.
    }
}
