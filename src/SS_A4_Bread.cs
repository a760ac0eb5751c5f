/*
 * Spawns a pan, then every 12 Pause units draws from a bag of two pans, two doughs and one bread.
 */
using System.Collections;

public class SS_A4_Bread : SpawnpointScript
{
	private SpawnpointScript.ScrabbleBag rando = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		rando.Add("A4_Pan");
		rando.Add("A4_Pan");
		rando.Add("A4_Dough");
		rando.Add("A4_Dough");
		rando.Add("A4_Bread");

		return true;
	}

	protected override IEnumerator Execute ()
	{
		Spawn("A4_Pan");
		yield return Pause(12);

		do
		{
			// The pause comes before the spawn, so the first drawn item arrives 24 Pause units
			// after the opening pan.
			yield return Pause(12);

			Spawn(rando.Pick());
		} while( Looping );
	}
}
