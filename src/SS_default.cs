/*
 * Loads widget prefabs 0 through 5 in InitImpl, then spawns widget 0 every 3 units after an
 * initial pause.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_default : SpawnpointScript
{
	public SS_default()
	{
		
	}
	
	protected override bool InitImpl()
	{
		// This function loads all widget prefabs
		//Required to call the Load method for each widget type this SpawnpointScript will use.
		return Load("0") && Load("1") && Load("2") && Load("3") && Load("4") && Load("5");
	}
	
	protected override IEnumerator Execute()
	{
		//Execution loop
        do
        {
			yield return Pause(3);
			Spawn("0");
		} while(Looping);
	}
}
