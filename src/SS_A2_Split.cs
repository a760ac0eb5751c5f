/*
 * Two spawnpoints: one spawns a base every 8 Pause units after an initial wait, and the other
 * alternates the two content widgets every 8 Pause units.
 */
using System.Collections;
using UnityEngine;

public class SS_A2_SplitBase : SpawnpointScript
{
	protected override IEnumerator Execute ()
	{
		do
		{
			yield return Pause(8);
			Spawn ("A2W00_Base");
		} while ( Looping );
	}
}

public class SS_A2_SplitContents : SpawnpointScript
{
	private SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();
	private bool toggleItem = true;

	protected override bool InitImpl()
	{
		randomizer.Add ("A2W01_Content0");
		randomizer.Add ("A2W02_Content1");

		return base.InitImpl ();
	}

	protected override IEnumerator Execute ()
	{
		do
		{
			// The order runs Content0, Content1, Content0 and so on. Because toggleItem is a
			// field, a restarted Execute carries on from the last item instead of starting over.
			Spawn (toggleItem ? "A2W01_Content0" : "A2W02_Content1");
			toggleItem = !toggleItem;
			yield return Pause (8);
		} while( Looping );
	}
}
