/*
 * Spawns nothing, since Execute ends at once; SS_D0_OctoLeft finds it as a sibling and calls
 * AddToRunway on it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_GenericRecycler0 : SpawnpointScript
{	
	protected override IEnumerator Execute()
	{
		yield break;
	}
}
