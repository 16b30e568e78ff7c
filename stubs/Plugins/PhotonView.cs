// Stand-in for Photon Unity Networking (offline, one client in one process), not Photon:
// PhotonView with its RPCs, Photon.MonoBehaviour, PhotonTargets, PhotonStream, PhotonMessageInfo.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon {
	public class MonoBehaviour : UnityEngine.MonoBehaviour {
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered }

public class PhotonMessageInfo {
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view) {
		this.sender = sender;
		this.timestamp = timestamp;
		photonView = view;
	}
}

// The values one view sends in one update: written in order, read back in the same order.
public class PhotonStream {
	readonly Queue<object> data;
	public readonly bool isWriting;

	public PhotonStream(bool write, object[] incomingData) {
		isWriting = write;
		data = new Queue<object>(incomingData ?? new object[0]);
	}

	public void SendNext(object obj) {
		if (!isWriting) throw new InvalidOperationException("PhotonStream: SendNext on a stream being read");
		data.Enqueue(obj);
	}

	public object ReceiveNext() {
		if (isWriting) throw new InvalidOperationException("PhotonStream: ReceiveNext on a stream being written");
		if (data.Count == 0) throw new InvalidOperationException("PhotonStream: read past the end");
		return data.Dequeue();
	}

	public object[] ToArray() { return data.ToArray(); }
}

public class PhotonView : Photon.MonoBehaviour {
	public int viewID;
	public PhotonPlayer owner;   // null for a view placed in the scene (the master client's)

	public bool isMine {
		get { return owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; }
	}

	// Sends an RPC from this client. Only this client exists here: All/AllBuffered run the
	// methods at once, MasterClient when this client is master; Others reach no one here.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
		PhotonNetwork.sentRPCs.Add(viewID + " " + methodName + " " + target);
		bool local = target == PhotonTargets.All || target == PhotonTargets.AllBuffered
			|| (target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient);
		if (local) ReceiveRPC(PhotonNetwork.player, methodName, parameters);
	}

	// Host side: runs an RPC on this view as if it came from sender (e.g. a remote player).
	public void ReceiveRPC(PhotonPlayer sender, string methodName, params object[] parameters) {
		if (parameters == null) parameters = new object[] { null };
		var info = new PhotonMessageInfo(sender, PhotonNetwork.time, this);
		int called = 0;
		foreach (var mb in gameObject.GetComponents<UnityEngine.MonoBehaviour>()) {
			foreach (var m in PhotonNetwork.Methods(mb, methodName)) {
				if (!m.IsDefined(typeof(RPC), true)) continue;
				object[] args = Match(m.GetParameters(), parameters, info);
				if (args == null) continue;
				PhotonNetwork.Invoke(mb, m, args);
				called++;
			}
		}
		if (called == 0)
			Debug.LogError("PhotonView with ID " + viewID + " has no RPC method \"" + methodName + "\" taking ("
				+ string.Join(", ", Array.ConvertAll(parameters, p => p == null ? "null" : p.GetType().Name)) + ")");
	}

	// The arguments for m, with a trailing PhotonMessageInfo filled in; null if they do not fit.
	static object[] Match(ParameterInfo[] ps, object[] given, PhotonMessageInfo info) {
		bool withInfo = ps.Length == given.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != given.Length && !withInfo) return null;
		for (int i = 0; i < given.Length; i++) {
			Type pt = ps[i].ParameterType;
			if (given[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(given[i])) return null;
		}
		if (!withInfo) return given;
		var args = new object[ps.Length];
		given.CopyTo(args, 0);
		args[given.Length] = info;
		return args;
	}

	// Host side: the view's scripts write to (stream.isWriting) or read from the stream in
	// OnPhotonSerializeView, as PUN does at sendRateOnSerialize for the client playing the other side.
	public void SerializeView(PhotonStream stream, PhotonMessageInfo info) {
		PhotonNetwork.Call(gameObject, "OnPhotonSerializeView", stream, info);
	}
}
