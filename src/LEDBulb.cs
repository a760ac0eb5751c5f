using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bulb of an LED display. Light turns it fully on for one message tick (speed seconds) and
/// then lets it fade back to the unlit colour over fadeTime; lighting it again restarts the tick.
/// </summary>
[RequireComponent(typeof(Image))]
public class LEDBulb : MonoBehaviour
{
	public Color litColor = Color.red;
	public Color unlitColor = new Color(0.25f, 0f, 0f, 1f);
	public float fadeTime = 0.2f;

	private Image image;
	private float holdTimer;
	private float fadeTimer;

	public void Light(float speed)
	{
		holdTimer = speed;
		fadeTimer = fadeTime;
		Bulb.color = litColor;
	}

	private Image Bulb
	{
		get
		{
			if (image == null)
			{
				image = GetComponent<Image>();
			}
			return image;
		}
	}

	private void Update()
	{
		if (holdTimer > 0f)
		{
			holdTimer -= Time.deltaTime;
		}
		else if (fadeTimer > 0f)
		{
			fadeTimer -= Time.deltaTime;
			Bulb.color = Color.Lerp(unlitColor, litColor, fadeTime > 0f ? Mathf.Clamp01(fadeTimer / fadeTime) : 0f);
		}
	}
}
