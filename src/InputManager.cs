using UnityEngine;
using System;
using System.Collections.Generic;
using GameStates;

public class InputManager : MonoBehaviour
{
	#region Public_Classes
	[Serializable]
	public class GameInput
	{
		#region Public_Member_Vars
		public int		inputId;				// index of input (who cares what finger is used?)
		public Vector2	screenPos;				// screen coordinates of touch
		public Vector3	impactPos;				// world coordinates of impact
		public bool		isStale;				// is this a valid input?
		public Transform selectedObject;		// object touched
		/// <summary>
		/// A bit flag: bit 1 means the input is held, and bit 0 means this frame's change.
		/// TRIGGERED is 3 and RELEASED is 1.
		/// </summary>
		public enum eInputState
		{
			UP			= 0,	// Not actively touching
			RELEASED	= 1,	// Finger lifted from screen since we last checked
			DOWN		= ( 1 << 1 ),	// Actively touching
			TRIGGERED	= ( 1 << 1 ) + ( 1 << 0 )	// Finger placed down since we last checked
		};
		public eInputState	state;					// input state
		#endregion // Public_Member_Vars

		#region Public_Functions
		public GameInput()
		{
			inputId			= -1;
			screenPos		= new Vector2( 0, 0 );
			impactPos		= new Vector3( 0, 0, 0 );
			state			= eInputState.UP;
			isStale			= false;
		}
		public override string ToString()
		{
			return string.Format( "[GameInput] <ID:{0}> <POS:{1}> <IMPACT:{2}> <STALE:{3}> <SO:{4}> <STATE:{5}>", inputId, screenPos.ToString(), impactPos.ToString(), isStale, selectedObject, state.ToString() );
		}
		public void updateWithTouch( Touch touch )
		{
			inputId             = touch.fingerId;
			// Despite its name, screenPos holds a world point from the main camera.
			screenPos           = ( Vector2 )( Camera.main.ScreenToWorldPoint( touch.position ) );
			state               = isActive() ? eInputState.DOWN : eInputState.TRIGGERED;
			isStale     = false;
		}

		public void invalidate()
		{
			state				= isActive() ? eInputState.RELEASED : eInputState.UP;
			isStale				= false;
			selectedObject		= null;
		}
		#endregion // Public_Functions
		// For use on pc or if you just wanna fake it doesn't present ids
		public void updateManual( Vector2 input, bool isDown )
		{
			inputId				= 0;
			screenPos			= ( Vector2 )( Camera.main.ScreenToWorldPoint( input ) );
			state				= isDown ? ( isActive() ? eInputState.DOWN : eInputState.TRIGGERED ) : ( isActive() ? eInputState.RELEASED : eInputState.UP );
			isStale				= false;
		}
		/// <summary>
		/// Marks the input stale until an update this frame clears the flag. Stale input that still
		/// holds an object is logged and invalidated.
		/// </summary>
		public void preFrame()
		{
			if( isStale && selectedObject != null ) // then we have a problem
			{
				GameStateManager.Log( ToString(), null	);
				GameStateManager.LogError( "Found a stale input on preFrame!  Should this happen?", null	);
				invalidate();
			}
			isStale = true;
		}
		public bool isActive()
		{
			return state == eInputState.DOWN || state == eInputState.TRIGGERED;
		}
	}
	#endregion // Public_Classes

	#region Public_Variables
	public GameInput[] inputPoints;							// max number of inputs
	public GameObject  trailPrefab;							// optional fun trails
	public List<InputListener>	listeners	= new List<InputListener>();
	#endregion // Public_Variables

	#region Protected_Variables
	protected TrailRenderer[] trails;						// optional fun trails
	#endregion // Protected_Variables

	#region Private_Variables
	private int cMaxNumInputs;								// how many inputs?
	private float	cDebugTrailDistanceFromCamera = 1.0f;				// how close to bound the trails
	private int cInteractablePhysicsMask = -1;				// We only want objects which are of interest
    private int cSubInteractablePhysicsMask = -1;           // Non-interactable layers whose pixes still matter
	#endregion // Private_Variables

