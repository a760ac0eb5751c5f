/*
 * Shows the level's remaining time as a mask image's fill, starting full and following
 * GameStateManager's normalized value while the game runs.
 */
using UnityEngine;

public class TimeRemainingBar : MonoBehaviour
{
	public UnityEngine.UI.Image maskImage;

	void Start ()
	{
		// Check for state.  This is only used in the game state.
		if (maskImage == null || GameStateManager.Get(false) == null)
		{
			GameStateManager.LogError("Unable to find GameState or maskImage for the time remaining bar " + gameObject.name + "!  Disabling...");
			gameObject.SetActive(false);
			return;
		}
		maskImage.fillAmount = 1.0f;
	}

	public void Update()
	{
		// Outside the running state, the last fill stays.
		if(GameStateManager.IsInGameRunning())
		{
			maskImage.fillAmount = GameStateManager.Get(false).TimeRemainingNormalized;
		}
	}
}
