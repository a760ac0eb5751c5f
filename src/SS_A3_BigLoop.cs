/*
 * Draws base, horse and pole pieces from a bag and spawns one every spawnRate Pause units.
 * spawnRate is public, so it can be changed on the component.
 */
using System.Collections;

public class SS_A3_BigLoop : SpawnpointScript
{
	public int spawnRate = 7;
	SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		// Ten entries: four bases, three horses and three poles, which gives bases a slightly
		// larger share.
		randomizer.Add("A3_Base");
		randomizer.Add("A3_Horse");
		randomizer.Add("A3_Pole");
		randomizer.Add("A3_Base");
		randomizer.Add("A3_Horse");
		randomizer.Add("A3_Pole");
		randomizer.Add("A3_Base");
		randomizer.Add("A3_Horse");
		randomizer.Add("A3_Pole");
		randomizer.Add("A3_Base");

		return true;
	}
	
	protected override IEnumerator Execute ()
	{
		do
		{
			Spawn (randomizer.Pick ());
			yield return Pause(spawnRate);
		} while (Looping);
	}
}
