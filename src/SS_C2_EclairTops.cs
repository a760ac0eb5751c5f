/*
 * Spawns a matching top for each SplitBread kill trigger. PostInit subscribes
 * OnKillTriggerActivated to those terminals, the callback reads the killed widget's name and
 * queues a top, and Execute spawns queued tops oldest first, one per pass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C2_EclairTops : SpawnpointScript
{
	private List<string> spawningQueue = new List<string>();
	
	public override void PostInit() {
		Transform tKillTriggerHolder = LevelBuilder.Get().terminalEntities.transform;
		for (int i = 0 ; i < tKillTriggerHolder.childCount ; ++ i) {
			Terminal pKillTrigger = tKillTriggerHolder.GetChild(i).GetComponent<Terminal>();
			
			/**
			 *	If the KillTrigger target is our Split widget, add a CallBack to the KillTrigger BroadcastKillEvent
			 *	so we can respond to it firing. We'll need to grab the passed widget to use later.
			 */
			if (pKillTrigger.action == TerminalEntity.ActionEnum.KillTrigger && pKillTrigger.target.Equals("SplitBread")) {
				pKillTrigger.OnTerminalTriggerKillCB.AddListener(new UnityEngine.Events.UnityAction<string> (OnKillTriggerActivated));
			}
		}
		base.PostInit();
	}
	
	public void OnKillTriggerActivated(string widget) {
		// The character at index 3, just after a three-character prefix such as C2_, picks the
		// top: '0' queues C2_TopCoat, '1' queues C2_Top, and anything else queues nothing.
		if(widget[3] == '0') {
			spawningQueue.Add("C2_TopCoat");
		} else if(widget[3] == '1') {
			spawningQueue.Add("C2_Top");
		}
		
	}
	protected override IEnumerator Execute()
	{
		string itemToSpawn = string.Empty;
		
        //Execution loop
        do
        {
			if (spawningQueue.Count > 0) {
				itemToSpawn = spawningQueue[0];
				spawningQueue.RemoveAt(0);
				
				Spawn(itemToSpawn);
			}
			// Yielding every pass lets a backlog of queued tops come out one per pass.
			yield return 0;
		} while(Looping);
    }
}
