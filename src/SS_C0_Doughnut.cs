/*
 * Every 16 units, spawns either a C0_CDonut or a C0_VDonut on an even coin toss, so each has odds
 * of one half regardless of earlier picks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C0_Doughnut : SpawnpointScript
{
	protected override IEnumerator Execute()
	{
        //Execution loop
        do
        {
            if (GameStateManager.Cointoss(0.5)) {
                Spawn("C0_CDonut");
            } else {
                Spawn("C0_VDonut");
            }
			
			yield return Pause(16);
		} while(Looping);
    }
}
