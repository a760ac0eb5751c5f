/*
 * Serialisable graph node with an ID, a name and lists of input and output sockets. CompareTo
 * sorts it by ID against other nodes, or against sockets and connections through the node ID they
 * report.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class NodeData : IComparable<NodeData>, IComparable<SocketData>, IComparable<ConnectionData>
{
	[XmlAttribute]
	public int ID = -1;
	[XmlAttribute]
	public string Name = string.Empty;

	/// <summary>
	/// XmlElement on a list writes each socket as its own InputSockets element directly under the
	/// node, with no wrapper element.
	/// </summary>
	[XmlElement("InputSockets")]
	public List<SocketData> InputSockets = new List<SocketData>();
	[XmlElement("OutputSockets")]
	public List<SocketData> OutputSockets = new List<SocketData>();
	
	/// <summary>
	/// Walks every connection of every output socket and counts those whose name starts with M; for
	/// example, connections named M1, W2 and M3 give 2.
	/// </summary>
	public int GetOutputConnectionCount() {
		// Quick function to get the number of automatable sockets!
		int numMachines = 0;
		for (int i = 0, e = OutputSockets.Count; i < e; ++ i) {
			for (int j = 0, f = OutputSockets[i].Connections.Count; j < f; ++ j) {
				ConnectionData pConn = OutputSockets[i].Connections[j];
				
				if (pConn.Name[0] == 'M') { // Shorthand for machine connections
					numMachines ++;
				}
			}
		}
		return numMachines;
	}
	
	// Required for sorting which restores order!
	public int CompareTo(NodeData other) {
		return ID.CompareTo(other.ID);
	}
	
	public int CompareTo(SocketData other) {
		return ID.CompareTo(other.GetNodeID());
	}
	
	public int CompareTo(ConnectionData other) {
		return ID.CompareTo(other.GetNodeID());
	}
}
