using UnityEngine;

/// <summary>
/// The game's analytics events. The analytics service is outside the game; each event is logged
/// here with its values.
/// </summary>
public static class AnalyticEvents
{
    public static void GameStateActivated(string stateName)
    {
        Send("GameStateActivated", "state", stateName);
    }

    public static void CutsceneStart(string cutsceneName)
    {
        Send("CutsceneStart", "cutscene", cutsceneName);
    }

    public static void LevelEnd(string levelID, bool won, float score)
    {
        Send("LevelEnd", "level", levelID, "won", won, "score", score);
    }

    private static void Send(string eventName, params object[] data)
    {
        string message = "[Analytics] " + eventName;
        for (int i = 0; i + 1 < data.Length; i += 2)
        {
            message += " " + data[i] + "=" + data[i + 1];
        }
        Debug.Log(message);
    }
}
