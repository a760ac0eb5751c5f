/*
 * Hub menu that zooms its pivot toward a chosen spot while fading to black, then opens the
 * calendar or the cutscene gallery. One timer drives everything: the intro counts it down from
 * duration to below zero, and the outro counts it up from zero to past duration. Each frame, the
 * fraction timer/duration sets the pivot's position, its scale and the blackout alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using GameStates;

public class FEHub : GameStates.GameState {
	public RectTransform pivot;
	public RectTransform repivot;
	public Ease.EaseTypes translateEase = Ease.EaseTypes.ExpoEaseInOut;
	public Ease.EaseTypes scaleEase = Ease.EaseTypes.ExpoEaseOut;
	public float duration = 1.5f;
	private float timer;
	private Vector2 target = new Vector2 ();
	public Vector2[] tagetPositions = new Vector2[0];

	public Vector2 fadeAtPercents = new Vector2 (0.7f, 0.95f);
	public Vector2 scaleRange = new Vector2 (1f, 3f);

	public Image blackout;
	private Color cachedColor = Color.black;		// r = g = b = 0, alpha needs to be changed.

	public bool IsAnimating() {
		// A false result is what Update uses to end the intro or the outro.
		return this.timer >= 0 && this.timer <= this.duration;
	}

	public void AssignTarget(int idx) {
		// SetTarget runs first because TargetPosition acts only while this state is RUNNING; it
		// restarts the timer at 0 for the outro. Index 0 passes -1, so the calendar reads progress
		// from the save data.
		this.SetTarget (idx);

		switch(idx) {
		case 0:
			GameStateManager.Get (false).GotoState ("FECalendar", -1);
			break;
		case 1:
			GameStateManager.Get (false).GotoState ("FECutsceneSelect");
			break;
		default:
			break;
		}
	}

	#region Private Functions
	private void SetTarget(int idx) {
		// Indices outside tagetPositions zoom toward the origin.
		if (idx >= 0 && idx < this.tagetPositions.Length) {
			this.TargetPosition (this.tagetPositions [idx]);
		} else {
			this.TargetPosition (Vector2.zero);
		}
	}

	private void TargetPosition(Vector2 newTarget) {
		if (this.CurrentStatus != Status.RUNNING) {
			return;
		}

		this.timer = 0;
		this.target = newTarget;
		this.pivot.anchoredPosition = this.target;
		this.repivot.anchoredPosition = -1 * this.target;
		this.pivot.localScale = new Vector3 (1, 1, 1);
	}
	#endregion

	#region GameState Functions
	public override void OnActivate (object[] param) {
		base.OnActivate (param);

		this.timer = this.duration;
		if (param.Length > 0) {
			this.SetTarget ((int)param [0]);
		} else {
			this.SetTarget (-1);
		}

		// Sound code
		if(Synthedestroyer.GetCurrentSong() != Synthedestroyer.SongEnum.title) {
			ChordLord.synthedestroyer.PlaySong (Synthedestroyer.SongEnum.title);
		}
	}

	public override void OnDeactivate () {
		// Color.black is opaque, so the next visit's intro starts from black.
		this.blackout.color = Color.black;
		base.OnDeactivate ();
	}

	public override void RequestOutro()
	{
		base.RequestOutro ();
	}

	public override void Update() {
		// Update Intro 
		switch (this.CurrentStatus) {
		case Status.INTRO:
			if (this.IsAnimating ()) {
				this.timer -= Time.deltaTime;
			} else {
				this.CurrentStatus = Status.RUNNING;
				return;
			}
			break;
		case Status.OUTRO:
			if (this.IsAnimating ()) {
				this.timer += Time.deltaTime;
			} else {
				this.CurrentStatus = Status.FINISHED;
				return;
			}
			break;
		default:
			if (!this.IsAnimating ()) {
				return;
			}
			break;
		}

		// Calculate Percentage
		float percentage = this.timer / this.duration;

		// Calculate Scale Size
		float scale = 1;
		// Scale is the larger end of scaleRange once the fraction reaches 1, and exactly 1 at or
		// below 0. In between it eases from the smaller end: range (1, 3) at fraction 0.5 gives 1
		// + 2 × ease(0.5).
		if (percentage >= 1) {
			scale = Mathf.Max(this.scaleRange.x, this.scaleRange.y);
		} else if (percentage > 0) {
			scale = Mathf.Min (this.scaleRange.x, this.scaleRange.y) + (Ease.EnumToFunc (this.scaleEase) (percentage, 0, 1, 1) * (Mathf.Max (this.scaleRange.x, this.scaleRange.y) - Mathf.Min (this.scaleRange.x, this.scaleRange.y)));
		}

		// Calculate blackout
		float alpha = Mathf.Clamp01 ((percentage - Mathf.Min (this.fadeAtPercents.x, this.fadeAtPercents.y)) / (Mathf.Max (this.fadeAtPercents.x, this.fadeAtPercents.y) - Mathf.Min (this.fadeAtPercents.x, this.fadeAtPercents.y)));

		// Move that pivot!
		float pivotPercent = Ease.EnumToFunc (this.translateEase) (percentage, 0, 1, 1);
		// Alpha is the clamped position of the fraction between the two fadeAtPercents. With (0.7,
		// 0.95), a fraction of 0.8 gives 0.4, anything under 0.7 gives 0, and 0.95 or more gives
		// 1.
		this.cachedColor.a = alpha;
		this.blackout.color = this.cachedColor;
		// The pivot sits on the target at fraction 0 and moves toward the origin as the eased
		// fraction rises.
		this.pivot.anchoredPosition = Vector2.Lerp (this.target, Vector2.zero, pivotPercent);
		this.pivot.localScale = new Vector3 (scale, scale, 1);
	}
	#endregion

	#region ToString
	public override string ToString ()  { return "FEHub"; }
	#endregion
}
