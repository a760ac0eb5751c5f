/*
 * Waits 48 before the first case, then spawns one B4_Case0 and holds until no B4_Case0, B4_Case1
 * or B4_Shippable is left, so a new case appears only after the previous one is gone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_B4_YYYCase : SpawnpointScript
{
	protected override IEnumerator Execute()
	{
		yield return Pause(48);
		
		//Execution loop
		do
		{
			Spawn("B4_Case0");
			
			while (WidgetsInSceneWithName("B4_Case0", "B4_Case1", "B4_Shippable") > 0)
				yield return Pause(4);

		}while(Looping);
	}
}
