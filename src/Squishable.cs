/*
 * Plays squash-and-stretch scale tweens on squishPivot through the TransformFromTo coroutine. Each
 * public call returns early when there is no pivot, and otherwise stops running coroutines first,
 * so only one tween drives the scale.
 */
using UnityEngine;
using System.Collections;
using System;


public class Squishable : MonoBehaviour
{
	[SerializeField] protected Transform squishPivot;

	[SerializeField][Range(0.01f, 5.0f)] protected float squishSpeed = 0.1f;

	[SerializeField][Range(0.01f, 5.0f)] protected float squashSpeed = 0.3f;

	/// <summary>
	/// Eases x and y from one scale to the next, then on through each andThen target in turn,
	/// snapping to each target when its segment ends; z is carried over from the start value until
	/// that snap. Time is normalised, so a segment lasts about 1/speed seconds: squashSpeed 0.3
	/// gives roughly 3.3 seconds.
	/// </summary>
	public IEnumerator TransformFromTo( float speed, Vector3 from, Vector3 to, params Vector3[] andThen )
	{
		Vector3 current = from;
		Vector3 start = from;
		Vector3 dest = to;

		float timer = 0.0f;
		int vargsIter = -1;
		do
		{
			while( timer <= 1.0f )
			{
				current.x = timer.BounceEaseOut( start.x, dest.x-start.x, 1.0f );
				current.y = timer.BounceEaseOut( start.y, dest.y-start.y, 1.0f );

				squishPivot.localScale = current;
				timer += Time.deltaTime*speed;
				yield return 0;
			}

			squishPivot.localScale = dest;

			// vargsIter ends equal to andThen.Length, which exits the loop; with no extra targets,
			// one segment runs.
			if ( ++vargsIter < andThen.Length )
			{
				start = dest;
				current = dest;
				dest = andThen[vargsIter];
				timer = 0.0f;
			}
		}
		while( vargsIter < andThen.Length );
	}

	public void Squish( Vector2 amount )
	{
		if ( squishPivot == null )
			return;

		StopAllCoroutines();

		Vector3 to = new Vector3( amount.x, amount.y, squishPivot.localScale.z );

		// Starts from unit scale rather than from the current scale.
		StartCoroutine( TransformFromTo( squishSpeed, Vector3.one, to ) );
	}

	public void SquashAndSquish( Vector2 amount )
	{
		if ( squishPivot == null )
			return;

		StopAllCoroutines();

		Vector3 to = new Vector3( amount.x, amount.y, squishPivot.localScale.z );

		// Goes from the current scale back to one, then out to the new amount.
		StartCoroutine( TransformFromTo( squashSpeed, squishPivot.localScale, Vector3.one, to ) );
	}

	public void Squash()
	{
		if ( squishPivot == null )
			return;

		StopAllCoroutines();

		StartCoroutine( TransformFromTo( squashSpeed, squishPivot.localScale, Vector3.one ) );
	}

	public void Bounce( Vector2 magnitude )
	{
		if ( squishPivot == null )
			return;

		StopAllCoroutines();

		StartCoroutine( TransformFromTo( 2.0f, magnitude, Vector3.one ) );
	}
}
