/*
 * Finds the root beer ship terminal, then loops. Each round spawns a cork and a label in an order
 * chosen by a coin toss, and then spawns bottles according to how many labels are in the scene.
 * Until the terminal meets its quota, a bottle always follows. After that, a bottle follows only
 * when labels pile up or a coin toss allows it.
 */
using System;
using System.Collections;
using UnityEngine;

public class SS_A2_YYYDrink : SpawnpointScript
{
	Terminal terminal = null;

	public override void PostInit()
	{
		Transform terminalTrans = LevelBuilder.Get().terminalEntities.transform;
		for( int i = 0; i < terminalTrans.childCount; i++ )
		{
			Terminal terminal = terminalTrans.GetChild(i).GetComponent<Terminal>();
			if( terminal.action == TerminalEntity.ActionEnum.Ship )
			{
				if( terminal.target.Equals("A2_Root-Beer") )
				{
					this.terminal = terminal;
				}
				else
				{
					GameStateManager.LogWarning("[A2_YYYDrink] find unhandled ship terminal: " + terminal.target, terminal.gameObject);
				}
			}
		}
		
		base.PostInit ();
	}

	protected override IEnumerator Execute ()
	{
		bool cointoss = true;
		bool dickModeEnabled = false;
		do
		{
			// On the first round cointoss is true, so the label comes first and then the cork.
			Spawn(!cointoss ? "A2_Cork" : "A2_Label" );
			yield return Pause(8);
			Spawn(cointoss ? "A2_Cork" : "A2_Label" );
			yield return Pause(8);

			// Labels are counted after both spawns, so the two just made are included if they are
			// still in the scene.
			int labels = WidgetsInSceneWithName ("A2_Label");

			// Before the quota a bottle comes every round. After it, three or more labels force a
			// bottle, and otherwise it is a 50% chance.
			if( !dickModeEnabled || labels >= 3 || GameStateManager.Cointoss(0.5) )
			{
				Spawn("A2_Bottle");
				yield return Pause(10);

				// Four or more labels add a second bottle 10 Pause units later.
				if( labels >= 4 )
				{
					Spawn("A2_Bottle");
					yield return Pause(10);
				}
			}

			cointoss = GameStateManager.Cointoss(0.5);

			if( !dickModeEnabled )
			{
				// The flag only ever turns on. Without a terminal it stays false, so bottles keep
				// coming every round.
				dickModeEnabled = terminal != null ? terminal.GoodCount >= terminal.quota : false;
			}
		} while( Looping );
	}
}
