using UnityEngine;
using UnityEngine.UI;

/*
 * TastyData shows things like PARADOX version number
 */

[RequireComponent(typeof(Text))]
public class TastyData : MonoBehaviour
{
    public enum DataToShow
    {
        Version
        ,SaveData
    }

    [SerializeField]
    private Text text;

    public DataToShow data;

    void Start()
    {
        if(text == null)
        {
            text = GetComponent<Text>();
        }
    }

    void OnEnable()
    {
        // Shown when SaveData is requested but no game state manager exists yet.
        string output = "ERROR";

        switch(data)
        {
        case DataToShow.Version:
            output = Application.version;
            break;
        case DataToShow.SaveData:
            if(GameStateManager.Get(false) != null)
            {
                output = GameStateManager.Get(false).saveData.Version.ToString();
            }
            break;
        }

        // Runs in OnEnable, which fires before Start, so text must already be assigned in the
        // inspector on first enable.
        text.text = output;
    }
}
