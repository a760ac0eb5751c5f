using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.Events;

using GameStates;

namespace GameStates {
	/// <summary>
	/// Manages the sequential delivery of the Cardboard crates!
	/// </summary>
	public class IGResults : GameState {

		public static IGResults _instance = null;

		#region Prefab and Inspector Stuffs
		[SerializeField]
		protected EOGCrate cratePrefab = null;

		public TransformSlider continueXformSlider = null;
		public Button continueButton = null;
		public TransformSlider restartXformSlider = null;
		public Button restartButton = null;
		public TotalCounter totalCounter = null;
		#endregion Prefab and Inspector Stuffs

		/// <summary>
		/// The running list of instantiated cratePrefabs, for this "pass"
		/// </summary>
		public List<EOGCrate> crates = new List<EOGCrate>();

		// ------------- TEMPORARY STUFF ------------------
		//how long till we pop the next one out
		public float crateDisplayDelay = 0.2f;
		//["plus|minus", "up|down", "left|right"]
		public Vector2 borders = new Vector2(2, 1);

		//how wide should one crate be?
		public float crateWidth = 1;

		public Arm[] leftArms = new Arm[3];
		public Arm[] rightArms = new Arm[3];

		protected List<WidgetRecord> eogRecordTrashed = new List<WidgetRecord>();
		protected Terminal[] terminals = new Terminal[0];
		// ------------------------ END TEMPORARY STUFF ------------------
		

		/// <summary>
		/// Provides a reference to the active IGResults
		/// </summary>
		/// <returns>Active IGResults in the Scene</returns>
		public static IGResults Get() {
			// Resolved lazily from the state manager. Stays null during teardown, and callers must
			// handle that.
			if(_instance==null) {
				if(GameStateManager.Get( false ) != null) {
					_instance = GameStateManager.Get( false ).EOGScreen;
				}
				if(_instance==null) {
					Debug.LogWarning( "Couldn't find a EOGScreen tagged GO or UIEndOfGame component in the scene!  If tearing down, ignore this message" );
				}
			}
			return _instance;
		}

		private void ValidateCratePool() {
			if(cratePrefab != null && !ObjectPool.HasPool( cratePrefab )) {
				ObjectPool.CreatePool( cratePrefab );
			}
		}

		/// <summary>
		/// Only Ship records become crates. Trash records are kept just for TrashCount. Returns
		/// null with nothing recorded when there is no results screen to hold the record.
		/// </summary>
		public static WidgetRecord AddWidgetToEOGRecord(int id, string name, TerminalEntity.ActionEnum type, Terminal from) {
			if(Get()==null) {
				return null;
			}

			Get().ValidateCratePool();

			WidgetRecord newWidgetRecord = new WidgetRecord( id, name, type, from );
			switch( type ) {
				case TerminalEntity.ActionEnum.Trash:
					Get().eogRecordTrashed.Add( newWidgetRecord );

					if(GameStateManager.Get(false) && GameStateManager.Get(false).replays) {
						GameStateManager.Get(false).replays.RecordTrash();
					}
					break;
				case TerminalEntity.ActionEnum.Ship:

					EOGCrate inst = Get().cratePrefab.Spawn();
					// Crates stay hidden and parked at the belt start until ShowTheBelt hands the
					// list to the belt. Spawning here, during play, means the results screen only
					// has to reveal them.
					inst.gameObject.SetActive( false );		//we want to hide it till later...

					//prepare the properties of the crate
					inst.Record = newWidgetRecord;

					//finally, update the display
					inst.transform.SetParent( Get().crateBeltXform, false );
					inst.transform.localPosition = Get().belt.GetCrateStartPos();

					if(GameStateManager.Get(false) && GameStateManager.Get(false).replays) {
						GameStateManager.Get(false).replays.RecordShip( newWidgetRecord );
					}

					//record the crate so we can *eventually* display it
					Get().crates.Add( inst );
					break;
			}
			return newWidgetRecord;
		}

		[SerializeField]
		public RectTransform crateBeltXform = null;
		public Terminal[] Terminals {
			get {
				// The scene lookup runs once and is cached while non-empty.
				if(terminals.Length<=0) {
					terminals = GameObject.FindObjectsOfType< Terminal >();
				}
				return terminals;
			}
		}

