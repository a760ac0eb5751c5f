/*
 * Fills in one achievement row each time it is enabled, reading the achievement through
 * GameStateManager's social object. If that object or the achievement is missing, or the
 * achievement is not visible, the row switches itself off. Otherwise an unlocked achievement shows
 * the cross image and highlight, and a locked one with more than one step shows a progress count.
 * A row that has switched itself off runs OnEnable again only when something, such as
 * AchievementGroup, reactivates it.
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

public class AchievementEntry : MonoBehaviour 
{
	public GameObject hider;
	public Graphic crossImage;
	public Image highlight;
	public Text numerator;
	public Text denominator;
	public CanvasGroup progressGroup;
	public SocialManager.AchievementEnum targetAchievement = SocialManager.AchievementEnum.INVALID;

    private void OnEnable()
    {
		if(GameStateManager.Get(false) == null || GameStateManager.Get(false).social == null)
		{
			hider.SetActive(true);
			crossImage.enabled = false;
			highlight.enabled = false;
			gameObject.SetActive(false);
			return;
		}
		var achievement = GameStateManager.Get(false).social.GetAchievement(targetAchievement);
		// The progress readout stays hidden unless the locked, multi-step branch below shows it.
		progressGroup.alpha = 0f;
		if (achievement != null && achievement.IsVisible())
		{
			GameStateManager.Log("Displaying achievement " + targetAchievement.ToString() + "[" + achievement.GetProgressCount() + "/" + achievement.GetMaxCount() +  "]" + ": \n" + achievement.Achievement.id + "::" + achievement.Achievement.lastReportedDate + " [" + achievement.Achievement.percentCompleted + "]");
			// The hider covers only a hidden achievement that is not yet complete, and never in a
			// debug build. For example, a hidden achievement at 2/5 stays covered in a release
			// build, but at 5/5 it does not.
			hider.SetActive(achievement.IsHidden() && achievement.GetProgressCount() < achievement.GetMaxCount() && !Debug.isDebugBuild);
			if (achievement.IsUnlocked() == false)
			{
				crossImage.enabled = false;
				highlight.enabled = false;
				// Single-step achievements (max count 1) get no counter.
				if (achievement.GetMaxCount() > 1)
				{
					progressGroup.alpha = 1.0f;
					numerator.text = achievement.GetProgressCount().ToString();
					denominator.text = achievement.GetMaxCount().ToString();
				}
			}
			else
			{
				crossImage.enabled = true;
				highlight.enabled = true;
			}
		}
		else
		{
			hider.SetActive(true);
			crossImage.enabled = false;
			highlight.enabled = false;
			gameObject.SetActive(false);
		}
	}
}
