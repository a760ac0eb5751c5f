/*
 * Shows a speech bubble beside a grid cell and animates it through a fixed series of phases.
 * TryToInit probes the cell's neighbours to pick a free side, and SetSpeechBubbleDirection turns
 * that side into a sprite frame and a pivot offset. The ShowBubble and ShowValidatorBubble calls
 * set the icon, the text and both timers. Update then runs them as a state machine: bounceTimer
 * climbs to bounceMaxTime while animateIn is set, displayTimer counts down the text phase, and
 * bounceTimer falls back to zero to shrink the bubble away. Coroutines started from Update switch
 * from icon to text and swap in the next queued text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class SpeechRenderable : MonoBehaviour
{
	public OgmoRenderable speechBubbleSprite;

	public SpeechBubbleDirection speechBubbleDir;

	public Transform speechBubblePivot;

	public OgmoRenderable speechIconSprite;

	public bool animateIn = false;

	public TextMesh bubbleText;

	/// <summary>
	/// -1 marks idle. It rises from 0 to bounceMaxTime while the bubble grows in and falls back to
	/// 0 while it shrinks, and UpdateScale reads it as the animation progress.
	/// </summary>
	[ShowOnly][SerializeField] private float bounceTimer = -1.0f;
	public float bounceMaxTime = 1.5f;

	/// <summary>
	/// Counts down from displayMaxTime during the text phase; zero or below means there is no text
	/// phase, and -1 is the value used to cancel it.
	/// </summary>
	[ShowOnly][SerializeField] private float displayTimer = -1.0f;
	public float displayMaxTime = 1.0f;

	/// <summary>
	/// Holds the texts after the first valid one; at most the head is shown per display period,
	/// when UpdateText runs at half time.
	/// </summary>
	public Queue<string> textToShow = new Queue<string>();

	/// <summary>
	/// Starting scale for the eased text and pivot scale in the two coroutines.
	/// </summary>
	public float bubbleTextScale = 1.2f;

	public void OnDisable()
	{
		Reset();
	}

	/// <summary>
	/// Returns the bubble to idle: text hidden, icon shown, both timers at -1 and animateIn
	/// cleared, so UpdateScale uses progress 0. Runs from OnDisable and at the start of TryToInit.
	/// </summary>
	public void Reset ()
	{
		if ( bubbleText != null )
			bubbleText.gameObject.SetActive( false );

		speechIconSprite.SpriteRend.enabled = true;

		bounceTimer = -1.0f;
		displayTimer = -1.0f;
		animateIn = false;
		UpdateScale();
	}

	private void Start()
	{
		if( speechBubbleSprite == null )
		{
			Debug.LogError( "[TerminalRenderable::Start] - speechBubbleSprite unassinged!" );
		}

		if( speechIconSprite == null )
		{
			Debug.LogError( "[TerminalRenderable::Start] - speechIconSprite unassinged!" );
		}

		// The forced call applies the serialized direction's frame and pivot even though
		// speechBubbleDir already holds that value, which the unforced check would skip.
		speechBubbleSprite.ActiveSprite = 0;
		SetSpeechBubbleDirection( speechBubbleDir, true );
	}

	/// <summary>
	/// First tries every side while treating cells with renderables as blocked, then tries again
	/// ignoring renderables; returns false only when both passes fail, leaving the direction as it
	/// was.
	/// </summary>
	public bool TryToInit( LogicCell _cell )
	{
		Reset();

		if( !TryToAssignSpeechBubbleDir( _cell, false ) )
		{
			return TryToAssignSpeechBubbleDir( _cell, true );
		}

		return true;
	}

	protected bool TryToAssignSpeechBubbleDir( LogicCell _cell, bool ignoreRenderables )
	{
		// The order sets priority: north, then south, then west, then east. The north and south
		// probes test their diagonal neighbours first, so a free north-west cell wins over a free
		// north cell.
		if( TryToAssignSpeechBubblePosition( _cell.GetNeighbour( LogicCell.DirectionEnum.North ), SpeechBubbleDirection.North, ignoreRenderables, false ) 	||
			TryToAssignSpeechBubblePosition( _cell.GetNeighbour( LogicCell.DirectionEnum.South ), SpeechBubbleDirection.South, ignoreRenderables, false ) 	||
			TryToAssignSpeechBubblePosition( _cell.GetNeighbour( LogicCell.DirectionEnum.West ), SpeechBubbleDirection.West, ignoreRenderables, true ) 		||
			TryToAssignSpeechBubblePosition( _cell.GetNeighbour( LogicCell.DirectionEnum.East ), SpeechBubbleDirection.East, ignoreRenderables, true ) 			)
		{
			return true;
		}

		return false;
	}

	private bool TryToAssignSpeechBubblePosition( LogicCell atPosition, SpeechBubbleDirection dir, bool ignoreRenderables, bool justTestSelf )
	{
		if ( atPosition == null )
			return false;

		// Only the north and south probes recurse to their west and east neighbours, passing
		// justTestSelf so the recursion stops one level down; the ternary maps the vertical
		// direction to the matching diagonal.
		if( !justTestSelf )
		{
			if ( TryToAssignSpeechBubblePosition( atPosition.GetNeighbour( LogicCell.DirectionEnum.West ), dir == SpeechBubbleDirection.North ? SpeechBubbleDirection.NorthWest : SpeechBubbleDirection.SouthWest, ignoreRenderables, true ) )
			{
				return true;
			}

			if( TryToAssignSpeechBubblePosition( atPosition.GetNeighbour( LogicCell.DirectionEnum.East ), dir == SpeechBubbleDirection.North ? SpeechBubbleDirection.NorthEast : SpeechBubbleDirection.SouthEast, ignoreRenderables, true ) )
			{
				return true;
			}
		}

		// A cell is usable only if it has no logic and, unless ignoreRenderables is set, no
		// renderables; success sets the direction as a side effect.
		if ( !ignoreRenderables && atPosition.HasRenderables() )
			return false;

		if ( atPosition.HasLogic() )
			return false;

		SetSpeechBubbleDirection( dir );

		return true;
	}

	public void SetSpeechBubbleDirection( SpeechBubbleDirection dir )
	{
		SetSpeechBubbleDirection( dir, false );
	}

	protected void SetSpeechBubbleDirection( SpeechBubbleDirection dir, bool force )
	{
		if( force || dir != speechBubbleDir )
		{
			// The frame index is the enum value, so the bubble sprite's frames must follow the
			// order North = 0 through NorthWest = 7.
			speechBubbleSprite.Frame = (int)dir;

			// The pivot sits half a cell toward the chosen side; NorthEast gives (0.5, 0.5) and
			// West gives (-0.5, 0).
			Vector3 pivotPos = new Vector3();

			switch( dir )
			{
				case SpeechBubbleDirection.North:
					pivotPos.y = 0.5f;
					break;
				case SpeechBubbleDirection.NorthEast:
					pivotPos.x = 0.5f;
					pivotPos.y = 0.5f;
					break;
				case SpeechBubbleDirection.East:
					pivotPos.x = 0.5f;
					break;
				case SpeechBubbleDirection.SouthEast:
					pivotPos.x = 0.5f;
					pivotPos.y = -0.5f;
					break;
				case SpeechBubbleDirection.South:
					pivotPos.y = -0.5f;
					break;
				case SpeechBubbleDirection.SouthWest:
					pivotPos.x = -0.5f;
					pivotPos.y = -0.5f;
					break;
				case SpeechBubbleDirection.West:
					pivotPos.x = -0.5f;
					break;
				case SpeechBubbleDirection.NorthWest:
					pivotPos.x = -0.5f;
					pivotPos.y = 0.5f;
					break;
			}

			if( speechBubbleSprite.SpriteRend != null )
			{
				if( speechBubbleSprite.SpriteRend.sprite != null )
				{
					// Subtracting the sprite bounds centre puts the sprite's centre at pivotPos.
					// For a sprite centred at (0, 0.2) facing North, localPosition becomes (0,
					// 0.3, 0).
					Vector3 SpriteCenterOffset = (pivotPos - speechBubbleSprite.SpriteRend.sprite.bounds.center);
					SpriteCenterOffset.z = 0.0f;
					speechBubbleSprite.transform.localPosition = SpriteCenterOffset;
				}
				else
				{
					Debug.LogWarning( "[SpeechRenderable::SetSpeechBubbleDir] - Pivot for not assigned; sprite not assigned!", speechBubbleSprite.SpriteRend );
				}
			}

			if ( speechBubblePivot != null )
			{	
				speechBubblePivot.localPosition = pivotPos;
			}

			speechBubbleDir = dir;
		}

		// Runs even when the direction is unchanged, so every call ends any grow-in and re-applies
		// the scale.
		animateIn = false;
		UpdateScale();
	}

	private void UpdateScale()
	{
		if( speechBubblePivot == null)
		{
			return;
		}

		// Progress is bounceTimer over bounceMaxTime clamped to 0..1, so the idle value -1 counts
		// as 0. animateIn picks the growing curve, otherwise the shrinking one. Max keeps the
		// scale from going negative, and z stays 1.
		float newScale = 0;

		if( animateIn )
		{
			newScale = Mathf.Clamp01( bounceTimer / bounceMaxTime ).ElasticEaseOutIn( 0.0f, 1.0f, 2.0f ) * 2.0f;
		}
		else
		{
			newScale = Mathf.Clamp01( bounceTimer / bounceMaxTime ).ElasticEaseInOut( 0.0f, 1.0f, 2.0f ) * 2.0f;
		}

		Vector3 appliedScale = (Vector3.one * Mathf.Max( newScale, 0.0f ));
		appliedScale.z = 1.0f;
		speechBubblePivot.localScale = appliedScale; 
	}

	/// <summary>
	/// Started from Update once displayTimer crosses half of displayMaxTime. It stops at once if
	/// there is no text, nothing is queued, or the next text matches the current one. Otherwise it
	/// shows the next text and eases the text's scale until displayTimer reaches zero. With
	/// displayMaxTime 1, the progress 1 - timer/0.5 goes from 0 at timer 0.5 to 1 at timer 0.
	/// </summary>
	IEnumerator UpdateText()
	{
		if( bubbleText == null || textToShow.Count == 0 || bubbleText.text.Equals( textToShow.Peek() ) )
			yield break;

		bubbleText.text = textToShow.Dequeue();

		float currentScale = bubbleTextScale;
		float halfDisplayTime = (displayMaxTime / 2.0f);

		while( displayTimer > 0.0f )
		{
			currentScale = (1.0f - Mathf.Clamp01( displayTimer / halfDisplayTime )).BounceEaseOut( currentScale, (1.0f - currentScale), 1.0f );

			bubbleText.transform.localScale = Vector3.one * currentScale;
			yield return null;
		}
		bubbleText.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Started from Update on the frame the grow-in ends, for icon bubbles with text. It swaps the
	/// icon for the text and eases the pivot scale over the first quarter of the display time, then
	/// holds it until displayTimer drops to a quarter. With displayMaxTime 1 and displayTimer 0.9,
	/// progress is (1 - 0.9) / 0.25 = 0.4. Coroutines resume after Update, so this value overrides
	/// the one UpdateScale sets in the same frame.
	/// </summary>
	IEnumerator SwitchToText()
	{
		if( bubbleText == null )
			yield break;

		if( bubbleText != null )
		{
			bubbleText.gameObject.SetActive( true );
		}

		speechIconSprite.SpriteRend.enabled = false;


		if( speechBubblePivot == null )
			yield break;


		float quarterDisplayTime = displayMaxTime / 4.0f;
		float currentScale = bubbleTextScale;
		while( displayTimer > quarterDisplayTime )
		{
			currentScale = Mathf.Clamp01( (displayMaxTime - displayTimer) / quarterDisplayTime ).BounceEaseOut( currentScale, (1.0f - currentScale), 1.0f );

			speechBubblePivot.localScale = Vector3.one * currentScale;
			yield return null;
		}
		speechBubblePivot.localScale = Vector3.one;
	}

	/// <summary>
	/// Shows an icon bubble with optional text. The first non-empty text is stored but kept hidden
	/// until SwitchToText shows it after the grow-in, and later non-empty texts are queued. The
	/// queue is cleared only when texts is non-empty, and nothing is stored when bubbleText is
	/// null.
	/// </summary>
	public void ShowBubble( bool isGood, params string[] texts )
	{
		int selection = ( isGood ) ? (int)SpeechBubbleMode.GOOD : (int)SpeechBubbleMode.BAD;

		speechIconSprite.ActiveSprite = selection;
		speechIconSprite.SetFrameRandomly();
	
		animateIn = true;
		bounceTimer = 0.0f;

		bool textToBeShown = false;
		if ( texts.Length > 0 )
		{
			textToShow.Clear();

			for (int i = 0; i < texts.Length; ++i )
			{
				if ( bubbleText != null && !string.IsNullOrEmpty( texts[i] ) )
				{
					textToBeShown = true;
					bubbleText.gameObject.SetActive( false );
					bubbleText.text = texts[i];

					for ( int j = (i+1); j < texts.Length; ++j )
					{
						if ( !string.IsNullOrEmpty( texts[ j ] ) )
							textToShow.Enqueue( texts[j] );
					}

					break; // grab first valid bit of text.
				}
			}
		}

		// With no valid text, the text phase is cancelled, as for a validator bubble.
		if ( textToBeShown )
			displayTimer = displayMaxTime;
		else
			displayTimer = -1.0f;

		speechIconSprite.SpriteRend.enabled = true;
	}

	/// <summary>
	/// Shows a text-only bubble. ActiveSprite -1 keeps Update from starting SwitchToText, so the
	/// first non-empty text and the hidden icon take effect at once. With no valid text,
	/// displayTimer and the icon's enabled state keep their previous values.
	/// </summary>
	public void ShowBubble( params string[] texts )
	{
		speechIconSprite.ActiveSprite = -1;

		animateIn = true;
		bounceTimer = 0.0f;

		if ( texts.Length > 0 )
		{
			textToShow.Clear();

			for (int i = 0; i < texts.Length; ++i )
			{
				if ( bubbleText != null && !string.IsNullOrEmpty( texts[i] ) )
				{
					speechIconSprite.SpriteRend.enabled = false;
					displayTimer = displayMaxTime;
					bubbleText.gameObject.SetActive( true );
					bubbleText.text = texts[i];

					for ( int j = (i+1); j < texts.Length; ++j )
					{
						if ( !string.IsNullOrEmpty( texts[ j ] ) )
							textToShow.Enqueue( texts[j] );
					}

					break; // grab first valid bit of text.
				}
			}
		}
	}

	/// <summary>
	/// Shows only an icon: displayTimer -1 makes Update go straight from the grow-in to the shrink.
	/// </summary>
	public void ShowValidatorBubble( bool isValid )
	{	
		speechIconSprite.ActiveSprite = ( isValid ) ? (int)SpeechBubbleMode.VALIDATOR_GOOD : (int)SpeechBubbleMode.VALIDATOR_BAD;

		animateIn = true;
		bounceTimer = 0.0f;
		displayTimer = -1.0f;


		if( bubbleText != null )
		{
			bubbleText.gameObject.SetActive( false );
		}

		speechIconSprite.SpriteRend.enabled = true;
	}

	private void Update()
	{
		// The phases run in order: grow while animateIn is set and bounceTimer is below max, count
		// down displayTimer, shrink while animateIn is off, then clear animateIn without touching
		// the scale. When the display ends with animateIn still set, the last branch clears it and
		// the next frame starts the shrink.
		if( bounceTimer < bounceMaxTime && animateIn )
		{
			// Checked before the timer advances, so the coroutine starts exactly once, on the
			// frame that reaches bounceMaxTime.
			if ( (bounceTimer + Time.deltaTime) >= bounceMaxTime && displayTimer > 0.0f && speechIconSprite.ActiveSprite != -1 )
			{
				StartCoroutine( SwitchToText() );
			}

			bounceTimer = Mathf.Min( bounceTimer + Time.deltaTime, bounceMaxTime );
		}
		else if( displayTimer > 0.0f )
		{
			// Compares before and after the decrement, so UpdateText starts once, on the frame
			// displayTimer crosses half of displayMaxTime.
			bool textUpdatePending = displayTimer > displayMaxTime / 2.0f;
			displayTimer -= Time.deltaTime;
			if ( textUpdatePending && displayTimer <= displayMaxTime / 2.0f )
			{
				StartCoroutine( UpdateText() );
			}
		}
		else if( bounceTimer > 0.0f && !animateIn )
		{
			bounceTimer = Mathf.Max( bounceTimer - Time.deltaTime, 0.0f );
		}
		else if( bounceTimer > -1.0f )
		{
			animateIn = false;
			return;
		}

		UpdateScale();
	}

	public bool IsAnimating()
	{
		// Stays true through the display phase, because animateIn remains set until the countdown
		// ends.
		return animateIn || bounceTimer > 0.0f;
	}

	public enum SpeechBubbleDirection
	{
		North = 0,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		NorthWest
	}
}