		/// <summary>
		/// Resets all records in this IGResults - USE SPARINGLY!
		/// </summary>
		public void ClearRecords() {
			eogRecordTrashed.Clear();

			for(int i = 0; i < crates.Count; i++) {
				if(crates[i] != null) {
					crates[i].Recycle();
				}
			}
			crates.Clear();
			Quota0Count = 0;
			Quota1Count = 0;
			Surplus0Count = 0;
			Surplus1Count = 0;
			Fail0Count = 0;
			Fail1Count = 0;
			// An empty array makes Terminals re-scan the scene on next access, picking up the next
			// level's terminals.
			terminals = new Terminal[0];
		}

		/// <summary>
		/// Given a Widget/Crate ID, finds the Terminal that produced it!
		/// </summary>
		/// <param name="idx">widget id, or idx</param>
		/// <returns>Terminal that belongs to the widget, null if not found.</returns>
		public Terminal GetTerminalForWidgetIdx( int idx ) {
			for(int i = 0; i < Terminals.Length; i++) {
				if( Terminals[i].action==TerminalEntity.ActionEnum.Ship && Terminals[i].idx==idx ) {
					return Terminals[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Given a Widget ID, get the quota limit for that terminal.
		/// </summary>
		/// <param name="idx">widget/terminal id</param>
		/// <returns>Defined quota</returns>
		public int GetQuotaLimitForWidget( int idx ) {
			Terminal target = GetTerminalForWidgetIdx( idx );
			if(target!=null) {
				return target.quota;
			}
			// int.MaxValue stands in for a missing terminal, so DidShippablePass fails for it
			// unless DidShippablePass exempts index 1.
			return int.MaxValue;
		}

		public int GetMaxCountForWidget( int idx ) {
			Terminal target = GetTerminalForWidgetIdx( idx );
			if(target!=null) {
				return target.max;
			}
			return int.MaxValue;
		}

		/// <summary>
		/// Returns the number of widgets that passed within a category (quota,surplus)
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public int GetTotalWidgets(int idx) {
			if( idx == 0 ) {
				return Quota0Count + Surplus0Count;
			} else if( idx == 1 ) {
				return Quota1Count + Surplus1Count;
			}
			return 0;
		}

		/// <summary>
		/// Fraction of max shipped, averaged over both terminals when a second one exists. With max
		/// 10 and 8 shipped on one side and 5 of 5 on the other, that is (0.8 + 1.0) / 2 = 0.9. A
		/// missing terminal 0 divides by int.MaxValue, which gives about 0.
		/// </summary>
		private float CalculateTotal() {

			float total = ((float)GetTotalWidgets( 0 ) / (float)(GetMaxCountForWidget( 0 )));
			if(GetTerminalForWidgetIdx( 1 )!=null) {
				total += ((float)GetTotalWidgets( 1 ) / (float)(GetMaxCountForWidget( 1 )));
				total /= 2;
			}

			return total;
		}

		//for now, we'll keep this log
		public int TrashCount { get { return eogRecordTrashed.Count; } }

		public int Quota0Count { get; private set; }
		public int Quota1Count { get; private set; }
		public int Surplus0Count { get; private set; }
		public int Surplus1Count { get; private set; }
		public int Fail0Count { get; private set; }
		public int Fail1Count { get; private set; }

		protected bool CanContinue() {
			return IsDoneSequence() && DidIWin();
		}

		public void OnContinuePressed() {
			if(!continueButton.enabled) {
				return;
			}
			if( CanContinue() ) {
				GameStateManager.Get( false ).ProgressToNextLevel();
			} else {
				GameStateManager.Get( false ).GotoState( "FECalendar", new object[] { SaveDataV00.LevelNameToIdx( GameStateManager.Get( false ).LevelID ) } );
			}
		}

		public void OnRestartPressed() {
			GameStateManager.Get( false ).GotoState( "IGBegin", new object[] { IGBegin.OnIntroAction.RestartLevel, "IGResults" } );
		}

		/// <summary>
		/// A level with no second terminal always passes side 1, so DidIWin then depends on
		/// terminal 0 alone.
		/// </summary>
		private bool DidShippablePass(int idx) {
			if(idx==1 && GetTerminalForWidgetIdx(1)==null) {
				return true;
			}
			//defined quota might be higher than max
			return GetQuotaLimitForWidget(idx) <= GetTotalWidgets(idx);
		}

		/// <summary>
		/// Scores how far past quota toward max a terminal got. With quota 5, max 10 and 8 shipped,
		/// that is (8-5)/(10-5) = 0.6. Returns -1 when quota was missed. An index with no terminal
		/// is scored as terminal 0.
		/// </summary>
		public float HowWasMyPlaying( int idx ) {
			if(GetTerminalForWidgetIdx( idx ) == null) {
				idx = 0;
			}

			if(!DidShippablePass( idx )) {
				return -1;
			}

			return Mathf.Clamp01( ((float)GetTotalWidgets(idx) - (float)GetQuotaLimitForWidget(idx)) / ((float)GetMaxCountForWidget( idx ) - (float)GetQuotaLimitForWidget( idx )) );
		}

		public float HowWasMyPlaying() {
			float total = 0;
			if( DidIWin() ) {
				total = HowWasMyPlaying( 0 );
				if(GetTerminalForWidgetIdx(1)!=null) {
					total += HowWasMyPlaying( 1 );
					total /= 2;
				}
			} else {
				// On a loss, the score becomes failed crates over quota, clamped to 0..1 below.
				total = (float)(Fail0Count) / (float)(GetQuotaLimitForWidget(0));
				if(GetTerminalForWidgetIdx( 1 )!=null) {
					total += (float)(Fail1Count) / (float)(GetQuotaLimitForWidget( 1 ));
					total /= 2;
				}
			}
			return Mathf.Clamp01( total );
		}

		public bool DidIBlowIt() {
			//only true if NEITHER hit surplus and NEITHER hit quota
			if(DidIWin()) {
				return false;
			}

			// Blown only when every crate up to max was a fail on each existing terminal.
			bool blown = Fail0Count == GetMaxCountForWidget(0);
			if( GetTerminalForWidgetIdx( 1 ) != null ) {
				blown &= Fail1Count == GetMaxCountForWidget( 1 );
			}

			return blown;
		}

		public bool DidIWin() {
			return DidShippablePass( 0 ) && DidShippablePass( 1 );
		}

		public string WhyDidILose() {
			if(GetQuotaLimitForWidget(0) > (Quota0Count + Surplus0Count)) {
				return "YOU DIDN'T MAKE QUOTA ON " + ( GetTerminalForWidgetIdx( 0 ) ? GetTerminalForWidgetIdx( 0 ).GetPrettyName().ToUpper().Replace( '-', ' ' ) : "NO WIDGET" ) + "!";
			}
			if( GetTerminalForWidgetIdx(1) != null || GetQuotaLimitForWidget( 1 ) > (Quota1Count + Surplus1Count )) {
				return "YOU DIDN'T MAKE QUOTA ON " + ( GetTerminalForWidgetIdx( 1 ) ? GetTerminalForWidgetIdx( 1 ).GetPrettyName().ToUpper().Replace( '-', ' ' ) : "NO WIDGET" ) + "!";
			}

			GameStateManager.LogError( "Uhh, yeah why did I lose on " + GameStateManager.Get( false ).LevelID + "?" );
			return "YOU BLEW IT FOR REASONS!";
		}

		#region Unity Event Callbacks

		/// <summary>
		/// Tags this GameObject as the EOGScreen.
		/// </summary>
		void Start () {
			this.gameObject.tag = "EOGScreen";
		}
		#endregion Unity Event Callbacks

		private float rampUpTimer = 2.5f;

		public bool IsDoneSequence() {
			return state == CrateState.DONE;
		}

		public bool IsCountingDown() {
			// True from TOSSING onward, including DONE.
			return state != CrateState.OPENING && state != CrateState.INVISIBLE;
		}


		/// <summary>
		/// Shows the belt.
		/// </summary>
		/// <returns>The belt.</returns>
		IEnumerator ShowTheBelt() {

			if(belt==null) {
				yield break;
			}

			//indicate we're *now* opening
			state = CrateState.OPENING;

			belt.ShowCrates( crates );
			yield return StartCoroutine( belt.Fire() );

			//give a moment before we really do anything...
			yield return new WaitForSeconds(0.25f);

			//indicate we're now doing the toss, the crates are in the right place now
			state = CrateState.TOSSING;

			// On a loss with no bad crates on either terminal, the flaps and boss are still forced
			// into a failure look.
			if(!DidIWin()) {
				if((GetTerminalForWidgetIdx(0)!=null ? GetTerminalForWidgetIdx(0).BadCount : 0) + (GetTerminalForWidgetIdx(1)!=null ? GetTerminalForWidgetIdx(1).BadCount : 0) <= 0 ) {
					flaps.TouchShippable( 0 );
					if(GetTerminalForWidgetIdx(1) != null) {
						flaps.TouchShippable( 1 );
					}
					bossPose.SetBadSprites();
				}
			}

			yield return StartCoroutine( belt.CoughItUp() );

			if(bossPose) {
				yield return StartCoroutine(bossPose.StampSequenceThread());
			}

			//indicate we're done with showing the results
			state = CrateState.RESULT;

			//shows summary of user's performance
			float revealSpeed = crateDisplayDelay;
			WaitForSeconds revealWait = new WaitForSeconds( revealSpeed );
			if( DidIWin() ) {
				//pop out some arms!

				float howdIDoLeft = HowWasMyPlaying(0);
				// At least one arm always shows on a win. With a score of 0.6 and 3 arms,
				// floor(1.8) = 1 arm. A full score gives all 3.
				int howDidIDoLeftArms = Mathf.Max( Mathf.FloorToInt( howdIDoLeft * leftArms.Length ), 1 );
				for(int i = 0; i < leftArms.Length && howDidIDoLeftArms>0; i++) {
					//it's okay to pop out the *highest* number of pops, since it'll just have no difference visually *and* data
					leftArms[i].AnimateIn( Random.Range( 0f, 0.25f ) );
					howDidIDoLeftArms--;
				}

				float howdIDoRight = HowWasMyPlaying(1);
				int howDidIDoRightArms = Mathf.Max( Mathf.FloorToInt( howdIDoRight * rightArms.Length ), 1 );
				for(int i = 0; i < rightArms.Length && howDidIDoRightArms>0; i++) {
					rightArms[i].AnimateIn( Random.Range( 0f, 0.25f ) );
					howDidIDoRightArms--;
				}

				flaps.ShowStamps(new bool[] { true, true } );

				if(hiroPose!=null) {
					hiroPose.ShowSuccess(HowWasMyPlaying());
				}

				// Confetti only plays when both sides reached max.
				if(Mathf.Approximately(Mathf.Min(howdIDoLeft,howdIDoRight), 1)) {
					if(confettiEmitter!=null) {
						confettiEmitter.Play();
					}
					if(GameStateManager.Get(false)!=null && confettiSound!=null) {
						confettiSound.volume = GameStateManager.GetGlobalSfxVolume();
						confettiSound.Play();
					}
				}

				yield return revealWait;
			} else {	//if(DidIWin())
				flaps.ShowStamps(new bool[] { DidShippablePass(0), DidShippablePass(1) } );

				if(hiroPose!=null) {
					hiroPose.ShowFailure(HowWasMyPlaying());
				}

				yield return revealWait;
			}

			// A perfect win centres Continue and leaves Restart hidden. Otherwise Continue slides
			// to the mirror of its start x and Restart comes in as well.
			if(DidIWin() && HowWasMyPlaying()>=1) {
				continueXformSlider.destPos = Vector2.zero;
			} else {
				continueXformSlider.destPos = new Vector2( -continueXformSlider.startPos.x, 0 );
				restartXformSlider.Play();
			}
			continueXformSlider.Play();

			OnSequenceComplete.Invoke();

			// DONE is set last, so CanContinue stays false until every reveal step and the
			// sequence event have run.
			state = CrateState.DONE;
		}

		/// <summary>
		/// OnCrateOpen is called when [crate open].  We shouldn't really need a ref to the crate.
		/// </summary>
		/// <param name="crate">The crate.</param>
		public void OnCrateOpen(EOGCrate crate) {
			//find left/right from the record...
			bool leftSide = UnityEngine.Random.value > 0.5f;
			// Crates without a terminal are logged and left off the flaps. The random side is
			// never used.
			if(crate.Record.From != null) {
				leftSide = crate.Record.From.idx == 0;
			} else {
				UnityEngine.Debug.LogWarning( "OnCrateOpen - crate for " + crate.Record.WidgetName + " is missing a terminal; just assigning to random terminal." );
				return;
			}


			flaps.IncrementShippable( leftSide ? 0 : 1 );
		}

		/// <summary>
		/// OnCough is called when the crate does the cough animation.  Not necessarily when it goes into the corresponding bin.
		/// </summary>
		/// <param name="crate">The crate.</param>
		public void OnCough(EOGCrate crate) {
			//find left/right from the record...
			bool leftSide = UnityEngine.Random.value > 0.5f;
			if(crate.Record.From != null) {
				leftSide = crate.Record.From.idx == 0;
			} else {
				UnityEngine.Debug.LogWarning( "OnCough - crate for " + crate.Record.WidgetName + " is missing a terminal; just assigning to random terminal." );
				return;
			}

			flaps.DecrementShippable( leftSide ? 0 : 1 );
		}

		/// <summary>
		/// Gets the song volume.
		/// </summary>
		/// <returns>The song volume.</returns>
		public float GetSongVolume() {
			// During the outro, music volume follows the Continue slider's position less 0.05,
			// never below 0. It is passed as a callback to PlaySong in Update.
			if(CurrentStatus == Status.OUTRO) {
				return Mathf.Max((continueXformSlider.NormalizedStatePos()-0.05f), 0);
			}
			return 1.0f;
		}

		#region GameState Overrides
		public override void OnActivate(object[] param) {
			//reset arms
			for(int i = 0; i < leftArms.Length; i++) {
				leftArms[i].Init();
			}
			for(int i = 0; i < rightArms.Length; i++) {
				rightArms[i].Init();
			}

			//call-chain-up
			base.OnActivate( param );

			//little delay
			rampUpTimer = 2f;

			//for now, just kill the 'song', so I can verify that
			ChordLord.synthedestroyer.StopSong();

			//update main buttons...
			if(continueButton!=null) {
				Text text = continueButton.GetComponentInChildren<Text>();
				
				if(CanContinue()) {
					text.text = "Next";
				} else {
					text.text = "Back";
				}
			}

			if(restartButton!=null) {
				restartButton.interactable = !( DidIWin() && HowWasMyPlaying()>=1 );
				ColorBlock colors = restartButton.colors;
				colors.colorMultiplier = restartButton.interactable ? 1 : 0.5f;
				restartButton.colors = colors;
				Text text = restartButton.GetComponentInChildren<Text>();
				text.text = DidIWin() ? "Play Again" : "Retry";
			}

			// Counts must be rebuilt before the score, DidIWin and achievement checks that follow,
			// because all of them read Quota/Surplus/Fail counts.
			CalculateScores();
			GameStateManager.Get( false ).saveData.SetScoreAtLevel(GameStateManager.Get( false ).LevelID, CalculateTotal());
			if(DidIWin()) {
				//something to keep them trying another day
				if(GameStateManager.Get(false).saveData.GetLevelAttempts(GameStateManager.Get(false).LevelID) >= 3) {
					GameStateManager.Get( false ).social.TriggerAchievement( SocialManager.AchievementEnum.Persistent );
				}
				GameStateManager.Get(false).saveData.ClearLevelAttempts(GameStateManager.Get(false).LevelID);
				//we beat the level, save that data!
				GameStateManager.Get( false ).saveData.SetLevelProgression(GameStateManager.Get( false ).LevelID);
			} else if(DidIBlowIt()) {
				//something to keep them trying again
				GameStateManager.Get( false ).social.TriggerAchievement( SocialManager.AchievementEnum.YaBlewIt );
			}

			//PUT A QUICK SAVE DATA IN
			GameStateManager.Get( false ).saveData.Save();

			//Low Environmental Impact!
			if(GameStateManager.Get(false).social!=null && TrashCount <= 0 && (Fail0Count + Fail1Count)<=0 ) {
				GameStateManager.Get(false).social.IncrementEcoAchievement();
			}
		}

		/// <summary>
		/// Crates are counted in list order. For each terminal, the first `quota` matching crates
		/// count as quota and the rest as surplus, so with quota 5 and 7 matches the result is
		/// Quota 5, Surplus 2. Non-matching crates count as fails.
		/// </summary>
		protected void CalculateScores() {
			Quota0Count = 0;
			Quota1Count = 0;
			Surplus0Count = 0;
			Surplus1Count = 0;
			Fail0Count = 0;
			Fail1Count = 0;

			for( int i = 0; i < crates.Count; i++ ) {
				EOGCrate inst = crates[i];
				
				//find left/right from the record...
				bool leftSide = UnityEngine.Random.value > 0.5f;
				if( inst.Record.From != null ) {
					leftSide = inst.Record.From.idx == 0;
				} else {
					// A crate without a terminal goes uncounted; counting goes on with the next.
					UnityEngine.Debug.LogWarning( "OnCrateOpen - crate for " + inst.Record.WidgetName + " is missing a terminal; just assigning to random terminal." );
					continue;
				}

				//check to see if success - already hit?
				if(inst.Record.IsSuccess()) {
					if(leftSide) {
						if(Quota0Count < inst.Record.From.quota) {
							Quota0Count++;
						} else {
							Surplus0Count++;
						}
					} else {
						if(Quota1Count < inst.Record.From.quota) {
							Quota1Count++;
						} else {
							Surplus1Count++;
						}
					}
				} else {
					if(leftSide) {
						Fail0Count++;
					} else {
						Fail1Count++;
					}
				}
			}

		}

		public override void OnDeactivate() {
			//tear down all dynamic stuffs
			state = CrateState.INVISIBLE;
			if(GameStateManager.Get( false ) != null && GameStateManager.Get( false ).social!=null) {
				GameStateManager.Get( false ).social.Submit();
			}

			// Analytics and shipped-unit totals read the counts, so they must run before
			// ClearRecords zeroes them.
			AnalyticEvents.LevelEnd( GameStateManager.Get( false ).LevelID.Trim(), DidIWin(), CalculateTotal() );

			SocialManager.IncrementDaysWorked();
			SocialManager.IncrementUnitsShipped( GetTotalWidgets( 0 ) + GetTotalWidgets( 1 ) );

			//remove all the crate prefabs we spawned...
			ClearRecords();


			base.OnDeactivate();
		}

		public override void RequestOutro() {
			base.RequestOutro();
			for(int i = 0; i < leftArms.Length; i++) {
				if(leftArms[i].IsVisible()) {
					leftArms[i].AnimateOut();
				}
			}
			for(int i = 0; i < rightArms.Length; i++) {
				if(rightArms[i].IsVisible()) {
					rightArms[i].AnimateOut();
				}
			}

			flaps.Hide();
			continueXformSlider.Hide();
			restartXformSlider.Hide();
		}

		public override void Update() {
			// The outro finishes only once both button sliders have stopped animating.
			if(CurrentStatus == Status.OUTRO) {
				bool everythingFinished = true;
				everythingFinished &= continueXformSlider.IsDoneAnimating();
				everythingFinished &= restartXformSlider.IsDoneAnimating();
				if(everythingFinished ) {
					CurrentStatus = Status.FINISHED;
				}
			}
			// After the activation delay, this block runs once, on the frame the timer crosses
			// zero. It drops the door, starts music, shows the flaps and starts the belt sequence.
			if( rampUpTimer > 0 ) {
				rampUpTimer -= Time.deltaTime;
				if( rampUpTimer <= 0 ) {
					EOGShutters.DropDoor( false );

					//start the music
					ChordLord.synthedestroyer.PlaySong( Synthedestroyer.SongEnum.endGame, GetSongVolume );

					//and, we show the belt/boss, as long as it's supposed to be here
					if(flaps) {
						flaps.Init( new Terminal[] { GetTerminalForWidgetIdx( 0 ), GetTerminalForWidgetIdx( 1 ) } );
						flaps.Show();
					}
					StartCoroutine( ShowTheBelt() );
				}
			}

			//update main buttons...
			if(continueButton!=null) {
				Text text = continueButton.GetComponentInChildren<Text>();
				
				if(CanContinue()) {
					text.text = "Next";
				} else {
					text.text = "Back";
				}
			}
			if(restartButton!=null) {
				restartButton.interactable = !( DidIWin() && HowWasMyPlaying()>=1 );
				ColorBlock colors = restartButton.colors;
				colors.colorMultiplier = restartButton.interactable ? 1 : 0.5f;
				restartButton.colors = colors;
				Text text = restartButton.GetComponentInChildren<Text>();
				text.text = DidIWin() ? "Play\nAgain" : "Retry";
			}
		}

		/// <summary>
		/// Records from a previous run are dropped when the game re-enters pre-game.
		/// </summary>
		public void OnGameStateChangeCB() {
			if(GameStateManager.IsInPreGame()) {
				ClearRecords();
			}
		}

		public override string ToString() {
			return "IGResults";
		}
		#endregion GameState Overrides

		public enum CrateState {
			INVISIBLE = 0,
			OPENING,
			TOSSING,
			RESULT,
			DONE
		}
		[SerializeField][ShowOnly]
		private CrateState state = CrateState.INVISIBLE;

		/// <summary>
		/// THIS IS THE ACTUAL CRATE RECORD - WE CAN INTEGRATE DATA AS WE WISH ..., 
		/// </summary>
		public class WidgetRecord : System.IEquatable<WidgetRecord> {

			private static int WIDGET_RECORD_COUNTER = 0;

			public Terminal From = null;

			protected int WidgetRecordID = -1;
			public int WidgetID = -1;
			public string WidgetName = string.Empty;
			public TerminalEntity.ActionEnum RecordType = TerminalEntity.ActionEnum.UNDEFINED;

			public WidgetRecord( int id, string name, TerminalEntity.ActionEnum type, Terminal from ) {
				//we need a unique ID...
				WidgetRecordID = WIDGET_RECORD_COUNTER++ % int.MaxValue;

				WidgetID = id;
				WidgetName = name;
				RecordType = type;
				From = from;
			}

			/// <summary>
			/// A crate succeeds when its widget name equals its terminal's target. Without a
			/// terminal, debug builds return a random result and release builds return false.
			/// </summary>
			public bool IsSuccess() {
				if(From!=null) {
					return From.target.Equals( WidgetName );
				} else if(Debug.isDebugBuild) {
					GameStateManager.LogWarning( "No Terminal assigned to this WidgetRecord!  Just using a random value." );
					return UnityEngine.Random.value > 0.5f; //lulz
				}
				return false;
			}

			#region System.IEquitable interface
			public bool Equals(WidgetRecord rhs) {
				if(rhs == null) {
					return false;
				}

				// Identity is the record ID, not the widget ID or name.
				return rhs.WidgetRecordID == WidgetRecordID;
			}
			public override bool Equals (object rhs)
			{
				if(rhs == null) {
					return false;
				}

				WidgetRecord crate = rhs as WidgetRecord;
				if(crate != null) {
					return this == crate;
				}

				return false;
			}

			/// <summary>
			/// Hash matches Equals(WidgetRecord) by using the same ID.
			/// </summary>
			public override int GetHashCode() {
				return WidgetRecordID;
			}

			#endregion System.IEquitable interface
		}

		#region Belt and Results
		public WinLosePoses hiroPose;
		public BossPoses bossPose;
		public UnityEvent OnSequenceComplete;
		public EOGBeltAnimator belt;
		public SplitFlapShippables flaps;

		public ParticleSystem confettiEmitter;
		public AudioSource confettiSound;
		#endregion Belt and Results
	}
}
