/*
 * Opens with a fixed order: a crust at 2, a pan at 14, and crusts at 26 and 38 Pause units. It
 * then draws every 10 Pause units from a bag of pan, filling and two crusts.
 */
using System.Collections;

public class SS_B1_Pie : SpawnpointScript
{
	public SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		randomizer.Add("B1_Pan");
		randomizer.Add("B1_Filling");
		randomizer.Add("B1_Crust");
		randomizer.Add("B1_Crust");

		return true;
	}

	protected override IEnumerator Execute ()
	{
		yield return Pause(2);
		Spawn("B1_Crust");
		yield return Pause(12);
		Spawn("B1_Pan");
		yield return Pause(12);
		Spawn("B1_Crust");
		yield return Pause(12);
		Spawn("B1_Crust");
		yield return Pause(12);

		do
		{
			Spawn(randomizer.Pick());
			yield return Pause(10);
		} while( Looping );
	}
}
