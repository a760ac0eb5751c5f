/*
 * Spawns burger parts. The first five spawns are one of each in build order; after that, a coin
 * toss chooses between an ingredients bag and a buns bag. When one bag runs out, the other is
 * drained so no extra widgets of one kind pile up, and then both are refilled. Once the C3_Burger
 * ship terminal is at least a quarter satisfied, or there is none, a second full set is added to
 * the bags, at most once. Every spawn is followed by a pause of 9.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C3_Burgers : SpawnpointScript
{
	/// <summary>
	/// Ship terminal targeting C3_Burger, found in PostInit; if it stays null, the quarter check
	/// counts as met.
	/// </summary>
	private Terminal terminal;
	private ScrabbleBag randoIngredients = new ScrabbleBag();
	private ScrabbleBag randoBuns = new ScrabbleBag();
	
	public override void PostInit() {
		Transform tTerminalHolder = LevelBuilder.Get().terminalEntities.transform;
		for (int i = 0 ; i < tTerminalHolder.childCount ; ++ i) {
			Terminal pTerminal = tTerminalHolder.GetChild(i).GetComponent<Terminal>();
			
			if (pTerminal.action == TerminalEntity.ActionEnum.Ship) {
				if (pTerminal.target.Equals("C3_Burger")) {
					terminal = pTerminal;
				} else {
					GameStateManager.LogWarning("[C3_Burgers] find unhandled ship terminal: " + pTerminal.target, pTerminal.gameObject);
				}
			}
		}
		
		base.PostInit();
	}
	
	protected override bool InitImpl() {
		// Initialize randomization content before Execute is called
		randoBuns.Add("C3_Top");
		randoIngredients.Add("C3_Lettuce");
		randoIngredients.Add("C3_Tomato");
		randoIngredients.Add("C3_Patty");
		randoBuns.Add("C3_Base");
		return base.InitImpl();
	}
	
	protected override IEnumerator Execute()
	{
		// One-Time Setup
		List<string> firstPass = new List<string>();
		firstPass.Add("C3_Base");
		firstPass.Add("C3_Patty");
		firstPass.Add("C3_Tomato");
		firstPass.Add("C3_Lettuce");
		firstPass.Add("C3_Top");
		
		bool dickMoveEnabled = false;
		
		//Execution loop
        do
        {
			// if we haven't finished the first pass yet
			if(firstPass.Count > 0) {
				Spawn(firstPass[0]);
				firstPass.RemoveAt(0);
				yield return Pause(9);
				
			} else {
				Spawn(GameStateManager.Cointoss(0.5)? randoIngredients.Pick() : randoBuns.Pick());
				yield return Pause(9);
				
				// Once one bag is empty, drain the other, then refill both.
				/**
				 *	This keeps one bag from being empty and spawning excess unwanted widgets.
				 *	Once the terminal is a quarter satisfied (or there is none), a second set is added to the bags.
			     */
				if (randoIngredients.Count == 0 || randoBuns.Count == 0) {
					// These loops are mutually exclusive: only the one whose bag still has items
					// runs, and if both bags are empty neither runs.
					while (randoIngredients.Count > 0 && randoBuns.Count == 0) {
						Spawn(randoIngredients.Pick());
						yield return Pause(9);
						if (!Looping) yield break;  // Intrim exit if the level restarts
					}
					
					while (randoIngredients.Count == 0 && randoBuns.Count > 0) {
						Spawn(randoBuns.Pick());
						yield return Pause(9);
						if (!Looping) yield break;  // Intrim exit if the level restarts
					}
					
					randoIngredients.Replace();
					randoBuns.Replace();
					// This flag makes the second set get added only once for the rest of the run.
					if(!dickMoveEnabled) {
						// The float casts keep the ratio from truncating to zero; for example,
						// GoodCount 3 of max 12 gives 0.25 and adds the set, while 2 of 12 (about
						// 0.17) waits for a later refill.
						if( terminal == null || (float)terminal.GoodCount / (float)terminal.max >= 0.25f ) {
							randoBuns.Add("C3_Top");
							randoIngredients.Add("C3_Lettuce");
							randoIngredients.Add("C3_Tomato");
							randoIngredients.Add("C3_Patty");
							randoBuns.Add("C3_Base");
							dickMoveEnabled = true;
						}
					}
				}
			}
			
		} while(Looping);
    }
}
