using UnityEngine;

/// <summary>
/// A pipe that drops widgets onto its cell. What it drops, and when, is up to the SS_ script the
/// level names for it, which is put on this same GameObject.
/// </summary>
public class Spawnpoint : BaseLogic
{
    protected SpawnpointScript script;

    /// <summary>
    /// The class name of the script, e.g. "SS_default".
    /// </summary>
    public string ScriptName
    {
        get { return (script != null) ? script.GetType().Name : string.Empty; }
    }

    public void Init(LogicCell _cell, string spawnScript, string levelName, Color debugColor)
    {
        DEBUG_ImmediateDrawColor = debugColor;
        base.Init(_cell);

        // A pooled spawnpoint may still carry the script of an earlier level.
        DropScript();

        string scriptName = "SS_" + (string.IsNullOrEmpty(spawnScript) ? "default" : spawnScript.Trim());
        System.Type scriptType = System.Type.GetType(scriptName);
        if (scriptType == null || !typeof(SpawnpointScript).IsAssignableFrom(scriptType))
        {
            GameStateManager.LogError("[Spawnpoint::Init] - Level \"" + levelName + "\" asks for spawn script " + scriptName + ", which doesn't exist!", gameObject);
            return;
        }

        script = (SpawnpointScript)gameObject.AddComponent(scriptType);
        if (!script.Prepare())
        {
            GameStateManager.LogError("[Spawnpoint::Init] - " + scriptName + " failed to initialize for level \"" + levelName + "\"!", gameObject);
        }
    }

    public void Spawn(string widgetName)
    {
        if (script != null)
        {
            script.Spawn(widgetName);
        }
    }

    public override void OnRecycle()
    {
        DropScript();
        base.OnRecycle();
    }

    private void DropScript()
    {
        if (script != null)
        {
            DestroyImmediate(script);
        }
        script = null;
    }
}
