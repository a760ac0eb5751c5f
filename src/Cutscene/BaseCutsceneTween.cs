/*
 * Shared base for cutscene tweens that move in step with a metronome. Each tween lazily builds a
 * semiquaver Metronome.Beat and registers it with its parent CutsceneItem's ticker on enable. It
 * counts as Initialized only once the beat's OnRegister event runs InitTimelines. From then on,
 * Update forwards to the subclass's UpdateTween and OnBeat forwards to OnBeatCB; before that, both
 * do nothing. The timeline helpers turn the metronome's TicksTotal into either a position inside a
 * repeating 8-tick cycle or progress since initTick for one-shot timelines, and subclasses pass
 * that progress through an easing curve.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace Cutscene {
    /*
     * 	Abstract base Tween class.  Handles Metronome initialization and basic checks
     */
    public abstract class BaseCutsceneTween : MonoBehaviour {

        [Serializable]
        public class TweenTimelineDefinition : PropertyAttribute
        {
            /// <summary>
            /// For looping timelines, start and end bound a window [start, end) inside the 8-tick
            /// cycle; for one-shot timelines, end is the run length in ticks, and a negative end
            /// makes GetInterpValue jump straight to 1.
            /// </summary>
            public int start;
            /// <summary>
            /// Shifts the phase of a looping window, or postpones the start of a one-shot run by
            /// this many ticks.
            /// </summary>
            public int delay;
            public int end = 4;

            public bool isOneShot;
            public float initTick = -1; //set this only when you want to count beats since a specific trigger
        }

		#region Properties

		/// <summary>
		/// Gates Update and OnBeat; set by InitTimelines and cleared on disable and destroy.
		/// </summary>
		public bool Initialized { get; protected set; }

		protected Metronome.Beat ticks;
        /// <summary>
        /// Built on first access with a name made from the parent object's name and ToString, so
        /// the transform must have a parent by then; the beat fires every semiquaver.
        /// </summary>
        public Metronome.Beat Ticks {
			get {
				if (ticks == null) {
					ticks = new Metronome.Beat(
						  "CutsceneTween_" + transform.parent.gameObject.name + "_" + this.ToString(),
						  Metronome.Rhythm.Semiquaver, Metronome.Rhythm.Semiquaver);
					// Metronome callbacks always go through OnBeat, so nothing reaches OnBeatCB
					// before InitTimelines has run.
					ticks.OnBeat = OnBeat;
				}
				return ticks;
			}
		}

        [SerializeField]
        protected SpriteRenderer spriteRend;
        /// <summary>
        /// Only debug builds fall back to a child search and log; other builds return the
        /// serialized field as it is, even when it is null.
        /// </summary>
        public SpriteRenderer SpriteRend {
			get {
				if (Debug.isDebugBuild && spriteRend == null) {
					spriteRend = GetComponentInChildren<SpriteRenderer>();
					if (spriteRend == null) {
						Debug.LogError(this.ToString() + " is missing a SpriteRenderer in children: " + gameObject.name, gameObject);
					} else {
						Debug.LogWarning("Potential Optimization; " + this.ToString() + " does not have SpriteRenderer assigned pre-runtime: " + gameObject.name, gameObject);
					}
				}
				return spriteRend;
			}
		}

        [SerializeField]
        protected CutsceneItem item;
        /// <summary>
        /// In debug builds a missing reference is looked up among the parents; OnEnable disables
        /// the tween if this still returns null.
        /// </summary>
        public CutsceneItem Item {
			get {
				if (Debug.isDebugBuild && item == null) {
					item = GetComponentInParent<CutsceneItem>();
					if (item == null) {
						Debug.LogError(this.ToString() + " is missing a CutsceneItem in parents: " + gameObject.name, gameObject);
					} else {
						Debug.LogWarning("Potential Optimization; " + this.ToString() + " does not have CutsceneItem assigned pre-runtime: " + gameObject.name, gameObject);
					}
				}
				return item;
			}
		}

		#endregion

		/// <summary>
		/// Looping case: phase = (delay % 8 + TicksTotal) % 8, and the tick is included when start
		/// &lt;= phase &lt; end. For example, start 0, end 4, delay 2: TicksTotal 9 gives 3
		/// (included), while 10 gives 4 (excluded, since end is exclusive). Ticks before initTick +
		/// delay never count. One-shot case: progress = (TicksTotal - initTick - delay) / end must
		/// lie in [0, 1]. For example, initTick 100, delay 2, end 4: TicksTotal 104 gives 0.5
		/// (included) and 107 gives 1.25 (excluded). With no metronome, or a zero-length one-shot,
		/// it returns true.
		/// </summary>
		protected bool IsBeatIncluded(TweenTimelineDefinition timelineToUse) {
            if (timelineToUse.isOneShot) {
                if (Ticks.currentMetronome == null || (timelineToUse.start == timelineToUse.end && timelineToUse.end == 0)) {
                    return true;
                } else {
                    var interp = ((Ticks.currentMetronome.TicksTotal - timelineToUse.initTick - timelineToUse.delay) / timelineToUse.end);
                    return (interp <= 1.0f && interp >= 0.0f);
                }
			}
            else {
                if (Ticks.currentMetronome == null || Ticks.currentMetronome.TicksTotal < (timelineToUse.initTick + timelineToUse.delay)) {
                    return false;
                }

                var beatValue = (timelineToUse.delay % 8f);
                if (Ticks.currentMetronome != null) {
                    beatValue = (beatValue + Ticks.currentMetronome.TicksTotal) % 8f;
                }
                return (beatValue >= timelineToUse.start && beatValue < timelineToUse.end);
            }
        }

        /// <summary>
        /// For a one-shot, true while progress is still at or below 0, meaning the run has not
        /// started yet. The looping branch repeats the window test of IsBeatIncluded but without
        /// the initTick check. TransformCutsceneTween.InitTween uses this to choose which steps
        /// contribute their start pose.
        /// </summary>
        protected bool IsBeatPrecluded(TweenTimelineDefinition timelineToUse) {
            if (timelineToUse.isOneShot) {
                if (Ticks.currentMetronome == null || (timelineToUse.start == timelineToUse.end && timelineToUse.end == 0)) {
                    return true;
                } else {
                    var interp = ((Ticks.currentMetronome.TicksTotal - timelineToUse.initTick - timelineToUse.delay) / timelineToUse.end);
                    return (interp <= 0.0f);
                }
            }
            else {
                var beatValue = (timelineToUse.delay % 8f);
                if (Ticks.currentMetronome != null) {
                    beatValue = (beatValue + Ticks.currentMetronome.TicksTotal) % 8f;
                }
                return (beatValue >= timelineToUse.start && beatValue < timelineToUse.end);
            }
        }

        /// <summary>
        /// Returns 0 without a metronome or a timeline. A one-shot also returns 0 while initTick is
        /// negative (ResetTimelines sets -1); otherwise it clamps progress to [0, 1]. A looping
        /// timeline maps its cycle position so that start gives 0 and end gives 1. For example,
        /// start 2, end 6, position 4 gives (4 - 2) / 4 = 0.5.
        /// </summary>
        protected float GetInterpValue(TweenTimelineDefinition timelineToUse) {
            if (Ticks.currentMetronome == null) {
                return 0;
            }

            if (timelineToUse == null) {
                return 0;
            }

            if (timelineToUse.isOneShot) {
                if (timelineToUse.initTick < 0) {
                    return 0;
                }

                //if we want to wait forever for the value to reach one state
                if (timelineToUse.end < 0) {
                    return (Ticks.currentMetronome.TicksTotal - timelineToUse.initTick - timelineToUse.delay > 0 ? 1 : 0);
                }

                return Mathf.Clamp01((Ticks.currentMetronome.TicksTotal - timelineToUse.initTick - timelineToUse.delay) / timelineToUse.end);
            }
            else {
                // The position is taken mod 8 before and after adding delay, so it stays in [0, 8)
                // whatever the delay.
                var val = Ticks.currentMetronome.TicksTotal % 8f;
                val = (val + timelineToUse.delay) % 8f;
                return Mathf.Clamp01((val - timelineToUse.start) / (timelineToUse.end - timelineToUse.start));
            }
        }

        /// <summary>
        /// Selects the easing function through Ease.EnumToFunc and calls it with interpValue and
        /// the fixed arguments 0, 1, 1; subclasses use the result as their lerp factor.
        /// </summary>
        protected virtual float GetValue(Ease.EaseTypes easingFunc, float interpValue) {
            return Ease.EnumToFunc(easingFunc)(interpValue, 0.0f, 1.0f, 1.0f);
        }

        protected abstract void ResetTimelines();

        /// <summary>
        /// Subscribes InitTimelines after registering; until OnRegister fires, the tween stays
        /// uninitialized and inert.
        /// </summary>
        public virtual void OnEnable() {
            Initialized = false;
            if (Item == null) {
                this.enabled = false;
                return;
            }

            Ticks.RegisterWithMetronome(Item.Ticker);
            Ticks.OnRegister -= InitTimelines;   // one handler, however often the tween is enabled
            Ticks.OnRegister += InitTimelines;
        }

        /// <summary>
        /// Clearing initTick makes GetInterpValue return 0 for one-shots until the next
        /// registration sets a fresh initTick.
        /// </summary>
        public virtual void OnDisable() {
            Initialized = false;
            ResetTimelines();
        }

        /// <summary>
        /// Unregisters from the metronome, then runs OnDisable so that subclass cleanup, such as
        /// stopping audio, also happens on destroy.
        /// </summary>
        public void OnDestroy() {
            Initialized = false;
            Ticks.UnregisterWithMetronome();
            this.OnDisable();
        }

        public void OnBeat(Metronome beat) {
            if (Initialized) {
                this.OnBeatCB(beat);
            }
        }

        public virtual void OnBeatCB(Metronome beat) { }

        /// <summary>
        /// Overrides set their timeline's initTick from the ticker's current TicksTotal; calling
        /// base is what marks the tween live.
        /// </summary>
        protected virtual void InitTimelines(Metronome beat) {
            Initialized = true;
        }

        public abstract void InitTween();
        protected abstract bool UpdateTween();
        /// <summary>
        /// Returns false until initialized; otherwise it returns the subclass's result, which the
        /// shown subclasses take from CanContinue or hardcode to true.
        /// </summary>
        public bool Update() {
            if (!Initialized) {
                return false;
            }

            return this.UpdateTween();
        }

        public virtual bool CanContinue() {
            return true;
        }

        public abstract override string ToString();
    }
}
