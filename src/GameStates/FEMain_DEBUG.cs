/*
 * Debug start menu whose title letters drop in before its panel is sized up and its buttons are
 * enabled. On outro the buttons are disabled and the panel is sized back down. animTimer rises
 * from 0 to animDuration in the intro and falls back to 0 in the outro, and UpdateScale turns it
 * into width and height. The buttons start the first week, open the debug level select, push the
 * settings overlay, reload the Bootstrapper scene or quit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

using GameStates;

namespace GameStates {
	public class FEMain_DEBUG : GameState {
		#region Callbacks
		/// <summary>
		/// On finish transition enum.
		/// </summary>
		public enum OnFinishTransitionEnum {
			None,
			StartGame,
			LevelSelect,
			Quit
		}
		/// <summary>
		/// On finished transition callback.
		/// </summary>
		[Serializable]
		public delegate void OnFinishedTransitionCB(OnFinishTransitionEnum status);
		#endregion

		#region Public Variables
		[SerializeField]
		public OnFinishedTransitionCB OnFinishedTransition;
		public Button[] buttons = new Button[0];
		[SerializeField]
		[ShowOnly]
		protected float animTimer;
		public float animDuration = 1.0f;
		[SerializeField]
		private RectTransform rect;
		#endregion

		#region Private Variables
		protected Vector2 initDims = new Vector2();
		protected Image image;
		[SerializeField]
		private TransformSlider[] letters = new TransformSlider[0];
		#endregion

		protected void SetInteractable(bool enabled) {
			for (int i = 0; i < this.buttons.Length; ++i) {
				this.buttons [i].interactable = enabled;
			}
		}
		#region OnClick Callbacks
		/// <summary>
		/// The first start goes through the intro cutscene, which is given IGBegin, the week-one
		/// playlist and Week1. Once the intro is unlocked, IGBegin is entered directly with that
		/// same playlist.
		/// </summary>
		public void OnStartGamePressed () {
			if (!GameStateManager.Get (false).saveData.IsCutsceneUnlocked (GameStateManager.UnlockedCutscenesEnum.Intro)) {
				GameStateManager.Get (false).GotoState ("FECutscene", new object[] {
					GameStateManager.UnlockedCutscenesEnum.Intro, "IGBegin", IGBegin.OnIntroAction.AssignPlaylist,
					new string[] { "Levels/A0_Tomato", "Levels/A1_Cereal", "Levels/A2_YYYDrink", "Levels/A3_Doughnuts", "Levels/A4_Bread" },
					GameStateManager.UnlockedCutscenesEnum.Week1
				});
			} else {
				GameStateManager.Get (false).GotoState ("IGBegin", new object[] { 
					IGBegin.OnIntroAction.AssignPlaylist, 
					new string[] { "Levels/A0_Tomato", "Levels/A1_Cereal", "Levels/A2_YYYDrink", "Levels/A3_Doughnuts", "Levels/A4_Bread" },
					GameStateManager.UnlockedCutscenesEnum.Week1
				});
			}
		}

		public void OnLevelSelectPressed () {
			GameStateManager.Get (false).GotoState ("FESelectLevel_DEBUG");
		}

		public void OnQuitPressed () {
			Application.Quit ();
		}

		public void OnKillSwitchPressed () {
			SceneManager.LoadScene ("Bootstrapper");
		}

		public void OnSettingsPressed () {
			GameStateManager.Get (false).PushOverlay ("OLSettings");
		}
		#endregion

		#region Anim Functions
		/// <summary>
		/// Updates the X and Y sizes of the image based on the animTimer.
		/// </summary>
		private void UpdateScale() {
			// The image is hidden whenever animTimer is 0.
			image.enabled = this.animTimer > 0;
			
			float w = 0.0f;
			float h = 0.0f;
			// The time argument counts down from animDuration to 0 as animTimer rises, with
			// initDims as the start value and minus initDims as the change. Width and height use
			// different curves.
			w = Ease.CircEaseOut (animDuration - animTimer, initDims.x, (0 - initDims.x), animDuration);
			h = Ease.CubicEaseOut (animDuration - animTimer, initDims.y, (0 - initDims.y), animDuration);

			rect.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, w);
			rect.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, h);
		}
		#endregion
	
		#region Monobehaviour Functions
		void Start() {
			if (rect == null) {
				rect = GetComponent<RectTransform>();
			}
			// initDims is read only once in Start, so the panel's scene size is what every intro
			// and outro works against.
			this.initDims.Set (rect.rect.width, rect.rect.height);

			image = GetComponent<Image> ();
			UpdateScale ();
		}
		#endregion

		protected bool AreLettersDone() {
			for (int i = 0; i < letters.Length; ++i) {
				if (letters [i].IsPlaying ()) {
					return false;
				}
			}
			return true;
		}
		#region GameState Functions
		public override void OnActivate (object [] param) {
			base.OnActivate (param);
			// The intro starts from 0 with the buttons off; UpdateIntro enables them only when it
			// completes.
			this.animTimer = 0;

			// Play letter drop-downs
			for (int i = 0; i < letters.Length; ++i) {
				letters [i].Play ();
			}
			this.SetInteractable (false);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate ();
			this.animTimer = this.animDuration;
		}

		public override void Update() {
			switch (CurrentStatus) {
			case Status.INTRO:
				UpdateIntro ();
				break;
			case Status.OUTRO:
				UpdateOutro ();
				break;
			default:
				break;
			}
		}

		protected void UpdateIntro() {
			// Sizing waits until every letter slider has stopped playing.
			if (AreLettersDone() == true && this.animTimer < this.animDuration) {
				this.animTimer = Mathf.Min (this.animTimer + Time.deltaTime, this.animDuration);
				this.UpdateScale ();

				if (this.animTimer >= this.animDuration) {
					this.SetInteractable (true);
					this.CurrentStatus = Status.RUNNING;
				}
			}
		}

		protected void UpdateOutro() {
			if (this.animTimer > 0) {
				// Clamping at 0 makes the last UpdateScale use the end value and hide the image.
				this.animTimer = Mathf.Max (this.animTimer - Time.deltaTime, 0);
				this.UpdateScale ();

				if (this.animTimer <= 0) {
					this.CurrentStatus = Status.FINISHED;
				}
			}
		}

		/// <summary>
		/// Set the current state to play its outro.
		/// If the state does not have an outro, current state is set to outro.
		/// </summary>
		public override void RequestOutro()
		{
			base.RequestOutro ();
			this.SetInteractable (false);
		}

		#endregion

		#region ToString
		public override string ToString() { return "FEMain_DEBUG"; }
		#endregion
	}
}
