/*
 * Spawns a fixed opening of donut, donut, box, donut at 13-unit intervals. It then draws random
 * picks from a bag of three donuts and one box, keeping the long-run mix at three donuts per box.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_Tutorial2 : SpawnpointScript
{
	private ScrabbleBag rando = new ScrabbleBag();
	
	protected override bool InitImpl() {
		rando.Add("T2_Donut");
		rando.Add("T2_Donut");
		rando.Add("T2_Donut");
		rando.Add("T2_Box");
		
		return true;
	}
	
	protected override IEnumerator Execute()
	{
		Spawn("T2_Donut"); // The first few are guaranteed to prevent hiding a first PPP order
		yield return Pause(13);
		Spawn("T2_Donut");
		yield return Pause(13);
		Spawn("T2_Box");
		yield return Pause(13);
		Spawn("T2_Donut");
		yield return Pause(13);
		
		//Execution loop
        do
        {
			Spawn(rando.Pick());
			yield return Pause(13);
		} while(Looping);
    }
}
