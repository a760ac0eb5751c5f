using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cutscene of the gallery. Reset shows it as playable once the save has unlocked it, and
/// behind its locked cover otherwise. Its button calls FECutsceneSelect.PlayCutscene with the
/// listing's index (0 Intro ... 5 BadEnding).
/// </summary>
public class CutsceneListing : MonoBehaviour {
	public GameStateManager.UnlockedCutscenesEnum cutscene;
	[SerializeField]
	private Button button;
	[SerializeField]
	private GameObject lockedCover;

	public void Reset() {
		bool unlocked = GameStateManager.Get(false).saveData.IsCutsceneUnlocked(cutscene);
		button.interactable = unlocked;
		lockedCover.SetActive(!unlocked);
	}
}
