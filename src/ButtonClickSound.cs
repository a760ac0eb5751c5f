/*
 * Plays one clip when a pointer presses the button and another when it is released, both through a
 * single AudioSource at the global SFX volume. The down flag pairs the events, so a release sounds
 * only after a press.
 */
using FMOD;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ButtonClickSound : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{
	public AudioSource source = null;
	public AudioClip buttonDown = null, buttonUp = null;
	private bool down = false;

    public void OnPointerDown(PointerEventData eventData)
    {
		if (down == false)
		{
			PlayClip(buttonDown);
			down = true;
		}
    }

	public void OnPointerUp(PointerEventData eventData)
	{
		if (down == true)
		{
			PlayClip(buttonUp);
			down = false;
		}
	}

	void PlayClip(AudioClip clip)
	{
		// With no source, no clip or no GameStateManager, nothing plays, but the down flag still
		// toggles.
		if (source != null && clip != null && GameStateManager.Get(false) != null)
		{
			source.volume = GameStateManager.GetGlobalSfxVolume();
			source.clip = clip;
			source.Play();
		}
    }
}
