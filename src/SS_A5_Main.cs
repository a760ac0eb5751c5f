/*
 * Spawns box bottoms and box tops from a bag of five of each, one every 7 Pause units, so both
 * halves are equally likely.
 */
using System.Collections;

public class SS_A5_Main : SpawnpointScript
{
	SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		randomizer.Add("A5_BoxBottom");
		randomizer.Add("A5_BoxTop");
		randomizer.Add("A5_BoxBottom");
		randomizer.Add("A5_BoxTop");
		randomizer.Add("A5_BoxBottom");
		randomizer.Add("A5_BoxTop");
		randomizer.Add("A5_BoxBottom");
		randomizer.Add("A5_BoxTop");
		randomizer.Add("A5_BoxBottom");
		randomizer.Add("A5_BoxTop");

		return true;
	}
	
	protected override IEnumerator Execute ()
	{
		do
		{
			Spawn (randomizer.Pick ());
			yield return Pause(7);
		} while (Looping);
	}
}
