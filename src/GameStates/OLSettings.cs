/*
 * Settings overlay that calls Show(true) on its screen when activated and hides it on outro.
 * Update moves INTRO to RUNNING and OUTRO to FINISHED once the screen stops transitioning. The
 * buttons close the overlay, close it and go to credits with "FEHub" as an argument, or quit the
 * game.
 */
using UnityEngine;

namespace GameStates
{
	public class OLSettings : GameState
	{
		[SerializeField]
		private PauseScreen screen;
		
		public override void OnActivate( params object[] param )
		{
			base.OnActivate( param );
			screen.Show( true );
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}
		public override void RequestOutro()
		{
			screen.Hide();
			base.RequestOutro();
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
						CurrentStatus = Status.FINISHED;
					}
					break;
			}
		}
		public void OnCreditsClicked()
		{
			GameStateManager.Get().PopOverlay();
			GameStateManager.Get().GotoState( "FECredits", "FEHub" );
		}
		public void OnExitMenuClicked()
		{
			GameStateManager.Get().PopOverlay();
		}
		public void OnQuitGameClicked()
		{
			GameStateManager.Get().QuitGame();
		}
		public override string ToString()
		{
			return "OLSettings";
		}
	}
}
