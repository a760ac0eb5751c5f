/*
 * PostInit finds the ship terminal for cereal, and Execute spawns a bag, then a box, and then
 * loops. Once the terminal is one short of its quota, the loop forces enough boxes to finish the
 * cereal bags already out. Otherwise it picks from a RiggedBag, and the pace goes from 8 to 5
 * Pause units once three good items have shipped.
 */
using UnityEngine;
using System.Collections;
using System;

public class SS_A1_Cereal : SpawnpointScript
{
	SpawnpointScript.RiggedBag rando = null;
	Terminal terminal = null;

	public override void PostInit ()
	{
		Transform terminalTrans = LevelBuilder.Get().terminalEntities.transform;
		for( int i = 0; i < terminalTrans.childCount; i++ )
		{
			Terminal terminal = terminalTrans.GetChild(i).GetComponent<Terminal>();
			if( terminal.action == TerminalEntity.ActionEnum.Ship )
			{
				if( terminal.target.Equals("A1_Cereal") )
				{
					// If several ship terminals target A1_Cereal, the last one found is kept.
					this.terminal = terminal;
				}
				else
				{
					GameStateManager.LogWarning("[A1_Cereal] find unhandled ship terminal: " + terminal.target, terminal.gameObject);
				}
			}
		}

		// The terminal is resolved before base.PostInit runs.
		base.PostInit ();
	}

	protected override bool InitImpl()
	{
		rando = new SpawnpointScript.RiggedBag(this);
		// A box is wanted while boxes trail the cereal bags out, a bag while fewer than two are out;
		// bags are allowed up to five.
		rando.Add("A1_Box", 0, "A1_CerealBag");
		rando.Add("A1_CerealBag", 2, 5);
		return true;
	}

	protected override IEnumerator Execute ()
	{
		Spawn ("A1_CerealBag");
		yield return Pause(8);
		Spawn ("A1_Box");
		yield return Pause(8);

		bool dickModeEnabled = false;
		int dickCount = 0;
		// A missing terminal is only reported in debug builds. The loop still runs, using random
		// picks and the slower pace.
		if( Debug.isDebugBuild && terminal == null )
		{
			GameStateManager.LogError ("[SS_A1_Cereal::Execute] - missing terminal", null);
		}

		do
		{
			// i don't like randomness
			if( terminal != null && !dickModeEnabled && terminal.GoodCount >= terminal.quota - 1 )
			{
				dickCount = 1 + WidgetsInSceneWithName("A1_CerealBag");
				dickModeEnabled = true;
			}

			if( dickCount > 0 )
			{
				dickCount--;

				Spawn ("A1_Box");
			}
			else
			{
				Spawn (rando.Pick ());
			}

			yield return Pause((terminal != null && terminal.GoodCount >= 3) ? 5 : 8);
		} while( Looping );
	}

	protected override void CleanUp ()
	{
		// Both references are cleared so a later run starts without the old terminal or bag.
		rando = null;
		terminal = null;
	}
}
