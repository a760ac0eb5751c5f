/*
 * Spawns the game state's JunkWidget every 4 units; setting the public offset above 0 adds one
 * extra pause of that length, after which it resets to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_Z_PreviewMode : SpawnpointScript
{
	public int offset = 0;
	
	protected override IEnumerator Execute()
	{
		//Execution loop
        do
        {
			Spawn(GameStateManager.Get(false).JunkWidget);
			yield return Pause(4);
			if (offset > 0) {
				yield return Pause(offset);
				offset = 0;
			}
		} while(Looping);
    }
}
