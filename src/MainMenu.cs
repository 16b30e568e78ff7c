using UnityEngine;

/// <summary>
/// What the lobby hands to the level: the room to create or join.
/// </summary>
public class MainMenu : MonoBehaviour {
	public static string pRoomName;
	public static bool pIsHost;
}
