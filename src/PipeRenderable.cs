/*
 * Chooses a pipe tile's facing from its sprite index and drives a glow underlay for pipe ends.
 * Setting ActiveSprite maps the four end sprites to fixed directions, rotates the underlay's
 * parent to match, and lights the glow only when the cell holds a shipping Terminal or, lacking a
 * Terminal, any Spawnpoint. SetUnderlayVisibility keeps the last requested state in shine and does
 * nothing on a repeat request unless forced, which Init uses to start every tile dark.
 */
using UnityEngine;

public class PipeRenderable : OgmoRenderable {
	bool shine;

	public LogicCell.DirectionEnum pipeDir = LogicCell.DirectionEnum.South;

	protected Transform UnderalyPivot { 
        get
        {
			return (GetUnderlayLayer(0) != null) ? GetUnderlayLayer(0).transform.parent : null;
        }
	}
	/// <summary>
	/// shine only changes together with the underlay's enabled flag here, and spriteDirty is raised
	/// when the two differ or when the call is forced.
	/// </summary>
	protected void SetUnderlayVisibility( bool setTo, bool force = false ) {
		if( shine == setTo && force == false )
			return;
		shine = setTo;

		SpriteRenderer gotUnderlayLayer = GetUnderlayLayer(0);
		if( gotUnderlayLayer != null ) {
			setTo &= IsPipeEnd();
			spriteDirty |= (gotUnderlayLayer.enabled != shine || force);
			gotUnderlayLayer.enabled = shine;
		}
	}

	public override void Init(LogicCell _cell) {
		base.Init(_cell);
		SetUnderlayVisibility( false, true );
	}
	/// <summary>
	/// Sprites 9, 14, 11 and 12 are the end pieces, facing north, east, south and west in that
	/// order.
	/// </summary>
	protected bool IsPipeEnd() {
		return ActiveSprite == 9 || ActiveSprite == 14 || ActiveSprite == 11 || ActiveSprite == 12;
	}
	public override int ActiveSprite {
		set {
			if (activeSprite != value) {
				base.ActiveSprite = value;

                switch (value)
                {
                    case 9:
                        pipeDir = LogicCell.DirectionEnum.North;
                        break;
                    case 14:
                        pipeDir = LogicCell.DirectionEnum.East;
                        break;
                    case 11:
                        pipeDir = LogicCell.DirectionEnum.South;
                        break;
                    case 12:
                        pipeDir = LogicCell.DirectionEnum.West;
                        break;
                    default:
                        pipeDir = cell.Direction;
                        break;
                }

				// Angles are about z: north 0, west 90, east 270, and south or anything else 180,
				// so an end tile with sprite 12 turns its pivot to 90.
				if (IsPipeEnd() && Cell != null) {
                    if (UnderalyPivot)
                    { 
                        switch (pipeDir)
                        {
                            case LogicCell.DirectionEnum.North:
                                UnderalyPivot.localEulerAngles = new Vector3(0,0,0);
                                break;
                            case LogicCell.DirectionEnum.West:
                                UnderalyPivot.localEulerAngles = new Vector3(0, 0, 90);
                                break;
                            case LogicCell.DirectionEnum.East:
                                UnderalyPivot.localEulerAngles = new Vector3(0, 0, 270);
                                break;
                            default:
                                UnderalyPivot.localEulerAngles = new Vector3(0, 0, 180);
                                break;
                        }
                        
                    }
                    
                    Terminal gotTerminal = Cell.GetLogicOfType<Terminal>();
                    if (gotTerminal != null)
                    {
                        SetUnderlayVisibility(gotTerminal.action == TerminalEntity.ActionEnum.Ship, false);
                    }
                    else
                    {
                        Spawnpoint gotSpawner = Cell.GetLogicOfType<Spawnpoint>();
                        SetUnderlayVisibility((gotSpawner != null), false);
                    }
				} else {
					// Non-end sprites always turn the glow off.
					SetUnderlayVisibility( false, false );
				}
			}
		}
	}
}
