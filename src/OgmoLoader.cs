/*
 * A lazily created single instance loads the project definition from the "Factory" resource when
 * it is constructed, and it keeps the level that was loaded last. Level loads the default test
 * level on first access. LoadLevel deserializes a level, then calls Parse and records the path.
 * LoadXML is the shared helper: it reads a TextAsset through Resources, deserializes it as T,
 * unloads the asset and reports success as a bool.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public class OgmoLoader
{
	static protected OgmoLoader _instance = null;

	protected LevelDefinition levelDef = null;

	public readonly string ProjectPath = "Factory";
	protected ProjectDefinition projDef = new ProjectDefinition();

	protected OgmoLoader()
	{
		// On failure projDef is left null, because LoadXML always assigns its out value, and the
		// debugger break stops a debug session at the point of failure.
		if( !LoadXML<ProjectDefinition>(ProjectPath, out projDef) )
		{
			GameStateManager.LogError("Unable to load project @ " + ProjectPath + "!", null);
			Debug.DebugBreak();
		}
	}

	public static OgmoLoader Get()
	{
		if( _instance == null )
		{
			_instance = new OgmoLoader();
		}

		return _instance;
	}

	public LevelDefinition Level
	{
		get
		{
			// A failed load leaves levelDef null, so the next read of Level tries the default
			// level again.
			if( levelDef == null )
				LoadLevel("Levels/TestLevel");
			return levelDef;
		}
	}

	public ProjectDefinition Project
	{
		get
		{
			return projDef;
		}
	}

	public LevelDefinition LoadLevel(string oel)
	{
		if( levelDef == null )
		{
			levelDef = new LevelDefinition();
		}

		// An empty path falls back to the same default level that the Level property uses.
		if( oel.Equals(string.Empty) )
		{
			Debug.LogWarning("No OEL defined to load!  Loading TestLevel...");
			oel = "Levels/TestLevel";
		}

		if( LoadXML<LevelDefinition>(oel, out levelDef) )
		{
			// Parse runs before Path is set, so Path is still unset while Parse runs.
			levelDef.Parse();
			levelDef.Path = oel;
		}
		else
		{
			// After a failure the field is cleared, so a partly built level is never returned.
			levelDef = null;

			GameStateManager.LogError("Unable to load level @ " + oel + "!", null);
			Debug.DebugBreak();
		}
		return levelDef;
	}

	public static bool LoadXML<T>(string xmlPath, out T outXML) where T : class
	{
		bool successful = false;

		XmlSerializer deserializer = new XmlSerializer(typeof(T));
	
		// Resources.Load takes a path relative to a Resources folder without the file extension,
		// and the "as" cast yields null for a missing asset or for one that is not text.
		TextAsset textAsset = Resources.Load(xmlPath) as TextAsset;
		outXML = null;
		try
		{
			if( textAsset )
			{
				using( StringReader reader = new StringReader(textAsset.text) )
				{
					// If Deserialize throws, outXML stays null from the line above and successful
					// stays false.
					outXML = deserializer.Deserialize(reader) as T;
					reader.Close();
					successful = true;
				}
			}
			else
			{
				Debug.LogWarning("Unable to load XML @ " + xmlPath + " as type \"" + typeof(T) + "\"!");
			}
		}
		catch( System.Exception e )
		{
			Debug.LogWarning("Unable to load XML @ " + xmlPath + " as type \"" + typeof(T) + "\"!\n[REASON] " + e.ToString());
		}
		finally
		{
			// unload asset
			if( textAsset != null )
			{
				// The finally block unloads the text asset on success, on failure and when no
				// exception occurs, once its text has been read.
				Resources.UnloadAsset(textAsset);
			}
		}

		return successful;
	}
}
