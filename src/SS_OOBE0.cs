/*
 * Spawns an O0_Shippable at once, then one every 8 units while Looping holds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_OOBE0 : SpawnpointScript
{
	
	protected override IEnumerator Execute()
	{
        //Execution loop
        do
        {
			Spawn("O0_Shippable");
			yield return Pause(8);
		} while (Looping);
	}
}
