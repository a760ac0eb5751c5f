/*
 * Runs the in-level play state. Activation starts replay recording and picks a song by the level's
 * world. Update leaves the intro once pre-game ends, opens the pause overlay on Back, and finishes
 * at once when an outro starts. Deactivation stops or flushes replays depending on the next state.
 */
using UnityEngine;

using GameStates;

namespace GameStates {
	/// <summary>
	/// IG running.
	/// </summary>
	public class IGRunning : GameState {

		#region GameState Overrides
		public override void OnActivate(object[] param) {

			//REPLAY
			GameStateManager.Get( false ).replays.StartRecording();

			//tape it up
			switch( GameStateManager.Get( false ).LevelWorld ) {
				case GameStateManager.LevelWorldEnum.Bakery:
					ChordLord.synthedestroyer.PlaySong( Synthedestroyer.SongEnum.gameplay_one );
					break;
				case GameStateManager.LevelWorldEnum.Brewery:
					ChordLord.synthedestroyer.PlaySong( Synthedestroyer.SongEnum.gameplay_two );
					break;
				case GameStateManager.LevelWorldEnum.Convenience:
					ChordLord.synthedestroyer.PlaySong( Synthedestroyer.SongEnum.gameplay_three );
					break;
				case GameStateManager.LevelWorldEnum.Grocery:
					ChordLord.synthedestroyer.PlaySong( Synthedestroyer.SongEnum.gameplay_four );
					break;
				// Any world not listed gets no music; the current song is stopped.
				default:
					ChordLord.synthedestroyer.StopSong();
					break;
			}

			base.OnActivate( param );
		}

		public override void OnDeactivate() {
			// Only a move to the results screen stops recording; any other pending state flushes
			// the replays instead.
			if(GameStateManager.Get( false ).GetPendingStateHash() == GameStateManager.IN_GAME_RESULTS_HASH) {
				GameStateManager.Get( false ).replays.StopRecording();
			} else {
				GameStateManager.Get( false ).replays.FlushReplays();
			}
		}

		public override void RequestOutro() {
			ChordLord.synthedestroyer.StopSong();
			base.RequestOutro();
		}

		public override void Update() {

			// There is no outro animation, so an outro request finishes this state on the next
			// frame.
			if(CurrentStatus==Status.OUTRO || CurrentStatus == Status.FINISHED) {
				CurrentStatus = Status.FINISHED;
				return;
			}

			if(CurrentStatus == Status.INTRO) {
				//intro, animate things in?
				if(!GameStateManager.IsInPreGame()) {
					CurrentStatus = Status.RUNNING;
					// Fires once, on the frame the intro ends.
					GameStateManager.Get( false ).CallOnGameStateChangeCallback();
				}
			} else {
				if( Input.GetButtonUp("Back") ) {
					ShowPauseScreen();
				}
			}
		}

		public void ShowPauseScreen() {
			GameStateManager.Get( false ).PushOverlay( "OLPaused" );
		}

		public override string ToString() {
			return "IGRunning";
		}
		#endregion GameState Overrides
	}
}
