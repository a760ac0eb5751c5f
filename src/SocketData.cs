/*
 * Serialisable socket in the level graph: a named connection that also holds its own list of
 * connections. Static helpers read a node number, a socket index and the direction out of a socket
 * name, and CompareTo orders sockets by name so sorting restores their order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class SocketData : ConnectionData, IComparable<SocketData>
{
	[XmlElement]
	public List<ConnectionData> Connections = new List<ConnectionData>();

	// Split socket names into usable bits
	protected static int GetNumbers(string socketName, int idx) {
		// For example, a name such as W12O3 splits into an empty part, 12 and 3, so GetNodeID
		// returns 12 and GetSocketID returns 3.
		string[] parsedStrings = socketName.Split( new[] { 'M', 'A', 'W', 'X', 'I', 'O' } );
		int returnedInt = -1;
		// An empty name returns -1; a part that fails to parse is logged and returns 0, since
		// TryParse sets its output to 0 on failure.
		if(String.IsNullOrEmpty(socketName) || !int.TryParse(parsedStrings[idx+1], out returnedInt)) {
			GameStateManager.LogError("Unable to GetNodeID for socketName " + socketName, null);
		}
		return returnedInt;
	}
	
	// Widget nodes hold a set number of unique sockets
	public static int GetNodeID(string socketName) {
		return GetNumbers(socketName, 0);
	}
	
	// And this is the index of the unique socket within the array
	public static int GetSocketID(string socketName) {
		return GetNumbers(socketName, 1);
	}
	
	public static bool IsSocketInput(string socketName) {
		// Tests only whether the letter appears anywhere in the name, not where it appears.
		return socketName.Contains("I");
	}
	
	public static bool IsSocketOutput(string socketName) {
		return socketName.Contains("O");
	}
	
	// Required for sorting which restores order!
	public int CompareTo(SocketData other) {
		return Name.CompareTo(other.Name);
	}
}
