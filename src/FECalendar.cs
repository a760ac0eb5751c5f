/*
 * Runs the level-select calendar, where weeks of days are laid out vertically in a scrolling
 * content panel; the player drags between weeks and taps a day to start that level's playlist.
 * Activation loads the icon sprites, initialises every week, may preselect a day from a
 * level-progress number, and builds or resets a PID object. That object is given GetVisibleY,
 * GetTargetY and SetVisibleY as callbacks, and Compute steps it each frame once the intro is over.
 * Drags only change offset and currentWeekIdx, and GetTargetY turns those two into the Y the
 * content should reach.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameStates;
using UnityEngine.EventSystems;

public class FECalendar : GameStates.GameState, IBeginDragHandler, IDragHandler, IEndDragHandler {
	#region Public Variables
	const float InitOffset = -150;
	public RectTransform content;
	/// <summary>
	/// Notches are expected in ascending yPosNotch order, because GetWeekIdx compares against
	/// midpoints between neighbours; an empty array makes every weeks[0] access throw.
	/// </summary>
	public CalendarWeek[] weeks = new CalendarWeek[4];

	public Image blackout;
	public float blackoutDuration = 0.5f;
	public float loadingPauseDuration = 0.2f;
	public Ease.EaseTypes blackoutEaseIn = Ease.EaseTypes.QuadEaseOut;
	public Ease.EaseTypes blackoutEaseOut = Ease.EaseTypes.QuadEaseIn;
	public PID.InitParams pidParams = new PID.InitParams();

	public Ease.EaseTypes easeIntroRampUp = Ease.EaseTypes.CircEaseIn;
	[Range (0.01f, 1.0f)]
	public float introRampUp = 0.33f;
	public float introRampUpStartOffset = -100.0f;
	#endregion

	#region Private Variables
	List<Sprite> loadedSpriteList = new List<Sprite>();
	private Vector2 _cachedPosition = new Vector2 (0f, 0f);
	private Color _cachedBlackoutColor = Color.black;

	/// <summary>
	/// Counts down from EaseInDuration during the intro, and up from 0 to blackoutDuration during
	/// the outro.
	/// </summary>
	private float blackoutTimer;
	public float EaseInDuration {
		get { return blackoutDuration + loadingPauseDuration; }
	}

	private PID pid = null;
	/// <summary>
	/// Half of the accumulated vertical drag, added to the current week's notch in GetTargetY; it
	/// is zeroed whenever the week changes or a drag ends as a non-click.
	/// </summary>
	private float offset;
	private int currentWeekIdx;
	private bool isDragActive;
	public AudioSource levelSelectSource;
	#endregion

	#region Getter-Setters
	public float GetVisibleY() { return content.anchoredPosition.y; }

	/// <summary>
	/// The target is the current week's notch (yPosNotch times half the content height) plus
	/// offset. If that lands nearer another week, the week switches, the drag is dropped, offset is
	/// cleared, every week's selection is reset, and the new week's notch is returned. So this
	/// getter, called by the PID object on each step, also changes state.
	/// </summary>
	public float GetTargetY() {
		float yWeek = offset + weeks [currentWeekIdx].yPosNotch * content.rect.height / 2;
		int maybeBetterFit = GetWeekIdx (yWeek);
		if (currentWeekIdx != maybeBetterFit) {
			currentWeekIdx = maybeBetterFit;
			offset = 0;
			this.isDragActive = false;
			AssignCurrentWeek (null);
			yWeek = offset + weeks [maybeBetterFit].yPosNotch * content.rect.height / 2;
		}
		return yWeek;
	}
	public void SetVisibleY (float value) {
		_cachedPosition.y = value;
		content.anchoredPosition = _cachedPosition;
	}
	#endregion

	#region Public Functions
	/// <summary>
	/// Uses midpoints between neighbouring notches as boundaries. Example: height 1000 with notches
	/// 0, 0.5, 1, 1.5 gives positions 0, 250, 500, 750 and boundaries 125, 375, 625. A yPos of 300
	/// passes 125 but not 375, so week 1 is returned. Anything below the first notch gives 0, and
	/// anything past the last boundary gives the last week.
	/// </summary>
	public int GetWeekIdx (float yPos) {
		if (yPos < weeks [0].yPosNotch * content.rect.height / 2) {
			return 0;
		}
		float height = -1;
		for (int i = 1; i < weeks.Length; ++i) {
			height = Mathf.Lerp (weeks[i-1].yPosNotch * content.rect.height / 2, weeks[i].yPosNotch * content.rect.height/2, 0.5f);
			if (yPos < height) {
				return i - 1;
			}
		}
		return weeks.Length - 1;
	}

	/// <summary>
	/// Switches only to a week that differs from the current one, but always clears every week's
	/// selection; null matches no week, so it only clears.
	/// </summary>
	public void AssignCurrentWeek(CalendarWeek week) {
		for (int i = 0; i < weeks.Length; ++i) {
			if (weeks [i] == week && i != currentWeekIdx) {
				currentWeekIdx = i;
				offset = 0;
				isDragActive = false;
			}
			weeks [i].ResetSelection ();
		}
	}

	/// <summary>
	/// The IGBegin transition happens only if LevelBuilder finds a playlist for the day's level
	/// index, but the select sound plays for any non-null day.
	/// </summary>
	public void ChooseDay(CalendarDay day) {
		if (day != null) {
			int idx = day.GetLevelIdx ();
			List<string> levelPlaylist;
			GameStateManager.UnlockedCutscenesEnum cutscene;
			if (LevelBuilder.Get ().GetLevelPlaylist (idx, out levelPlaylist, out cutscene)) {
				GameStateManager.Get (false).GotoState ("IGBegin", new object[] {
					IGBegin.OnIntroAction.AssignPlaylist,
					levelPlaylist.ToArray (),
					cutscene
				});
			}

			if (levelSelectSource != null && GameStateManager.Get (false) != null) {
				levelSelectSource.volume = GameStateManager.GetGlobalSfxVolume ();
				levelSelectSource.Play ();
			}
		}
	}

	/// <summary>
	/// Returns the Sprite that has the given name.
	/// </summary>
	/// <param name="spriteName"></param>
	/// <returns></returns>
	public Sprite GetSprite(string spriteName) {
		// Exact-name linear search; returns null on no match or before OnActivate has loaded the
		// list.
		for (int i = 0; i < loadedSpriteList.Count; ++i) {
			if (loadedSpriteList [i].name.Equals (spriteName)) {
				return loadedSpriteList [i];
			}
		}
		return null;
	}
	#endregion

	#region GameState Functions
	public override void OnActivate (object[] param) {
		base.OnActivate (param);

		// Starting above blackoutDuration keeps the fade fraction clamped at 1 for the first
		// loadingPauseDuration seconds.
		this.blackoutTimer = EaseInDuration;
		isDragActive = false;

		// Load sprites from resources
		loadedSpriteList.AddRange (Resources.LoadAll<Sprite> ("LevelSelectionIcons"));
		for (int i = 0; i < weeks.Length; ++i) {
			weeks [i].InitDays (this);
		}

		currentWeekIdx = 0;
		// param[0] is level progress, where -1 means read it from the save data. Only 0–19 are
		// used, at five days per week: progress 12 selects week 2, day 2.
		if (param.Length > 0) {
			int levelProgress = (int)param [0];
			if (levelProgress == -1) {
				levelProgress = GameStateManager.Get (false).saveData.LevelProg;
			}

			if (levelProgress >= 0 && levelProgress < SaveDataV00.NUM_LEVELS) {
				this.currentWeekIdx = levelProgress / SaveDataV00.LEVELS_PER_WEEK;
				CalendarDay day = weeks [this.currentWeekIdx].days [levelProgress % SaveDataV00.LEVELS_PER_WEEK];
				day.OnClick (true);
			}
		}

		// The PID object is built once; later activations snap the content to InitOffset and reset
		// the PID instead.
		if (pid == null) {
			this.pid = new PID (this.pidParams,
				new PID.Getfloat (this.GetVisibleY),
				new PID.Getfloat (this.GetTargetY),
				new PID.Setfloat (this.SetVisibleY));
		} else {
			this.SetVisibleY (InitOffset);
			this.pid.Reset ();
		}

		// Sound code
		if (Synthedestroyer.GetCurrentSong () != Synthedestroyer.SongEnum.title) {
			ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.title);
		}
	}

	/// <summary>
	/// Set the current state to play its outro.
	/// If the state does not have an outro, current state is set to outro.
	/// </summary>
	public override void RequestOutro()
	{
		base.RequestOutro ();
		this.blackoutTimer = 0;
	}

	public override void OnDeactivate()
	{
		// Unload sprites only used by this state
		for (int i = 0; i < weeks.Length; ++i) {
			weeks [i].ClearSprites ();
		}

		while (this.loadedSpriteList.Count > 0) {
			Resources.UnloadAsset(this.loadedSpriteList[0]);
			this.loadedSpriteList.RemoveAt (0);
		}

		base.OnDeactivate ();
	}

	public override void Update () {
		// This is checked before the status switch, so Back returns to the hub even during the
		// intro.
		if (Input.GetButtonUp ("Back")) {
			OnMainMenuClicked ();
			return;
		}

		if(CurrentStatus == Status.INTRO) {
			// Update blackout
			if (blackoutTimer > 0) {
				this.blackoutTimer -= Time.deltaTime;
				float normalized = Mathf.Clamp01(this.blackoutTimer / this.blackoutDuration);
				_cachedBlackoutColor.a = Ease.EnumToFunc (blackoutEaseIn) (normalized, 0, 1, 1);
				blackout.color = _cachedBlackoutColor;

				if (blackoutTimer <= 0.0f) {
					this.CurrentStatus = GameState.Status.RUNNING;
					this.pid.Reset ();
				}

				// Intro
				if (normalized < this.introRampUp) {
					// Scale normalized back down to [0,1] for ease.
					float normalizedToLerp = Mathf.Clamp01(normalized / this.introRampUp);

					// Calculate ease based on 1 - normalized, hence nullifying the time factor starting at 1 not slope e^x
					float position = Mathf.Lerp (this.introRampUpStartOffset, this.GetTargetY (), Ease.EnumToFunc (this.easeIntroRampUp) (1 - Mathf.Clamp01 (normalizedToLerp), 0, 1, 1));
					// The slide from introRampUpStartOffset to GetTargetY takes only the final
					// introRampUp fraction of the fade. With blackoutDuration 0.5 and introRampUp
					// 0.33 that is the last 0.165 seconds; before that, the content is held at the
					// start offset.
					this.SetVisibleY (position);
				}
				else {
					this.SetVisibleY (this.introRampUpStartOffset);
				}
			}
			// The PID is not stepped during the intro, because the slide sets the position
			// directly.
			return;
		}
		else if (CurrentStatus == Status.OUTRO && this.blackoutTimer < this.blackoutDuration) {
			// RequestOutro zeroed the timer, so this counts up to blackoutDuration before
			// FINISHED.
			this.blackoutTimer += Time.deltaTime;
			_cachedBlackoutColor.a = Ease.EnumToFunc (blackoutEaseOut) (Mathf.Clamp01 (blackoutTimer / blackoutDuration), 0, 1, 1);
			blackout.color = _cachedBlackoutColor;
			if (blackoutTimer >= blackoutDuration)
				this.CurrentStatus = GameState.Status.FINISHED;
		}

		// Stepping continues through RUNNING and the outro.
		if (CurrentStatus != Status.FINISHED) {
			this.pid.Compute (Time.deltaTime);
		}
	}
	#endregion

	#region EventSystem Callback
	/// <summary>
	/// Raises the begin drag event.
	/// Implementing IBeginDragHandler Interface
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnBeginDrag (PointerEventData eventData) {
		// A drag that begins outside RUNNING is ignored for its whole length.
		this.isDragActive = this.CurrentStatus == Status.RUNNING;
	}

	/// <summary>
	/// Raises the drag event.
	/// Implementing IDragHandler Interface
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnDrag (PointerEventData eventData) {
		if (isDragActive) {
			offset += eventData.delta.y/2;
			eventData.Use ();	// Do not invoke button clicks
		}
	}

	/// <summary>
	/// Raises the end drag event.
	/// Implementing IEndDragHandler Interface
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnEndDrag (PointerEventData eventData) {
		// A drag long enough to stop being a click discards its offset, so the target returns to
		// the current week's notch unless GetTargetY already switched weeks.
		if (!eventData.eligibleForClick) {
			offset = 0;
			eventData.Use ();	// Do not invoke button clicks
		}
		isDragActive = false;
	}
	#endregion

	#region OnClick Callbacks
	public void OnMainMenuClicked() {
		GameStateManager.Get (false).GotoState ("FEHub");
	}
	#endregion

	#region ToString
	public override string ToString ()  { return "FECalendar"; }
	#endregion
}
