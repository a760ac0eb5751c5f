/*
 * Flips the sprite on the X and/or Y axis whenever the timeline window opens or closes, as onEdge
 * selects. Edges are detected in UpdateTween by comparing IsBeatIncluded with wasBeatIncluded.
 * lastState records the current flip combination so that each flip moves to a different one.
 */
using UnityEngine;

namespace Cutscene {
    /*
     * 	Flips a sprite based on event triggers
     * */
    public class SpriteFlipCutsceneTween : BaseCutsceneTween {
		public enum Edge {
			NegativeEdge,
			PositiveEdge,
			BothEdges,
		}

		public TweenTimelineDefinition timeline = new TweenTimelineDefinition();
		public Edge onEdge;
        public bool flipX = true;
        public bool flipY = true;

        protected bool wasBeatIncluded = false;
        /// <summary>
        /// With both axes enabled, 0 to 3: values below 2 set flipX and odd values set flipY. With
        /// one axis, 0 or 1, where 1 means flipped.
        /// </summary>
        protected int lastState;

        /// <summary>
        /// Recording the current inclusion first stops the first update from seeing a false edge;
        /// the flips are cleared before the tween goes live.
        /// </summary>
        protected override void InitTimelines(Metronome ticker) {
            timeline.initTick = ticker.TicksTotal;
            wasBeatIncluded = IsBeatIncluded(timeline);

            if (SpriteRend != null) {
				SpriteRend.flipX = false;
				SpriteRend.flipY = false;
            }

            base.InitTimelines(ticker);
        }

        /// <summary>
        /// Advances the flip state once, exactly as an edge would.
        /// </summary>
        public override void InitTween() {
            if (SpriteRend != null) {
                if (flipX && flipY) {
                    // Range(0, 3) gives 0 to 2, plus 1, so the step is 1 to 3 and the state always
                    // changes. For example, state 2 with step 3 becomes 1, which sets both flipX
                    // and flipY.
                    lastState = (lastState + UnityEngine.Random.Range(0, 4 - 1) + 1) % 4;
                    SpriteRend.flipX = flipX && lastState < 2;
                    SpriteRend.flipY = flipY && lastState % 2 == 1;
                }
                else {
                    // With a single axis, the state toggles between unflipped and flipped.
                    lastState = (lastState + 1) % 2;
                    SpriteRend.flipX = flipX && lastState == 1;
                    SpriteRend.flipY = flipY && lastState == 1;
                }
            }
        }

        /// <summary>
        /// Runs every frame rather than every beat, so an edge is caught on the first frame after
        /// the window changes.
        /// </summary>
        protected override bool UpdateTween() {
            if (SpriteRend != null) {
                if ((flipX || flipY)) {
                    bool includeNegativeEdge = (onEdge == Edge.NegativeEdge || onEdge == Edge.BothEdges);
                    bool includePositiveEdge = (onEdge == Edge.PositiveEdge || onEdge == Edge.BothEdges);

                    if (includeNegativeEdge && wasBeatIncluded && !IsBeatIncluded(timeline) ||
                        includePositiveEdge && !wasBeatIncluded && IsBeatIncluded(timeline)) {
                        if (flipX && flipY) {
                            lastState = (lastState + UnityEngine.Random.Range(0, 4 - 1) + 1) % 4;
                            SpriteRend.flipX = flipX && lastState < 2;
                            SpriteRend.flipY = flipY && lastState % 2 == 1;
                        }
                        else {
                            lastState = (lastState + 1) % 2;
                            SpriteRend.flipX = flipX && lastState == 1;
                            SpriteRend.flipY = flipY && lastState == 1;
                        }
                    }

                    // Updated after the edge test, so each window change flips at most once.
                    wasBeatIncluded = IsBeatIncluded(timeline);
                }
            }

            return this.CanContinue();
        }

        protected override void ResetTimelines() {
            timeline.initTick = -1;
            wasBeatIncluded = false;
        }

        public override string ToString() {
            return "SpriteFlip";
        }
    }
}
