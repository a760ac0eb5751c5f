/*
 * Spawns cake parts from a bag of six base layers and two candles, filled in PostInit. The first
 * two spawns are forced to a base layer and then a candle, each also removed from the bag. After
 * that, one random pick follows every 17 units.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D3_Cake : SpawnpointScript
{
	public ScrabbleBag randomizer = new ScrabbleBag();
	
	public override void PostInit() {
		randomizer.Add("D3_BaseLayer");
		randomizer.Add("D3_BaseLayer");
		randomizer.Add("D3_BaseLayer");
		randomizer.Add("D3_BaseLayer");
		randomizer.Add("D3_BaseLayer");
		randomizer.Add("D3_BaseLayer");
		randomizer.Add("D3_Candle");
		randomizer.Add("D3_Candle");
		base.PostInit();
	}
	
	protected override IEnumerator Execute()
	{
		Spawn(randomizer.Pick("D3_BaseLayer"));
		yield return Pause(17);
		Spawn(randomizer.Pick("D3_Candle"));
		
        //Execution loop
        do
        {
			yield return Pause(17); // X*Widgets/Cooldown Top Speed
            Spawn(randomizer.Pick());
		} while(Looping);
    }
}
