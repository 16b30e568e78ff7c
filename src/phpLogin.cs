using UnityEngine;

/// <summary>
/// The logged-in player's account: honor points, login and upgrade levels.
/// </summary>
public class phpLogin : MonoBehaviour {
	public static int honorPoints;
	public static string formLogin = string.Empty;
	/// <summary>
	/// Levels indexed by Game.kSpeed ... Game.kTurboRecharge.
	/// </summary>
	public static int[] upgrades = new int[7];
	
	/// <summary>
	/// The levels as comma-separated numbers in index order, e.g. "2,0,1,0,0,0,3".
	/// </summary>
	public static string getUpgradesTxt () {
		return string.Join(",", upgrades);
	}
	
	public static int[] getUpgradesList (string txt) {
		string[] parts = txt.Split(',');
		int[] list = new int[upgrades.Length];
		for (int i = 0; i < parts.Length && i < list.Length; i++) {
			list[i] = int.Parse(parts[i]);
		}
		return list;
	}
}
