/*
 * Picks every widget for a pair of spawnpoints: first a fixed opening of fish, rice, shrimp, rice,
 * then picks from a bag of two rice, one fish and one shrimp. Picks alternate between spawning
 * here and being handed to the SS_D0_OctoSlave through slaveSpawnCB, which the slave sets in its
 * own PostInit. PostInit here registers five runway entries with the sibling SS_GenericRecycler0.
 * Each bag refill raises counter, which shortens the pause.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D0_OctoLeft : SpawnpointScript
{
	public delegate void SlaveSpawnCallback(string widget);
	/// <summary>
	/// While this is null, every widget spawns here; the loop checks it on every pass, so a slave
	/// that registers late still gets used.
	/// </summary>
	public SlaveSpawnCallback slaveSpawnCB;
	
	protected SS_GenericRecycler0 recycler;
	private ScrabbleBag rando = new ScrabbleBag();
	
	private int counter;
	
	protected override bool InitImpl() { // CALLED ON AWAKE TO PREPARE DATA THAT COULD TAKE UP TOO MUCH TIME IN EXECUTE 
		counter = 0; // Counts bag refills; each refill shortens the spawn delay.
		rando.Add("D0_Rice");
		rando.Add("D0_Rice");
		rando.Add("D0_Fish");
		rando.Add("D0_Shrimp");
		rando.OnReplaceCB += new SpawnpointScript.ScrabbleBag.OnReplaceTriggered(OnReplace);
		
		return base.InitImpl();
	}
	
	public override void PostInit() {
		// Find the recycler among the siblings.
		recycler = transform.parent.GetComponentInChildren<SS_GenericRecycler0>();
		recycler.AddToRunway(6, 10);
		recycler.AddToRunway(6, 9);
		recycler.AddToRunway(6, 8);
		recycler.AddToRunway(6, 7);
		recycler.AddToRunway(6, 6);
		
		base.PostInit();
	}
	
	public void OnReplace() {
		counter += 1;
	}
	
	protected override void CleanUp() { 
		slaveSpawnCB = null;
		
		base.CleanUp();
	}
	
	protected override IEnumerator Execute()
	{
		// One-Time Set Up
		List<string> firstPass = new List<string>();
		firstPass.Add("D0_Fish");
		firstPass.Add("D0_Rice");
		firstPass.Add("D0_Shrimp");
		firstPass.Add("D0_Rice");
		// Starts false, so the first widget spawns here and the second goes to the slave.
		bool slaveSpawn = false;
		string widget = string.Empty;
		
		// The slave's PostInit must run before Execute starts, or this error is logged.
		if (slaveSpawnCB == null)
			GameStateManager.LogError("OctoLeft is missing a slave.", null);
		
        //Execution loop
        do
        {
			if (firstPass.Count > 0) {
				widget = firstPass[0];
				firstPass.RemoveAt(0);
			} else {
			   widget = rando.Pick();
			}
			
			/**
			 *	 To prevent spawning overlap, spawns alternate between this spawner and its slave counter part.
			 */
			if (slaveSpawnCB != null && slaveSpawn) {
				slaveSpawnCB(widget);
			} else {
				Spawn(widget);
			}
			slaveSpawn = ! slaveSpawn;
			
			// For example, counter 0 gives a pause of 15 and three refills give 12; from five
			// refills onward the pause stays at 10.
			yield return Pause(Mathf.Max(15 - counter ,10));
		} while(Looping);
	}
}
