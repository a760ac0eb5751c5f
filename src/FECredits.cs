/*
 * Slides the credits clipboard up to showY on activation and down to hideY on outro. When the
 * clipboard reports its final swipe, the game goes to the state named by the first activation
 * parameter, or to FECalendar if none was given. Intro and outro end only when the slide coroutine
 * finishes, and the clipboard stays locked while it moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameStates;

public class FECredits : GameState {
	#region Public Variables
	public ClipboardStack  clipboard;
	public TransformSlider continueBtn;
	public float showY;
	public float hideY = -800.0f;
	public float secondsToShow = 2f;
	public Ease.EaseTypes easing = Ease.EaseTypes.CircEaseInOut;

	protected Coroutine movementThread = null;
	#endregion

	/// <summary>
	/// Holds param[0].ToString(); when empty, OnFinalStrike goes to FECalendar.
	/// </summary>
	protected string returnState = string.Empty;

	#region GameState Functions
	public override void OnActivate (object[] param) {
		base.OnActivate (param);
		if (param.Length >= 1) {
			this.returnState = param [0].ToString ();
		} else {
			this.returnState = string.Empty;
		}

		this.clipboard.Init ();
		// Subscribed on each activation and removed in RequestOutro, which keeps one handler per
		// visit.
		this.clipboard.OnFinalSwipe += this.OnFinalStrike;

		this.StartMovingThread (showY);
		this.continueBtn.Play ();
	}

	/// <summary>
	/// Set the current state to play its outro.
	/// If the state does not have an outro, current state is set to outro.
	/// </summary>
	public override void RequestOutro()
	{
		this.continueBtn.Hide ();
		this.clipboard.OnFinalSwipe -= this.OnFinalStrike;
		this.StartMovingThread (this.hideY);

		base.RequestOutro ();
	}

	/// <summary>
	/// 1) stop movementThread if it is not null
	/// 2) start movement thread
	/// </summary>
	/// <param name="dest">float { the destination y position }</param>
	protected void StartMovingThread(float dest) {
		// Stopping the old slide keeps two coroutines from writing the position at once; the new
		// one starts from wherever the old one stopped.
		if (this.movementThread != null) {
			StopCoroutine (this.movementThread);
		}

		this.movementThread = StartCoroutine (MoveTowards (dest));
	}


	/// <summary>
	/// Moves the attached clipboard to yDest over secondsToShow seconds.
	/// Thread also sets movementThread to null before ending.
	/// 
	/// Starts from the current y so that clipboard can start on any y.
	/// </summary>
	/// <returns>IEnumerator</returns>
	/// <param name="yDest">float { y-level the clipboard will end with }</param>
	protected IEnumerator MoveTowards(float yDest) {
		this.clipboard.Lock = true;
		float yStart = this.clipboard.Rect.anchoredPosition.y;
		Vector2 newPos = this.clipboard.Rect.anchoredPosition;
		float timer = 0;
		while (timer < this.secondsToShow) {
			newPos.y = Mathf.Lerp (yStart, yDest, Ease.EnumToFunc(this.easing)(timer / this.secondsToShow, 0, 1, 1));
			this.clipboard.Rect.anchoredPosition = newPos;
			yield return 0;
			// Unscaled time lets the slide advance even when the time scale is zero.
			timer += Time.unscaledDeltaTime;
		}
		newPos.y = yDest;
		this.clipboard.Rect.anchoredPosition = newPos;
		// A null movementThread is what Update waits for before leaving INTRO or OUTRO.
		this.movementThread = null;
		this.clipboard.Lock = false;
	}

	public override void Update () {
		// Wait for movement to finish before changing status
		if (CurrentStatus == Status.INTRO || CurrentStatus == Status.OUTRO) {
			if (this.movementThread == null) {
				this.CurrentStatus = CurrentStatus == Status.INTRO ? GameState.Status.RUNNING : GameState.Status.FINISHED;
			}
			return;
		}
	}
	#endregion

	#region ClipboardStack Callbacks
	public void OnFinalStrike () {
		// Swipes made while the clipboard is still sliding are ignored.
		if (this.clipboard.Lock == false) {
			if (string.IsNullOrEmpty (this.returnState) == true) {
				GameStateManager.Get (false).GotoState ("FECalendar");
			} else {
				GameStateManager.Get (false).GotoState (this.returnState);
			}
		}
	}
	#endregion

	#region ToString
	public override string ToString() { return "FECredits"; }
	#endregion
}
