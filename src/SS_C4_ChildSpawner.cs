/*
 * Never spawns on its own, since Execute ends at once; widgets appear here only when
 * SS_C4_ParentSpawner calls its Spawn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Description:
/// Standard SpawnpointScript
/// </summary>
public class SS_C4_ChildSpawner : SpawnpointScript
{
	
	protected override IEnumerator Execute()
	{
        yield break;
    }
}
