/*
 * Lets one input at a time claim a screen area. When enabled, it registers with the first
 * InputManager found, and that manager calls Listen for each input every frame. An idle listener
 * takes the first TRIGGERED input whose position is inside aoi, then follows that input id until
 * it is no longer active. ScreenPos returns the last followed position, clamped to the area's
 * corners.
 */
using UnityEngine;
using System;
using GameStates;

public class InputListener : ScriptableObject
{
	[Serializable]
	public class AreaOfInterest
	{
		[SerializeField]
		protected Vector2		topLeft;
		[SerializeField]
		protected Vector2		bottomRight;
		
		[SerializeField]
		private Transform		worldToLocalMtx;
		
		/// <summary>
		/// The default bounds are infinite, so every point is in the area and ScreenPos clamps
		/// nothing.
		/// </summary>
		public AreaOfInterest()
		{
			topLeft.x		= Mathf.NegativeInfinity;
			topLeft.y		= Mathf.Infinity;
			bottomRight.x	= Mathf.Infinity;
			bottomRight.y	= Mathf.NegativeInfinity;
		}
		public AreaOfInterest( Transform w2l )
		{
			topLeft.x		= Mathf.NegativeInfinity;
			topLeft.y		= Mathf.Infinity;
			bottomRight.x	= Mathf.Infinity;
			bottomRight.y	= Mathf.NegativeInfinity;
			worldToLocalMtx	= w2l;
		}
		public AreaOfInterest( float tlx, float tly, float brx, float bry )
		{
			topLeft.x		= tlx;
			topLeft.y		= tly;
			bottomRight.x	= brx;
			bottomRight.y	= bry;
		}
		/// <summary>
		/// With a transform, the stored corner is mapped from local to world space. IsInArea does
		/// the reverse: it maps the point into local space and compares it with the raw corners.
		/// </summary>
		public Vector2 TopLeft
		{
			get
			{
				if( worldToLocalMtx != null )
				{
					Vector3 v = new Vector3( topLeft.x, topLeft.y );
					v =  worldToLocalMtx.localToWorldMatrix.MultiplyPoint3x4( v );
					return new Vector2( v.x, v.y );
				}
				return topLeft;
			}
		}
		public Vector2 BottomRight
		{
			get
			{
				if( worldToLocalMtx != null )
				{
					Vector3 v = new Vector3( bottomRight.x, bottomRight.y );
					v =  worldToLocalMtx.localToWorldMatrix.MultiplyPoint3x4( v );
					return new Vector2( v.x, v.y );
				}
				return bottomRight;
			}
		}
		public bool IsInArea( Vector2 point )
		{
			Vector3 v = new Vector3( point.x, point.y );
			if( worldToLocalMtx != null )
			{
				v =  worldToLocalMtx.worldToLocalMatrix.MultiplyPoint3x4( v );
			}
			// The top-left corner has the larger y. E.g. an area from (0,10) to (5,0) holds (2,3)
			// but not (2,11).
			return ( v.x >= topLeft.x && v.x <= bottomRight.x ) && ( v.y <= topLeft.y && v.y >= bottomRight.y );
		}
	}
	public AreaOfInterest	aoi				= new AreaOfInterest();
	protected int			activeInputId	= -1;
	public int ActiveInputId
	{
		get
		{
			return activeInputId;
		}
	}
	public bool IsActive()
	{
		return activeInputId != -1;
	}
	protected Vector2		prevScreenPos;
	public Vector2 ScreenPos
	{
		get
		{
			return new Vector2( Mathf.Clamp( prevScreenPos.x, aoi.TopLeft.x, aoi.BottomRight.x ), Mathf.Clamp( prevScreenPos.y, aoi.BottomRight.y, aoi.TopLeft.y ) );
		}
	}
	/// <summary>
	/// InputManager overwrites this with the input state's name after each Listen call; it is only
	/// shown by ToString.
	/// </summary>
	public string secretMsg = string.Empty;
	public void Listen( InputManager.GameInput input )
	{
		if( IsActive() )
		{
			// Inputs with other ids are ignored while one is followed, so a listener tracks a
			// single finger.
			if( activeInputId == input.inputId )
			{
				// Continue to follow input
				prevScreenPos = input.screenPos;
				// The position is stored before Reset, so ScreenPos keeps the release point after
				// the input ends.
				if( !input.isActive() )
				{
					// Is no longer
					Reset();
				}
			}
		}
		else if( input.state == InputManager.GameInput.eInputState.TRIGGERED )
		{
			// We have a NEW input!
			if( aoi.IsInArea( input.screenPos ) )
			{
				// Well we have an input that is in our area!
				activeInputId = input.inputId;
				prevScreenPos = input.screenPos;
			}
		}

		// Otherwise, the area has already used a finger
	}
	private void Reset()
	{
		activeInputId = -1;
	}
	private void OnEnable()
	{
		Reset();
		InputManager[] managers = FindObjectsOfType<InputManager>();
		// Logs an error unless exactly one manager exists, but still registers with the first one
		// if any are found.
		if( managers.Length != 1 )
		{
			Debug.LogError( "There is an impolite number of managers on this project!  (That's " + managers.Length + ")" );
		}
		
		if( managers.Length > 0 )
		{
			managers[0].RegisterListener( this );
		}
	}
	private void OnDisable()
	{
		// Drops any followed input, so it is not picked up again after re-enabling.
		Reset();
		InputManager[] managers = FindObjectsOfType<InputManager>();
		// With several managers, the listener is unregistered from the first one, where OnEnable registered it.
		if( managers.Length > 1 )
		{
			Debug.LogError( "There is an impolite number of managers on this project!  (That's " + managers.Length + ")" );
		}
		if( managers.Length > 0  )
		{
			managers[0].UnregisterListener( this );
		}
	}
	public override string ToString()
	{
		return string.Format( "[InputListener:{0}] - {1} at {2} : {3}", activeInputId, IsActive() ? "Is active" : "Is NOT active", ScreenPos.ToString(), secretMsg );
	}
}
