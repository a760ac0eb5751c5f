/*
 * Alternates T0_Cork and T0_Bottle, starting with a cork, one every 8 units, so the board always
 * gets them in cork-then-bottle pairs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_Tutorial0 : SpawnpointScript
{
	protected override IEnumerator Execute()
	{
		bool corkToggle = true;
		//Execution loop
        do
        {
			if (corkToggle) {
				Spawn("T0_Cork");
			} else {
				Spawn("T0_Bottle");
			}
			corkToggle = !corkToggle;
			yield return Pause(8);
		} while(Looping);
    }
}
