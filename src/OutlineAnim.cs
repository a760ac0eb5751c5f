/*
 * Plays a one-shot outline animation on a UI Graphic. After an optional delay it drives alpha
 * through a curve while easing scale back to one and rotation back to identity. Play arms a
 * countdown timer that Update consumes until it reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class OutlineAnim : MonoBehaviour
{
	protected Graphic myGraphic;
	protected Graphic MyGraphic
	{
		get
		{
			if(myGraphic == null)
				myGraphic = GetComponent<Graphic>();
			return myGraphic;
		}
	}
	[SerializeField]
    protected bool isPlaying;
    public float offset;
	public float duration = 0.75f;
    public AnimationCurve alphaCurve = new AnimationCurve();

	protected Vector3 startScale = Vector3.one;
	protected Quaternion startRotation = Quaternion.identity;
	protected Color cachedColor;
	protected float timer;

	public void Play()
	{
        isPlaying = true;
		// Adding offset delays the visible motion: with duration 0.75 and offset 0.25 the timer
		// starts at 1.0, and t stays 0 until the timer drops below 0.75.
		timer = (duration + offset);
        cachedColor.a = alphaCurve.Evaluate(0.0f);
		MyGraphic.color = cachedColor;
	}

	// Use this for initialization
	void Start()
	{
		startScale = transform.localScale;
		startRotation = transform.localRotation;
		cachedColor = MyGraphic.color;
		if(isPlaying)
			Play();
	}

	// Update is called once per frame
	void Update()
	{
		if(duration <= 0.0f || timer <= 0.0f || !isPlaying)
		{
			isPlaying = false;
			return;
		}

		timer -= Time.deltaTime;

		float t = 1.0f - Mathf.Clamp01(timer / duration);
        cachedColor.a = alphaCurve.Evaluate(t);
		MyGraphic.color = cachedColor;

		transform.localScale = Vector3.Lerp(startScale, Vector3.one, t);
		transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.identity, t);
	}
}
