/*
 * Spawns from a bag every 5 Pause units. The bag is filled with three identical groups of one can,
 * three tennis balls and one lid, so the 15 entries are split 3 cans, 9 balls and 3 lids.
 */
using System.Collections;

public class SS_A4_MultiStock : SpawnpointScript
{
	private SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		randomizer.Add("A4_NudeCan");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_Lid");

		randomizer.Add("A4_NudeCan");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_Lid");

		randomizer.Add("A4_NudeCan");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_TennisBall");
		randomizer.Add("A4_Lid");

		return true;
	}

	protected override IEnumerator Execute ()
	{
		do
		{
			Spawn(randomizer.Pick());
			yield return Pause(5);
		} while( Looping );
	}
}
