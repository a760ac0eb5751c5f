/*
 * Spawns one widget every 12 units: a T1_Pan first, then random picks from a bag holding one pan,
 * one dough and one cooked.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_Tutorial1 : SpawnpointScript
{
	public ScrabbleBag randomizer = new ScrabbleBag();
	
	protected override bool InitImpl() {
		randomizer.Add("T1_Pan");
		randomizer.Add("T1_Dough");
		randomizer.Add("T1_Cooked");
		
		return true;
	}
	
	protected override IEnumerator Execute()
	{
		bool wrapperToggle = false;
		bool firstRun = true;
        //Execution loop
        do
        {
			if (wrapperToggle) {
				Spawn("T1_Wrapper");
			} else {
				if (firstRun) {
					Spawn("T1_Pan"); // First widget is always T1_Pan
				} else {
					Spawn(randomizer.Pick());
				}
				// Cleared after the first non-wrapper spawn, so the forced pan happens only once.
				firstRun = false;
			}
			
			yield return Pause(12);
		} while (Looping);
    }
}
