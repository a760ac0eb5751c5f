/*
 * Spawns only on command from a sibling SS_D1_BigBusParent. PostInit registers DoSpawn with the
 * parent, CleanUp unregisters it, and Execute just idles each pass. The order in which children
 * register decides which child the parent's opening spawns and its skip roll address.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D1_BigBusChild : SpawnpointScript
{
	protected SS_D1_BigBusParent parentSpawnpoint;
	
	public override void PostInit() {
		// Gets the Parent Spawner from the other rotator (FRAGILE CODE, BE CAREFUL IN ASSIGNING)
		parentSpawnpoint = transform.parent.GetComponentInChildren<SS_D1_BigBusParent>();
		
		if (parentSpawnpoint != null) {
			parentSpawnpoint.RegisterForSpawnInstructions(DoSpawn);
		} else {
			Debug.LogWarning("[SS_B2_BigBusChild] - Couldn't find BigBusParent for this child!", gameObject);
		}
	}
	
	protected override void CleanUp() {
		if (parentSpawnpoint != null)
			parentSpawnpoint.UnregisterForSpawnInstructions(DoSpawn);
	}
	
	public void DoSpawn(string widget) {
		Spawn(widget);
	}
	
	protected override IEnumerator Execute()
	{
        //Execution loop
        do
        {
			yield return 0;
		} while(Looping);
    }
}
