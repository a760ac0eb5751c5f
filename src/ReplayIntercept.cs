/*
 * Shows a fading marker where the pointer is pressed, or where a replay says it was. Each frame,
 * Update lowers the marker's alpha and places the marker while the button is held. If
 * GameStateManager's replays are recording, it also records the pointer. During playback,
 * AssignFromReplay places the marker instead. UpdateClickPositions turns alpha into color, scale
 * and, on the results screen, a fast-forward overlay's anchors, caches them in the ClickPosition
 * and pushes them to the images. Only the first entry of clickPositions is driven.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ReplayIntercept : MonoBehaviour
{
	[Serializable]
	public class ClickPosition
	{
		public Image target = null;
		public Image ffwd = null;

		[HideInInspector]
		public float alpha = 0.0f;
		[HideInInspector]
		public Color cachedColor = new Color(1f, 1f, 1f, 0f);
		[HideInInspector]
		public Vector3 scale = new Vector3(1f, 1f, 1f);

		[HideInInspector]
		public Vector2 cachedFFWDPosTL = new Vector2();
		[HideInInspector]
		public Vector2 cachedFFWDPosBR = new Vector2();
		[HideInInspector]
		public Color cachedFFWDColor = new Color(1f, 1f, 1f, 0f);

		public void Update()
		{
			// Set important render data.
			target.rectTransform.localScale = scale;
			target.color = cachedColor;
			if (ffwd != null)
			{
				ffwd.rectTransform.anchorMin = cachedFFWDPosTL;
				ffwd.rectTransform.anchorMax = cachedFFWDPosBR;
				ffwd.color = cachedFFWDColor;
			}
		}
	}

	public ClickPosition[] clickPositions = new ClickPosition[5];
	public float alphaMax = 0.4f;
	public float alphaDecay = 0.3f;
	public Vector2 scaleRange = new Vector2(0.75f, 1.0f);
	public Ease.EaseTypes scaleEase = Ease.EaseTypes.ExpoEaseOut;
	public Ease.EaseTypes fastForwardHideFunc = Ease.EaseTypes.CircEaseInOut;
	public bool showOnRecord = true;

	public void Start()
	{
		if (clickPositions.Length > 0)
		{
			UpdateClickPositions();
		}
	}

	private void UpdateClickPositions()
	{
		int range = 1;
		// range 1 limits the pass to clickPositions[0].
		for (int i = 0; i < range; i++)
		{
			ClickPosition current = clickPositions[i];

			// Cache calculations.
			current.cachedColor = Color.white;
			// An alpha of 1 gives an opacity of 0.4 with the default alphaMax.
			current.cachedColor.a = (Mathf.Clamp01(current.alpha) * alphaMax);
			// The scale is the eased alpha mapped into scaleRange, which is 0.75 to 1 by default.
			current.scale = Vector3.one * (Mathf.Lerp(scaleRange.x, scaleRange.y, Ease.EnumToFunc(scaleEase)(current.alpha, 0.0f, 1.0f, 1.0f)));

			// Update FFWD View for EOG Screen.
			if (current.ffwd != null && GameStateManager.IsInGameResults() && GameStates.IGResults.Get() != null && !GameStates.IGResults.Get().IsDoneSequence())
			{
				var anchorDelta = Ease.EnumToFunc(fastForwardHideFunc)(current.alpha, 0.0f, 1.0f, 1.0f);
				// As the eased value goes from 0 to 1, the overlay opens from a point at (0.5,
				// 0.5) out to anchors (0, 1) and (1, 2). It shows at half the marker's opacity
				// only while results are still sequencing and is cleared otherwise.
				current.cachedFFWDPosTL.Set(Mathf.Lerp(0.5f, 0.0f, anchorDelta), Mathf.Lerp(0.5f, 1.0f, anchorDelta));
				current.cachedFFWDPosBR.Set(Mathf.Lerp(0.5f, 1.0f, anchorDelta), Mathf.Lerp(0.5f, 2.0f, anchorDelta));
				current.cachedFFWDColor = Color.white;
				current.cachedFFWDColor.a = (Mathf.Clamp01(current.alpha) / 2.0f) * alphaMax;
			}
			else
			{
				current.cachedFFWDColor = Color.clear;
			}

			// Process.
			current.Update();
		}
	}

	public void AssignFromReplay(Vector2 normPosition)
	{
		GameStateManager gsManager = GameStateManager.Get(true);
		if (gsManager == null || gsManager.replays == null || gsManager.replays.IsReplaying() == false || clickPositions.Length <= 0)
			return;

		// Converts the stored screen fractions back to pixels, the inverse of
		// ReplayManager.RecordInput.
		Vector2 screenPos = new Vector2(normPosition.x * Screen.width, normPosition.y * Screen.height);
		clickPositions[0].target.rectTransform.anchoredPosition = screenPos;
		clickPositions[0].alpha = 1.0f;
	}

	/// <summary>
	/// Decay uses unscaled time, so the marker fades even at a time scale of 0; from 1 at an
	/// alphaDecay of 0.3 it takes about 3.3 seconds.
	/// </summary>
	private void Update()
	{
		// Decay numbers.
		if(clickPositions[0].alpha > 0.0f)
			clickPositions[0].alpha -= (Time.unscaledDeltaTime * alphaDecay);

		// Add new points.
		if (Input.GetMouseButton(0))
		{
			GameStateManager gsManager = GameStateManager.Get(true);
			// Input is recorded on every frame the button is held, not only on the press.
			if (gsManager != null && gsManager.replays != null && gsManager.replays.IsRecording())
			{
				// We're recording, so this is the trigger.
				gsManager.replays.RecordInput(Input.mousePosition);
			}
			
			// With showOnRecord set, the marker shows on any press, whether or not recording is
			// on.
			if (showOnRecord)
			{
				// Show visual feedback.
				clickPositions[0].target.rectTransform.anchoredPosition = Input.mousePosition;
				clickPositions[0].alpha = 1.0f;
			}
		}

		UpdateClickPositions();
	}
}
