/*
 * Swaps the sprite for a random different one from spritesToFlip on every beat the tween receives;
 * InitTween shows the first sprite.
 */
using UnityEngine;

namespace Cutscene {
    /*
     * 	Randomly flips a sprite at the tick speed chosen
     */
    public class FlipbookCutsceneTween : BaseCutsceneTween {
		public TweenTimelineDefinition timeline = new TweenTimelineDefinition();

		public Metronome.Rhythm hitOnBeat = Metronome.Rhythm.Semibreve;
        public Sprite[] spritesToFlip = new Sprite[0];

        protected int lastSpriteIdx;
        protected int beatCounter;

		/// <summary>
		/// UpdateTween runs before base marks the tween initialized; here it only returns true.
		/// </summary>
		protected override void InitTimelines(Metronome ticker) {
			timeline.initTick = ticker.TicksTotal;
			this.UpdateTween();
			base.InitTimelines(ticker);
		}

		/// <summary>
		/// The step is drawn from 1 to Length - 1 (the upper bound of the int Range is exclusive),
		/// so with two or more sprites the same one never shows twice in a row. For example, with 4
		/// sprites, index 3 and step 2 give index 1. With one sprite, the index stays 0.
		/// </summary>
		public override void OnBeatCB(Metronome ticker) {
			if (spritesToFlip.Length > 0) {
				var nextSpriteIdx = UnityEngine.Random.Range(1, spritesToFlip.Length);
				lastSpriteIdx = (lastSpriteIdx + nextSpriteIdx) % spritesToFlip.Length;
				SpriteRend.sprite = spritesToFlip[lastSpriteIdx];
			}
		}

		protected override void ResetTimelines() {
			timeline.initTick = -1;
		}

		public override void InitTween() {
			lastSpriteIdx = 0;
			if (spritesToFlip.Length > 0) {
				SpriteRend.sprite = spritesToFlip[lastSpriteIdx];
			}
		}

		protected override bool UpdateTween() {
            return true;
        }

        public override string ToString() {
            return "FlipbookCutsceneTween";
        }
    }
}
