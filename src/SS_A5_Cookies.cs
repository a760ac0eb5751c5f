/*
 * Spawns a cookie layer every 3 Pause units while Looping holds.
 */
using System.Collections;

public class SS_A5_Cookies : SpawnpointScript
{
	protected override IEnumerator Execute ()
	{
		do
		{	
			Spawn("A5_Layer");
			yield return Pause(3);
		} while( Looping );
	}
}
