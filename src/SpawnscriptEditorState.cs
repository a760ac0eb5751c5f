/*
 * Editor state for one fixed level: on start it loads that level's merge sprites and its spawn
 * point script, creating an empty script when loading fails. Setting doTheThing in the inspector
 * saves the script once on the next frame, and the sprites are unloaded when the object is
 * destroyed.
 */
using UnityEngine;

using UnityEngine.UI;

public class SpawnscriptEditorState : MonoBehaviour
{
    public SpawnpointScriptXML xmlData;

    //  Testing purpose
    public bool doTheThing = false;

    public Image cursor;
    public MergeDataLoader mergeData = new MergeDataLoader();

    private void Start ()
    {
        mergeData.LoadMergeData("Levels/A2_Split_Hard/MergeOrder");

        bool loadSuccess = SpawnpointScriptXML.LoadSpawnpointScript("A2_Split_Hard", out xmlData);
        if (!loadSuccess)
        {
            Debug.Log("Creating SpwanpointScriptXML for A2_Split_Hard");
            xmlData = new SpawnpointScriptXML();
        }
    }

    private void OnDestroy()
    {
        mergeData.UnloadMergeData();
    }

    private void Update ()
    {
        //  Testing purpose
        if (doTheThing)
        {
            // Cleared before saving so each toggle writes the file exactly once.
            doTheThing = false;

            xmlData.SaveToFile("A2_Split_Hard");
        }
    }
}
