using UnityEngine;

/// <summary>
/// The room chat on the "Photon" object.
/// </summary>
public class ChatVik : MonoBehaviour {
}
