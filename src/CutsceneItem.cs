using UnityEngine;
using Cutscene;

/// <summary>
/// One thing on a cutscene panel (a character, a prop, a sound) with the tweens below it. The
/// tweens wait, posed at their start and switched off, until the panel shows the item on a beat;
/// then they register with the cutscene's ticker and play. The item can continue once every tween
/// has started and says it can continue.
/// </summary>
public class CutsceneItem : MonoBehaviour {
	private BaseCutsceneTween[] tweens;
	private CutsceneManager manager;

	public bool ShowingTweens { get; private set; }

	/// <summary>
	/// The ticker of the cutscene this item plays in, else the game's UI ticker.
	/// </summary>
	public Metronome Ticker {
		get {
			if (manager == null) {
				manager = GetComponentInParent<CutsceneManager>();
			}
			if (manager != null) {
				return manager.Ticker;
			}
			return GameStateManager.Get(false) != null ? GameStateManager.Get(false).UITicker : null;
		}
	}

	public bool CanContinue {
		get {
			if (!ShowingTweens) {
				return false;
			}
			for (int i = 0; i < tweens.Length; i++) {
				if (!tweens[i].Initialized || !tweens[i].CanContinue()) {
					return false;
				}
			}
			return true;
		}
	}

	private void Awake() {
		tweens = GetComponentsInChildren<BaseCutsceneTween>(true);
		for (int i = 0; i < tweens.Length; i++) {
			tweens[i].enabled = false;
			tweens[i].InitTween();
		}
	}

	public void ShowCutsceneItem() {
		ShowingTweens = true;
		for (int i = 0; i < tweens.Length; i++) {
			tweens[i].enabled = true;
		}
	}

	public void UpdateTweens() {
		if (!ShowingTweens) {
			return;
		}
		for (int i = 0; i < tweens.Length; i++) {
			tweens[i].Update();
		}
	}
}
