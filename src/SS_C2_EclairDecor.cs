/*
 * Every 16 units, spawns either a C2_Filled or a top drawn from a bag of two C2_TopCoat and two
 * C2_Top.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C2_EclairDecor : SpawnpointScript
{
	private ScrabbleBag randomizer = new ScrabbleBag();
	
	protected override bool InitImpl() {
		randomizer.Add("C2_TopCoat");
		randomizer.Add("C2_TopCoat");
		randomizer.Add("C2_Top");
		randomizer.Add("C2_Top");
		
		return base.InitImpl();
	}
	
	protected override IEnumerator Execute()
	{
        //Execution loop
		int numFilled = 0;
		bool lastWasTop = false;
		bool coinflip = false;
        do
        {
			numFilled = WidgetsInSceneWithName("C2_Filled");
			// Everything that is not C2_Filled counts as a top; for example, 10 widgets with 3
			// filled gives 7 tops, which forces a filled spawn.
			int numTops = TotalWidgetsInScene() - numFilled;
			coinflip = GameStateManager.Cointoss(0.5);
			// Otherwise a coin toss decides, but with five or more filled out it may pick filled
			// only right after a top.
			if ( (numTops > 6) || (coinflip && ( (numFilled < 5) || (numFilled >= 5 && lastWasTop) ) ) ) {
				Spawn("C2_Filled");
				lastWasTop = false;
			} else {
				Spawn(randomizer.Pick());
				lastWasTop = true;
			}
            
			yield return Pause(16);
		} while(Looping);
    }
}
