/*
 * After a fixed opening of a tomato, then a green, each 6 Pause units apart, it draws from a bag
 * that holds two red tomatoes for every three greens. In trailer mode, F1 spawns an extra pick on
 * demand.
 */
using System.Collections;
using UnityEngine;

public class SS_A0_Tomato : SpawnpointScript
{
	private SpawnpointScript.ScrabbleBag rando = new SpawnpointScript.ScrabbleBag();

	protected override bool InitImpl ()
	{
		rando.Add("A0_Red-Tomato");
		rando.Add("A0_Red-Tomato");
		rando.Add("A0_Green");
		rando.Add("A0_Green");
		rando.Add("A0_Green");

		return base.InitImpl ();
	}

	protected override IEnumerator Execute ()
	{
		yield return Pause(4);
		Spawn(rando.Pick("A0_Red-Tomato"));
		yield return Pause(6);
		Spawn("A0_Green");
		yield return Pause(6);
		
		do
		{
			Spawn(rando.Pick());
			yield return Pause(6);
		} while( Looping );
	}

	public void Update()
	{
		// Get(false) is checked for null before IsTrailerMode is read, so this is skipped when no
		// GameStateManager exists.
		if( GameStateManager.Get(false) && GameStateManager.Get(false).IsTrailerMode && Input.GetKeyUp(KeyCode.F1) )
		{
			Spawn(rando.Pick ());
		}
	}
}
