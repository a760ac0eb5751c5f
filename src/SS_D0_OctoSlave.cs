/*
 * Spawns only what SS_D0_OctoLeft hands it. PostInit finds that sibling, installs AddToSpawn as
 * its callback and registers five runway entries with the sibling SS_GenericRecycler1; Execute
 * then spawns the oldest queued widget, one per pass.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D0_OctoSlave : SpawnpointScript
{
	protected SS_D0_OctoLeft parentSpawner;
	protected SS_GenericRecycler1 recycler;
	private List<string> spawnList = new List<string>();
	
	public override void PostInit() {
		// Register with its counter-part!
		parentSpawner = transform.parent.GetComponentInChildren<SS_D0_OctoLeft>();
		// Plain assignment, not +=, so the last slave to register replaces any earlier one.
		parentSpawner.slaveSpawnCB = new SS_D0_OctoLeft.SlaveSpawnCallback(AddToSpawn);
		
		recycler = transform.parent.GetComponentInChildren<SS_GenericRecycler1>();
		recycler.AddToRunway(9, 10);
		recycler.AddToRunway(9, 9);
		recycler.AddToRunway(9, 8);
		recycler.AddToRunway(9, 7);
		recycler.AddToRunway(9, 6);
		
		base.PostInit();
	}
	
	protected override void CleanUp() { 
		parentSpawner = null;
		
		base.CleanUp();
	}
	
	public void AddToSpawn(string widget) {
		spawnList.Add(widget);
	}
	
	protected override IEnumerator Execute()
	{
        //Execution loop
        do
        {
			if(spawnList.Count > 0) {
				Spawn(spawnList[0]);
				spawnList.RemoveAt(0);
			}
			
			yield return 0;
		} while(Looping);
    }
}
