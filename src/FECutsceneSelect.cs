/*
 * Cutscene gallery. On activation it resets its screen and listing animations and ensures the
 * title song is playing. Input waits until the screen's animation completes. A chosen scene plays
 * through FECutscene, with this state's name given as where to return.
 */
using UnityEngine;
using UnityEngine.UI;
using GameStates;

public class FECutsceneSelect : GameStates.GameState {
	#region Public Variables
	public DVDSourceScreen sourceScreen;
	public CutsceneListing[] entries = new CutsceneListing[6];
	#endregion

	#region GameState Functions
	public override void OnActivate(object [] param) {
		// Reset anims to prepare for intro
		this.sourceScreen.Reset();

		// Reset cutscene listings
		foreach (CutsceneListing cs in this.entries) {
			cs.Reset ();
		}

		// Sound code
		if (Synthedestroyer.GetCurrentSong () != Synthedestroyer.SongEnum.title) {
			ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.title);
		}

		base.OnActivate (param);
	}

	public override void Update() {
		if (CurrentStatus == Status.INTRO && this.sourceScreen.IsAnimationComplete()) {
			CurrentStatus = Status.RUNNING;
		}
		else if (CurrentStatus == Status.OUTRO) {
			CurrentStatus = Status.FINISHED;
		}
	}
	#endregion

	#region OnClick Callback
	/// <summary>
	/// Indices 0–5 map in order to Intro, Week1, Week2, Week3, OkayEnding and BadEnding; any other
	/// index does nothing.
	/// </summary>
	public void PlayCutscene (int csIndex) {
		switch (csIndex) {
		case 0:
			this.PlayCutscene (GameStateManager.UnlockedCutscenesEnum.Intro);
			break;
		case 1:
			this.PlayCutscene (GameStateManager.UnlockedCutscenesEnum.Week1);
			break;
		case 2:
			this.PlayCutscene (GameStateManager.UnlockedCutscenesEnum.Week2);
			break;
		case 3:
			this.PlayCutscene (GameStateManager.UnlockedCutscenesEnum.Week3);
			break;
		case 4:
			this.PlayCutscene (GameStateManager.UnlockedCutscenesEnum.OkayEnding);
			break;
		case 5:
			this.PlayCutscene (GameStateManager.UnlockedCutscenesEnum.BadEnding);
			break;
		}
	}

	public void PlayCutscene (GameStateManager.UnlockedCutscenesEnum scene) {
		// The second element makes FECutscene return here afterwards, with no IGBegin values.
		GameStateManager.Get (false).GotoState ("FECutscene", new object[] { scene, this.ToString() });
	}

	public void OnMainMenuClicked() {
		GameStateManager.Get (false).GotoState ("FEHub");
	}
	#endregion

	#region ToString
	public override string ToString() { return "FECutsceneSelect"; }
	#endregion
}
