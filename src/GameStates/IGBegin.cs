using UnityEngine;

namespace GameStates
{
	/// <summary>
	/// Builds a level behind the dropped shutters, then lifts them with the level's instructions on
	/// top and goes on to IGRunning. param[0] is the OnIntroAction: AssignPlaylist takes the level
	/// paths, the cutscene that follows them and, for the first-run queue, true; RestartLevel takes
	/// the name of the state that asked; NextLevel takes the playlist's next level.
	/// </summary>
	public class IGBegin : GameState
	{
		public enum OnIntroAction
		{
			AssignPlaylist,
			RestartLevel,
			NextLevel
		}

		private string levelPath = string.Empty;
		private bool isBuilt = false;

		public override void OnActivate( params object[] param )
		{
			base.OnActivate( param );

			GameStateManager gsm = GameStateManager.Get( false );
			OnIntroAction action = ( param.Length > 0 ) ? (OnIntroAction)param[0] : OnIntroAction.RestartLevel;
			if( action == OnIntroAction.AssignPlaylist )
			{
				gsm.AssignPlaylist( (string[])param[1], (GameStateManager.UnlockedCutscenesEnum)param[2], param.Length > 3 && (bool)param[3] );
			}
			levelPath = ( action == OnIntroAction.RestartLevel ) ? gsm.CurrentLevelPath : gsm.NextLevelInPlaylist();
			isBuilt = false;
			EOGShutters.DropDoor( true );
		}

		/// <summary>
		/// Built once, even when the build fails. The merge graph goes first: BuildLevel shows the
		/// shippable widgets on the signs. The widgets join the "Global Pool", which BuildLevel
		/// despawns but does not unload.
		/// </summary>
		private void BuildLevel()
		{
			GameStateManager gsm = GameStateManager.Get( false );
			isBuilt = true;
			WidgetBuilder.Get().LoadWidgets( levelPath + "/MergeOrder", "Global Pool" );
			LevelBuilder.LoadLevel( levelPath );

			foreach( Transform t in FindObjectsOfType<Transform>() )
			{
				if( t.parent == null )
				{
					t.BroadcastMessage( "OnGameReset", SendMessageOptions.DontRequireReceiver );
				}
			}
			gsm.saveData.IncrementLevelAttempts( gsm.LevelID );
			SidePanel panel = FindObjectOfType<SidePanel>();
			if( panel != null )
			{
				panel.SetVisibilityOnOOBE( gsm.IsOOBELevel );
			}

			EOGShutters.LiftDoor();
			gsm.PushOverlay( "OLInstruction", levelPath );
		}

		public override void Update()
		{
			switch( CurrentStatus )
			{
				case Status.INTRO:
					if( string.IsNullOrEmpty( levelPath ) )
					{
						GameStateManager.LogError( "IGBegin has no level to build!", gameObject );
						GameStateManager.Get( false ).GotoStartingState();
					}
					else if( !isBuilt && EOGShutters.Get().IsDown() )
					{
						BuildLevel();
					}
					else if( isBuilt && EOGShutters.Get().IsUp() )
					{
						CurrentStatus = Status.RUNNING;
					}
					break;
				case Status.RUNNING:
					// Play starts once the instructions are put away.
					if( !GameStateManager.Get( false ).HasOverlay() )
					{
						GameStateManager.Get( false ).GotoState( "IGRunning" );
					}
					break;
				case Status.OUTRO:
					CurrentStatus = Status.FINISHED;
					break;
			}
		}

		public override string ToString()
		{
			return "IGBegin";
		}
	}
}
