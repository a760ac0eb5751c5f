using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace GameStates
{
	/// <summary>
	/// Runs the game's screens: one main GameState at a time plus a stack of overlays, each a child
	/// GameState found by its ToString. GotoState waits for the current state's outro (and for every
	/// overlay to leave) before the next state activates. It also holds what a level needs game-wide:
	/// the playlist, the level timer, the shipping terminals, the lamps, the save data and the
	/// callback lists.
	/// </summary>
	public class GameStateManager : MonoBehaviour
	{
		public enum LevelWorldEnum { None, Bakery, Brewery, Convenience, Grocery }

		/// <summary>
		/// One bit per cutscene in gallery order; a week's levels unlock the next bit
		/// (LevelBuilder.GetLevelPlaylist).
		/// </summary>
		[System.Flags]
		public enum UnlockedCutscenesEnum
		{
			None = 0,
			Intro = 1 << 0,
			Week1 = 1 << 1,
			Week2 = 1 << 2,
			Week3 = 1 << 3,
			OkayEnding = 1 << 4,
			BadEnding = 1 << 5
		}

		public static readonly int IN_GAME_RESULTS_HASH = "IGResults".GetHashCode();
		private static readonly int IN_GAME_RUNNING_HASH = "IGRunning".GetHashCode();
		private static readonly int IN_GAME_BEGIN_HASH = "IGBegin".GetHashCode();
		private static readonly int CUTSCENE_HASH = "FECutscene".GetHashCode();

		/// <summary>
		/// Lamps come on once the visual time left drops into the last third (night, see LitWindow).
		/// </summary>
		private const float DUSK = 1f / 3f;

		private static GameStateManager _instance = null;
		private static bool warnedMissing = false;
		// Read by Widget's serialized constructor and the audio thread, so they are plain statics.
		private static string junkWidgetName = "Junk";
		private static float sfxVolume = 0.5f;
		private static float musicVolume = 0.5f;
		private static List<UnityAction> onGameStateChange = new List<UnityAction>();
		private static List<UnityAction> onJunkMade = new List<UnityAction>();
		private static List<UnityAction> onGoodWork = new List<UnityAction>();

		#region Inspector
		public string StartingState = "FEHub";
		public ReplayManager replays;
		public SocialManager social;
		public IGResults EOGScreen;
		public GameObject LevelSelectScreen;
		public GameObject hiroGO;
		[SerializeField]
		private Metronome gameTicker;
		[SerializeField]
		private Metronome uiTicker;
		public ShippingDisplay[] shippingDisplays = new ShippingDisplay[2];
		public Lamp[] lamps = new Lamp[0];
		public AudioSource tinkSource;
		public float smokePerJunk = 0.1f;
		public string JunkWidget = "Junk";
		public float MistakeDecay = 1f;
		public bool IsInPreviewMode;
		public bool IsTrailerMode;
		public bool KillWidgetsOnClicks;
		public bool ForceOOBE;
		public string[] OOBELevels = new string[] { "Levels/OOBE0", "Levels/OOBE1", "Levels/OOBE2", "Levels/Tutorial0", "Levels/Tutorial1", "Levels/Tutorial2" };
		#endregion Inspector

		public SaveDataV02 saveData;
		public UnityAction OnLevelQueueComplete;
		public Dictionary<string, int> PlaceholderWidgetMapping = new Dictionary<string, int>();

		// Set by LevelBuilder.BuildLevel for the level being played.
		public string LevelID = string.Empty;
		public string LevelName = string.Empty;
		public int TimeInSeconds;
		public float StartSpeed;
		public float TrashPenalty;
		public LevelWorldEnum LevelWorld = LevelWorldEnum.None;

		private GameState current = null;
		private GameState pending = null;
		private object[] pendingParams = new object[0];
		private List<GameState> overlays = new List<GameState>();
		private List<GameState> popping = new List<GameState>();

		private Queue<string> playlist = new Queue<string>();
		private UnlockedCutscenesEnum cutsceneAfter = UnlockedCutscenesEnum.None;
		private bool isOOBE = false;
		private bool pregame = false;
		private Terminal[] shippables = new Terminal[2];
		private int nextLamp = 0;
		private bool lampsLit = false;

		#region Static helpers
		/// <summary>
		/// The manager of the running scene, or null; silent skips the warning, for teardown paths.
		/// </summary>
		public static GameStateManager Get(bool silent = false)
		{
			if (_instance == null && !silent && !warnedMissing)
			{
				warnedMissing = true;
				Debug.LogWarning("No GameStateManager in the scene.");
			}
			return _instance;
		}

		public static void Log(string message, UnityEngine.Object context = null)
		{
			Debug.Log(message, context);
		}

		public static void LogWarning(string message, UnityEngine.Object context = null)
		{
			Debug.LogWarning(message, context);
		}

		public static void LogError(string message, UnityEngine.Object context = null)
		{
			Debug.LogError(message, context);
		}

		public static bool Cointoss(double probability)
		{
			return UnityEngine.Random.value < probability;
		}

		/// <summary>
		/// min inclusive, max exclusive.
		/// </summary>
		public static int RandRange(int min, int max)
		{
			return UnityEngine.Random.Range(min, max);
		}

		public static float GetGlobalSfxVolume()
		{
			return sfxVolume;
		}

		public static float GetGlobalMusicVolume()
		{
			return musicVolume;
		}

		public static Metronome GetTicker()
		{
			GameStateManager gsm = Get(true);
			return (gsm != null) ? gsm.gameTicker : null;
		}

		public static bool HasSaveData()
		{
			return Get(true) != null && Get(true).saveData != null;
		}

		public static string GetJunkWidget()
		{
			return junkWidgetName;
		}

		public static bool IsInGameRunning()
		{
			GameStateManager gsm = Get(true);
			return gsm != null && !gsm.pregame && gsm.overlays.Count == 0 && gsm.IsCurrent(IN_GAME_RUNNING_HASH) && gsm.current.CurrentStatus == GameState.Status.RUNNING;
		}

		public static bool IsInPreGame()
		{
			GameStateManager gsm = Get(true);
			return gsm != null && gsm.pregame && gsm.IsCurrent(IN_GAME_RUNNING_HASH);
		}

		public static bool IsInGameResults()
		{
			return Get(true) != null && Get(true).IsCurrent(IN_GAME_RESULTS_HASH);
		}

		public static bool IsInGameBegin()
		{
			return Get(true) != null && Get(true).IsCurrent(IN_GAME_BEGIN_HASH);
		}

		public static bool IsInCutscene()
		{
			return Get(true) != null && Get(true).IsCurrent(CUTSCENE_HASH);
		}

		public static bool IsInGameState()
		{
			return Get(true) != null && Get(true).current != null && Get(true).current.IsInGameState();
		}
		#endregion Static helpers

		#region Callbacks
		public static void RegisterOnGameStateChangeCallback(UnityAction cb) { Register(onGameStateChange, cb); }
		public static void UnregisterOnGameStateChangeCallback(UnityAction cb) { onGameStateChange.Remove(cb); }
		public static void RegisterOnJunkMadeCallback(UnityAction cb) { Register(onJunkMade, cb); }
		public static void UnregisterOnJunkMadeCallback(UnityAction cb) { onJunkMade.Remove(cb); }
		public static void RegisterOnGoodWorkCallback(UnityAction cb) { Register(onGoodWork, cb); }
		public static void UnregisterOnGoodWorkCallback(UnityAction cb) { onGoodWork.Remove(cb); }

		private static void Register(List<UnityAction> list, UnityAction cb)
		{
			if (!list.Contains(cb))
			{
				list.Add(cb);
			}
		}

		/// <summary>
		/// Calls a copy of the list; callbacks of destroyed objects (some never unregister) are dropped.
		/// </summary>
		private static void Invoke(List<UnityAction> list)
		{
			foreach (UnityAction cb in list.ToArray())
			{
				if (cb.Target is UnityEngine.Object && (cb.Target as UnityEngine.Object) == null)
				{
					list.Remove(cb);
					continue;
				}
				cb();
			}
		}

		public void CallOnGameStateChangeCallback()
		{
			Invoke(onGameStateChange);
		}

		public void TriggerOnJunkMade()
		{
			Smoke smoke = FindObjectOfType<Smoke>();
			if (smoke != null)
			{
				smoke.AddSmoke(smokePerJunk);
			}
			Invoke(onJunkMade);
		}

		public void TriggerOnGoodWork()
		{
			Invoke(onGoodWork);
		}
		#endregion Callbacks

		#region State machine
		/// <summary>
		/// The last request wins. The current state is asked for its outro at once; the switch
		/// happens in Update once it is FINISHED and no overlay is left.
		/// </summary>
		public void GotoState(string stateName, params object[] param)
		{
			GameState target = FindState(stateName);
			if (target == null)
			{
				LogError("GotoState: no GameState named " + stateName + "!", gameObject);
				return;
			}
			pending = target;
			pendingParams = param ?? new object[0];
			if (current != null)
			{
				current.RequestOutro();
			}
		}

		public void GotoStartingState()
		{
			GotoState(StartingState);
		}

		/// <summary>
		/// Still set while the old state's OnDeactivate runs (IGRunning reads it there).
		/// </summary>
		public int GetPendingStateHash()
		{
			return (pending != null) ? pending.Hash : GameState.INVALID_HASH;
		}

		/// <summary>
		/// Activates the overlay at once over whatever runs; over an in-game state time stops until
		/// the last overlay has left.
		/// </summary>
		public void PushOverlay(string overlayName, params object[] param)
		{
			GameState overlay = FindState(overlayName);
			if (overlay == null)
			{
				LogError("PushOverlay: no GameState named " + overlayName + "!", gameObject);
				return;
			}
			if (overlays.Contains(overlay))
			{
				LogWarning("PushOverlay: " + overlayName + " is already up.", gameObject);
				return;
			}
			overlays.Add(overlay);
			if (current != null && current.IsInGameState())
			{
				Time.timeScale = 0f;
			}
			overlay.OnActivate(param ?? new object[0]);
		}

		/// <summary>
		/// Asks the top overlay for its outro; it stays on the stack (and counts) until FINISHED.
		/// </summary>
		public void PopOverlay()
		{
			for (int i = overlays.Count - 1; i >= 0; --i)
			{
				if (!popping.Contains(overlays[i]))
				{
					popping.Add(overlays[i]);
					overlays[i].RequestOutro();
					return;
				}
			}
			LogWarning("PopOverlay: no overlay to pop.", gameObject);
		}

		public int PeekOverlay()
		{
			return (overlays.Count > 0) ? overlays[overlays.Count - 1].Hash : GameState.INVALID_HASH;
		}

		/// <summary>
		/// The top overlay that is not on its way out.
		/// </summary>
		public int GetCurrentOverlay()
		{
			for (int i = overlays.Count - 1; i >= 0; --i)
			{
				if (!popping.Contains(overlays[i]))
				{
					return overlays[i].Hash;
				}
			}
			return GameState.INVALID_HASH;
		}

		public int GetOverlayCount()
		{
			return overlays.Count;
		}

		public bool HasOverlay()
		{
			return overlays.Count > 0;
		}

		private bool IsCurrent(int hash)
		{
			return current != null && current.Hash == hash;
		}

		private GameState FindState(string stateName)
		{
			foreach (GameState state in GetComponentsInChildren<GameState>(true))
			{
				if (state.ToString() == stateName)
				{
					return state;
				}
			}
			return null;
		}

		private void UpdateStates()
		{
			for (int i = overlays.Count - 1; i >= 0; --i)
			{
				GameState overlay = overlays[i];
				if (popping.Contains(overlay) && overlay.CurrentStatus == GameState.Status.FINISHED)
				{
					// Off the stack before OnDeactivate, so the game counts as running again there.
					overlays.RemoveAt(i);
					popping.Remove(overlay);
					overlay.OnDeactivate();
					if (overlays.Count == 0)
					{
						Time.timeScale = 1f;
					}
				}
			}

			if (pending != null && overlays.Count == 0 && (current == null || current.CurrentStatus == GameState.Status.FINISHED))
			{
				if (current != null)
				{
					current.OnDeactivate();
				}
				current = pending;
				object[] param = pendingParams;
				pending = null;
				pendingParams = new object[0];
				if (lampsLit && current.IsFrontendState())
				{
					SetLamps(false);
				}
				current.OnActivate(param);
				CallOnGameStateChangeCallback();
			}
		}
		#endregion State machine

		#region Playlist
		/// <summary>
		/// Called by IGBegin for OnIntroAction.AssignPlaylist; oobe marks the first-run queue.
		/// </summary>
		public void AssignPlaylist(string[] levels, UnlockedCutscenesEnum next, bool oobe)
		{
			playlist = new Queue<string>(levels);
			cutsceneAfter = next;
			isOOBE = oobe;
		}

		public string CurrentLevelPath { get; private set; }

		public string NextLevelInPlaylist()
		{
			if (playlist.Count > 0)
			{
				CurrentLevelPath = playlist.Dequeue().Trim();
			}
			return CurrentLevelPath;
		}

		public bool IsOOBELevel
		{
			get { return isOOBE; }
		}

		/// <summary>
		/// Plays the first-run levels; when they are done OnLevelQueueComplete is called instead of
		/// the week's story.
		/// </summary>
		public void StartOOBE()
		{
			GotoState("IGBegin", IGBegin.OnIntroAction.AssignPlaylist, OOBELevels, UnlockedCutscenesEnum.None, true);
		}

		/// <summary>
		/// After a won level: the next level of the playlist, else the cutscene the playlist unlocks
		/// (which goes on with the next week's playlist, or the credits after an ending), else the
		/// calendar on the following day.
		/// </summary>
		public void ProgressToNextLevel()
		{
			if (playlist.Count > 0)
			{
				GotoState("IGBegin", IGBegin.OnIntroAction.NextLevel);
				return;
			}
			if (isOOBE)
			{
				isOOBE = false;
				GotoState("FESelectLevel_DEBUG");
				if (OnLevelQueueComplete != null)
				{
					OnLevelQueueComplete();
				}
				return;
			}
			if (social != null)
			{
				switch (cutsceneAfter)
				{
					case UnlockedCutscenesEnum.Week1:
						social.TriggerAchievement(SocialManager.AchievementEnum.CompleteFirstWeek);
						break;
					case UnlockedCutscenesEnum.Week2:
						social.TriggerAchievement(SocialManager.AchievementEnum.CompleteSecondWeek);
						break;
					case UnlockedCutscenesEnum.Week3:
						social.TriggerAchievement(SocialManager.AchievementEnum.CompleteThirdWeek);
						break;
				}
			}
			switch (cutsceneAfter)
			{
				case UnlockedCutscenesEnum.None:
					int idx = SaveDataV00.LevelNameToIdx(LevelID);
					GotoState("FECalendar", (idx >= 0) ? idx + 1 : -1);
					break;
				case UnlockedCutscenesEnum.OkayEnding:
				case UnlockedCutscenesEnum.BadEnding:
					// No playlist follows an ending.
					GotoState("FECutscene", cutsceneAfter, "FECredits");
					break;
				default:
					GotoState("FECutscene", cutsceneAfter, "IGBegin");
					break;
			}
		}

		public void QuitGame()
		{
			saveData.Save();
			Application.Quit();
		}
		#endregion Playlist

		#region Level timer
		public float MaxTime { get; private set; }
		public float TimeExhausted { get; private set; }
		/// <summary>
		/// Time left as a fraction, eased down to 0 (night) while the results show.
		/// </summary>
		public float TimeRemainingVisual { get; private set; }

		public float TimeRemaining
		{
			get { return Mathf.Max(MaxTime - TimeExhausted, 0f); }
		}

		/// <summary>
		/// Elapsed fraction, 0 to 1.
		/// </summary>
		public float TimeNormalized
		{
			get { return (MaxTime > 0f) ? Mathf.Clamp01(TimeExhausted / MaxTime) : 0f; }
		}

		public float TimeRemainingNormalized
		{
			get { return 1f - TimeNormalized; }
		}

		public bool HasTimeRanOut()
		{
			return MaxTime > 0f && TimeRemaining <= 0f;
		}

		/// <summary>
		/// Called by BuildLevel: the level waits in pre-game (speed choice) with the ticker running.
		/// First-run levels hide the speed panel, so they start at once, at the level's start speed.
		/// </summary>
		public void StartGameTimer(int seconds, float startSpeed)
		{
			MaxTime = seconds;
			TimeExhausted = 0f;
			TimeRemainingVisual = 1f;
			pregame = !isOOBE;
			SetPlaySpeed(startSpeed);
			if (GetTicker() != null)
			{
				GetTicker().Play();
			}
		}

		/// <summary>
		/// The speed chosen before play (0.5, 0.75 or 1: Minim, Quaver or Semiquaver) is the one the
		/// level starts running at; a choice made later is the side panel's own.
		/// </summary>
		public void SignalPregameOver(float speed)
		{
			if (pregame)
			{
				SetPlaySpeed(speed);
			}
			pregame = false;
		}

		/// <summary>
		/// The side panel sets its counter to its start value when play starts, so the speed, a
		/// fraction of the panel (Metronome.FloatToRhythm), becomes that start value.
		/// </summary>
		private void SetPlaySpeed(float speed)
		{
			SidePanel panel = FindObjectOfType<SidePanel>();
			if (panel != null)
			{
				panel.sidePanelInit = Mathf.RoundToInt(speed * panel.maxSidePanel);
			}
		}

		public void ForceGameEnd()
		{
			GotoState("IGResults");
		}

		private void UpdateTimer()
		{
			if (IsInGameRunning())
			{
				TimeExhausted = Mathf.Min(TimeExhausted + Time.deltaTime, MaxTime);
				if (HasTimeRanOut())
				{
					// First-run levels score nothing, so they move straight on.
					if (isOOBE)
					{
						ProgressToNextLevel();
					}
					else
					{
						GotoState("IGResults");
					}
				}
			}
			if (IsInGameResults())
			{
				TimeRemainingVisual = Mathf.MoveTowards(TimeRemainingVisual, 0f, Time.unscaledDeltaTime * 0.5f);
			}
			else
			{
				TimeRemainingVisual = TimeRemainingNormalized;
			}
			if (!lampsLit && IsInGameRunning() && TimeRemainingVisual < DUSK)
			{
				SetLamps(true);
			}
		}
		#endregion Level timer

		#region Shippables and lamps
		/// <summary>
		/// BuildLevel calls this before it builds the terminals and takes lamps, so the lamp pool
		/// is handed out afresh here too.
		/// </summary>
		public void ResetShippables()
		{
			for (int i = 0; i < shippables.Length; ++i)
			{
				shippables[i] = null;
				if (i < shippingDisplays.Length && shippingDisplays[i] != null)
				{
					shippingDisplays[i].Reset();
				}
			}
			for (int i = 0; i < lamps.Length; ++i)
			{
				lamps[i].Reset(true);
			}
			nextLamp = 0;
			lampsLit = false;
		}

		public void AssignShippable(Terminal terminal)
		{
			shippables[terminal.idx] = terminal;
			if (terminal.idx < shippingDisplays.Length && shippingDisplays[terminal.idx] != null)
			{
				shippingDisplays[terminal.idx].AssignShippable(terminal);
			}
		}

		public Terminal GetShippable(int idx)
		{
			return (idx >= 0 && idx < shippables.Length) ? shippables[idx] : null;
		}

		public void UpdateShippable(Terminal terminal)
		{
			if (terminal.idx < shippingDisplays.Length && shippingDisplays[terminal.idx] != null)
			{
				shippingDisplays[terminal.idx].UpdateCounterDisplays();
			}
		}

		public bool AreTerminalsFull()
		{
			bool any = false;
			for (int i = 0; i < shippables.Length; ++i)
			{
				if (shippables[i] != null)
				{
					if (!shippables[i].IsFull())
					{
						return false;
					}
					any = true;
				}
			}
			return any;
		}

		/// <summary>
		/// Ends the level early once every shipping terminal is full.
		/// </summary>
		public void CheckIfAllTerminalsAreFull()
		{
			if (IsInGameRunning() && AreTerminalsFull())
			{
				GotoState("IGResults");
			}
		}

		public Lamp GetNextLamp()
		{
			return (nextLamp < lamps.Length) ? lamps[nextLamp++] : null;
		}

		/// <summary>
		/// Mean light of the lamps hung in this level, 0 to 1.
		/// </summary>
		public float TotalLampIntensity()
		{
			float total = 0f;
			int count = 0;
			for (int i = 0; i < nextLamp; ++i)
			{
				if (lamps[i].IsCreated)
				{
					total += lamps[i].GetLightIntensity();
					++count;
				}
			}
			return (count > 0) ? total / count : 0f;
		}

		private void SetLamps(bool on)
		{
			lampsLit = on;
			for (int i = 0; i < nextLamp; ++i)
			{
				if (on)
				{
					lamps[i].TurnOn();
				}
				else
				{
					lamps[i].TurnOff();
				}
			}
		}
		#endregion Shippables and lamps

		#region Widgets and feedback
		public Metronome UITicker
		{
			get { return uiTicker; }
		}

		/// <summary>
		/// A stable placeholder sprite index for a widget with no prefab (debug builds), or -1.
		/// </summary>
		public int GetPlaceholderWidgetFor(string widgetName, bool assign)
		{
			int idx;
			if (PlaceholderWidgetMapping.TryGetValue(widgetName, out idx))
			{
				return idx;
			}
			PlaceholderWidget prefab = (LevelBuilder.Get() != null) ? LevelBuilder.Get().DEBUG_PlaceholderWidgetPrefab : null;
			if (!assign || prefab == null || PlaceholderWidgetMapping.Count >= prefab.Sprites.Length)
			{
				return -1;
			}
			idx = PlaceholderWidgetMapping.Count;
			PlaceholderWidgetMapping.Add(widgetName, idx);
			return idx;
		}

		public void InformHiroOfJunk(GameObject junk)
		{
			if (hiroGO != null && hiroGO.activeInHierarchy)
			{
				hiroGO.SendMessage("OnJunk", junk, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// One octave across the 16 columns of the playfield.
		/// </summary>
		public void PlayTinkSound(int column)
		{
			if (tinkSource != null)
			{
				tinkSource.volume = GetGlobalSfxVolume();
				tinkSource.pitch = 1f + column / 16f;
				tinkSource.Play();
			}
		}
		#endregion Widgets and feedback

		#region Unity
		void Awake()
		{
			_instance = this;
			warnedMissing = false;
			junkWidgetName = JunkWidget;
			ReadVolumes();
			if (replays == null)
			{
				replays = gameObject.AddComponent<ReplayManager>();
			}
			if (social == null)
			{
				social = gameObject.AddComponent<SocialManager>();
			}
			saveData = new SaveDataV02();
			saveData.Load();
		}

		/// <summary>
		/// Every state starts hidden; then the starting state is entered.
		/// </summary>
		void Start()
		{
			foreach (GameState state in GetComponentsInChildren<GameState>(true))
			{
				state.gameObject.SetActive(false);
			}
			if (EOGScreen == null)
			{
				EOGScreen = GetComponentInChildren<IGResults>(true);
			}
			if (EOGScreen != null)
			{
				RegisterOnGameStateChangeCallback(EOGScreen.OnGameStateChangeCB);
			}
			GotoStartingState();
		}

		void Update()
		{
			ReadVolumes();
			UpdateStates();
			UpdateTimer();
		}

		void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
				Time.timeScale = 1f;
			}
		}

		/// <summary>
		/// The settings screen keeps the volumes in PlayerPrefs; the copies here are what the audio
		/// thread reads.
		/// </summary>
		private static void ReadVolumes()
		{
			sfxVolume = PlayerPrefs.GetFloat("SfxVolume", 0.5f);
			musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
		}
		#endregion Unity
	}
}
