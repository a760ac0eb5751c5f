/*
 * Fades the sprite's colour from start to end, eased, while the timeline window is active. When
 * the window closes, the sprite is snapped to the end colour.
 */
using UnityEngine;

namespace Cutscene {
    /*
     * 	Linear tween for colors
     * */
    public class ColorCutsceneTween : BaseCutsceneTween {
		public Ease.EaseTypes easingFunc;
		public TweenTimelineDefinition timeline = new TweenTimelineDefinition();
		public Color start = Color.clear;
		public Color end = Color.white;

		/// <summary>
		/// Remembers that the previous update was inside the window, so the final snap to end
		/// happens once per exit.
		/// </summary>
		private bool wasIncluded = false;

		/// <summary>
		/// Anchors one-shot progress at the tick on which registration happened.
		/// </summary>
		protected override void InitTimelines(Metronome ticker) {
			base.InitTimelines(ticker);
			timeline.initTick = ticker.TicksTotal;
			wasIncluded = false;
        }

        protected override void ResetTimelines() {
            timeline.initTick = -1;
        }

        public override void InitTween() {
            if (SpriteRend != null) {
                SpriteRend.color = start;
            }
        }

        /// <summary>
        /// Inside the window the colour is lerped by eased progress. On the first update outside
        /// it, the colour is set to end, so a fade cut short between updates still finishes at end.
        /// </summary>
        protected override bool UpdateTween() {
            if (SpriteRend != null) {
                if (this.IsBeatIncluded(timeline)) {
                    SpriteRend.color = Color.Lerp(start, end, GetValue(easingFunc, GetInterpValue(timeline)));
                    wasIncluded = true;
                } else if (wasIncluded) {
                    SpriteRend.color = end;
                    wasIncluded = false;
                }
            }

            return this.CanContinue();
        }

        public override string ToString() {
			return "ColorTween";
		}
	}
}
