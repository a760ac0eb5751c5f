/*
 * Renders a station tile whose frames follow its processing logic. Setting ActiveSprite picks that
 * logic, turns its enabled and interactable flags into a frame for every underlay and overlay,
 * then refreshes. RefreshSprite also shows a glimmer overlay while the logic is interactable, once
 * the level is built. Init picks stain layers two below the top for Processor cells, and
 * UpdateAnimOccasion tints them with the processor's action colour.
 */
using UnityEngine;

public class ProcRenderable : OgmoRenderable {
	BaseLogic procLogic;
	public SpriteRenderer stainUnderlay;
	public SpriteRenderer stainOverlay;
	Color stainColor = Color.clear;


    public override int ActiveSprite
    {
        set {
			int clampedValue = Mathf.Clamp(value, -1, spriteDefs.Length-1);
			if (activeSprite != clampedValue) {
				activeSprite = clampedValue;

				bool procEnabled = false, procInteractable = false, procIsStock = false;

				// With several logics the first one that is not a ShunterLogic wins; if all of
				// them are, procLogic keeps what it held before.
				if( Cell.logics.Count > 1 ) {
					for( int i=0; i<Cell.logics.Count; i++ ) {
						if( Cell.logics[i].GetType() != typeof(ShunterLogic) ) {
							procLogic = Cell.logics[i];
							break;
						}
					}
				} else if( Cell.logics.Count == 1 ) {
					procLogic = Cell.logics[0];
				}

				if( procLogic != null ) {
					procEnabled = procLogic.IsEnabled;
					procInteractable = procLogic.Interactable;
					procIsStock = procLogic.GetType() == typeof(StockStorage);
				} else {
					GameStateManager.LogError("No viable proc logics at cell (" + cell.X + "," + cell.Y + ")!", null);
				}

				// Frame 0 means enabled and interactable, 1 disabled, 2 not interactable, 3 both;
				// StockStorage always uses frame 0, and sprites without a layer get -1.
				frame = (procEnabled ? 0 : 1) + (procInteractable ? 0 : 2);
				for (int i = 0; i < UnderlayFrameCount; i++)
					if ( procIsStock )
						SetUnderlayFrame(i, 0);
					else
						SetUnderlayFrame(i, AnyUnderlayForSprite(clampedValue) ? frame: -1);
				
				for (int i = 0; i < OverlayFrameCount; i++)
					if ( procIsStock )
						SetOverlayFrame(i, 0);
					else
						SetOverlayFrame(i, AnyOverlayForSprite(clampedValue) ? frame: -1);

				InitOccasionFlags();
				RefreshSprite();
			}
		}
    }

	public override void Init(LogicCell _cell) {
		base.Init(_cell);

		Processor gotProcessor = _cell.GetLogicOfType<Processor>();
		if( gotProcessor ) {
			stainColor = gotProcessor.GetActionColor();
			int ovDepth = GetOverlayDepth()-2;
			// Example: overlay depth 4 with 5 layers gives min(3, 2) = 2, while GetGlimmerLayer
			// gives 3, the layer just above.
			stainOverlay = GetOverlayLayer( Mathf.Max( Mathf.Min( OverlayFrameCount-2, ovDepth ), 0 ) );
			int unDepth = GetUnderlayDepth()-2;
			stainUnderlay = GetUnderlayLayer( Mathf.Max( Mathf.Min( UnderlayFrameCount-2, unDepth ), 0 ) );
		} else {
			stainOverlay = null;
			stainUnderlay = null;
			stainColor = Color.white;
		}
	}

    bool ShouldGlimmer() {
        if (OverlayFrameCount < 0 || ActiveSprite < 0 || GameStateManager.Get(false) == null)
            return false;
        else if (procLogic != null)
            return procLogic.Interactable;
        else
            return false;
    }
    protected override bool RefreshSprite() {
        if (base.RefreshSprite())
        {
            SpriteRenderer glimmerLayer = GetOverlayLayer(GetGlimmerLayer());
            if (glimmerLayer && LevelBuilder.IsLevelBuilt)
                glimmerLayer.enabled = ShouldGlimmer();

            return true;
        }
        else
            return false;
    }
    int GetGlimmerLayer()
    {
        int ovDepth = GetOverlayDepth() - 1;
        return Mathf.Min(OverlayFrameCount - 1, ovDepth >= 0 ? ovDepth : 0);
    }
    protected override void UpdateAnimOccasion() {
        base.UpdateAnimOccasion();

        if( stainOverlay != null && stainUnderlay != null ) {
			Color stainTint = new Color( stainColor.r, stainColor.g, stainColor.b, stainOverlay.color.a*stainColor.a );
			stainOverlay.color = stainTint;
			// Scaling by 0.75 darkens the underlay's colour; its alpha is then rebuilt from the
			// underlay's own alpha times the stain alpha.
			stainTint *= 0.75f;
			stainTint.a = stainUnderlay.color.a*stainColor.a;
			stainUnderlay.color = stainTint;
		}
    }
}
