/*
 * Uses the "OOBE" PlayerPrefs flag to choose at startup between the first-run flow and the normal
 * title screen. On the first run, level select is hidden, the intro plays, level-queue completion
 * triggers the outro and sets the flag, and the outro's end restores level select and the title
 * slider. Otherwise these are enabled at once.
 */
using UnityEngine;

[RequireComponent(typeof(GameStates.FESelectLevel_DEBUG))]
public class OOBEDecider : MonoBehaviour
{
    [SerializeField]
    private TransformSlider titleSlider;
    [SerializeField]
    private IntroSequence introSeq;
    [SerializeField]
    private OutroSequence outroSeq;

    public void OnIntroCompleted()
    {
        introSeq.gameObject.SetActive(false);
        Destroy(introSeq.gameObject);
        GameStateManager.Get(false).StartOOBE();
    }

    public void OnOutroCompleted()
    {
        outroSeq.gameObject.SetActive(false);
        Destroy(outroSeq.gameObject);

        GameStateManager.Get(false).LevelSelectScreen.SendMessage("SetChildrenEnable", true);

        titleSlider.enabled = true;
        this.enabled = false;
    }

    void Start()
    {
        int OOBECompleted = PlayerPrefs.GetInt("OOBE", 0);

        // Debug builds ignore the stored flag; ForceOOBE alone decides.
        if (Debug.isDebugBuild)
        {
            OOBECompleted = (GameStateManager.Get(false).ForceOOBE ? 0 : 1);
        }

        if (OOBECompleted == 0)
        {
            GameStateManager.Get(false).LevelSelectScreen.SendMessage("SetChildrenEnable", false);
            
            if( introSeq == null )
            {
                GameStateManager.Get(false).StartOOBE();
            }
            else
            {
                introSeq.gameObject.SetActive(true);
                introSeq.OnIntroComplete = OnIntroCompleted;
            }

            GameStateManager.Get(false).OnLevelQueueComplete = OnLevelQueueCompleted;
        }
        else
        {
            GameStateManager.Get(false).LevelSelectScreen.SendMessage("SetChildrenEnable", true);
            Destroy(introSeq.gameObject);
            Destroy(outroSeq.gameObject);
            titleSlider.enabled = true;
        }
    }

    public void OnLevelQueueCompleted()
    {
        outroSeq.OnOutroComplete = OnOutroCompleted;
        outroSeq.gameObject.SetActive(true);
        // Set when the outro starts, so leaving during it still counts as done.
        PlayerPrefs.SetInt("OOBE", 1);
        PlayerPrefs.Save();
    }

    public void ResetOOBE()
    {
        // GetInt then falls back to 0, so the next Start runs the first-run flow.
        PlayerPrefs.DeleteKey("OOBE");
        PlayerPrefs.Save();
    }
}
