/*
 * Pause overlay. Activation shows the pause screen, drops the shutters and sets the music
 * intensity; param[0], when given, is read as a bool telling it to ignore the door. Resume pops
 * the overlay, quit and restart request a state and then pop, and view instructions pushes the
 * instruction overlay on top. During OUTRO, Update waits for the screen transition, then uses the
 * pending state and the shutter position to decide whether to lift the door or finish.
 */
using UnityEngine;

namespace GameStates
{
	public class OLPaused : GameState
	{
		[SerializeField]
		private PauseScreen screen;
		/// <summary>
		/// Hash of the same string ToString returns, compared with the current overlay in Update.
		/// </summary>
		private static readonly int OVERLAY_PAUSED_HASHCODE = "OLPaused".GetHashCode();
		protected bool shouldLiftDoor;
		protected bool ignoreDoor;
		
		public override void OnActivate( params object[] param )
		{
			base.OnActivate( param );

			screen.Show();
			shouldLiftDoor = false;
			// param[0] is cast to bool, so a value that is not a bool throws InvalidCastException.
			ignoreDoor = ( param.Length > 0 ) ? (bool)param[0] : false;
			EOGShutters.DropDoor();

			ChordLord.AssignIntensity( 0, 1 );
		}
		public override void RequestOutro()
		{
			screen.Hide();
			base.RequestOutro();
		}
		public override void OnDeactivate()
		{
			ChordLord.synthedestroyer.OnRhythmChanged();
			base.OnDeactivate();
		}
		public override void Update()
		{
			switch( CurrentStatus )
			{
				case Status.INTRO:
					if( !screen.IsTransitioning )
					{
						CurrentStatus = Status.RUNNING;
					}
					break;
				case Status.OUTRO:
					if( !screen.IsTransitioning )
					{
						// Check to see if to restart or quit
						if( GameStateManager.Get().GetPendingStateHash() !=	GameStateManager.Get().StartingState.GetHashCode() )
						{
							// If have to lift door, hold until we know for sure we have another scene to
							// go to.
							// Otherwise, just finish
							if( EOGShutters.Get().IsDown() )
							{
								// The door is lifted only after Resume, when not ignored, and with
								// fewer than two overlays. This branch does not finish, so OUTRO
								// keeps checking each frame until the shutters report up. While
								// they are neither down nor up, nothing changes.
								if( shouldLiftDoor && !ignoreDoor && GameStateManager.Get().GetOverlayCount() < 2 )
								{
									// We just requested RESUME
									EOGShutters.LiftDoor();
								}
								else
								{
									CurrentStatus = Status.FINISHED;
								}
							}
							else if( EOGShutters.Get().IsUp() )
							{
								// We just requested QUIT or RESTART, exit now without waiting
								CurrentStatus = Status.FINISHED;
							}
						}
						else
						{
							CurrentStatus = Status.FINISHED;
						}
					}
					break;
				case Status.RUNNING:
					// If our resources have been disposed of!
					if( GameStateManager.Get().GetCurrentOverlay() == OVERLAY_PAUSED_HASHCODE && !screen.IsShowing )
					{
						// While this overlay is current, the screen is shown again if it was
						// hidden, e.g. by OnViewInstructionsClicked before the instruction overlay
						// was popped.
						screen.Show();
					}
					break;
			}
		}
		public void OnResumeClicked()
		{
			// Pops only when this overlay is on top; otherwise it logs both hashes as 8-digit hex
			// and leaves the stack alone.
			if( GameStateManager.Get().PeekOverlay() == ToString().GetHashCode() )
			{
				shouldLiftDoor = true;
				GameStateManager.Get().PopOverlay();
			}
			else
			{
				GameStateManager.LogError( "Attempting to pop overlay " + ToString() + " : [0x" + ToString().GetHashCode().ToString( "X8" ) + "] when the top overlay is [0x" + GameStateManager.Get().PeekOverlay().ToString( "X8" ) + "]!", gameObject );
			}
		}
		public void OnQuittingClicked()
		{
			if( GameStateManager.Get() != null )
			{
				// Quit and restart leave shouldLiftDoor false, so if the door is down the OUTRO
				// branch finishes without lifting it.
				GameStateManager.Get().GotoState( "FEHub" );
				GameStateManager.Get().PopOverlay();
			}
		}
		public void OnRestartClicked()
		{
			if( GameStateManager.Get() != null )
			{
				// Passes the restart action and this overlay's name on to IGBegin.
				GameStateManager.Get().GotoState( "IGBegin", IGBegin.OnIntroAction.RestartLevel, "OLPaused" );
				GameStateManager.Get().PopOverlay();
			}
		}
		public void OnViewInstructionsClicked()
		{
			if( GameStateManager.Get() != null )
			{
				GameStateManager.Get().PushOverlay( "OLInstruction" );
				screen.Hide();
			}
		}
		public override string ToString()
		{
			return "OLPaused";
		}
	}
}
