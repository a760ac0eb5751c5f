/*
 * Builds widget prefabs from a merge graph XML. LoadWidgets unloads the previous sprites, parses
 * the graph through OgmoLoader, loads sprite sheets with Resources.LoadAll, and instantiates the
 * base prefab once per widget node. BuildWidgetUsingData fills each Widget's name, sprite, merge
 * steps and trash targets by following the node's output connections; the first character of a
 * connection's name selects a lookup of merge, widget or action nodes in the parsed graph. Widget
 * names marked shippable or given an override slot go into a two-slot array that callers read by
 * index. Finished widgets are registered with ResourceManager and parented under a staging object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;

using CAS;


public class WidgetBuilder : MonoBehaviour {

    /// <summary>
    /// Set by LoadWidgets and read by BuildWidgetUsingData and the node lookup helpers, so those
    /// helpers only work after a successful load.
    /// </summary>
    protected MergeXMLData currentMergeData = null;
    protected static WidgetBuilder _instance = null;

    [SerializeField]
    private GameObject prefabHolder = null;
    public GameObject baseWidgetPrefab = null;
    public Sprite[] currentSpritesAvailable = new Sprite[0];
    /// <summary>
    /// Two slots, where an empty string marks a free slot; Clear, Contains, Add and Sort index 0
    /// and 1 directly.
    /// </summary>
    protected string[] shippableWidgetsLoaded = new string[2];

    /// <summary>
    /// Caches the WidgetBuilder found on Camera.main; if there is no main camera or component it
    /// returns null and tries again on the next call.
    /// </summary>
    public static WidgetBuilder Get()
    {
        if (_instance == null && Camera.main != null)
        {
            _instance = Camera.main.GetComponent<WidgetBuilder>();
        }
        return _instance;
    }

    /// <summary>
    /// An out-of-range index, negative ones included, logs a warning and returns an empty string
    /// instead of throwing.
    /// </summary>
    public string GetShippableWidgetName(int idx)
    {
        try
        {
            return shippableWidgetsLoaded[idx];
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.LogWarning("Attempting to get ShippableWidget at idx " + idx + ", but this level only has " + shippableWidgetsLoaded.Length + " shippable widgets!");
            return string.Empty;
        }
    }

    // Use this for initialization
    void Start () {

        Reset();

        if (baseWidgetPrefab.activeSelf)
        {
            Debug.LogWarning("[WidgetBuilder] - Base widget is enabled on instantiation!  Set this to inactive, or else bad things may happen.");
        }

        // Creates a staging object only when none is assigned; LoadWidgets parents every built
        // widget here, so it must run after Start.
        if (prefabHolder == null)
        {
            prefabHolder = new GameObject("_WidgetBuilderStage");
        }
    }

    /// <summary>
    /// Unloads each loaded sprite with Resources.UnloadAsset before dropping the array, then frees
    /// both shippable slots.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < currentSpritesAvailable.Length; ++i)
        {
            Resources.UnloadAsset(currentSpritesAvailable[i]);
        }
        currentSpritesAvailable = new Sprite[0];

        ClearShippableWidgetsLoaded();
    }

    private void ClearShippableWidgetsLoaded()
    {
        shippableWidgetsLoaded[0] = string.Empty;
        shippableWidgetsLoaded[1] = string.Empty; 
    }

    private bool ContainsShippableWidgetsLoaded(string widget)
    {
        return ((shippableWidgetsLoaded[0].Equals(widget) || shippableWidgetsLoaded[1].Equals(widget)));
    }

    /// <summary>
    /// Writes only into a free slot and reports whether it wrote; an index other than 0 or 1
    /// throws.
    /// </summary>
    private bool AddShippableWidgetsLoaded(string widget, int idx)
    {
        if (string.IsNullOrEmpty(shippableWidgetsLoaded[idx]))
        {
            shippableWidgetsLoaded[idx] = widget;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries slot 0, then slot 1; when both are full the name is not stored.
    /// </summary>
    private void AddShippableWidgetsLoaded(string widget)
    {
        if (!AddShippableWidgetsLoaded(widget, 0))
        {
            AddShippableWidgetsLoaded(widget, 1);
        }
    }

    private void SortShippableWidgetsLoaded()
    {
        // Swaps when slot 0 sorts before slot 1 under string.CompareTo, which leaves the names in
        // descending order: "Apple","Pear" becomes "Pear","Apple".
        if (shippableWidgetsLoaded[0].CompareTo(shippableWidgetsLoaded[1]) < 0)
        {
            Debug.Log("Swapping " + shippableWidgetsLoaded[0] + " and " + shippableWidgetsLoaded[1]);
            string tmp = shippableWidgetsLoaded[0];
            shippableWidgetsLoaded[0] = shippableWidgetsLoaded[1];
            shippableWidgetsLoaded[1] = tmp;
        }
    }

    public static bool LoadMergeXMLData(string xmlPath, out MergeXMLData outMergeData)
    {
        return OgmoLoader.LoadXML(xmlPath, out outMergeData);
    }

    /// <summary>
    /// Returns false only if the XML fails to load; an empty widget list logs an error but still
    /// returns true.
    /// </summary>
    public bool LoadWidgets(string xmlPath, string spawnPool)
    {

        //****** FIRST ORDER OF BUSINESS:  Reset everything
        Reset();


        if (!LoadMergeXMLData(xmlPath, out currentMergeData))
        {
            return false;
        }

        if (currentMergeData.Widgets.Count <= 0)
        {
            GameStateManager.LogError("No widgets in this MergeGraph!!!", null);
        }

        GameObject blankWidget = null;
        Widget trueWidget = null;

        List<string> pathsAlreadyLoaded = new List<string>();
        string shortenedFilePath;
        List<Sprite> spritesToLoadUp = new List<Sprite>();

        for (int i = 0; i < currentMergeData.Widgets.Count; ++i)
        {
            // Drops the last four characters, an extension such as ".png", to form a Resources
            // path: "Sprites/Widgets.png" becomes "Sprites/Widgets". A SpritePath shorter than
            // four characters throws.
            shortenedFilePath = currentMergeData.Widgets[i].SpritePath.Remove(currentMergeData.Widgets[i].SpritePath.Length-4);
            // Each distinct path is loaded once, and LoadAll returns every sprite at that path, so
            // widgets that share a sheet share its sprites.
            if (!pathsAlreadyLoaded.Contains(shortenedFilePath))
            {
                spritesToLoadUp.AddRange(Resources.LoadAll<Sprite>(shortenedFilePath));
                pathsAlreadyLoaded.Add(shortenedFilePath);
            }
        }

        currentSpritesAvailable = spritesToLoadUp.ToArray();
        ClearShippableWidgetsLoaded();

        bool foundOneWithOverrideSlot = false;
        foreach(WidgetNodeData wData in currentMergeData.Widgets)
        {
            blankWidget = GameObject.Instantiate(baseWidgetPrefab);
            trueWidget = BuildWidgetUsingData(blankWidget, wData);
            blankWidget.name = trueWidget.WidgetName;

            if (trueWidget.IsShippable || wData.WDOverrideSlot != -1)
            {
                // Skips a name that already sits in a slot, so one name never fills both slots.
                if (!ContainsShippableWidgetsLoaded(trueWidget.WidgetName))
                {
                    //If this widget has an override slot, look for that first.
                    if (wData.WDOverrideSlot != -1)
                    {
                        // Override values other than 0 or 1 throw IndexOutOfRangeException here.
                        // A widget without override that took this slot first moves to the other.
                        if (!AddShippableWidgetsLoaded(trueWidget.WidgetName, wData.WDOverrideSlot))
                        {
                            // Moves the current occupant to the other slot; if that slot is also
                            // taken, the occupant's name is lost when the next line overwrites its
                            // slot.
                            AddShippableWidgetsLoaded(shippableWidgetsLoaded[wData.WDOverrideSlot], 1 - wData.WDOverrideSlot);
                            shippableWidgetsLoaded[wData.WDOverrideSlot] = trueWidget.WidgetName;
                        }
                        foundOneWithOverrideSlot = true;
                    }
                    else
                    {
                        AddShippableWidgetsLoaded(trueWidget.WidgetName);
                    }
                    
                }
            }

            // Registered under the widget's name in the given spawn pool.
            ResourceManager.Get().Add(trueWidget.WidgetName, spawnPool, blankWidget);
            blankWidget.transform.parent = prefabHolder.transform;
        }

        // Sorts only when no override was seen, so positions chosen by overrides are kept.
        if (!foundOneWithOverrideSlot)
        {
            SortShippableWidgetsLoaded();
        }
        
        return true;
    }

    /// <summary>
    /// Looks the name up among sprites from the latest LoadWidgets; a miss sets the renderer's
    /// sprite to null and returns false, while a null renderer or empty name leaves it unchanged.
    /// </summary>
    public bool ApplySpriteToRenderer(SpriteRenderer renderer, string spriteName)
    {
        if (renderer == null || string.IsNullOrEmpty(spriteName))
        {
            return false;
        }

        renderer.sprite = FindSpriteWithName(spriteName);
        if (renderer.sprite == null)
        {
            GameStateManager.LogWarning("Attempting to reference sprite \"" + spriteName + "\", but it wasn't loaded!", null);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same lookup and failure rules as ApplySpriteToRenderer, applied to a UI Image.
    /// </summary>
    public bool ApplySpriteToImage(Image img, string spriteName)
    {
        if (img == null || string.IsNullOrEmpty(spriteName))
        {
            return false;
        }

        img.sprite = FindSpriteWithName(spriteName);
        if (img.sprite == null)
        {
            GameStateManager.LogWarning("Attempting to reference sprite \"" + spriteName + "\", but it wasn't loaded!", null);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null when the base prefab has no Widget component; MySprite is read first, so a
    /// missing Conveyable component throws.
    /// </summary>
    private Widget BuildWidgetUsingData(GameObject newPrefab, WidgetNodeData widgetData)
    {
        Widget widget = newPrefab.GetComponent<Widget>();
        Conveyable conveyor = newPrefab.GetComponent<Conveyable>();
        SpriteRenderer sprite = conveyor.MySprite;

        if (widget == null)
        {
            GameStateManager.LogError("BaseWidgetPrefab is missing a Widget component!", baseWidgetPrefab);
            return null;
        }

        widget.WidgetName = widgetData.Name;
        if (sprite != null)
        {
            ApplySpriteToRenderer(sprite, widgetData.SpriteName);
        }
        else
        {
            Debug.LogWarning("Trying to build widget " + widgetData.Name + " with sprite \"" + widgetData.SpriteName + "\" but the widget doesn't have a SpriteRenderer!", newPrefab);
        }
        
        // Sized by merge connection count, filled in order across all sockets, and cut to the
        // merges recorded, so skipped ones leave no null entries.
        widget.Mergables = new MergeStep[widgetData.GetOutputConnectionCount()];
        int mergeIdx = 0;

        for (int i = 0; i < widgetData.OutputSockets.Count; ++i)
        {
            SocketData currentSocket = widgetData.OutputSockets[i];

            for (int j = 0; j < currentSocket.Connections.Count; ++j)
            {
                ConnectionData currentConnection = currentSocket.Connections[j];

                // The connection name's first character picks the case: 'M' links to a merge node,
                // 'W' to a widget this one trashes into, and any other character is logged as an
                // error.
                if (currentConnection.Name[0] == 'M')
                    {
                    MergeNodeData mergeStep = currentMergeData.Merges.Find(x => (x.ID == currentConnection.GetNodeID()));
                    if (mergeStep.IsStrict) {
                        //Try to see if we are strict.  If so, find out which yellow the opening merge was at.
                        mergeStep.InputSockets.Sort(); //Sort so lowest is first.
                        // Skips the merge for the widget whose connection comes first after
                        // sorting; the sort reorders the graph's own list, so later reads of this
                        // merge see it sorted.
                        if (mergeStep.InputSockets[0].Connections[0].GetNodeID() == widgetData.ID)
                        {
                            continue;
                        }
                    }

                    NodeData mergable = GetOtherWidget(mergeStep, currentSocket);
                    NodeData output = GetOutputWidget(mergeStep);

                    // A merge without a widget output is not recorded, and mergeIdx does not
                    // advance.
                    if (output == null)
                        continue;
                    widget.Mergables[mergeIdx++] = new MergeStep(mergable.Name, output.Name);
                } else if (currentConnection.Name[0] == 'W') {

                    WidgetNodeData widgetTrashedInto = currentMergeData.Widgets.Find(x => (x.ID == currentConnection.GetNodeID()));
                    if (widgetTrashedInto != null) {
                        // Collects the names of the widgets this widget trashes into.
                        widget.TrashesInto.Add(widgetTrashedInto.Name);
                    } else {
                        Debug.LogWarning("Looking for widget to TrashInto with InputConnecton " + currentConnection.Name + ", but not found!");
                }
                } else {
                    GameStateManager.LogError("Unhandled connection type from Widget. CONNECTION:'" + currentConnection.Name + "'", gameObject);
                }
            }
        }
        System.Array.Resize(ref widget.Mergables, mergeIdx);

        // LoadWidgets reads this flag after the call to decide on a shippable slot.
        widget.IsShippable = widgetData.IsShippable;

        return widget;
    }

    /// <summary>
    /// Linear scan with exact, case-sensitive names where the first match wins, so a name repeated
    /// across sheets resolves to the sprite loaded first. A null or empty name, or no match, logs a
    /// warning and returns null.
    /// </summary>
    private Sprite FindSpriteWithName(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            foreach (Sprite sprite in currentSpritesAvailable)
            {   
                if (sprite.name.Equals(name))
                {
                    return sprite;
                }
            }
        }

        GameStateManager.LogWarning("Couldn't find sprite with name " + name + "!", gameObject);

        return null;
    }

    /// <summary>
    /// Finds the merge partner: for a merge of W1 and W2, called from W1's socket, the input whose
    /// connection differs is W2's, so it returns W2's node, looked up among actions for 'A' or
    /// widgets for 'W'.
    /// </summary>
    private NodeData GetOtherWidget(MergeNodeData data, SocketData mySocket)
    {
        SocketData socket = null;
        for(int i = 0; i < data.InputSockets.Count; ++i)
        {
            socket = data.InputSockets[i];
            // An exception on one socket, such as a socket with no connections, is logged and the
            // loop goes on to the next socket.
            try
            {
                if (mySocket.CompareTo(socket.Connections[0]) != 0) // If the socket doesn't equal our current socket, it's our link in the merge.
                {
                    switch (socket.Connections[0].Name[0])
                    {
                        case 'A':
                            return currentMergeData.Actions.Find(x => (x.ID == socket.Connections[0].GetNodeID()));
                        case 'W':
                            return currentMergeData.Widgets.Find(x => (x.ID == socket.Connections[0].GetNodeID()));
                        default:
                            GameStateManager.LogError("Unhandled connection type from Widget. CONNECTION:'" + socket.Connections[0].Name + "'", gameObject);
                            break;
                    }
                }
            }catch(System.Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        //If we've gotten here, gotta return early...
        switch (socket.Connections[0].Name[0])
        {
            case 'A':
                return currentMergeData.Actions.Find(x => (x.ID == socket.Connections[0].GetNodeID()));
            case 'W':
                return currentMergeData.Widgets.Find(x => (x.ID == socket.Connections[0].GetNodeID()));
            default:
                GameStateManager.LogError("Unhandled connection type from Widget. CONNECTION:'" + socket.Connections[0].Name + "'", gameObject);
                break; ;
        }
        
        return null;
    }

    /// <summary>
    /// Reads only the first connection of the first output socket and accepts only widget outputs;
    /// null data, no sockets or no connections log an error and return null.
    /// </summary>
    private NodeData GetOutputWidget(MergeNodeData data)
    {
        if (data == null || data.OutputSockets.Count == 0 || data.OutputSockets[0].Connections.Count == 0)
        {
            Debug.LogError("is null!!!!");
            return null;
        }
        ConnectionData outputConnection = data.OutputSockets[0].Connections[0]; //Only one.
        
        switch (outputConnection.Name[0])
        {
            case 'W':
                return currentMergeData.Widgets.Find(x => (x.ID == outputConnection.GetNodeID()));
            default:
                GameStateManager.LogError("Unhandled output connection type from Widget. CONNECTION:'" + outputConnection.Name + "'", gameObject);
                break;
        }

        return null;
    }
}
