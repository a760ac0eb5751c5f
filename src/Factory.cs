/*
 * Holds the project data that XmlSerializer fills from a level editor project file: tilesets,
 * entity definitions with their image and node settings, and a root ProjectDefinition with lists
 * of layers, tilesets and entity definitions. Yes/no settings arrive as strings, and properties
 * turn them into bools by comparing with "true" while ignoring case. ProjectDefinition's lookups
 * scan their list and return the first match. When nothing matches, they log an error and return
 * null, so callers must check the result.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;

public class Tileset
{
	public string Name;

	public string FilePath;

	public Point TileSize;

	public int TileSep;

	private string filename = string.Empty;

	public string GetAbsoluteFilepath()
	{
		// The path is joined with a backslash onto Application.dataPath, so FilePath is expected
		// to be relative and to use backslashes.
		return Application.dataPath + "\\" + FilePath;
	}

	public string GetFilename()
	{
		// An empty filename means "not computed yet"; the last backslash-separated piece is then
		// cached, for example "tiles\\floor.png" gives "floor.png". A path with no backslash
		// returns the whole string.
		if( filename.Length <= 0 )
		{
			string[] directoryPieces = FilePath.Split('\\');
			filename = directoryPieces[directoryPieces.Length - 1];
		}

		return filename;
	}

	public override string ToString()
	{
		return string.Format("[Tileset - {0}:{1}]", Name, GetAbsoluteFilepath());
	}
}

public class ImageDefine
{
	[XmlAttribute("DrawMode")]
	public string DrawMode;

	[XmlAttribute("ImagePath")]
	public string ImagePath;

	[XmlAttribute("Tiled")]
	public string Tiled;

	public OgmoColor RectColor;

	public bool IsTiled
	{
		get
		{
			// Tiled must be non-null here. "True" and "TRUE" both count as true, and any other
			// text counts as false.
			return Tiled.Equals("true", StringComparison.CurrentCultureIgnoreCase);
		}
	}
}

public class NodeDefine
{
	[XmlAttribute("Enabled")]
	public string Enabled;

	[XmlAttribute("Limit")]
	public int Limit;

	[XmlAttribute("DrawMode")]
	public string DrawMode;

	[XmlAttribute("Ghost")]
	public string Ghost;

	public bool IsEnabled
	{
		get
		{
			return Enabled.Equals("true", StringComparison.CurrentCultureIgnoreCase);
		}
	}

	public bool IsGhost
	{
		get
		{
			return Ghost.Equals("true", StringComparison.CurrentCultureIgnoreCase);
		}
	}
}

public class EntityDefinition
{
	[XmlAttribute("Name")]
	public string Name;

	[XmlAttribute("Limit")]
	public int Limit;

	public Dimensions Size;

	public Point Origin;

	public ImageDefine ImageDefinition;

	public NodeDefine NodeDefinition;

	public override string ToString()
	{
		return string.Format("[EntityDefinition - {0}]", Name);
	}
}

[XmlRootAttribute("project")]
public class ProjectDefinition
{
	public Dimensions LevelDefaultSize;

	[XmlArray("LayerDefinitions")]
	[XmlArrayItem("LayerDefinition")]
	public List<LayerDefinition> LayerDefinitions = new List<LayerDefinition>();

	[XmlArray("Tilesets")]
	[XmlArrayItem("Tileset")]
	public List<Tileset> Tilesets = new List<Tileset>();

	[XmlArray("EntityDefinitions")]
	[XmlArrayItem("EntityDefinition")]
	public List<EntityDefinition> EntityDefinitions = new List<EntityDefinition>();

	public LayerDefinition GetLayer(string name)
	{
		foreach( LayerDefinition layerDef in LayerDefinitions )
		{
			// The match is case-sensitive here, unlike GetEntityDef below, which ignores case.
			if( layerDef.Name.Equals(name) )
			{
				return layerDef;
			}
		}

		Debug.LogError("Layer named " + name + " not found in LayerDefinitions, size " + LayerDefinitions.Count + "!");
		return null;
	}

	public EntityDefinition GetEntityDef(string entityName)
	{
		foreach( EntityDefinition entityDef in EntityDefinitions)
		{
			// The match ignores case, so "a0_box" finds an entity named "A0_Box".
			if( entityDef.Name.Equals(entityName, StringComparison.OrdinalIgnoreCase) )
			{
				return entityDef;
			}
		}

		Debug.LogError("[EntityDefinition::GetEntityDef] Unable to find entity named " + entityName + "!");
		return null;
	}

	public override string ToString()
	{
		// Layers, tilesets and entities each go on their own tab-indented line, and a blank line
		// separates the three groups.
		string descr = string.Format("[ProjectDefinition]");

		foreach( LayerDefinition layerDef in LayerDefinitions)
		{
			descr += "\n\t" + layerDef.ToString();
		}

		descr += "\n";

		foreach( Tileset tileset in Tilesets )
		{
			descr += "\n\t" + tileset.ToString();
		}
		
		descr += "\n";

		foreach( EntityDefinition entityDef in EntityDefinitions )
		{
			descr += "\n\t" + entityDef.ToString();
		}

		return descr;
	}
}
