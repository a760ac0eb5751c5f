/*
 * Coordinates a parent and its registered children spawning bowls, noodles and lids. Children
 * register delegates in their PostInit; Execute opens with a lid here and noodles and a bowl on
 * the first two children, so at least two must be registered by then. Every 24 units, with odds of
 * three in four it skips one spawnpoint and gives the rest picks from the staggered bag; otherwise
 * it gives every spawnpoint a pick from the group bag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D1_BigBusParent : SpawnpointScript
{
	public delegate void SpawnCommand(string widgetToSpawn);
	
	protected List<SpawnCommand> listeningChildren = new List<SpawnCommand>();
	// Single parent has several children, some of which are on opposite spinners. This SpawnCommand sends out coordinated messages
	public ScrabbleBag staggeredRandomizer = new ScrabbleBag();
	// This is the bag for the group message
	public ScrabbleBag groupRandomizer = new ScrabbleBag();
	
	/// <summary>
	/// Delegates with the same target and method compare equal, so a child registering DoSpawn
	/// twice is kept only once.
	/// </summary>
	public void RegisterForSpawnInstructions(SpawnCommand command) {
		if (!listeningChildren.Contains(command))
			listeningChildren.Add(command);
	}
	
	public void UnregisterForSpawnInstructions(SpawnCommand command) {
		listeningChildren.Remove(command);
	}
	
	protected override bool InitImpl() {
		staggeredRandomizer.Add("D1_Bowl");
		staggeredRandomizer.Add("D1_Noodles");
		staggeredRandomizer.Add("D1_Lid");
		
		groupRandomizer.Add("D1_Bowl");
		groupRandomizer.Add("D1_Noodles");
		groupRandomizer.Add("D1_Lid");
		return true;
	}
	
	protected override void CleanUp() {
		listeningChildren.Clear();
	}
	
	protected override IEnumerator Execute()
	{
		Spawn("D1_Lid");
		// We know the first two registered objects will get the subsequent widgets
		listeningChildren[0]("D1_Noodles");
		listeningChildren[1]("D1_Bowl");
		
        //Execution loop
        do
        {
			yield return Pause(24);
			
			// We gotta make a choice now:
			// 1) Send random payload, likely to deliver a staggered payload
			//	(like 1 bowl, 2 noodles, and 3 lids, not necessarily in that order either)
			// 2) Send one payload everywhere, requiring much higher speeds for a clean cycle
			
			// Staggered spawning is most likely for both game play and aesthetics
			if (GameStateManager.Cointoss(0.75)) {
				// The dice picks one spawner to skip: 0 is the parent, 1 and up the children in order
				int dice = GameStateManager.RandRange(0, listeningChildren.Count + 1);
				// Parent spawns unless it was picked
				if ( dice != 0)
					Spawn( staggeredRandomizer.Pick() );
				
				// Send random payload to all children but the picked one
				foreach(var child in listeningChildren) {
					// Example with three children: dice 2 drops to 1 at the first child and 0 at
					// the second, which is skipped; dice 0 skips the parent and then goes
					// negative, so no child is skipped.
					if ( --dice == 0)
						continue;
					
					child( staggeredRandomizer.Pick() );
				}
			} else {
				// Process one round of randomization
				Spawn( groupRandomizer.Pick() );
				
				// Send one payload everywhere at the desired spawn rate
				foreach(var child in listeningChildren) {
					child( groupRandomizer.Pick() );
				}
			}
		} while(Looping);
    }
}
