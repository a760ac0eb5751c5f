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

    void Awake()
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

        // Runs in OnEnable, which fires after Awake, so text is assigned by then even when the
        // inspector left it empty.
        text.text = output;
    }
}
