/*
 * Poses an object from an ordered list of steps, each with its own beat timeline. Every update
 * rebuilds position, rotation and scale from scratch out of the steps whose window is active.
 * Translation and rotation add up across steps; for scale, the last contributing step wins.
 * Position goes on this transform; rotation and scale go on the first child when one exists. Shake
 * steps pick random points inside the start/end range and move toward them by at most maxDelta per
 * update.
 */
using System;
using UnityEngine;

namespace Cutscene {
    /*
     * 	A more complicated Tween that can track translations, rotations and scale in local space
     * */
    public class TransformCutsceneTween : BaseCutsceneTween {
		[Serializable]
		public class TransformCutsceneTweenStep {
			public TweenTimelineDefinition timeline = new TweenTimelineDefinition();
			public Vector2 startOffset = Vector3.zero;
			public Vector2 endOffset = Vector3.zero;
			[Range(-180f, 180f)]
			public float startRotation = 0f;
			[Range(-180f, 180f)]
			public float endRotation = 0f;
			public Vector2 startScale = new Vector2(1f, 1f);
			public Vector2 endScale = new Vector2(1f, 1f);
			public Ease.EaseTypes easingFunc;
			public bool isShake = false;
			/// <summary>
			/// The largest change per update for shake steps, in units, degrees or scale.
			/// </summary>
			public float maxDelta = 0.1f;

			/// <summary>
			/// True if either offset is non-zero.
			/// </summary>
			public bool HasTranslation() {
				return (endOffset - Vector2.zero).sqrMagnitude > Mathf.Epsilon ||
					(startOffset - Vector2.zero).sqrMagnitude > Mathf.Epsilon;
			}

			public bool HasRotation() {
				return !Mathf.Approximately(startRotation, 0f) || !Mathf.Approximately(endRotation, 0f);
			}

			/// <summary>
			/// True if either scale is non-zero, so the default (1, 1) counts too, and such a step
			/// overwrites the scale of earlier steps.
			/// </summary>
			public bool HasScale() {
				return (endScale - Vector2.zero).sqrMagnitude > Mathf.Epsilon ||
					(startScale - Vector2.zero).sqrMagnitude > Mathf.Epsilon;
			}
		}

		/// <summary>
		/// Steps are applied in array order; the order matters because scale and shake translation
		/// replace the accumulated value instead of adding to it.
		/// </summary>
		public TransformCutsceneTweenStep[] TransSteps = new TransformCutsceneTweenStep[0];

		/// <summary>
		/// All steps share the same initTick; the pose is applied once before the tween goes live.
		/// </summary>
		protected override void InitTimelines(Metronome ticker) {
			for (int i = 0; i < TransSteps.Length; ++i) {
				TransSteps[i].timeline.initTick = ticker.TicksTotal;
			}
			this.UpdateTween();
			base.InitTimelines(ticker);
		}

		protected override void ResetTimelines() {
			for (int i = 0; i < TransSteps.Length; ++i) {
				TransSteps[i].timeline.initTick = -1;
			}
		}

