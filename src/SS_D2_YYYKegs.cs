/*
 * Checks every 5 units and spawns a keg when fewer than five D2_Keg are out and the batch delay
 * has run down, or when no keg or keg product of any stage is left. The first three are plain
 * D2_Keg; later ones come from a bag of plain, H and C kegs. The public delay is also read by
 * SS_D2_YYYHops.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D2_YYYKegs : SpawnpointScript
{
	public static readonly int delay = 80;
	private ScrabbleBag hardTimes = new ScrabbleBag();
	
	private bool HasAnyKegs() {
		return HasWidgetInSceneWithName("D2_Keg", "D2_HKeg", "D2_CKeg", "D2_CWater", "D2_CWaterHH", "D2_CBeerHH", "D2_CWaterH", "D2_CBeerH", "D2_Shippable", "D2_Water", "D2_WaterHH", "D2_BeerHH", "D2_WaterH", "D2_BeerH", "D2_Beer","D2_HWater", "D2_HBeerHH", "D2_HBeerH", "D2_HBeer");
	}
	
	protected override bool InitImpl() {
		// Create bag for spawning alternate kegs!
		hardTimes.Add("D2_Keg", true);
		hardTimes.Add("D2_HKeg");
		hardTimes.Add("D2_CKeg");
		
		return base.InitImpl();
	}
	
	protected override IEnumerator Execute()
	{
		// The first window is 100, counted down by 5 per check, so on an empty board the first keg
		// comes from the no-kegs rule instead.
		int delayRemainder = delay + 20;
		int widgetCount = 0;
		int difficultyCounter = 3;
		
		// The first three kegs are plain kegs, after that they come from the hard times bag.
		
        //Fewer than five kegs and the batch delay passed, or no kegs at all, means it's time for a new keg
        while(Looping)
        {
            widgetCount = WidgetsInSceneWithName("D2_Keg");
			
			// We don't care how many of the other widgets are on this spawn point
			if ((widgetCount < 5 && delayRemainder <= 0) || HasAnyKegs() == false ) {
				// The counter goes 2, 1, 0 on the first three spawns, which are plain kegs, and
				// then negative, which switches to the bag.
				difficultyCounter -= 1;
			   Spawn((difficultyCounter >= 0) ? "D2_Keg" : hardTimes.Pick());
				delayRemainder = delay; //Delay between each batch of ale.
			}

            yield return Pause(5);
			
			delayRemainder -= 5; //Batch delay
        }
    }
}
