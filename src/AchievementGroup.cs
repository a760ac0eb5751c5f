/*
 * Reactivates every non-null entry each time the group is enabled. Entries that switched
 * themselves off therefore rerun their OnEnable and rebuild from current achievement data. Null
 * slots are skipped.
 */
using FMOD;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Runtime.ExceptionServices;
using UnityEngine.Networking;
using UnityEngine.Assertions.Must;

public class AchievementGroup : MonoBehaviour 
{
	public AchievementEntry[] achivements = { };
	public void OnEnable()
	{
		for(int iter = 0; iter < achivements.Length; ++iter)
		{
			if (achivements[iter] != null)
			{
				achivements[iter].gameObject.SetActive(true);
			}
		}
	}
}
