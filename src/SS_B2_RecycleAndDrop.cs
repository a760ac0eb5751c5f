/*
 * Spawns a layer widget every 12 Pause units while Looping holds.
 */
using System.Collections;

public class SS_B2_RecycleAndDrop : SpawnpointScript
{
	protected override IEnumerator Execute ()
	{
		do
		{	
			Spawn("B2_Layer");
			yield return Pause(12);
		} while( Looping );
	}
}
