/*
 * A hold-to-skip button for cutscenes. Holding the pointer fills the target image over
 * skipDuration; releasing or leaving drains it five times faster. Once full, it fades the blackout
 * in while flashing the image, then calls EndCutscene on the state. All timing uses unscaled time,
 * so a paused time scale does not stall it.
 */
using GameStates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkipButton : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler
{
	private bool dragging;

	public float skipDuration = 1.5f;
	public Image target;
	public CanvasGroup blackout;
	public float fadeDuration = 0.75f;
	private float timer;
	private float fadeTimer = -1f;
	private bool triggered;
	public FECutscene state;

	private void OnEnable() {
		timer = 0f;
		triggered = false;
		target.fillAmount = 0f;
		blackout.alpha = 0f;
	}

	public void OnPointerDown(PointerEventData eventData) {
		if (!triggered) {
			dragging = true;
		}
	}

	public void OnPointerExit(PointerEventData eventData) {
		if (!triggered) {
			dragging = false;
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (!triggered) {
			dragging = false;
		}
	}

	/// <summary>
	/// The first held frame jumps the timer to a quarter of skipDuration. With 1.5, it starts at
	/// 0.375 and needs 1.125 more seconds of holding. Draining from 1.0 takes 0.2 seconds.
	/// </summary>
	private void Update() {
		if (!GameStateManager.IsInCutscene())
		{
			return;
		}
		if (triggered) {
			fadeTimer -= Time.unscaledDeltaTime;

			// The 0.1 offset delays the start of the fade slightly; with the defaults, alpha is 0
			// for the first frames and rises as fadeTimer falls.
			blackout.alpha = 1f - Mathf.Clamp01((fadeTimer + 0.1f) / fadeDuration);

			float colorToggleInterval = fadeDuration / 5f;
			// The image toggles between green and white every fadeDuration / 5 seconds, which is
			// 0.15 with the default.
			target.color = (fadeTimer % (colorToggleInterval * 2f) > colorToggleInterval) ? Color.green : Color.white;
			if (fadeTimer <= 0) {
				state.EndCutscene();
			}
			return;
		} else if (dragging) {
			// A timer of 0 means a fresh press, so the head start applies.
			if (Mathf.Approximately(0f, timer)) {
				timer = skipDuration * 0.25f;
			} else {
				timer += Time.unscaledDeltaTime;
			}
		} else {
			timer = Mathf.Max(timer - Time.unscaledDeltaTime * 5, 0);
		}

		if (timer >= skipDuration) {
			dragging = false;
			triggered = true;
			timer = 0f;
			fadeTimer = fadeDuration;
		} else if (!triggered) {
			target.color = Color.white;
			target.fillAmount = Mathf.Clamp01(timer / skipDuration);
		}
	}
}
