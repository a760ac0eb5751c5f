/*
 * Spawns a cork every 20 Pause units while Looping holds.
 */
using System.Collections;

public class SS_B4_Corks : SpawnpointScript
{
	protected override IEnumerator Execute ()
	{
		do
		{ 
			Spawn ("B4_Cork");
			yield return Pause(20);
		} while (Looping);
	}
}
