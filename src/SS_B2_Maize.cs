/*
 * Spawns one of can, corn or cream from an equal three-entry bag every 20 Pause units.
 */
using System.Collections;

public class SS_B2_Maize : SpawnpointScript
{
	SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		randomizer.Add("B2_Can");
		randomizer.Add("B2_Corn");
		randomizer.Add("B2_Cream");

		return true;
	}
	
	protected override IEnumerator Execute ()
	{
		do
		{
			Spawn (randomizer.Pick ());
			yield return Pause(20);
		} while (Looping);
	}
}
