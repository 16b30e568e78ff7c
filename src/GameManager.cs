/*
 * Subclasses supply the game type's start, bots, finish, player sorting and rank points. StartGame
 * runs on OnJoinedRoom, so each game begins once a room has been joined. The helpers here publish
 * room and player properties, credit the player's honor points once per car, and show the kill
 * reward. startClock starts a coroutine that writes the battle time remaining every 0.1 s until
 * startTime changes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Base of the game-type managers on the "Photon" object: the room and player properties, the
/// player's car and the shared results and kill display.
/// </summary>
public abstract class GameManager : Photon.MonoBehaviour {
	public static Color clr_brightBlue = new Color(0.4f, 0.8f, 1f);
	public static Color clr_brightBlue2 = new Color(0.6f, 0.9f, 1f);
	
	protected Game g;
	protected GameObject photon;
	protected ChatVik chat;
	protected string levelName;
	protected Car car;
	protected Hashtable myProps;
	protected Texture bgResults;
	public Car[] playerPrefabs;
	public GUISkin customSkin;
	protected float cGUIframeTime;
	protected float cInformKillTexture;
	protected int curInformKillTextureXP;
	public float informKillTextureSecs = 3f;
	public float inactivityLogout = 120f;
	protected int logoutCountdown;
	protected int prevLogoutCountdown;
	protected Hashtable[] sortedPlayerListResults;
	public double battleSecs = 300.0;
	
	[HideInInspector]
	public float cDisplayPlayers;
	/// <summary>
	/// Far above any race time.
	/// </summary>
	[HideInInspector]
	public double prevRankTime = 999999.0;
	[HideInInspector]
	public Car[] sortedPlayerList;
	
	public abstract void StartGame();
	public abstract void startBots();
	public abstract void finish();
	public abstract IEnumerator refreshSortThePlayerList();
	public abstract void sortThePlayerList();
	public abstract int getMyRankPointsEarned(int rankWon);
	
	void OnJoinedRoom () {
		StartGame();
	}
	
	public void setMyRoomProp (string key, object value) {
		// Only this one key is sent.
		Hashtable props = new Hashtable();
		props.Add(key, value);
		PhotonNetwork.room.SetCustomProperties(props);
	}
	
	public void setMyCustomProp (string key, string value) {
		// The whole myProps table is sent each time, so myProps must already exist.
		myProps[key] = value;
		PhotonNetwork.player.SetCustomProperties(myProps);
	}
	
	public void resetMyProps () {
		// The values are stored as strings, in the same way that setMyCustomProp writes them.
		myProps["xpEarned"] = "0";
		myProps["killsWon"] = "0";
		myProps["flagsWon"] = "0";
		myProps["rankWon"] = "999";
		myProps["rankWonElapsedTime"] = "0";
		PhotonNetwork.player.SetCustomProperties(myProps);
	}
	
	public void LeaveRoom () {
		PhotonNetwork.LeaveRoom();
		Application.LoadLevel("Splash");
	}
	
	public void addMyHonorPoints () {
		if (car.addedMyHonorPoints) return;
		car.addedMyHonorPoints = true;
		// For example, xpEarned 250 with xpCoef 1 gives xp 250. That amount plus the rank points
		// earned is added to honorPoints.
		int xp = Mathf.FloorToInt(car.xpEarned * Game.xpCoef);
		phpLogin.honorPoints += getMyRankPointsEarned(car.rankWon) + xp;
		setMyCustomProp("xpEarned", string.Empty + car.xpEarned);
		// Without the race's xp: readers add the published xpEarned.
		setMyCustomProp("honorPoints", string.Empty + (phpLogin.honorPoints - xp));
	}
	
	public void informKillTexture (int xp, string kind) {
		print(kind + ": +" + xp + "xp");
		curInformKillTextureXP = xp;
		cInformKillTexture = informKillTextureSecs;
	}
	
	public void startClock () {
		StartCoroutine(clock(g.startTime));
	}
	
	IEnumerator clock (double clockStartTime) {
		// Ends when a newer clock has started.
		while (g.startTime == clockStartTime) {
			// For example, with battleSecs 300 and 42.5 s gone, 257.5 s remain and the clock shows
			// "4:17". Once time runs out, the clock is held at "0:00".
			g.curTimeLeft = battleSecs - (PhotonNetwork.time - g.startTime);
			g.clockTxt.text = Game.getClockTxt(Mathf.Max(0f, (float)g.curTimeLeft), false);
			yield return new WaitForSeconds(0.1f);
		}
	}
}
