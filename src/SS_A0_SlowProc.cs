/*
 * Spawns a random choice among box, bear and lid every 4 Pause units for as long as Looping holds,
 * and the do-while spawns at least once.
 */
using System.Collections;

public class SS_A0_SlowProc : SpawnpointScript
{
	private SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		// Each of the three names is added three times, so each makes up an equal third of the
		// bag's nine entries.
		randomizer.Add("A0_Box");
		randomizer.Add("A0_Bear");
		randomizer.Add("A0_Lid");
		randomizer.Add("A0_Box");
		randomizer.Add("A0_Bear");
		randomizer.Add("A0_Lid");
		randomizer.Add("A0_Box");
		randomizer.Add("A0_Bear");
		randomizer.Add("A0_Lid");
		
		return true;
	}

	protected override IEnumerator Execute ()
	{
		do
		{
			Spawn (randomizer.Pick ());
			yield return Pause (4);
		} while (Looping);
	}
}
