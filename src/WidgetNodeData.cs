/*
 * Maps the merge graph XML for XmlSerializer: the MergeGraph root's WidgetNode, ActionNode and
 * MergeNode elements fill three lists, and node-specific settings come from attributes alongside
 * NodeData's own members.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Xml.Serialization;

public class WidgetNodeData : NodeData {

    //This data will only exist on Widgets.

    [XmlAttribute]
    public bool IsShippable;
    [XmlAttribute]
    public string SpritePath = string.Empty;
    [XmlAttribute]
    public string SpriteName = string.Empty;
    /// <summary>
    /// -1 means no override; WidgetBuilder treats 0 or 1 as a fixed shippable slot.
    /// </summary>
    [XmlAttribute]
    public int WDOverrideSlot = -1;
}

public class MergeNodeData : NodeData {

    //This data will only exist on Merges.

    [XmlAttribute]
    public bool IsStrict;
}




[XmlRoot("MergeGraph")]
public class MergeXMLData {
    [XmlElement(ElementName = "WidgetNode")]
    public List<WidgetNodeData> Widgets = new List<WidgetNodeData>();
    [XmlElement(ElementName = "ActionNode")]
    public List<NodeData> Actions = new List<NodeData>();
    [XmlElement(ElementName = "MergeNode")]
    public List<MergeNodeData> Merges = new List<MergeNodeData>();



}
