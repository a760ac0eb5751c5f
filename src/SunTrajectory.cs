/*
 * Places the sun on a Bezier curve built from this transform and the first three controlPoints,
 * with progress 1 - TimeRemainingVisual; a TimeRemainingVisual of 0.25 gives t = 0.75.
 */
using UnityEngine;

public class SunTrajectory : MonoBehaviour
{
	public Transform[] controlPoints = new Transform[0];


	private float GetSunProgress()
	{
		// When this check fails, the sun uses progress 0.
		if( GameStateManager.Get( true ) )
		{
			return (1.0f - GameStateManager.Get( false ).TimeRemainingVisual);
		}

		return 0.0f;
	}

	public Vector3 GetSunPos()
	{																
		return GetBezierPoint( GetSunProgress() );
	}

	private Vector3 GetBezierPoint( float t )
	{
		// Any missing control point yields the origin.
		if ( controlPoints[0] == null || controlPoints[1] == null || controlPoints[2] == null )
		{
			return Vector3.zero;
		}

		return Maths.CalculateBezierPoint( t, transform.position, controlPoints[0].position, controlPoints[1].position, controlPoints[2].position );
	}
}
