/*
 * Every 3 units, spawns TEST_RWidget, TEST_BWidget or TEST_YWidget, chosen by RandRange(0, 3); any
 * other roll logs an error and spawns nothing on that pass.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_TestLevel : SpawnpointScript
{
	
	protected override IEnumerator Execute()
	{
		int dice = 0;
		
        //Execution loop
        do
        {
			dice = GameStateManager.RandRange(0, 3);
			
			switch (dice)
			{
				case 0:
					Spawn("TEST_RWidget");
					break;
				case 1:
					Spawn("TEST_BWidget");
					break;
				case 2:
					Spawn("TEST_YWidget");
					break;
				default:
					Debug.LogError("Unhandled diceroll in SS_TestLevel! [" + dice + "]");
					break;
			}
			
            yield return Pause(3);
        } while (Looping);
	}
}
