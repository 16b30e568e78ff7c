/*
 * Runs one networked race on top of GameManager. In Start the host creates a Photon room holding
 * the race's shared properties, or a client joins it; StartGame then spawns the local car at a
 * grid slot and reads or sets the countdown start time in the room properties. The
 * startRaceCountdown coroutine drives the clock, stoplight and race start from PhotonNetwork.time,
 * so clients count against the same stamped moment. After the finish, refreshSortThePlayerList
 * re-sorts the cars by rank every half second into sortedPlayerListResults, which OnGUI draws as
 * the results table. Update logs idle players out during the race.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManagerRace : GameManager {

	// Game-Type Specific
	public Stoplight stoplight;
	
	/// <summary>
	/// Starts far above any real countdown, so the first whole second computed in
	/// startRaceCountdown is lower and gets stored and, on the master, published.
	/// </summary>
	private int raceCountdownSecondsLeft=999999;
	/// <summary>
	/// Spacing in world units between grid slots in getStartPos.
	/// </summary>
	private int lineUpDistSep=20;
	
	public Texture bgResultsRace;
	
	/// <summary>
	/// Column width unit of the results table; the name column takes three units and the time
	/// column two.
	/// </summary>
	public int bgResultsRace_Xsep=60;
	public int bgResultsRace_Xpos=20;
	/// <summary>
	/// Vertical space above the first results row.
	/// </summary>
	public int bgResultsRace_Ypos;
	/// <summary>
	/// Added to the results background height to place the lobby buttons.
	/// </summary>
	public int returnToLobbyYPos=-100;

	/// <summary>
	/// Every Car in the scene, ordered by rankWon; rebuilt on each sortThePlayerList call.
	/// </summary>
	private Car[] sortedPlayerList;

	/// <summary>
	/// Recreated from the skin's button style on every OnGUI pass.
	/// </summary>
	public GUIStyle activeStyle;
	
	// Use this for initialization
	void Start () {
		// Race-specific settings
		g = FindObjectOfType(typeof(Game)) as Game;
		
		// Quit if dbNetOff
		if (Game.dbNetOff) { Destroy(gameObject); return; }
		
		// Without a room name this loads Splash unless it is already loaded, but the rest of Start
		// still runs.
		if (MainMenu.pRoomName==null) {
			print ("WARNING: MainMenu.pRoomName is null!");
			 if (Application.loadedLevelName != "Splash") {
			 	print ("Load Splash!");
			 	Application.LoadLevel("Splash");
			 }
		}
		
		bgResults = bgResultsRace;
		
		// Code here is run whether this player is master or not.
		photon = GameObject.Find("Photon");
		chat = photon.GetComponent<ChatVik>();
		levelName = Application.loadedLevelName;
		// Levels numbered below Game.offsetLevelNum stop here and neither create nor join a room.
		if (Application.loadedLevel < Game.offsetLevelNum) return;
		
		if (MainMenu.pIsHost) {   // Build a New Room if is master
			// Every client reads these; "startTimeRaceCountdown" starts at 0.0, which
			// startRaceCountdown treats as not yet stamped.
			Hashtable roomCustomProps = new Hashtable();
			roomCustomProps.Add("levelName", levelName);
			roomCustomProps.Add("netVersion", Game.netVersion);
			roomCustomProps.Add("kills", 0);
			roomCustomProps.Add("startTimeRaceCountdown", 0.0);
			roomCustomProps.Add("curMode", string.Empty);	
			roomCustomProps.Add("countdownToRace", -1);	
			roomCustomProps.Add("totalTimeRaceCountdown", Game.totalTimeRaceCountdown);	
			
			string[] roomPropsInLobby = { 
				"levelName", // to pass sync check
				"countdownToRace", // must sync
				"netVersion"
			};	
			
			PhotonNetwork.CreateRoom(MainMenu.pRoomName, true, true, Game.maxPlayers, roomCustomProps, roomPropsInLobby);

		} else {
			PhotonNetwork.JoinRoom(MainMenu.pRoomName);
		}
	}
	
	public override void StartGame() {
		print ("GameManagerRace:StartGame");
		myProps = new Hashtable();
		// Values are stored as strings because updateCarInfoPhotonPlayers reads them back with
		// int.Parse and double.Parse. A rankWon of 999 sorts a player who has not finished after
		// those who have.
		myProps.Add("xpEarned", "0");
		myProps.Add("killsWon", "0");
		myProps.Add("rankWon", "999");
		myProps.Add("rankWonElapsedTime", "0");
		myProps.Add("honorPoints", string.Empty + phpLogin.honorPoints);
		myProps.Add("login", string.Empty + phpLogin.formLogin);
		myProps.Add("upgrades", phpLogin.getUpgradesTxt());
		PhotonNetwork.player.SetCustomProperties(myProps);
		
		// chosenCarNum is 1-based; a number past the prefab array falls back to the first car,
		// e.g. 4 prefabs and chosenCarNum 5 gives 4 >= 4, so it becomes 1.
		if (Game.chosenCarNum - 1 >= playerPrefabs.Length) {
			print (">>>>>>>>>>>>>>>>>>>>>>>> WARNING :  chosenCar does not exist!");
			Game.chosenCarNum = 1;
		}
		
		GameObject playerObj = PhotonNetwork.Instantiate(playerPrefabs[Game.chosenCarNum - 1].name, transform.position, Quaternion.identity, 0);
		car = playerObj.GetComponent<Car>();
		car.initPos();
		// The player count includes this client, so the first player in the room takes slot 1, the
		// second slot 2, and so on.
		car.tf.position = getStartPos(car.tf, PhotonNetwork.playerList.Length);
		car.raceStartPos = car.tf.position;
		g.player = car;
		g.cam.target = car.rigidbody;
		
		// The master stamps the countdown start in network time for everyone; a client that finds
		// the room no longer in countdown mode leaves for the lobby.
		if (PhotonNetwork.isMasterClient) {
			g.startTimeRaceCountdown = PhotonNetwork.time;
			PhotonNetwork.room.customProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		} else {
			g.startTimeRaceCountdown = (double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"];
			if ((string)PhotonNetwork.room.customProperties["curMode"] != "countdown") {
				print ("PROBLEM:  Mode is NOT countdown .. assume Race Already Started - Go Back To Lobby");
				LeaveRoom();
			}
		}
		
		StartCoroutine(startRaceCountdown());
	}
	
	/// <summary>
	/// Offsets the transform's position along its right and forward axes. Slot 1 moves half a
	/// spacing left, slot 2 one spacing right, slots 3 and 4 one row back, slots 5 and 6 two rows
	/// back; any other number leaves the position as is. With spacing 20, slot 4 is 20 right and 20
	/// back.
	/// </summary>
	Vector3 getStartPos(Transform tf, int posNum) {
		Vector3 pos = tf.position;
		switch (posNum) {
		case 1:
			pos -= tf.right * (lineUpDistSep * 0.5f);
			break;
		case 2:
			pos += tf.right * lineUpDistSep;
			break;
		case 3:
			pos -= tf.forward * lineUpDistSep;
			break;
		case 4:
			pos += tf.right * lineUpDistSep;
			pos -= tf.forward * lineUpDistSep;
			break;
		case 5:
			pos -= tf.forward * lineUpDistSep * 2f;
			break;
		case 6:
			pos += tf.right * lineUpDistSep;
			pos -= tf.forward * lineUpDistSep * 2f;
			break;
		}
		return pos;
	}
	
	public override void startBots() {
		int botNum = 0;
		int maxBots = 0;
		int prefabNum = 0;
		while (GameObject.FindGameObjectsWithTag("Enemy").Length < maxBots) {
			botNum++;
			// Cycles the prefab number 1..N so bots reuse the car prefabs in turn.
			if (++prefabNum > playerPrefabs.Length) prefabNum = 1;
			
			GameObject botObj = Instantiate(playerPrefabs[prefabNum - 1].gameObject, car.tf.position, car.tf.rotation) as GameObject;
			// Bots take the grid slots after the human players, lifted 5 units so they do not
			// spawn inside the ground.
			botObj.transform.position = getStartPos(car.tf, botNum + PhotonNetwork.playerList.Length);
			botObj.transform.position += car.tf.up * 5f;
			
			Car botCar = botObj.GetComponent<Car>();
			botCar.isBot = true;
			botCar.isRaceBot = true;
			botCar.isEnemy = true;
			botCar.isPlayer = false;
			botCar.teamName = "bot";
			botCar.gameObject.tag = "Enemy";
			botCar.nickname = botCar.carName + " Bot " + botNum;
			botCar.nameID = botCar.nickname;
			// Each later bot gets 3 more top speed than the one before.
			botCar.topSpeed += 3 * botNum;
		}
	}
	
	public override void finish() {
		if (g.finishBox) g.finishBox.finish();
		StartCoroutine(refreshSortThePlayerList());
	}
	
	/// <summary>
	/// Re-sorts every 0.5 s while the mode is "race" or "finish" and stops as soon as the mode
	/// changes.
	/// </summary>
	public override IEnumerator refreshSortThePlayerList() {
		print ("RACE:  start-> refreshSortThePlayerList!");
		while (g.mode == "finish" || g.mode == "race") {
			sortThePlayerList();
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	/// <summary>
	/// The countdown lasts 30 s, or 6 s when Photon reports fewer than two players. It first waits
	/// for a nonzero start time: the master takes PhotonNetwork.time and publishes it, while others
	/// poll the room property every 0.1 s.
	/// </summary>
	IEnumerator startRaceCountdown() {
		Game.totalTimeRaceCountdown = 30.0;
		if (PhotonNetwork.countOfPlayers < 2) {
			print ("!!! ==> totalTimeRaceCountdown=6 because PhotonNetwork.countOfPlayers=" + PhotonNetwork.countOfPlayers);
			Game.totalTimeRaceCountdown = 6.0;
		}
		
		StartCoroutine(g.setMode("countdown"));
		print ("STOPLIGHT=" + stoplight);
		
		// Wait until the countdown start time is known
		while (g.startTimeRaceCountdown == 0.0) {
			if (PhotonNetwork.isMasterClient) {
				g.startTimeRaceCountdown = PhotonNetwork.time;
				if (g.startTimeRaceCountdown > 0.0) {
					print ("__NEW startTime:" + g.startTimeRaceCountdown);
					PhotonNetwork.room.customProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
					PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
					break;
				}
			} else {
				if (PhotonNetwork.room != null)
					g.startTimeRaceCountdown = (double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"];
				else
					g.startTimeRaceCountdown = 0.0;
				
				if (g.startTimeRaceCountdown > 0.0) break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		// Time left is total minus (now − start), e.g. total 30, start 100.0, now 125.4 gives 4.6
		// s left and secsLeft 4. The flag girl starts at 6 s or less and the stoplight at 3 s or
		// less, each only once because of their active flags.
		while (PhotonNetwork.connected) {
			double totalTime = Game.totalTimeRaceCountdown;
			g.elapsedTime = PhotonNetwork.time - g.startTimeRaceCountdown;
			g.curTimeLeft = totalTime - g.elapsedTime;
			
			int secsLeft = Mathf.FloorToInt((float)g.curTimeLeft);
			// The master republishes "countdownToRace" once per new whole second, which the lobby
			// can read.
			if (secsLeft < raceCountdownSecondsLeft) {
				raceCountdownSecondsLeft = secsLeft;
				if (PhotonNetwork.isMasterClient) setMyRoomProp("countdownToRace", raceCountdownSecondsLeft);
			}
			
			if (!stoplight.isFlagGirlActive && g.curTimeLeft <= 6.0) stoplight.startFlagGirl();
			if (!stoplight.isActive && g.curTimeLeft <= 3.0) StartCoroutine(stoplight.startCountdown());
			
			if (g.curTimeLeft < 1.0) {
				print ("GameManagerRace Clock : COUNTDOWN FINISHED!");
				print ("PhotonNetwork.time:" + PhotonNetwork.time + ":" + g.startTimeRaceCountdown + ":" + g.elapsedTime + ":" + g.curTimeLeft + ":" + Game.totalTimeRaceCountdown);
				print ("Start Race!");
				// The master starts its car as soon as less than a second is left; another client
				// starts it here only if it first gets here more than a second past zero, and
				// otherwise the loop ends without sending startRace.
				if (PhotonNetwork.isMasterClient || g.curTimeLeft < -1.0) {
					g.player.gameObject.SendMessage("startRace");
				}
				g.clockTxt.text = string.Empty;
				g.curTimeLeft = 0.0;
				break;
			}
			
			g.clockTxt.text = Game.getClockTxt((float)g.curTimeLeft, false);
			yield return new WaitForSeconds(0.01f);
		}
	}
	
	/// <summary>
	/// Ranks 1 to maxPlayers − 1 earn (totalRacers − rank + 1) × rankPointsCoef, cut to an int,
	/// e.g. 4 racers and coef 10 give 40 for rank 1 and 10 for rank 4. Other ranks earn 0, and a
	/// negative result is raised to 0.
	/// </summary>
	public override int getMyRankPointsEarned(int rankWon) {
		print ("getMyRankPointsEarned for RANK:" + rankWon);
		int rankPoints = 0;
		if (rankWon > 0 && rankWon < Game.maxPlayers) {
			rankPoints = (int)((Game.totalRacers - rankWon + 1) * Game.rankPointsCoef);
			print ("Game.totalRacers:" + Game.totalRacers + "  Game.rankPointsCoef=" + Game.rankPointsCoef);
			print ("SO rankPoints=" + rankPoints);
		} else {
			print ("getMyRankPointsEarned:WARNING rankWon is either 0, or " + rankWon + " >=Game.maxPlayers:" + Game.maxPlayers);
		}
		if (rankPoints < 0) {
			print ("WARNING: points<0 so defaulting to 0");
			rankPoints = 0;
		}
		print ("rankPoints=" + rankPoints);
		return rankPoints;
	}
	
	/// <summary>
	/// Copies each remote player's string properties into that player's Car; the local car is
	/// skipped because it keeps its own values. killsWon and rankWon are reset first, so a missing
	/// key leaves 0 and 999.
	/// </summary>
	void updateCarInfoPhotonPlayers() {
		foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList) {
			Car playerCar = g.getCarByID(photonPlayer.ID);
			if (playerCar == null || playerCar.isPlayer) continue;
			
			playerCar.killsWon = 0;
			playerCar.rankWon = 999;
			if (photonPlayer.customProperties["killsWon"] != null)
				playerCar.killsWon = int.Parse((string)photonPlayer.customProperties["killsWon"]);
			if (photonPlayer.customProperties["rankWon"] != null)
				playerCar.rankWon = int.Parse((string)photonPlayer.customProperties["rankWon"]);
			if (photonPlayer.customProperties["rankWonElapsedTime"] != null)
				playerCar.rankWonElapsedTime = double.Parse((string)photonPlayer.customProperties["rankWonElapsedTime"]);
			if (photonPlayer.customProperties["xpEarned"] != null)
				playerCar.xpEarned = int.Parse((string)photonPlayer.customProperties["xpEarned"]);
			if (photonPlayer.customProperties["honorPoints"] != null)
				playerCar.curXP = int.Parse((string)photonPlayer.customProperties["honorPoints"]) + playerCar.xpEarned;
			
			playerCar.assignLevel(playerCar.curXP);
		}
	}
	
	public override void sortThePlayerList() {
		updateCarInfoPhotonPlayers();
		
		sortedPlayerList = FindObjectsOfType(typeof(Car)) as Car[];
		// Ascending rankWon puts the winner first.
		System.Array.Sort<Car>(sortedPlayerList, new CarPlayerCompare());
		sortedPlayerListResults = new Hashtable[sortedPlayerList.Length];
		
		int i = 0;
		foreach (Car c in sortedPlayerList) {
			// Displayed XP is xpEarned scaled by Game.xpCoef and floored.
			int xp = Mathf.FloorToInt(c.xpEarned * Game.xpCoef);
			
			sortedPlayerListResults[i] = new Hashtable();
			sortedPlayerListResults[i]["name"] = c.nickname;
			sortedPlayerListResults[i]["rankWonElapsedTime"] = string.Empty + c.rankWonElapsedTime;
			// Bot rows get no kills, xp, total or level keys, so OnGUI reads null for those
			// columns.
			if (!c.isBot) {
				sortedPlayerListResults[i]["kills"] = string.Empty + c.killsWon;
				sortedPlayerListResults[i]["xp"] = "+" + xp;
				sortedPlayerListResults[i]["total"] = string.Empty + xp;
				sortedPlayerListResults[i]["level"] = string.Empty + c.curLevel;
			}
			sortedPlayerListResults[i]["isPlayer"] = c == g.player;
			i++;
		}
	}
	
	void Update() {
		// After inactivityLogout seconds idle during the race, a 10 s logout countdown runs, e.g.
		// limit 60 and 65.2 s idle give ceil(4.8) = 5. The message is shown only when that number
		// changes, and at 0 or below the player leaves the room.
		if (string.Equals(g.mode, "race") && PhotonNetwork.room != null && g.player && Time.time - g.player.timeOfLastActivity > inactivityLogout) {
			logoutCountdown = Mathf.CeilToInt(inactivityLogout + 10f - (Time.time - g.player.timeOfLastActivity));
			if (logoutCountdown != prevLogoutCountdown) {
				if (logoutCountdown > 0)
					g.inform("[INACTIVE] You will be logged out in:" + logoutCountdown);
				else
					LeaveRoom();
				prevLogoutCountdown = logoutCountdown;
			}
		}
	}
	
	/// <summary>
	/// Draws the menu button, then, unless the options menu is open, the countdown banner, the kill
	/// XP popup, and either the results table on finish or the player sidebar.
	/// </summary>
	void OnGUI() {
		if (PhotonNetwork.room == null) return;
		
		if (GUI.Button(new Rect(0, 0, 50, 24), "MENU")) {
			Camera.main.gameObject.SendMessage("toggleVisibleOptionMenu");
		}
		if (Game.optionsMenuVisible) return;
		
		GUI.skin = customSkin;
		activeStyle = new GUIStyle(GUI.skin.button);
		GUIStyle buttonStyle = activeStyle;
		GUIStyle headerBigStyle = GUI.skin.GetStyle("headerBig");
		GUIStyle headerStyle = GUI.skin.GetStyle("header");
		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		headerBigStyle.alignment = TextAnchor.UpperCenter;
		cGUIframeTime += Time.deltaTime;
		
		if (g.mode == "countdown") {
			GUILayout.FlexibleSpace();
			Rect countdownRect = new Rect(Screen.width / 2 - 200, Screen.height * 0.9f, 400, 800);
			// Above 9 seconds the banner sits near the top and reads "Waiting For Players"; from 9
			// down to 4 it reads "GET READY!" lower down; at 3 or less it shows no text.
			if (raceCountdownSecondsLeft > 9) countdownRect.y = Screen.height * 0.15f;
			
			GUILayout.BeginArea(countdownRect);
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			if (raceCountdownSecondsLeft > 9)
				GUILayout.Label("Waiting For Players", headerBigStyle, GUILayout.Width(400));
			else if (raceCountdownSecondsLeft > 3)
				GUILayout.Label("GET READY!", headerBigStyle, GUILayout.Width(400));
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
		
		// While the popup timer runs, the XP text is drawn three times: a dark copy 4 px
		// down-right, a red copy 2 px up-left, then green on top.
		if (cInformKillTexture > 0f) {
			cInformKillTexture -= Time.deltaTime;
			string xpTxt = "+" + curInformKillTextureXP + "xp";
			GUIStyle hugeStyle = GUI.skin.GetStyle("huge");
			float xPos = 0f;
			float yPos = Screen.height * 0.6f;
			
			Rect xpRect = new Rect(xPos + 4f, yPos + 4f, Screen.width, Screen.height);
			hugeStyle.normal.textColor = new Color(0.1f, 0.15f, 0.1f);
			GUI.Label(xpRect, xpTxt, hugeStyle);
			
			xpRect = new Rect(xPos - 2f, yPos - 2f, Screen.width, Screen.height);
			hugeStyle.normal.textColor = new Color(0.5f, 0f, 0f);
			GUI.Label(xpRect, xpTxt, hugeStyle);
			
			xpRect = new Rect(xPos, yPos, Screen.width, Screen.height);
			hugeStyle.normal.textColor = new Color(0.2f, 1f, 0.2f);
			GUI.Label(xpRect, xpTxt, hugeStyle);
		}
		
		if (sortedPlayerListResults != null && sortedPlayerListResults.Length == 0) {
			print ("WARNING: sortedPlayerListResults.Length==0");
		}
		
		if (g.mode == "finish" && sortedPlayerListResults != null && sortedPlayerListResults.Length > 0) {
			g.clockTxt.text = string.Empty;
			Rect resultsRect = new Rect(Screen.width / 2 - bgResults.width / 2, -50, bgResults.width, bgResults.height);
			GUI.Label(resultsRect, bgResults);
			
			GUILayout.BeginArea(resultsRect);
			GUILayout.BeginVertical();
			GUILayout.BeginVertical();
			GUILayout.Space(bgResultsRace_Ypos);
			
			int rank = 0;
			// Rows with an elapsed time of 0 are skipped and take no rank number, so ranks count
			// only cars that have a finish time.
			for (int i = 0; i < sortedPlayerListResults.Length; i++) {
				string elapsedTxt = (string)sortedPlayerListResults[i]["rankWonElapsedTime"];
				double elapsed = double.Parse(elapsedTxt);
				string timeTxt = Game.getClockTxt((float)elapsed, true);
				if (elapsed == 0.0) continue;
				
				rank++;
				string nameTxt = "#" + rank + ". " + (string)sortedPlayerListResults[i]["name"] + ":";
				string killsTxt = (string)sortedPlayerListResults[i]["kills"];
				string xpTxt = (string)sortedPlayerListResults[i]["xp"];
				string totalTxt = (string)sortedPlayerListResults[i]["total"];
				string levelTxt = (string)sortedPlayerListResults[i]["level"];
				bool isPlayer = (bool)sortedPlayerListResults[i]["isPlayer"];
				
				GUI.skin.label.alignment = TextAnchor.UpperLeft;
				headerStyle.normal.textColor = GameManager.clr_brightBlue2;
				// The local player's row blinks: cGUIframeTime grows each pass, the text turns
				// white above 0.3 s, and the timer resets past 0.6 s.
				if (isPlayer && cGUIframeTime > 0.3) {
					headerStyle.normal.textColor = Color.white;
					if (cGUIframeTime > 0.6) cGUIframeTime = 0f;
				}
				
				int colWidth = bgResultsRace_Xsep;
				GUILayout.BeginVertical();
				GUILayout.BeginHorizontal();
				GUILayout.Space(bgResultsRace_Xpos);
				GUILayout.Label(nameTxt, headerStyle, GUILayout.Width(colWidth * 3));
				GUILayout.Label(timeTxt, headerStyle, GUILayout.Width(colWidth * 2));
				GUILayout.Label(killsTxt, headerStyle, GUILayout.Width(colWidth));
				GUILayout.Label(xpTxt, headerStyle, GUILayout.Width(colWidth));
				GUILayout.Label(levelTxt, headerStyle, GUILayout.Width(colWidth));
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
			}
			
			GUILayout.EndVertical();
			GUILayout.EndVertical();
			GUILayout.EndArea();
			
			// The button area sits returnToLobbyYPos from the bottom of the results background.
			resultsRect = new Rect(Screen.width / 2 - bgResults.width / 2, bgResults.height + returnToLobbyYPos, bgResults.width, bgResults.height);
			GUILayout.BeginArea(resultsRect);
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUI.skin.label.alignment = TextAnchor.UpperCenter;
			if (GUILayout.Button("<< Lobby", buttonStyle)) {
				LeaveRoom();
			}
			GUILayout.Space(300);
			if (GUILayout.Button("Games >>")) {
				Application.ExternalEval("window.open('http://quadaria.com', '_top');");
				Application.OpenURL("http://quadaria.com");
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndArea();
			return;
		}
		
		// Sidebar of every room player with name, level (0 when no car is found for that ID) and
		// kills once that property exists.
		GUILayout.BeginArea(new Rect(10, 60, 100, 400));
		GUILayout.BeginVertical();
		GUI.skin.label.normal.textColor = GameManager.clr_brightBlue;
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		string playerTxt = string.Empty;
		foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList) {
			Car playerCar = g.getCarByID(photonPlayer.ID);
			int level = 0;
			if (playerCar != null) level = playerCar.curLevel;
			
			GUILayout.BeginHorizontal();
			playerTxt = photonPlayer.name;
			playerTxt = playerTxt + "\nLvl: " + level;
			if (photonPlayer.customProperties["killsWon"] != null) {
				playerTxt = playerTxt + "\nK: " + (string)photonPlayer.customProperties["killsWon"];
			}
			GUILayout.Label(playerTxt);
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Sorts by rankWon ascending by subtraction, so the 999 of unfinished cars places them last.
	/// </summary>
	public class CarPlayerCompare : Comparer<Car> {
		public override int Compare(Car playerX, Car playerY) {
			return playerX.rankWon - playerY.rankWon;
		}
	}
}
