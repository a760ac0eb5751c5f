/*
 * Spawns one C2_Bottom each time any kill-trigger terminal targeting SplitBread fires. PostInit
 * subscribes OnKillTriggerActivated to those terminals, the callback appends to spawningQueue, and
 * Execute drains the queue oldest first, so triggers that fire close together still each produce a
 * bottom.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C2_EclairBottoms : SpawnpointScript
{
	private List<string> spawningQueue = new List<string>();
	
	public override void PostInit() {
		Transform tKillTriggerHolder = LevelBuilder.Get().terminalEntities.transform;
		for (int i = 0 ; i < tKillTriggerHolder.childCount ; ++ i) {
			Terminal pKillTrigger = tKillTriggerHolder.GetChild(i).GetComponent<Terminal>();
			
			/**
			 *	If the KillTrigger target is our Split widget, add a CallBack to the KillTrigger BroadcastKillEvent
			 *	so we can respond to it firing.
			 */
			if (pKillTrigger.action == TerminalEntity.ActionEnum.KillTrigger && pKillTrigger.target.Equals("SplitBread")) {
				pKillTrigger.OnTerminalTriggerKillCB.AddListener(new UnityEngine.Events.UnityAction<string> (OnKillTriggerActivated));
			}
		}
		base.PostInit();
	}
	
	/// <summary>
	/// The widget name is ignored; every firing queues exactly one bottom.
	/// </summary>
	public void OnKillTriggerActivated(string widget) {
		spawningQueue.Add("C2_Bottom");
		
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
			// Yields once per pass, so at most one queued item spawns per pass and any backlog
			// comes out over the following passes.
			yield return 0;
		} while(Looping);
    }
}
