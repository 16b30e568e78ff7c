/*
 * Holds static settings that every script reads, along with the state of the current scene. Awake
 * builds a fresh Paths on each load. With no multiplayer mode, Start finds the Player car, numbers
 * the Enemy cars and calls StartRace. Update runs the race clock only while mode is "race", and
 * counts down the message and damage timers that OnGUI reads. After a capture, flagCaptured waits
 * flagCapturedSecs, then resetRound returns cars and flags and sets the mode to "battle".
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The central game object on the main camera: the track, the mode, the race clock, the on-screen
/// messages and the settings every script reads.
/// </summary>
public class Game : MonoBehaviour {
	/// <summary>
	/// Paths is replaced in every Awake, so the static always belongs to the most recently woken
	/// Game.
	/// </summary>
	public static Paths paths;
	/// <summary>
	/// An empty value means single player. Any other value skips Start's setup and makes getTime
	/// use PhotonNetwork.time.
	/// </summary>
	public static string multiplayerMode = string.Empty;
	public static string arenaMode = string.Empty;
	public static bool dbNetOff = false;
	public static int rankCount = 0;
	public static int totalRacers = 0;
	public static int maxPlayers = 8;
	public static int chosenCarNum = 1;
	public static string netVersion = "1";
	public static int offsetLevelNum = 1;
	public static double totalTimeRaceCountdown = 30.0;
	public static float xpCoef = 1f;
	public static float rankPointsCoef = 10f;
	public static float flagWinBonusCoef = 100f;
	public static int xpEarnedForKillingFlagHolder = 100;
	public static int maxDistToTrack = 100;
	public static float playerOptimizeDist = 500f;
	public static float waterY = 0f;
	public static string title = string.Empty;
	public static int speedometerVers = 1;
	public static bool optionsMenuVisible = false;
	public static bool showMenu = false;
	/// <summary>
	/// cframe counts Update calls of every Game instance and is never reset here.
	/// </summary>
	public static int cframe = 0;
	
	// Indexes into the upgrade levels (phpLogin.upgrades, Car.assignUpgrades).
	public static int kSpeed = 0;
	public static int kGunDamage = 1;
	public static int kGunRecharge = 2;
	public static int kShield = 3;
	public static int kShieldRecharge = 4;
	public static int kTurbo = 5;
	public static int kTurboRecharge = 6;
	
	public Car player;
	public string mode = "init";
	public bool paused = false;
	public GameObject water;
	public CarCam cam;
	public TextMesh clockTxt;
	public FinishBox finishBox;
	public Texture2D targetAim;
	public bool isPlayLevel = true;
	public string groundType = "street";
	public bool dbFinish = false;
	public int totalLaps = 1;
	public int unlockLevel = 0;
	public float respawnDelay = 3f;
	public float speedUpgradeInfluence = 5f;
	public float flagCapturedSecs = 5f;
	
	public double startTime;
	public double startTimeRaceCountdown;
	public double elapsedTime;
	public double curTimeLeft;
	
	public string winningTeam = string.Empty;
	public int teamBlueKills;
	public int teamRedKills;
	public int teamBlueFlags;
	public int teamRedFlags;
	
	public string lastInformMsg = string.Empty;
	Color informClr = Color.white;
	float informSecsLeft;
	string dmgTxt = string.Empty;
	Vector3 dmgScreenPos;
	float dmgSecsLeft;
	
	void Awake () {
		paths = new Paths(0);
		if (!cam) cam = GetComponent<CarCam>();
		// waterY changes only when water is assigned; otherwise it keeps its earlier static value,
		// which is 0 at first.
		if (water) waterY = water.transform.position.y;
	}
	
	void Start () {
		if (multiplayerMode.Length > 0) return;
		// Single player: the scene's own cars race against each other.
		GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
		if (playerObj) player = playerObj.GetComponent<Car>();
		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		for (int i = 0; i < enemies.Length; i++) {
			Car enemy = enemies[i].GetComponent<Car>();
			// Enemies get IDs 1 to n, in the order that FindGameObjectsWithTag returns them.
			if (enemy) enemy.setID(i + 1);
		}
		StartRace();
	}
	
	/// <summary>
	/// The body finishes in the coroutine's first step, so mode changes as soon as StartCoroutine
	/// is called.
	/// </summary>
	public IEnumerator setMode (string m) {
		mode = m;
		if (player && multiplayerMode.Length > 0) {
			player.gameObject.SendMessage("updateMode", m);
			if (m == "finish") player.gameObject.SendMessage("rankWon");
		}
		yield break;
	}
	
	public void StartRace () {
		StartCoroutine(setMode("race"));
		// startTime is taken after the mode switch, so elapsed race time is measured from this
		// call.
		startTime = getTime();
		Car[] cars = FindObjectsOfType(typeof(Car)) as Car[];
		totalRacers = cars.Length;
		rankCount = 0;
		if (player) player.timeOfLastActivity = Time.time;
		foreach (Car car in cars) {
			car.stopFreezeMode();
		}
	}
	
	/// <summary>
	/// In multiplayer, every client measures from the shared network clock; in single player,
	/// Time.time is used.
	/// </summary>
	double getTime () {
		if (multiplayerMode.Length > 0) return PhotonNetwork.time;
		return Time.time;
	}
	
	void Update () {
		cframe++;
		if (mode == "race") {
			elapsedTime = getTime() - startTime;
			// For example, 75.456 s elapsed shows as "1:15.45".
			if (clockTxt) clockTxt.text = getClockTxt((float)elapsedTime, true);
		}
		if (informSecsLeft > 0f) {
			informSecsLeft -= Time.deltaTime;
			// A message is cleared when its countdown crosses zero. A new inform restarts the
			// countdown.
			if (informSecsLeft <= 0f) lastInformMsg = string.Empty;
		}
		if (dmgSecsLeft > 0f) dmgSecsLeft -= Time.deltaTime;
	}
	
	void OnGUI () {
		if (informSecsLeft > 0f) {
			GUI.color = informClr;
			GUI.Label(new Rect(0, Screen.height * 0.3f, Screen.width, 50), lastInformMsg);
			GUI.color = Color.white;
		}
		if (dmgSecsLeft > 0f) {
			// WorldToScreenPoint counts y up from the bottom, while GUI counts it down from the
			// top, hence Screen.height minus y.
			GUI.Label(new Rect(dmgScreenPos.x, Screen.height - dmgScreenPos.y, 100, 30), dmgTxt);
		}
	}
	
	public void inform (string msg) {
		// The plain overloads default to 2 seconds and white. The coroutine version sets its state
		// immediately.
		inform(msg, 2f);
	}
	
	public void inform (string msg, float secs) {
		StartCoroutine(inform(msg, secs, Color.white));
	}
	
	public IEnumerator inform (string msg, float secs, Color clr) {
		lastInformMsg = msg;
		informClr = clr;
		informSecsLeft = secs;
		print("INFORM: " + msg);
		yield break;
	}
	
	public void informDmg (int dmg, Vector3 pos) {
		if (!Camera.main) return;
		Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
		// Only a point in front of the camera is on screen.
		if (screenPos.z <= 0f) return;
		dmgScreenPos = screenPos;
		dmgTxt = string.Empty + dmg;
		dmgSecsLeft = 1f;
	}
	
	public Car getCarNamed (string nameID) {
		foreach (Car car in FindObjectsOfType(typeof(Car)) as Car[]) {
			if (car.nameID == nameID) return car;
		}
		return null;
	}
	
	public Car getCarByID (int playerID) {
		foreach (Car car in FindObjectsOfType(typeof(Car)) as Car[]) {
			PhotonView view = car.GetComponent<PhotonView>();
			// Cars are matched by their view owner's actor number. Cars with no view or no owner
			// are skipped.
			if (view && view.owner != null && view.owner.ID == playerID) return car;
		}
		return null;
	}
	
	public UnityScript.Lang.Array getTeamEnemies () {
		UnityScript.Lang.Array enemies = new UnityScript.Lang.Array();
		foreach (Car car in FindObjectsOfType(typeof(Car)) as Car[]) {
			// This reads player.teamName, so player must be set. Cars with the same team name,
			// including the player itself, are left out.
			if (car != player && car.teamName != player.teamName) enemies.Push(car);
		}
		return enemies;
	}
	
	public Car getTeamFlagger (string team) {
		foreach (Car car in FindObjectsOfType(typeof(Car)) as Car[]) {
			if (car.teamName == team && car.flagAttached) return car;
		}
		return null;
	}
	
	public void updateTeamStats () {
		if (player) player.gameObject.SendMessage("updateTeamStats");
	}
	
	public void flagCaptured () {
		StartCoroutine(setMode("flagCaptured"));
		StartCoroutine(resetRoundLater());
	}
	
	IEnumerator resetRoundLater () {
		yield return new WaitForSeconds(flagCapturedSecs);
		resetRound();
	}
	
	public void resetRound () {
		foreach (Car car in FindObjectsOfType(typeof(Car)) as Car[]) {
			car.flagAttached = null;
			car.revive();
			car.initPos();
			// Velocity and spin are cleared after initPos, so each car starts the new round
			// standing still.
			car.rb.velocity = car.rb.angularVelocity = Vector3.zero;
		}
		foreach (Flag flag in FindObjectsOfType(typeof(Flag)) as Flag[]) {
			// The part of the flag's name after "flag-" picks the base. For example, "flag-red"
			// looks for "BaseTeam-red", and a flag with no such base stays where it is.
			GameObject teamBase = GameObject.Find("BaseTeam-" + flag.name.Substring("flag-".Length));
			if (teamBase) flag.attachTo(teamBase);
			// Home again, free to be grabbed (only a captured flag waits on a base).
			flag.attachedToBase = false;
		}
		StartCoroutine(setMode("battle"));
	}
	
	public void resetBattle () {
		teamBlueKills = 0;
		teamRedKills = 0;
		teamBlueFlags = 0;
		teamRedFlags = 0;
		resetRound();
	}
	
	public void setLap (int lap) {
		inform("LAP " + lap + " / " + totalLaps);
	}
	
	void toggleVisibleOptionMenu () {
		optionsMenuVisible = !optionsMenuVisible;
	}
	
	public static Transform getGrandparent (Transform t) {
		while (t.parent != null) t = t.parent;
		return t;
	}
	
	public static string getClockTxt (float secs, bool hundredths) {
		int mins = Mathf.FloorToInt(secs / 60f);
		float rest = secs - mins * 60;
		string txt = mins + ":" + Mathf.FloorToInt(rest).ToString("00");
		// Trace for 75.456: mins is 1 and rest is 15.456, giving "1:15". Then floor(1545.6) % 100
		// = 45, so the result is "1:15.45".
		if (hundredths) txt += "." + (Mathf.FloorToInt(rest * 100f) % 100).ToString("00");
		return txt;
	}
	
	/// <summary>
	/// One level per 1000 xp.
	/// </summary>
	public static int calcLevel (int xp) {
		// Negative xp counts as level 0. For example, 2500 xp is level 2.
		if (xp < 0) return 0;
		return xp / 1000;
	}
}
