/*
 * Finds the doughnut ship terminal and runs a timed opening of doughnut, box and two doughnuts. It
 * then loops by checking scene counts. If no unfinished box is out, it spawns a box. If fewer than
 * five doughnuts are out, it spawns a doughnut. If five or more doughnuts are out and only one box
 * is, it adds a second box. Once the terminal meets its quota, the loop pause drops from 18 to 12
 * Pause units.
 */
using UnityEngine;
using System.Collections;
using System;

public class SS_A3_Doughnuts : SpawnpointScript
{
	Terminal terminal = null;

	public override void PostInit ()
	{
		Transform terminalTrans = LevelBuilder.Get().terminalEntities.transform;
		for( int i = 0; i < terminalTrans.childCount; i++ )
		{
			Terminal terminal = terminalTrans.GetChild(i).GetComponent<Terminal>();
			if( terminal.action == TerminalEntity.ActionEnum.Ship )
			{
				if( terminal.target.Equals("A3_Doughnuts") )
				{
					this.terminal = terminal;
				}
				else
				{
					GameStateManager.LogWarning("[A3_Doughnuts] find unhandled ship terminal: " + terminal.target, terminal.gameObject);
				}
			}
		}

		base.PostInit ();
	}

	SpawnpointScript.ScrabbleBag rando = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		rando.Add("A3_Doughnut");
		rando.Add("A3_Doughnut");
		rando.Add("A3_Doughnut");
		rando.Add("A3_Box0");

		return true;
	}

	protected override IEnumerator Execute()
	{
		Spawn("A3_Doughnut");
		yield return Pause(18);
		Spawn("A3_Box0");
		yield return Pause(26);
		Spawn("A3_Doughnut");
        yield return Pause(22);
        Spawn("A3_Doughnut");
		yield return Pause(18);

		bool dickModeEnaged = false;

		do
		{
			// All three box stages count as unfinished, so a box that is partly filled still
			// blocks a new one.
			int unfinishedBoxCount = WidgetsInSceneWithName("A3_Box0", "A3_Box1", "A3_Box2");
			if( unfinishedBoxCount == 0 )
			{
				Spawn("A3_Box0");
			}
			else
			{
				int doughnutCount = WidgetsInSceneWithName("A3_Doughnut");
				if( doughnutCount < 5 )
				{
					// With no doughnuts out, the extra delay is skipped and a doughnut spawns
					// right away.
					if( doughnutCount > 0 ) 
                    {
						// The extra delay grows with the doughnut count; for example 3 doughnuts
						// gives RandRange(2, 5), a pause of 2 to 4.
						yield return Pause(GameStateManager.RandRange(Mathf.Max(doughnutCount - 1, 0), Mathf.Min(doughnutCount + 3, 5)));
                    }
                    
					Spawn ("A3_Doughnut");
				}
				else if( unfinishedBoxCount == 1 )
				{
					Spawn("A3_Box0");
				}
			}

			if( !dickModeEnaged )
			{
				// The flag latches once the quota is met, and it stays false when there is no
				// terminal.
				dickModeEnaged = terminal != null ? terminal.GoodCount >= terminal.quota : false;
			}

			yield return Pause(dickModeEnaged ? 12 : 18);
		} while( Looping );
	}
}
