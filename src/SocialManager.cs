using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

/// <summary>
/// Keeps the game's achievements (the ids in GPGSIds) with their progress, and reports each change
/// to the achievements service as it is made. The service is outside the game: here each report
/// goes to a local achievement record, and the progress is kept in PlayerPrefs under the
/// achievement's id.
/// </summary>
public class SocialManager : MonoBehaviour
{
    public enum AchievementEnum
    {
        INVALID,
        CompleteFirstWeek,
        CompleteSecondWeek,
        CompleteThirdWeek,
        DVDCorner,
        EmployeeOfTheMonth,
        Persistent,
        YaBlewIt,
        HardWorking,
        GreatJob,
        EcoFriendly
    }

    /// <summary>
    /// One achievement: its service record and its progress toward maxCount.
    /// </summary>
    public class AchievementInfo
    {
        private int progress;
        private readonly int maxCount;
        private readonly bool hidden;

        public IAchievement Achievement { get; private set; }
        public bool Dirty { get; set; }

        public AchievementInfo(string id, int maxCount, bool hidden)
        {
            Achievement = new Achievement(id, 0.0);
            this.maxCount = maxCount;
            this.hidden = hidden;
            SetProgress(PlayerPrefs.GetInt(id, 0));
            Dirty = false;
        }

        public bool IsVisible() { return Achievement != null; }
        public bool IsHidden() { return hidden; }
        public bool IsUnlocked() { return progress >= maxCount; }
        public int GetProgressCount() { return progress; }
        public int GetMaxCount() { return maxCount; }

        /// <summary>
        /// Progress only grows, and stops at maxCount.
        /// </summary>
        public void SetProgress(int count)
        {
            count = Mathf.Min(count, maxCount);
            if (count > progress)
            {
                progress = count;
                Achievement.percentCompleted = 100.0 * progress / maxCount;
                Dirty = true;
            }
        }
    }

    private static SocialManager _instance = null;
    private AchievementInfo[] achievements;

    void Awake()
    {
        _instance = this;
        // Indexed by AchievementEnum; days are workdays (a month is four weeks of five).
        achievements = new AchievementInfo[]
        {
            null,
            new AchievementInfo(GPGSIds.achievement_complete_first_week, 1, false),
            new AchievementInfo(GPGSIds.achievement_complete_second_week, 1, false),
            new AchievementInfo(GPGSIds.achievement_complete_third_week, 1, false),
            new AchievementInfo(GPGSIds.achievement_did_anyone_else_see_that, 1, true),
            new AchievementInfo(GPGSIds.achievement_employee_of_the_month, 20, false),
            new AchievementInfo(GPGSIds.achievement_persistent_hiro, 1, false),
            new AchievementInfo(GPGSIds.achievement_ya_blew_it, 1, true),
            new AchievementInfo(GPGSIds.achievement_hard_working_hiro, 5, false),
            new AchievementInfo(GPGSIds.achievement_great_job_hiro, 100, false),
            new AchievementInfo(GPGSIds.achievement_eco_friendly_factory, 5, false)
        };
    }

    public AchievementInfo GetAchievement(AchievementEnum achievement)
    {
        return achievements[(int)achievement];
    }

    public void TriggerAchievement(AchievementEnum achievement)
    {
        Increment(achievement, int.MaxValue);
    }

    /// <summary>
    /// A level ended with no trash and no failed crates.
    /// </summary>
    public void IncrementEcoAchievement()
    {
        Increment(AchievementEnum.EcoFriendly, 1);
    }

    public static void IncrementDaysWorked()
    {
        if (_instance != null)
        {
            _instance.Increment(AchievementEnum.HardWorking, 1);
            _instance.Increment(AchievementEnum.EmployeeOfTheMonth, 1);
        }
    }

    public static void IncrementUnitsShipped(int units)
    {
        if (_instance != null)
        {
            _instance.Increment(AchievementEnum.GreatJob, units);
        }
    }

    /// <summary>
    /// Reports every changed achievement to the service and keeps its progress.
    /// </summary>
    public void Submit()
    {
        for (int i = 1; i < achievements.Length; ++i)
        {
            Keep(achievements[i]);
        }
    }

    /// <summary>
    /// Progress is kept and reported as soon as it is made, as the service takes an increment.
    /// </summary>
    private void Increment(AchievementEnum achievement, int amount)
    {
        AchievementInfo info = GetAchievement(achievement);
        if (info != null && amount > 0)
        {
            info.SetProgress(info.GetProgressCount() + Mathf.Min(amount, info.GetMaxCount()));
            Keep(info);
        }
    }

    private void Keep(AchievementInfo info)
    {
        if (info.Dirty)
        {
            info.Dirty = false;
            PlayerPrefs.SetInt(info.Achievement.id, info.GetProgressCount());
            PlayerPrefs.Save();
            info.Achievement.ReportProgress(success => GameStateManager.Log("Achievement " + info.Achievement.id + " at " + info.Achievement.percentCompleted + "% reported: " + success));
        }
    }
}
