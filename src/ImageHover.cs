using UnityEngine;

public class ImageHover : MonoBehaviour
{
	// NOTE:
	// This assumes that the image is anchored at center
	public RectTransform target;
	public Vector2 repivot = new Vector2(0, 0);
	public float duration = 1.0f;
	public Ease.EaseTypes easeFunc = Ease.EaseTypes.CubicEaseInOut;

	private float timer;

	// Update is called once per frame
	void Update()
	{
		// A zero duration would make the wrap loop below spin forever, so the hover stops instead.
		if(Mathf.Approximately(duration, 0.0f))
			return;

		timer += Time.deltaTime;
		while(timer >= duration * 2.0f)
			timer -= duration * 2.0f;

		// timer/duration runs 0..2 over one cycle, so t goes up 0..1 then down again.
		float t = Mathf.PingPong(timer / duration, 1.0f);
		target.anchorMin = Vector2.Lerp(Vector2.zero, repivot, Ease.EnumToFunc(easeFunc)(t, 0.0f, 1.0f, 1.0f));
		target.anchorMax = Vector2.Lerp(Vector2.one, Vector2.one + repivot, Ease.EnumToFunc(easeFunc)(t, 0.0f, 1.0f, 1.0f));
	}
}
