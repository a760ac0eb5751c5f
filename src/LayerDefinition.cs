/*
 * Describes a map layer. The XmlInclude attributes let the serializer create the grid, tile or
 * entity subclass for each layer element. Type turns the raw XsiType string into an enum the first
 * time it is read and caches it.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[XmlInclude(typeof(GridLayerDefinition))]
[XmlInclude(typeof(TileLayerDefinition))]
[XmlInclude(typeof(EntityLayerDefinition))]
public class LayerDefinition
{
	public enum LayerDefinitionType
	{
		Grid,
		Tile,

		NUM_TYPES
	}
  
	public string Name;

	[XmlAttribute("type", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
	public string XsiType;

	public Dimensions Grid;

	public Point ScrollFactor;

	public string ExportMode;

	/// <summary>
	/// NUM_TYPES doubles as the "not resolved yet" marker for the lazy Type property.
	/// </summary>
	private LayerDefinitionType type = LayerDefinitionType.NUM_TYPES;

	public LayerDefinitionType Type
	{
		get
		{
			// An XsiType matching neither name leaves type at NUM_TYPES, so entity layers report
			// NUM_TYPES and the string check runs again on every read.
			if( type == LayerDefinitionType.NUM_TYPES )
			{
				if( XsiType.Equals("GridLayerDefinition") )
				{
					type = LayerDefinitionType.Grid;
				}
				else if(XsiType.Equals("TileLayerDefinition") )
				{
					type = LayerDefinitionType.Tile;
				}
			}

			return type;
		}
	}

	public override string ToString()
	{
		return string.Format("[LayerDefinition {0}, Type={1}]", Name, Type);
	}
}

public class GridLayerDefinition : LayerDefinition
{
	public OgmoColor Color;

	public override string ToString()
	{
		// The subclasses print only their name, so they don't show the Type value that the base
		// ToString includes.
		return string.Format("[GridLayerDefinition {0}]", Name);
	}
}

public class TileLayerDefinition : LayerDefinition
{
	public override string ToString()
	{
		return string.Format("[TileLayerDefinition {0}]", Name);
	}
}

public class EntityLayerDefinition : LayerDefinition
{
	public override string ToString()
	{
		return string.Format("[EntityLayerDefinition {0}]", Name);
	}
}
