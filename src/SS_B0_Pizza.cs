using System;
using System.Collections;
using UnityEngine;

public class SS_B0_Pizza : SpawnpointScript
{
	Terminal terminal = null;

	/// <summary>
	/// Finds the B0_Pizza ship terminal. Update reads terminal.max without a null check, so it
	/// needs this to succeed.
	/// </summary>
	public override void PostInit ()
	{
		Transform terminalTrans = LevelBuilder.Get().terminalEntities.transform;
		for( int i = 0; i < terminalTrans.childCount; i++ )
		{
			Terminal terminal = terminalTrans.GetChild(i).GetComponent<Terminal>();
			if( terminal.action == TerminalEntity.ActionEnum.Ship )
			{
				if( terminal.target.Equals("B0_Pizza") )
				{
					this.terminal = terminal;
				}
				else
				{
					GameStateManager.LogWarning("[B0_Pizza] find unhandled ship terminal: " + terminal.target, terminal.gameObject);
				}
			}
		}

		base.PostInit ();
	}

	private float cheeseSpawnDelayNormalized = -1.0f;
	private int cheeseSpawnDelayIter = 0;
	private int spawnCheese = 0;

	protected override bool InitImpl ()
	{
		// Reset here because the fields keep their values on the component between runs.
		cheeseSpawnDelayNormalized = -1.0f;
		cheeseSpawnDelayIter = 0;
		spawnCheese = 0;

		return true;
	}

	protected override IEnumerator Execute ()
	{
		bool dickModeEnabled = false;

		Spawn("B0_Dough");
		yield return Pause(12);

		do
		{	
			// Recomputed every round, unlike the latches in the other scripts. A missing terminal
			// counts as enabled.
			dickModeEnabled = terminal == null || terminal.GoodCount >= terminal.quota;

			// first priority should be spawning cheese
			if( spawnCheese > 0 )
			{
				Spawn("B0_Cheese");
				spawnCheese--;

				yield return Pause(12);
			}
			// second priority should be spawning dough if there are tomatoes but no dough
			else if( WidgetsInSceneWithName("B0_Tomato") > 0 && WidgetsInSceneWithName("B0_Dough") <= 0 )
			{
				Spawn("B0_Dough");
				yield return Pause(12);
			}
			// third priority should be spawning tomatoes at a relatively higher priority than dough...
			else if( GameStateManager.Cointoss(0.75) && WidgetsInSceneWithName("B0_Tomato") < 8 )
			{
				Spawn("B0_Tomato");
				yield return Pause(12);
			}
			// finally, spawn in dough if we know they're on their way
			else if( dickModeEnabled && WidgetsInSceneWithName("B0_Dough") <= 1 )
			{
				Spawn("B0_Dough");
				yield return Pause(12);
			}
			else
			{
				// When nothing is needed the loop checks again after 6 rather than 12.
				yield return Pause(6);
			}
		} while( Looping );
	}

	/// <summary>
	/// Schedules cheese at even fractions of normalized game time. With max 4 the interval is 0.25,
	/// so the thresholds are 0, 0.25, 0.5 and so on.
	/// </summary>
	void Update()
	{
		if( GameStateManager.IsInGameRunning() )
		{
			// we need to produce cheese every amt of time (timenormalized / terminal::max)
			// timenormalized is the time of the game played!
			if( cheeseSpawnDelayNormalized <= 0 )
			{
				// The first frame only sets the interval, so the first cheese is queued on the
				// next frame.
				cheeseSpawnDelayNormalized = 1.0f / terminal.max;
			}
			else if( cheeseSpawnDelayIter * cheeseSpawnDelayNormalized <= GameStateManager.Get(false).TimeNormalized )
			{
				// At most one cheese is queued per frame, even when several thresholds have
				// already passed.
				spawnCheese ++;
				cheeseSpawnDelayIter ++;
			}
		}
	}
}