		/// <summary>
		/// Builds the pose from the start values of steps whose run has not begun; all other steps
		/// contribute nothing.
		/// </summary>
		public override void InitTween() {
			Vector2 translation = new Vector2();
			float rotation = 0f;
			Vector2 scaling = new Vector2(1, 1);
			for (int i = 0; i < TransSteps.Length; i++) {
				if (IsBeatPrecluded(TransSteps[i].timeline)) {
					if (TransSteps[i].HasTranslation()) {
						translation += TransSteps[i].startOffset;
					}

					if (TransSteps[i].HasRotation()) {
						rotation += TransSteps[i].startRotation;
					}

					if (TransSteps[i].HasScale()) {
						//0 means not specified, it scales evenly
						if (Mathf.Approximately(TransSteps[i].startScale.y, 0f) && Mathf.Approximately(TransSteps[i].endScale.y, 0f)) {
							var startScale = Vector2.one * TransSteps[i].startScale.x;
							scaling = startScale;
						}
						else {
							scaling = TransSteps[i].startScale;
						}
					}
				}
			}

			// Only x and y are driven; the z position is kept.
			transform.localPosition = new Vector3(translation.x, translation.y, transform.localPosition.z);

			if (transform.childCount > 0) {
				//hack to be able to shake sprites relative to its parents
				var childTransform = transform.GetChild(0);
				childTransform.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);
				childTransform.localScale = new Vector3(scaling.x, scaling.y, transform.localScale.z);
			} else {
				transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);
				transform.localScale = new Vector3(scaling.x, scaling.y, transform.localScale.z);
			}
		}

		/// <summary>
		/// Steps outside their window add nothing, so translation and rotation fall back to zero.
		/// Scale is only written when some active step set it.
		/// </summary>
		protected override bool UpdateTween() {
			Vector2 translation = new Vector2();
			float rotation = 0f;
			Vector2 scaling = new Vector2(1, 1);
			bool scaleChanged = false;
			// Rotation and scale are posed on the first child when there is one (see below).
			var posed = transform.childCount > 0 ? transform.GetChild(0) : transform;

			float currentValue = 0f;
			for (int i = 0; i < TransSteps.Length; i++) {
				if (IsBeatIncluded(TransSteps[i].timeline)) {
					currentValue = GetInterpValue(TransSteps[i].timeline);
					currentValue = GetValue(TransSteps[i].easingFunc, currentValue);
					if (TransSteps[i].HasTranslation()) {
						if (!TransSteps[i].isShake) {
							// LerpUnclamped lets easing curves that overshoot 0 to 1 carry past
							// the end offset.
							translation += Vector2.LerpUnclamped(TransSteps[i].startOffset, TransSteps[i].endOffset, currentValue);
						} else {
							// Picks a random point in the start–end box, blends it toward
							// endOffset by progress, and moves there from the accumulated
							// translation by at most maxDelta. The result replaces the translation
							// rather than adding to it.
							var startingPoint = new Vector2(UnityEngine.Random.Range(TransSteps[i].startOffset.x, TransSteps[i].endOffset.x),
															UnityEngine.Random.Range(TransSteps[i].startOffset.y, TransSteps[i].endOffset.y));
							translation = Vector2.MoveTowards(translation,
															  Vector2.LerpUnclamped(startingPoint, TransSteps[i].endOffset, currentValue),
															  TransSteps[i].maxDelta);
						}
					}

					if (TransSteps[i].HasRotation()) {
						if (!TransSteps[i].isShake) {
							rotation += Mathf.LerpAngle(TransSteps[i].startRotation, TransSteps[i].endRotation, currentValue);
						} else {
							var startingPoint = UnityEngine.Random.Range(TransSteps[i].startRotation, TransSteps[i].endRotation);
							// Steps its part of the posed z angle (less the earlier steps' angle)
							// toward a random angle blended toward endRotation, by at most maxDelta
							// degrees.
							rotation += Mathf.MoveTowardsAngle(posed.localRotation.eulerAngles.z - rotation,
															   Mathf.LerpAngle(startingPoint, TransSteps[i].endRotation, currentValue),
															   TransSteps[i].maxDelta);
						}
					}

					if (TransSteps[i].HasScale()) {
						if (!TransSteps[i].isShake) {
							if (Mathf.Approximately(TransSteps[i].startScale.y, 0f) && Mathf.Approximately(TransSteps[i].endScale.y, 0f)) {
								var startScale = Vector2.one * TransSteps[i].startScale.x;
								var endScale = Vector2.one * TransSteps[i].endScale.x;
								scaling = Vector2.LerpUnclamped(startScale, endScale, currentValue);
							} else {
								scaling = Vector2.LerpUnclamped(TransSteps[i].startScale, TransSteps[i].endScale, currentValue);
							}
						} else {
							// Draws one random value for both axes, and a separate y only when the
							// y bounds differ. It blends toward a scale of 1 as progress reaches
							// 1, moving from the posed localScale by at most maxDelta.
							var starting1D = UnityEngine.Random.Range(TransSteps[i].startScale.x, TransSteps[i].endScale.x);
							var startingPoint = new Vector2(starting1D, starting1D);
							if (Mathf.Approximately(TransSteps[i].startScale.y, TransSteps[i].endScale.y) == false) {
								startingPoint.y = UnityEngine.Random.Range(TransSteps[i].startScale.y, TransSteps[i].endScale.y);
							}

							scaling = Vector2.MoveTowards(posed.localScale,
														  Vector2.LerpUnclamped(startingPoint, Vector2.one, currentValue),
														  TransSteps[i].maxDelta);
						}

						scaleChanged = true;
					}
				}
			}

			transform.localPosition = new Vector3(translation.x, translation.y, transform.localPosition.z);
			if (transform.childCount > 0) {
				//hack to be able to shake sprites relative to its parents
				var childTransform = transform.GetChild(0);
				childTransform.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);
				// Leaves the scale alone when no active step set it, so it keeps its last value.
				if (scaleChanged) {
					childTransform.localScale = new Vector3(scaling.x, scaling.y, transform.localScale.z);
				}
			} else {
				transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);
				if (scaleChanged) {
					transform.localScale = new Vector3(scaling.x, scaling.y, transform.localScale.z);
				}
			}


			return this.CanContinue();
		}

		public override string ToString() {
			return "TransTween";
		}
	}
}
