/*
 * Serialisable link in the merge graph, named after the node and socket it joins, e.g. W12O3 or
 * M4I0: the first letter gives the node kind (M merge, W widget, A action) and the first number
 * the node ID.
 */
using System;
using System.Xml.Serialization;

public class ConnectionData : IComparable<ConnectionData>
{
	[XmlAttribute]
	public string Name = string.Empty;

	public int GetNodeID() {
		return SocketData.GetNodeID(Name);
	}

	// Connections order by name, as sockets do.
	public int CompareTo(ConnectionData other) {
		return Name.CompareTo(other.Name);
	}
}
