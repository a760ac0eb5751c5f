using System.Collections;
using UnityEngine;

public class SS_B3_ParallelChild0 : SpawnpointScript
{
	protected SS_B3_ParallelParent parentSpawnpoint = null;

	public override void PostInit ()
	{
		// The parent is searched for among the siblings under the same transform parent.
		parentSpawnpoint = transform.parent.GetComponentInChildren<SS_B3_ParallelParent> ();

		if( parentSpawnpoint != null )
		{
			// Slot 0 receives the guaranteed lid. Registering into the same slot replaces the
			// previous child.
			parentSpawnpoint.RegisterForSpawnInstructions(DoSpawn, 0 /* the "slot" we're operating in */ );
		}
		else
		{
			Debug.LogWarning("[SS_B3_ParallelChild1] - Couldn't find SS_B3_ParallelParent for this child!", this.gameObject);
		}
	}

	protected override void CleanUp ()
	{
		// Removes only its own delegate, so another child in a different slot is not affected.
		if( parentSpawnpoint != null )
			parentSpawnpoint.UnregisterForSpawnInstructions(DoSpawn);
	}

	public void DoSpawn(string widget)
	{
		Spawn (widget);
	}

	protected override IEnumerator Execute ()
	{
		// Idles every frame; all of this child's spawns are issued by the parent through DoSpawn.
		do
		{ 
			// this is actually unnecessary, but Unity doesn't allow us to set this function class to IEnumerator
			yield return 0;
		} while (Looping);
	}
}

public class SS_B3_ParallelChild1 : SpawnpointScript
{
	protected SS_B3_ParallelParent parentSpawnpoint = null;

	public override void PostInit ()
	{
		parentSpawnpoint = transform.parent.GetComponentInChildren<SS_B3_ParallelParent> ();

		if( parentSpawnpoint != null )
		{
			// Slot 1 receives the guaranteed cup.
			parentSpawnpoint.RegisterForSpawnInstructions(DoSpawn, 1 /* the "slot" we're operating in */ );
		}
		else
		{
			Debug.LogWarning("[SS_B3_ParallelChild1] - Couldn't find SS_B3_ParallelParent for this child!", this.gameObject);
		}
	}

	protected override void CleanUp ()
	{
		if( parentSpawnpoint != null )
			parentSpawnpoint.UnregisterForSpawnInstructions(DoSpawn);
	}

	public void DoSpawn(string widget)
	{
		Spawn (widget);
	}

	protected override IEnumerator Execute ()
	{
		do
		{ 
			// this is actually unnecessary, but Unity doesn't allow us to set this function class to IEnumerator
			yield return 0;
		} while (Looping);
	}
}
