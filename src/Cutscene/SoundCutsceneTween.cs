/*
 * Plays an AudioSource clip on edges of the beat window: on entering it, on leaving it, or both,
 * as edge selects. It also replays on every further tick inside windows wider than one tick. Edges
 * are found in OnBeatCB by comparing the current inclusion with wasIncluded. If the source is not
 * active when a play is due, the play is deferred to the next UpdateTween.
 */
using System;
using UnityEngine;

namespace Cutscene {
    /*
     * 	This class behaves a bit differently from other Tween states in that it's event based off of positive
     *  or negative edge beat event triggers.  This means it has to track state change transition instead of just OnBeat.
     * */
    [RequireComponent(typeof(AudioSource))]
    public class SoundCutsceneTween : BaseCutsceneTween {
		[Flags]
		public enum EdgeEnum {
			/// <summary>
			/// A bit mask, so both edges can be selected at once.
			/// </summary>
			PositiveEdge = (1 << 0),
			NegativeEdge = (1 << 1),
			PosAndNegEdge = PositiveEdge | NegativeEdge,
		}

		public AudioSource audioSource;
		public TweenTimelineDefinition timeline = new TweenTimelineDefinition();
		public EdgeEnum edge = EdgeEnum.PositiveEdge;

		/// <summary>
		/// Added to a base pitch of 1. For example, (-0.1, 0.1) gives a pitch between 0.9 and 1.1;
		/// the order of x and y does not matter.
		/// </summary>
		public Vector2 pitchRange = new Vector2(0f, 0.0f);

		private bool wasIncluded = false;
		/// <summary>
		/// Set when a play was requested while the AudioSource was inactive.
		/// </summary>
		private bool playSoundASAP = false;

		/// <summary>
		/// The AudioSource is fetched before base.OnEnable, because the disable and reset paths
		/// touch it. Turning off playOnAwake leaves playback to the beat triggers alone.
		/// </summary>
		public override void OnEnable() {
            if (audioSource == null) {
                audioSource = GetComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            base.OnEnable();
        }

        public override void InitTween() {
        }

        /// <summary>
        /// initTick sits 0.2 ticks behind the current TicksTotal, so on the registering tick the
        /// elapsed count is already positive.
        /// </summary>
        protected override void InitTimelines(Metronome ticker) {
			base.InitTimelines(ticker);
            timeline.initTick = ticker.TicksTotal - 0.2f;

            // Treats a window whose start falls on phase 0 as already entered. For example, start
            // 6 with delay 2 gives 8 % 8 = 0, so a positive-edge sound plays at once. A one-shot
            // uses delay alone.
            wasIncluded = ((timeline.isOneShot ? 0f : timeline.start) + timeline.delay) % 8f == 0f;

            if (wasIncluded && (edge & EdgeEnum.PositiveEdge) != 0) {
                this.PlaySound();
            }
        }

        protected override void ResetTimelines() {
            timeline.initTick = -1;
            audioSource.Stop();
        }

        /// <summary>
        /// Carries out a deferred play once the source becomes active.
        /// </summary>
        protected override bool UpdateTween() {
            if (playSoundASAP && audioSource.isActiveAndEnabled) {
                this.PlaySound();
                playSoundASAP = false;
            }

            return this.CanContinue();
        }

        /// <summary>
        /// Sets a random pitch and the global SFX volume when the GameStateManager exists, then
        /// restarts the clip from the beginning. The debug log recomputes the same progress or
        /// phase that the inclusion test uses.
        /// </summary>
        private void PlaySound() {
            if (!audioSource.isActiveAndEnabled) {
                playSoundASAP = true;
                return;
            }
            audioSource.pitch = 1 + UnityEngine.Random.Range(Mathf.Min(pitchRange.x, pitchRange.y), Mathf.Max(pitchRange.x, pitchRange.y));

            if (GameStateManager.Get(false) != null) {
                audioSource.volume = GameStateManager.GetGlobalSfxVolume();
            }

            audioSource.Stop();
            audioSource.Play();

            if (Debug.isDebugBuild) {
                if (timeline.isOneShot) {
                    if (Ticks.currentMetronome != null) {
                        Debug.Log(string.Format("[{0}:{1}] Playing ONE SHOT at time {2} ({3})", gameObject.name, audioSource.clip.name, Ticks.currentMetronome.TicksTotal, ((Ticks.currentMetronome.TicksTotal - timeline.initTick - timeline.delay) / timeline.end)));
                    } else {
                        Debug.Log(string.Format("[{0}:{1}] Playing ONE SHOT at beginning", gameObject.name, audioSource.clip.name));
                    }
                } else {
                    if (Ticks.currentMetronome != null) {
                        var beatValue = (timeline.delay % 8f);
                        beatValue = (beatValue + Ticks.currentMetronome.TicksTotal) % 8f;
                        Debug.Log(string.Format("[{0}:{1}] Playing sound at time {2} ({3})", gameObject.name, audioSource.clip.name, Ticks.currentMetronome.TicksTotal, beatValue));
                    }
                }
            }
        }

        /// <summary>
        /// Entering the window plays only with PositiveEdge, and leaving plays only with
        /// NegativeEdge. Staying inside plays on every tick when end - start &gt; 1. For example,
        /// start 0, end 4 with PositiveEdge plays on phases 0, 1, 2 and 3, while start 0, end 1
        /// plays only on entry.
        /// </summary>
        public override void OnBeatCB(Metronome beat) {
            bool inBeat = this.IsBeatIncluded(timeline);

            if (inBeat && wasIncluded) {
                if (timeline.end - timeline.start > 1) {
                    this.PlaySound();
                }
			} else if (inBeat ^ wasIncluded) {
				if (inBeat) {
					if ((edge & EdgeEnum.PositiveEdge) != 0) {
						this.PlaySound();
					}
				} else {
					if (wasIncluded && (edge & EdgeEnum.NegativeEdge) != 0) {
						this.PlaySound();
					}
				}
			}

			// Stored after the comparison, so the next beat compares against this one.
			wasIncluded = inBeat;
            base.OnBeatCB(beat);
        }

        /// <summary>
        /// Clears any pending deferred play, so re-enabling does not fire a leftover sound.
        /// </summary>
        public override void OnDisable() {
            if (audioSource.isPlaying) {
                audioSource.Stop();
            }

            playSoundASAP = false;
            base.OnDisable();
        }

        public override string ToString() {
            return "SoundTrigger";
        }
    }
}
