/*
 * Loads a merge data XML file and every sprite under the folder or asset named by the first
 * widget's sprite path, then serves those sprites by exact name. LoadMergeData must run before
 * FindSpriteWithName returns anything, and UnloadMergeData releases the sprites and empties the
 * lookup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MergeDataLoader
{
    public MergeXMLData currentMergeData = null;
    private Sprite[] currentSpritesAvailable = new Sprite[0];

    public bool IsLoaded { get { return currentMergeData != null; } }

    public void LoadMergeData(string xmlPath)
    {
        // On failure the sprites from an earlier load are kept.
        if(!WidgetBuilder.LoadMergeXMLData(xmlPath, out currentMergeData))
        {
            Debug.LogError("Unable to load MergeData @ \"" + xmlPath + "\"");
            return;
        }
        
        // Drops the last four characters, such as a ".png" extension, because Resources paths are
        // given without extensions; assumes at least one widget.
        String tmpPath = currentMergeData.Widgets[0].SpritePath.Remove(currentMergeData.Widgets[0].SpritePath.Length - 4);
        currentSpritesAvailable = Resources.LoadAll<Sprite>(tmpPath);
    }

    public void UnloadMergeData()
    {
        foreach(Sprite sprite in currentSpritesAvailable)
        {
            Resources.UnloadAsset(sprite);
        }

        // IsLoaded tracks only the parsed data, so it keeps its value after this.
        currentSpritesAvailable = new Sprite[0];
    }

    public Sprite FindSpriteWithName(string name)
    {
        // Linear search by exact name; a null or empty name, or no match, logs an error and
        // returns null.
        if(!String.IsNullOrEmpty(name))
        {
            foreach(var sprite in currentSpritesAvailable)
            {
                if(sprite.name.Equals(name))
                {
                    return sprite;
                }
            }
        }

        Debug.LogError("Couldn't find sprite with name " + name + "!");
        return null;
    }
}
