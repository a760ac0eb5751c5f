/*
 * Spawns corks and bottles every 10 units, alternating between this spawnpoint and a sibling
 * SS_C4_ChildSpawner found in PostInit. A bag of two crappy bottles, two fancy bottles and four
 * corks sets the mix, but the cork count on the board can override it, and an overriding item is
 * also taken out of the bag so the long-run ratio holds. CleanUp drops the link to the child.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C4_ParentSpawner : SpawnpointScript
{
	public SS_C4_ChildSpawner childSpawner;
	ScrabbleBag rando = new ScrabbleBag();
	
	protected override bool InitImpl() {
		rando.Add("C4_CrappyBottle");
		rando.Add("C4_CrappyBottle");
		rando.Add("C4_FancyBottle");
		rando.Add("C4_FancyBottle");
		rando.Add("C4_Cork");
		rando.Add("C4_Cork");
		rando.Add("C4_Cork");
		rando.Add("C4_Cork");
		
		return base.InitImpl();
	}
	
	public override void PostInit() {
		// Register with brother spawn point. Most likely hazardous code!
		childSpawner = transform.parent.GetComponentInChildren<SS_C4_ChildSpawner>();
		if (childSpawner == null)
			Debug.LogWarning("[SS_C4_ParentSpawner] - Couldn't find SS_C4_ChildSpawner for this parent!", gameObject);
	}
	
	protected override void CleanUp() {
		childSpawner = null;
	}
	
	protected override IEnumerator Execute()
	{
		if (childSpawner == null) // Found on PostInit, which is unsafe for coroutines
			yield return 0;
		
		int corks = 0;
		string itemToSpawn = string.Empty;
		string tempOther = string.Empty;
		// A random starting side means the first item lands on the parent or the child
		// unpredictably.
		bool osscilate = GameStateManager.Cointoss(0.5);
		
        //Execution loop
        while(Looping)
        {
			// check how many corks are in the scene, determine what to spawn
			corks = WidgetsInSceneWithName("C4_Cork");
			// For example, 0 or 1 corks out forces a cork, 2 or 3 use the bag, and 4 or more force
			// a bottle.
			if (corks <= 1) {
				// There are a low number of corks, guarantee one
				itemToSpawn = "C4_Cork";
				// Remove from randomly generated queue as well
				rando.Pick(itemToSpawn);
			} else if (corks >= 4) {
				// There are a lot of corks, guarantee a bottle
				if (GameStateManager.Cointoss(0.5)) {
					// The coin picks which bottle to force, and tempOther keeps the alternative
					// for when the bag has none of the first.
					itemToSpawn = "C4_CrappyBottle";
					tempOther = "C4_FancyBottle";
				} else {
					itemToSpawn = "C4_FancyBottle";
					tempOther = "C4_CrappyBottle";
				}
				
				// Attempt to remove an accurate amount of bottles from the spawn queue
				if (string.IsNullOrEmpty(rando.Pick(itemToSpawn))) {
					// If that bottle's not available, try the other bottle
					if (!string.IsNullOrEmpty(rando.Pick(tempOther))) {
						// If the other bottle is available, spawn it instead
						itemToSpawn = tempOther;
					} else {
						// Refresh the randomized bag
						rando.Replace();
						// Redo our pick that was previously missed
						rando.Pick(itemToSpawn);
					}
				}
			} else {
				// It's within normal bounds, continue normal operation
				itemToSpawn = rando.Pick();
			}
			
			// Spawn on the Parent and Child spawnpoints in an offset rhythm to keep nice flow with bare minimum messiness
			if (childSpawner == null || osscilate) {
				// If the child is null, every item spawns here instead of alternating.
				Spawn(itemToSpawn);
			} else {
				childSpawner.Spawn(itemToSpawn);
			}
			osscilate = !osscilate; // Cascades to each odd 10 second segment
			
			// Wait ten seconds
			yield return Pause(10);
		}
    }
}
