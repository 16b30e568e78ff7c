/*
 * Builds a static name-to-clip lookup from the inspector array in Awake. The first clip with a
 * given name wins, and GetClip returns null before Awake or for unknown names.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSoundManager : MonoBehaviour {
	public AudioClip[] clips;
	
	static Dictionary<string, AudioClip> _clips;
	
	void Awake () {
		_clips = new Dictionary<string, AudioClip>();
		
		for (int i = 0; i < clips.Length; i++) {
			if (!_clips.ContainsKey(clips[i].name)) {
				_clips.Add (clips[i].name, clips[i]);
			}
		}
	}
	
	public static AudioClip GetClip (string name) {
		if (_clips == null) {
			return null;
		}
		if (!_clips.ContainsKey(name)) {
			return null;
		}
		return _clips[name];
	}	
	
}
