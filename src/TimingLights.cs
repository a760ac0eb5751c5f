/*
 * Fades a row of lights each frame from the game ticker's countdown and this object's own beat.
 * Start creates the beat, Play and Stop register it with the metronome, and Update writes each
 * light's alpha from FrameFunc.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimingLights : MonoBehaviour
{
    #region Public Class Variables
    public Image[] lights;
	#endregion

	#region Private Class Variables
	/// <summary>
	/// Created once in Start, so Play and Stop must not run before Start.
	/// </summary>
	private Metronome.Beat speedManagerTicker;
	#endregion

	#region Unity Events
	private void Start()
	{
		if(speedManagerTicker == null)
		{
			speedManagerTicker = new Metronome.Beat("TimingLights", Metronome.Rhythm.Semiquaver, Metronome.Rhythm.Semiquaver);
		}
    }

	private float FrameFunc(int i)
	{
		// The normalized time is scaled into eight steps, two per lit threshold.
		float countDownTime = GameStateManager.GetTicker().GetNormalizedTimeUntilTransition() * 8.0f;
		if(countDownTime > 0)
		{
			// Example: countdown 5.3 gives threshold 2, so lights 2 and above are lit; 5 is odd,
			// so alpha is 1.0 or 0.1 times half the beat's remaining time, with no 0.5 boost.
			bool isLightOn = i >= Mathf.FloorToInt(countDownTime / 2.0f) && Mathf.FloorToInt(countDownTime / 2.0f) >= 0;
			return (isLightOn ? 1.0f : 0.1f) * (Mathf.FloorToInt(countDownTime) % 2 == 1 ? speedManagerTicker.GetRemainingTime() / 2.0f : speedManagerTicker.GetRemainingTime() / 2.0f + (isLightOn ? 0.5f : 0.0f));
		}
		else
		{
			// With no countdown every light is dim, pulsing on alternate ticks.
			return 0.1f * (GameStateManager.GetTicker().TicksTotal % 2 == 0 ? speedManagerTicker.GetRemainingTime() / 2.0f : speedManagerTicker.GetRemainingTime() / 2.0f - 0.5f);
		}
	}

	public void Play()
	{
		speedManagerTicker.RegisterWithMetronome(null);
	}

	public void Stop()
	{
		speedManagerTicker.UnregisterWithMetronome();
	}

	private void Update()
	{
		if(lights.Length > 0)
		{
			Color temp = Color.white;
			for(int i = 0; i < lights.Length; ++i)
			{
				temp.a = FrameFunc(i);
				lights[i].color = temp;
			}
		}
	}
    #endregion
}
