/*
 * Spawns hops at half the keg delay of SS_D2_YYYKegs, with lower odds the more hops are already
 * out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D2_YYYHops : SpawnpointScript
{	
	protected override IEnumerator Execute()
	{
		int activeHops = 0;
		double odds = 1;
		// The first wait is 12 shorter to make up for the opening Pause(12), so 12 + 28 = 40, half
		// of 80.
		int delay = SS_D2_YYYKegs.delay / 2 - 12; 
		yield return Pause(12); // compensating for the below pause operation
		
		while (Looping) {
			activeHops = WidgetsInSceneWithName("D2_Hops");
			
			// the more hops already out, the lower the odds of another
			odds = ( 1f - activeHops/5f );
			
			if (GameStateManager.Cointoss( odds ))
				Spawn("D2_Hops");
			
			yield return Pause(delay);
			
			delay = SS_D2_YYYKegs.delay / 2;
		}
	}
}
