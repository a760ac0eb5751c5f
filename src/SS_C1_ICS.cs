/*
 * Spawns a C1_Layer and then pauses 12; because the loop is a do-while, the first layer spawns
 * even if Looping is already false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C1_ICS : SpawnpointScript
{
	protected override IEnumerator Execute()
	{
        //Execution loop
        do
        {
            Spawn("C1_Layer");
			
			yield return Pause(12);
		} while(Looping);
    }
}
