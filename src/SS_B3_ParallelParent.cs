using System.Collections;

public class SS_B3_ParallelParent : SpawnpointScript
{
	public delegate void SpawnCommand(string widgetToSpawn);
	/// <summary>
	/// Two slots, each filled by one child. An unfilled slot is null and would throw when invoked
	/// in Execute.
	/// </summary>
	SpawnCommand[] commands = new SpawnCommand[2];

	public SpawnpointScript.ScrabbleBag randomizer = new SpawnpointScript.ScrabbleBag();

	// we need this so the children can translate what command to issue (primarily guaranteed Lid&Cup)
	public void RegisterForSpawnInstructions(SpawnCommand command, int slot)
	{
		// An index outside 0 to 1 throws; a later registration to the same slot overwrites the
		// earlier one.
		commands [slot] = command;
	}

	// if the child exits, it needs to unsubscribe from us
	public void UnregisterForSpawnInstructions(SpawnCommand command)
	{
		for( int q = 0; q < commands.Length; q++ )
		{
			// Matches by delegate equality, meaning the same method on the same target.
			if( command == commands[q] )
			{
				commands[q] = null;
				break;
			}
		}
	}

	protected override bool InitImpl ()
	{
		randomizer.Add ("B3_Cup");
		randomizer.Add ("B3_Noodles");
		randomizer.Add ("B3_Lid");

		return true;
	}

	protected override void CleanUp ()
	{
		for( int i = 0; i < commands.Length; i++ )
		{
			commands[i] = null;
		}
	}

	protected override IEnumerator Execute ()
	{
		// The opening gives noodles here, a lid at child 0 and a cup at child 1, so one full set
		// is always present.
		Spawn ("B3_Noodles");
		yield return Pause(1);

		// guaranteed cup and guaranteed lid
		commands[0].Invoke ("B3_Lid");
		yield return Pause(1);

		commands[1].Invoke ("B3_Cup");

		// loop
		do
		{
			yield return Pause(20);

			// Each round draws three times from a three-item bag, one pick per spawnpoint, spaced
			// 1 apart.
			Spawn(randomizer.Pick());

			for( int j = 0; j < commands.Length; j++ )
			{
				yield return Pause(1);
				commands[j].Invoke(randomizer.Pick());
			}
		} while( Looping );
	}
}