	#region Unity_Functions
	public void RegisterListener( InputListener newListener )
	{
		listeners.Add( newListener );
	}
	public void UnregisterListener( InputListener listenerToRemove )
	{
		listeners.Remove( listenerToRemove );
	}
	void OnDestroy()
	{
		listeners.Clear();
	}
	void Start ()
	{
		// Precalc mask for interactables;
		cInteractablePhysicsMask = 1 << LayerMask.NameToLayer( "Interactable" );
		cSubInteractablePhysicsMask = 1 << LayerMask.NameToLayer( "SubInteractable" );

		// Allocate our fingers first
		GameStateManager.Log( "Input Manager is compiling for PC", null	);
		{
			// no multitouch
			cMaxNumInputs		= 1;
			// Only one input slot, fed from the mouse each frame.
			inputPoints			= new GameInput[ cMaxNumInputs ];
			if( Debug.isDebugBuild && ( trailPrefab != null ) )
			{
				trails			= new TrailRenderer[ cMaxNumInputs ];
			}
			for ( int i = 0; i < cMaxNumInputs; i++ )
			{
				// init our fingers
				inputPoints[ i ] = new GameInput();
				if( Debug.isDebugBuild && ( trailPrefab != null ) )
				{
					GameObject obj	= Instantiate( trailPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
					obj.transform.parent = gameObject.transform;
					obj.name		= "Trail(" + i + ")";
					trails[ i ]		= obj.GetComponent<TrailRenderer>();
				}
			}
		}
	}

	void Update () 
	{
		// eliminate stale inputs
		for ( int i = 0; i < inputPoints.Length; i++ )
		{
			inputPoints[ i ].preFrame();
		}

		// ##########################
		// Manual input for this demo
		// ##########################
		{
			GameInput input = inputPoints[ 0 ]; // use only finger 1
			input.updateManual( Input.mousePosition, Input.GetButton("LeftMouse"));
		}


		// for each input
		for( int i = 0; i < inputPoints.Length; i++ )
		{
			GameInput input = inputPoints[ i ];
			Vector3 screenPosI = new Vector3( input.screenPos.x, input.screenPos.y );

			// ====================
			// Physics Boi!
			// ====================
			if( input.isActive() && cInteractablePhysicsMask >= 0 )
			{
				// Raycast out
				RaycastHit2D hit = Physics2D.Raycast( screenPosI, Vector2.zero, Mathf.Infinity, cInteractablePhysicsMask );
				if( hit.transform == null )
				{
					RaycastHit hit3d;
					Ray ray3d = Camera.main.ScreenPointToRay( Camera.main.WorldToScreenPoint( screenPosI ) );
					Physics.Raycast( ray3d, out hit3d, Mathf.Infinity, cSubInteractablePhysicsMask );
					if( hit3d.transform != null )
					{
						input.impactPos = hit3d.point;
						input.selectedObject = hit3d.transform;
						input.impactPos      = hit3d.point;
                        if( Debug.isDebugBuild )
                        {
                            //draw an X in the air
                            Vector3 topLeft = new Vector3( hit3d.point.x - 0.5f, hit3d.point.y + 0.5f );
                            Vector3 bottomRight = new Vector3( hit3d.point.x + 0.5f, hit3d.point.y - 0.5f );
                            Vector3 topRight = new Vector3( hit3d.point.x + 0.5f, hit3d.point.y + 0.5f );
                            Vector3 bottomLeft = new Vector3( hit3d.point.x - 0.5f, hit3d.point.y - 0.5f );

                            Debug.DrawLine( topLeft, bottomRight, Color.red );
                            Debug.DrawLine( topRight, bottomLeft, Color.red );
                        }
					}
					Debug.DrawRay( ray3d.origin, ray3d.direction, Color.red, 2f );
				}
				else
				{
					input.impactPos		= hit.point;
					input.selectedObject	= hit.transform;

					input.impactPos		= hit.point;
					if( Debug.isDebugBuild )
					{
						//draw an X in the air
						Vector3 topLeft = new Vector3( hit.point.x - 0.5f, hit.point.y + 0.5f );
						Vector3 bottomRight = new Vector3( hit.point.x + 0.5f, hit.point.y - 0.5f );
						Vector3 topRight = new Vector3( hit.point.x + 0.5f, hit.point.y + 0.5f );
						Vector3 bottomLeft = new Vector3( hit.point.x - 0.5f, hit.point.y - 0.5f );
						
						Debug.DrawLine( topLeft, bottomRight, Color.red );
						Debug.DrawLine( topRight, bottomLeft, Color.red );
					}
				}
			}
			// ====================
			// Physics Boi done!
			// ====================

			// SUPFIN BOI!
			if( input.selectedObject != null )
			{
				// selectedObject is not cleared on a miss, so the last hit keeps getting messages
				// until the input is invalidated.
				input.selectedObject.SendMessage( "updateInput", input, SendMessageOptions.DontRequireReceiver );
			}
			foreach( InputListener listener in listeners )
			{
				listener.Listen( input );
				listener.secretMsg = input.state.ToString();
			}
			
			// Clean up
			if( input.state == GameInput.eInputState.RELEASED )
			{
				input.invalidate();
			}

			// ============
			// Update Debug Crap
			// ============
			if( Debug.isDebugBuild && ( trailPrefab != null ) )
			{
				Vector3 world = new Vector3( input.screenPos.x, input.screenPos.y, cDebugTrailDistanceFromCamera );
				if( input.isActive() )
				{
					trails[ i ].gameObject.transform.position = world;
				}
			}
			// ===================
			// Trails are done
			// ===================
		}				// end for each input
	}
	#endregion // Unity_Functions
}
