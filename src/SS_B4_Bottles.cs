/*
 * Spawns a bottle every 20 Pause units, starting after a 3-unit delay.
 */
using System.Collections;

public class SS_B4_Bottles : SpawnpointScript
{
	protected override IEnumerator Execute ()
	{
		yield return Pause(3);
	
		do
		{ 
			Spawn ("B4_Bottle");
			yield return Pause(20);
		} while (Looping);
	}
}
