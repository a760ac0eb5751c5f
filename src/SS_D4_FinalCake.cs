/*
 * Spawns cake packaging and pre-ordered cakes one at a time, only while fewer than five widgets
 * are out and every runway cell is empty. It rechecks every 5 units when blocked and waits 35
 * after a spawn. Picks come from a bag of two D4_PPP and two D4_Box, and a later D4_PPP pick may
 * become a D4_PPV or D4_PPC, weighted by how much each ship terminal still needs. PostInit stores
 * the chocolate and vanilla ship terminals in terminals[0] and terminals[1].
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_D4_FinalCake : SpawnpointScript
{
	protected ScrabbleBag rando = new ScrabbleBag();
	protected Terminal[] terminals = new Terminal[2];
	/// <summary>
	/// Flat list of pairs read two at a time by RunwayIsOccupied and passed to GetCell: (1,3),
	/// (1,4) and so on up to (2,3).
	/// </summary>
	private readonly int[] runway = {1, 3, 1, 4, 1, 5, 1, 6, 1, 7, 2, 6, 2, 3}; 
	
	protected override bool InitImpl() {
		terminals = new Terminal[2];
		rando.Add("D4_PPP");
		rando.Add("D4_PPP");
		rando.Add("D4_Box");
		rando.Add("D4_Box");
		return base.InitImpl();
	}
	
	public override void PostInit() {
		Transform tTerminalHolder = LevelBuilder.Get().terminalEntities.transform;
		for (int i = 0 ; i < tTerminalHolder.childCount ; ++ i) {
			//Need to be searching for a child component named Terminal that does exist, regardless of what the transform says.
			Terminal pTerminal = tTerminalHolder.GetChild(i).GetComponent<Terminal>();
			if (pTerminal == null) {
				//Aw shoot, something went wrong at load, that shouldn't've happened!
				GameStateManager.LogWarning(String.Format("[D4_FinalCake] child {0} of terminalPrefabs {1} is missing a Terminal prefab!", i, tTerminalHolder.name), tTerminalHolder.GetChild(i).gameObject);
				continue;
			}
			
			if (pTerminal.action == TerminalEntity.ActionEnum.Ship) {
				if (pTerminal.target.Equals("D4_Choco-Cake")) {
					terminals[0] = pTerminal;
				} else if (pTerminal.target.Equals("D4_Vanilla-Cake")) {
					terminals[1] = pTerminal;
				} else {
					GameStateManager.LogWarning("[D4_FinalCake] find unhandled ship terminal: " + pTerminal.target, pTerminal.gameObject);
				}
			}
		}
		
		base.PostInit();
	}
	
	protected bool RunwayIsOccupied() {
		for(int i = 0; i < runway.Length; i += 2) {
			LogicCell cell = LevelBuilder.Get().GetCell(runway[i], runway[i+1]);
			
			if (cell.GetWidget() != null)
				return true;
		}
		return false;
	}
	
	protected override IEnumerator Execute()
	{
		int counter = 3;
		string newWidget = string.Empty;
		Spawn(rando.Pick("D4_PPP")); // First few are guaranteed, to be more forgiving with missed PPP orders
		int timer = 35;
		
		while (Looping)
        {
			yield return Pause(timer);
			
			// only spawn when few widgets are out and the runway is clear, otherwise check again shortly
			if (TotalWidgetsInScene() < 5 && !RunwayIsOccupied()) {
				newWidget = rando.Pick();
				
				// counter is compared before it is decremented, so the first three loop spawns
				// never convert and from the fourth on a PPP pick can; index 3 is 'P' for D4_PPP
				// and 'B' for D4_Box.
				if(counter-- <= 0 && newWidget[3] == 'P' && GameStateManager.Cointoss(0.666f)) {
					// select the specific cake for this order, favouring the terminal that still needs more.
					float chocoLeft = Mathf.Clamp01( (float)(terminals[0].quota - terminals[0].GetNumConsumed()) / terminals[0].quota );
					float vanillaLeft = Mathf.Clamp01( (float)(terminals[1].quota - terminals[1].GetNumConsumed()) / terminals[1].quota );
					// For example, chocolate fully served (0 left) and vanilla untouched (1 left)
					// gives 1.0, always vanilla; equal remainders give 0.5.
					float needed = 0.5f - (chocoLeft * 0.5f) + (vanillaLeft * 0.5f);
					
					if (GameStateManager.Cointoss(needed)) {
						newWidget = "D4_PPV";
					} else {
						newWidget = "D4_PPC";
					}
				}
				
				Spawn( newWidget );
				timer = 35;
			} else {
				timer = 5;
			}
        }
		
		yield return 0;
    }
}
