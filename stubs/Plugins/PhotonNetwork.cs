// Stand-in for Photon Unity Networking (offline, one client in one process), not Photon:
// PhotonNetwork. Rooms live in this process; the server's replies (joined, left, failed) reach
// every script on the next frame. Host-side members for a caller playing other clients:
// AddRemotePlayer, Instantiate(..., owner), sentRPCs, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class PhotonNetwork {
	static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
	static readonly List<GameObject> instantiated = new List<GameObject>();
	static int generation;   // replies queued before a Reset are dropped

	public static Room room { get; private set; }
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer("");
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;

	// Host side: every RPC this client sent, as "viewID method target".
	public static readonly List<string> sentRPCs = new List<string>();

	public static string playerName {
		get { return player.name; }
		set { player.name = value; }
	}

	public static bool connected { get { return room != null; } }
	public static bool isMasterClient { get { return room != null && room.master == player; } }
	public static double time { get { return Math.Round(Time.time, 3); } }   // whole ms, like the server clock
	public static int countOfPlayers { get { return room == null ? 0 : room.players.Count; } }

	public static PhotonPlayer[] playerList {
		get {
			if (room == null) return new PhotonPlayer[0];
			var list = new List<PhotonPlayer>(room.players);
			list.Sort((a, b) => a.ID.CompareTo(b.ID));
			return list.ToArray();
		}
	}

	public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers,
			System.Collections.Hashtable customRoomProperties, string[] propsToListInLobby) {
		if (string.IsNullOrEmpty(roomName)) roomName = Guid.NewGuid().ToString();
		Reply(() => {
			if (room != null || rooms.ContainsKey(roomName)) {
				Host.Broadcast("OnPhotonCreateRoomFailed");
				return;
			}
			var r = new Room(roomName, isOpen, maxPlayers, customRoomProperties, propsToListInLobby);
			rooms[roomName] = r;
			r.Add(player);
			room = r;
			Host.Broadcast("OnCreatedRoom");
			Host.Broadcast("OnJoinedRoom");
		});
	}

	public static void JoinRoom(string roomName) {
		Reply(() => {
			Room r;
			if (room != null || roomName == null || !rooms.TryGetValue(roomName, out r)
					|| !r.open || (r.maxPlayers > 0 && r.players.Count >= r.maxPlayers)) {
				Host.Broadcast("OnPhotonJoinRoomFailed");
				return;
			}
			r.Add(player);
			room = r;
			Host.Broadcast("OnJoinedRoom");
		});
	}

	// Leaves the room; the networked objects go, as PUN cleans them up. A room nobody is left in closes.
	public static void LeaveRoom() {
		Reply(() => {
			if (room == null) return;
			room.Remove(player);
			if (room.players.Count == 0) rooms.Remove(room.name);
			room = null;
			foreach (var go in instantiated) if (go != null) UnityEngine.Object.Destroy(go);
			instantiated.Clear();
			Host.Broadcast("OnLeftRoom");
		});
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group) {
		return Instantiate(prefabName, position, rotation, group, player);
	}

	// Host side: also for a remote player's object (its view then is not mine).
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, PhotonPlayer owner) {
		if (room == null || !room.players.Contains(owner)) {
			Debug.LogError("PhotonNetwork.Instantiate: " + prefabName + " needs a room with its owner in it");
			return null;
		}
		var prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null) {
			Debug.LogError("PhotonNetwork.Instantiate: no prefab \"" + prefabName + "\" in Resources");
			return null;
		}
		GameObject go = Host.Instantiate(prefab, position, rotation, clone => {
			var view = clone.GetComponent<PhotonView>();
			if (view == null) return;
			view.owner = owner;
			view.viewID = owner.ID * 1000 + ++owner.lastViewNumber;
		});
		instantiated.Add(go);
		Call(go, "OnPhotonInstantiate", new PhotonMessageInfo(owner, time, go.GetComponent<PhotonView>()));
		return go;
	}

	// Host side: another client in the room (needs a room); it gets the next actor number.
	public static PhotonPlayer AddRemotePlayer(string name) {
		if (room == null) throw new InvalidOperationException("PhotonNetwork.AddRemotePlayer: not in a room");
		var p = new PhotonPlayer(name);
		room.Add(p);
		Reply(() => Host.Broadcast("OnPhotonPlayerConnected", p));
		return p;
	}

	// Host side: no rooms, a fresh local player, view ids from the start, default rates.
	public static void Reset() {
		generation++;
		rooms.Clear();
		instantiated.Clear();
		sentRPCs.Clear();
		room = null;
		player = new PhotonPlayer("");
		sendRate = 20;
		sendRateOnSerialize = 10;
	}

	// The server's answer, on the next frame.
	static void Reply(Action a) {
		int gen = generation;
		Host.Later(() => { if (gen == generation) a(); });
	}

	// Calls every method of that name taking these arguments on the object's scripts, like
	// SendMessage without requiring a receiver.
	internal static void Call(GameObject go, string methodName, params object[] args) {
		foreach (var mb in go.GetComponents<UnityEngine.MonoBehaviour>())
			foreach (var m in Methods(mb, methodName))
				if (m.GetParameters().Length == args.Length) Invoke(mb, m, args);
	}

	// The script's methods of that name, public or not, inherited too, each override once.
	internal static List<MethodInfo> Methods(UnityEngine.MonoBehaviour mb, string methodName) {
		var found = new List<MethodInfo>();
		var seen = new HashSet<MethodInfo>();
		for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == methodName && seen.Add(m.GetBaseDefinition())) found.Add(m);
		return found;
	}

	// A method returning IEnumerator runs as a coroutine of its script.
	internal static void Invoke(UnityEngine.MonoBehaviour mb, MethodInfo m, object[] args) {
		object result;
		try {
			result = m.Invoke(mb, args);
		} catch (TargetInvocationException e) {
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			throw;
		}
		if (result is IEnumerator routine) mb.StartCoroutine(routine);
	}
}
