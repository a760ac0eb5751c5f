/*
 * A level's spawn script as the spawn script editor keeps it: read from
 * Resources/Levels/<level>/SpawnpointScript and written back there as XML.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("SpawnpointScript")]
public class SpawnpointScriptXML
{
	protected static string ResourcePath(string levelName) {
		return "Levels/" + levelName + "/SpawnpointScript";
	}

	public static bool LoadSpawnpointScript(string levelName, out SpawnpointScriptXML outXML) {
		return OgmoLoader.LoadXML(ResourcePath(levelName), out outXML);
	}

	public void SaveToFile(string levelName) {
		string path = Application.dataPath + "/Resources/" + ResourcePath(levelName) + ".xml";
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (StreamWriter writer = new StreamWriter(path)) {
			new XmlSerializer(typeof(SpawnpointScriptXML)).Serialize(writer, this);
		}
		Debug.Log("Saved spawn script for " + levelName + " to " + path);
	}
}
