/*
 * Plays a cutscene chosen by an enum and then moves on to a follow-up state. Activation finds or
 * creates the cutscene manager, places it 10 units in front of the main camera, and gives it the
 * chosen scene's file names. It also starts the matching song, unlocks and saves the scene, and
 * caches where to go afterwards. The parameters are the cutscene enum, an optional next-state name
 * and, for IGBegin, three values forwarded to that state. Update ends the intro immediately, and
 * while running it calls EndCutscene once the manager reports completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameStates;

namespace GameStates {
	public class FECutscene : GameState {
		#region Public Variables
		/// <summary>
		/// Cutscene UI holder to spawn if CSM is null.
		/// </summary>
		[SerializeField]
		GameObject managerPrefab;
		#endregion

		#region Protected Variables
		[SerializeField]
		protected string[] CutsceneIntroNames = new string[0];
		[SerializeField]
		protected string[] CutsceneWeek1Names = new string[0];
		[SerializeField]
		protected string[] CutsceneWeek2Names = new string[0];
		[SerializeField]
		protected string[] CutsceneWeek3Names = new string[0];
		[SerializeField]
		protected string[] CutsceneGoodEndNames = new string[0];
		[SerializeField]
		protected string[] CutsceneBadEndNames = new string[0];
		#endregion

		public Cutscene.CutsceneManager CSM { get; protected set; }

		protected object[] postCutsceneParams = new object[0];
		private string nextState = string.Empty;
		#region Functions
		/// <summary>
		/// A value outside the listed cases stops the song and gives the manager an empty base name
		/// and no vignettes.
		/// </summary>
		public void LoadCutscene(GameStateManager.UnlockedCutscenesEnum eCutscene) {
			string baseFileName = string.Empty;
			string[] vignetteFileNames = new string[0];
			switch (eCutscene) {
			case GameStateManager.UnlockedCutscenesEnum.Intro:
				vignetteFileNames = this.CutsceneIntroNames;
				baseFileName = "intro";
				ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.cutscene_sandwiches);
				break;
			case GameStateManager.UnlockedCutscenesEnum.Week1:
				vignetteFileNames = this.CutsceneWeek1Names;
				baseFileName = "week1";
				ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.cutscene_armpits);
				break;
			case GameStateManager.UnlockedCutscenesEnum.Week2:
				vignetteFileNames = this.CutsceneWeek2Names;
				baseFileName = "week2";
				ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.cutscene_armpits);
				break;
			case GameStateManager.UnlockedCutscenesEnum.Week3:
				vignetteFileNames = this.CutsceneWeek3Names;
				baseFileName = "week3";
				ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.cutscene_armpits);
				break;
			case GameStateManager.UnlockedCutscenesEnum.OkayEnding:
				vignetteFileNames = this.CutsceneGoodEndNames;
				baseFileName = "endgood";
				ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.cutscene_armpits);
				break;
			case GameStateManager.UnlockedCutscenesEnum.BadEnding:
				vignetteFileNames = this.CutsceneBadEndNames;
				baseFileName = "endbad";
				ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.cutscene_diapers);
				break;
			default:
				ChordLord.synthedestroyer.StopSong ();
				break;
			}

			// The names are assigned before the unlock check. The save file is written only when
			// this scene was still locked, so replays do not save, but the analytics event fires
			// on every load.
			CSM.AssignCutscenes (baseFileName, vignetteFileNames);

			// Unlock the cutscene if not done yet.
			if (GameStateManager.Get (false).saveData.IsCutsceneUnlocked (eCutscene) == false) {
				// Bad Ending also unlocks Okay Ending
				if (eCutscene == GameStateManager.UnlockedCutscenesEnum.BadEnding) {
					GameStateManager.Get (false).saveData.UnlockCutscene (GameStateManager.UnlockedCutscenesEnum.OkayEnding);
				}

				// unlock the specified scene
				GameStateManager.Get(false).saveData.UnlockCutscene (eCutscene);

				// Save Data to disk to keep persistence
				GameStateManager.Get (false).saveData.Save ();
			}

			// track analytics
			AnalyticEvents.CutsceneStart(baseFileName);
		}
		#endregion

		#region GameState Functions
		public override void OnActivate (object[] param) {
			#region Link CSM
			// The manager is resolved once per state object and cached: first an existing object
			// tagged Cutscene, otherwise a new managerPrefab instance.
			if (this.CSM == null) {
				GameObject cutsceneCanvas = GameObject.FindWithTag ("Cutscene");
				if (cutsceneCanvas == null) {
					cutsceneCanvas = Instantiate (this.managerPrefab);
				}

				// Set CSM
				CSM = cutsceneCanvas.GetComponent<Cutscene.CutsceneManager> ();
			}
			#endregion

			// Move based on camera position
			this.CSM.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 10;

			// Cleared on every activation so that a visit without parameters does not reuse the
			// previous visit's next state or IGBegin values.
			this.postCutsceneParams = new object[0];
			this.nextState = string.Empty;

			if (param.Length > 0) {
				GameStateManager.UnlockedCutscenesEnum unlocked = (GameStateManager.UnlockedCutscenesEnum)param [0];
				LoadCutscene (unlocked);
				nextState = param.Length > 1 ? param [1].ToString () : string.Empty; // 2nd element is name state to send to

				#region Cache Custom Vars For Following State (Backwards-Compat: IGBegin)
				// Elements 2–4 are cached only when the next state is IGBegin; for any other
				// state, EndCutscene passes the name alone. With fewer than five elements, the
				// IGBegin values come from LevelBuilder's playlist for this cutscene, and they
				// stay empty if none is found.
				if (param.Length > 1 && nextState.Equals("IGBegin")) {
					if(param.Length > 4) {
						postCutsceneParams = new object[3];	// IGBegin needs 3 vars
						postCutsceneParams [0] = param [2];	// ... post-cutscene var 1
						postCutsceneParams [1] = param [3];	// ... post-cutscene var 2
						postCutsceneParams [2] = param [4];	// ... post-cutscene var 3
						} 
					else {
						// if no IGBegin params provided, specified by unlocked
						List<string> levelPlaylist;
						GameStateManager.UnlockedCutscenesEnum cutscene;
						if (LevelBuilder.Get().GetLevelPlaylist(unlocked, out levelPlaylist, out cutscene)) {
							postCutsceneParams = new object[3];

							postCutsceneParams [0] = IGBegin.OnIntroAction.AssignPlaylist;
							postCutsceneParams [1] = levelPlaylist.ToArray ();
							postCutsceneParams [2] = cutscene;
						}
					}

				} 
				#endregion
			}

			base.OnActivate (param);
		}

		public override void OnDeactivate()
		{
			this.CSM.Skip ();
			this.CSM.Reset ();
			base.OnDeactivate ();
		}

		public void EndCutscene() {
			// No next state returns to the starting state; otherwise the three cached values are
			// forwarded when they exist.
			if (string.IsNullOrEmpty (this.nextState)) {
				GameStateManager.Get (false).GotoStartingState ();
			} else {
				if (this.postCutsceneParams.Length >= 3) {
					GameStateManager.Get (false).GotoState (this.nextState, postCutsceneParams [0], postCutsceneParams [1], postCutsceneParams [2]);
				} else {
					GameStateManager.Get (false).GotoState(this.nextState);
				}
			}
		}

		public override void Update() {
			if (CurrentStatus == Status.RUNNING) {
				// Checked on every RUNNING frame, so EndCutscene runs on each frame in which the
				// manager reports complete.
				if (this.CSM.IsComplete ()) {
					EndCutscene ();
				}
			} else if (CurrentStatus == Status.INTRO) {
				// The intro lasts one frame, and the outro likewise finishes on its first frame.
				EOGShutters.DropDoor (true);
				CurrentStatus = Status.RUNNING;
			} else if (CurrentStatus == Status.OUTRO) {
				CurrentStatus = Status.FINISHED;
			}
		}
		#endregion

		#region ToString
		public override string ToString() { return "FECutscene"; }
		#endregion
	}
}
