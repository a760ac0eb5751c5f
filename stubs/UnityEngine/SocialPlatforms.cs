// Stand-in for the Unity engine, written from the game's calls: achievement records (no platform service).
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        bool hidden { get; }
        DateTime lastReportedDate { get; }
        void ReportProgress(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class Achievement : IAchievement
    {
        public Achievement(string id, double percentCompleted, bool completed, bool hidden, DateTime lastReportedDate)
        {
            this.id = id; this.percentCompleted = percentCompleted; this.completed = completed;
            this.hidden = hidden; this.lastReportedDate = lastReportedDate;
        }
        public Achievement(string id, double percent) : this(id, percent, false, false, DateTime.MinValue) { }
        public Achievement() : this("unknown", 0.0) { }

        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed { get; private set; }
        public bool hidden { get; private set; }
        public DateTime lastReportedDate { get; private set; }

        // No platform here: the progress is recorded locally and the report fails.
        public void ReportProgress(Action<bool> callback)
        {
            // Unlike Unity, which forwards the report to the active social platform, completion is
            // decided here: 100 or more sets completed, 99.9 clears it.
            completed = percentCompleted >= 100.0;
            lastReportedDate = DateTime.Now;
            callback?.Invoke(false);
        }
    }
}
