// Stand-in for Photon Unity Networking (offline, one client in one process), not Photon:
// PhotonPlayer and Room, each with custom properties kept in this process.
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonPlayer {
	public int ID { get; internal set; }   // actor number in the room, -1 outside one
	public string name;
	public Hashtable customProperties { get; private set; }
	internal int lastViewNumber;           // views this player made: viewID = ID*1000 + n

	internal PhotonPlayer(string name) {
		ID = -1;
		this.name = name;
		customProperties = new Hashtable();
	}

	// Merges the given properties into this player's; a null value removes the key.
	public void SetCustomProperties(System.Collections.Hashtable props) {
		Room.Merge(customProperties, props);
	}

	public override string ToString() {
		return "#" + ID.ToString("00") + " '" + name + "'";
	}
}

public class Room {
	public readonly string name;
	public readonly int maxPlayers;        // 0: no limit
	public readonly bool open;
	public readonly string[] propertiesListedInLobby;
	public Hashtable customProperties { get; private set; }
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal PhotonPlayer master;
	internal int lastActorID;

	internal Room(string name, bool open, int maxPlayers, System.Collections.Hashtable props, string[] lobbyProps) {
		this.name = name;
		this.open = open;
		this.maxPlayers = maxPlayers;
		propertiesListedInLobby = lobbyProps ?? new string[0];
		customProperties = new Hashtable();
		Merge(customProperties, props);
	}

	// Merges the given properties into the room's; a null value removes the key.
	public void SetCustomProperties(System.Collections.Hashtable props) {
		Merge(customProperties, props);
	}

	internal static void Merge(System.Collections.Hashtable into, System.Collections.Hashtable props) {
		if (props == null) return;
		// copy first: the scripts pass the very table they change
		var entries = new List<System.Collections.DictionaryEntry>();
		foreach (System.Collections.DictionaryEntry e in props) entries.Add(e);
		foreach (var e in entries) {
			if (e.Value == null) into.Remove(e.Key);
			else into[e.Key] = e.Value;
		}
	}

	// Joins a player with the next actor number; the first one is the master client.
	internal void Add(PhotonPlayer p) {
		p.ID = ++lastActorID;
		p.lastViewNumber = 0;
		players.Add(p);
		if (master == null) master = p;
	}

	// Takes a player out; the master role passes to the lowest actor number left, as Photon does.
	internal void Remove(PhotonPlayer p) {
		players.Remove(p);
		p.ID = -1;
		if (master == p) {
			master = null;
			foreach (var q in players) if (master == null || q.ID < master.ID) master = q;
		}
	}
}
