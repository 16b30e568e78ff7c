using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
/*
	This script handles network communications between cars.
	This script is attached to each network player GameObject.
*/

public class NetCar : Photon.MonoBehaviour {

	private GameObject  photon;
	private ChatVik          chat;
	private Car         car;
	private mgGun       gun;
	private Game        g;
	private GameManager gameManager;
    private TextMesh    nametag;
	
	public  bool        isSinglePlayer; // if there are no other human players..
	private Vector3     correctPlayerPos   = Vector3.zero; //We lerp towards this
	private Vector3     prevCorrectPlayerPos = Vector3.zero;
	private Quaternion  correctPlayerRot   = Quaternion.identity; //We lerp towards this
	private Quaternion  prevCorrectPlayerRot = Quaternion.identity;
	private Vector3     correctAimPos      = Vector3.zero;
	private float       timeOfLastFlagWon;
	private float       correctThrottle;
	private float       correctSteer;
	private bool        correctTurboActive;
	
	


	//---- [START INITIALIZATION]  ----

	void Awake() {
		PhotonNetwork.sendRate = 10;			
		PhotonNetwork.sendRateOnSerialize = 5; 
		
		
		if (Application.loadedLevelName == "Garage") {  // should NEVER happen, yet nevertheless, we prevent it.
			Destroy (gameObject.GetComponent("PhotonView")); //throws an error if you don't do this, as it did while testing:  view can't be found in object deserialization by Created views
			Destroy(this); // u gotta destroy a script that requires PhotonView, or else it causes an error..
			return;
		}
		
		g = FindObjectOfType(typeof(Game)) as Game;
		
		if (Game.dbNetOff || Game.multiplayerMode == string.Empty) { 
			enabled = false; // if no net ... quit here
			return;
		}
		
		photon      = GameObject.Find("Photon");
		chat        = photon.GetComponent<ChatVik>();
		gameManager = photon.GetComponent<GameManager>();
		
		car = GetComponent<Car>(); 
		correctPlayerPos = transform.position; // until the owner's first update
		correctPlayerRot = transform.rotation;
		
		gun = car.gameObject.GetComponentInChildren<mgGun>();
		
		// common
		car.isPlayer   = photonView.isMine;
		car.isNetEnemy = !photonView.isMine;
		
		if (!photonView.isMine) {
			gameObject.tag = "Enemy";
		} else {
			gameObject.tag = "Player";
		}
		
		// important for weapons :-
		name     += photonView.viewID;
		car.nameID = string.Empty + photonView.viewID;
				
		// Sync from class UpgradeShopBraretia.syncPropertyUsernameHonorUpgrades()
		// we do this here because non-master clients can get their player's stats right away.
		// later, we update the master client's stats about this client, so his is more accurite.
		// it'll look like this:  "name#0#soa20#ec50#em300#enl0#ena20"
		if (photonView.owner != null) {	 // IMPORTANT PART!
			car.nickname = photonView.owner.name;
			if (photonView.owner.customProperties["upgrades"] != null) {
				car.assignUpgrades(
					phpLogin.getUpgradesList((string)photonView.owner.customProperties["upgrades"])
                );
			}
		}
		
		/** nametag for enemies **/
		if ( car.isNetEnemy ) {
			nametag = car.tf.Find("Nametag").GetComponent<TextMesh>();
            nametag.text = string.Empty;
		}
	}
	
	void OnPhotonInstantiate(PhotonMessageInfo info) {
		print("====================== INSTANTIATE ============================");

        if (car == null) {
			print("WARNING: OnPhotonInstantiate() car==null !");
			return;
		}
		
		if (gameManager == null) {
			print("WARNING: gameManager==null .. trying PhotonNetwork.LeaveRoom() and LoadLevel(Splash) ");
			if (PhotonNetwork.room != null) {
				PhotonNetwork.LeaveRoom();
			}
			if (Application.loadedLevelName != "Splash") {
				Application.LoadLevel("Splash");
			}
			return;
		}
		
		
		if (Game.multiplayerMode == "arena" && !photonView.isMine) { // not me, but enemy that is instantiated to me.
			string teamName = (string) photonView.owner.customProperties["teamName"];
			car.assignTeam(teamName);  
			
			if (g.player != null) { // if not null, then I have been instantiated already, so this is not my own object.
				car.assignIsEnemy();
			}
		}
		
		
		/** when you first join a room, OnPhotonInstantiate() is called 
		    for each player already in the room  **/
		if (photonView.owner.customProperties["honorPoints"] != null) {
			int honor = int.Parse((string) photonView.owner.customProperties["honorPoints"]);
			car.assignLevel(honor);
		} else {
			car.assignLevel(0);
		}
		
		
		if (photonView.owner.customProperties["login"] != null) {
			car.isAdmin = ((string) photonView.owner.customProperties["login"]) == "admin_login";
		}
		
		
		// if this player is holding flag of enemy team, then update
		// we only set it to white. other team members show orange...
		if (PhotonNetwork.room.customProperties["flagOwner_"+car.enemyTeamName] != null &&
			((string)PhotonNetwork.room.customProperties["flagOwner_"+car.enemyTeamName]).Equals(car.nameID)
		) {
			Flag flag = GameObject.Find("flag-"+car.enemyTeamName).GetComponent<Flag>();
			flag.attachTo(car);
			car.flagAttached = flag;

		}
	} // END OnPhotonInstantiate()
	//---- [END INITIALIZATION]  ----
	
	
	
	
	//------------------------[BEGIN RPC SENDERS-----------------------
	//sender
	void updateMode(string newMode) {
		if (PhotonNetwork.isMasterClient) {
			if (newMode == "flagCaptured") {
				print("--NEW:isMasterClient:  do not update room props for flagCaptured mode");
				return;
			}
			gameManager.setMyRoomProp("curMode", newMode);
			print("__updateMode:"+newMode);
		}
	}
	
	
	void nextRound() {
		print("nextRound()");
		g.resetRound();
		photonView.RPC("RPCnextRound", PhotonTargets.Others);
		gameManager.cDisplayPlayers = 10f;
	}
	[RPC] void RPCnextRound() {
		print("RPCnextRound()");
		g.resetRound();
		gameManager.cDisplayPlayers = 10f;
	}
	
	void resetBattleStats() {
		print("resetBattleStats.. isMaster=="+PhotonNetwork.isMasterClient);
		/** force re-shuceling of player list, so we avoid player getting array out of bounds **/
		gameManager.sortedPlayerList = null;
		print("gameManager.sortedPlayerList="+gameManager.sortedPlayerList);
		gameManager.resetMyProps();
		g.teamBlueKills = 0; 
		g.teamRedKills = 0;
		g.teamBlueFlags = 0;
		g.teamRedFlags = 0;
		PhotonNetwork.room.customProperties["blueKills"] = 0;
		PhotonNetwork.room.customProperties["redKills"]  = 0;
		PhotonNetwork.room.customProperties["blueFlags"] = 0;
		PhotonNetwork.room.customProperties["redFlags"]  = 0;
		g.updateTeamStats();
	}

	void resetBattle() { 
		print("NetCar: resetBattle()");
		g.resetBattle();
		photonView.RPC("RPCresetBattle", PhotonTargets.Others); 
	}
	[RPC] void RPCresetBattle() { 
		print("================== RECIEVED resetBattle from MASTER (or any player who noticed curTimeLeft<-5) ======================");
		print("RPCresetBattle()");
		g.resetBattle(); 
	}

	
	void resetClock() {
		print("NetCar: resetClock!");
		g.startTime = PhotonNetwork.time;
		gameManager.startClock();
		if (PhotonNetwork.isMasterClient) {
			// in order to try to keep synced .. update the room propert for startTime..
			PhotonNetwork.room.customProperties["startTime"] = g.startTime;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
			print("isMasterClient, so updating the custom room property 'startTime'");
		} else {
			print("is NOT MasterClient, so setting the custom room property as: PhotonNetwork.time: "+g.startTime);
		}
	}
	
	
	void startRace() { 
		print("NetCar: startRace()");
		gameManager.startBots();
		g.StartRace();
		
		if (PhotonNetwork.playerList.Length <= 1) {
		    isSinglePlayer = true;
		} else {
		    isSinglePlayer = false;
		}
		
		if (!isSinglePlayer) 
		photonView.RPC("RPCstartRace", PhotonTargets.Others); 
	}
	[RPC] void RPCstartRace() {
		print("RPCstartRace()");
		gameManager.startBots();
		g.StartRace();
	}
	

	private void updateFlagOwner(string flagName, Car grabCar) {
		if (grabCar) {
			print("updateFlagOwner:"+flagName+":"+grabCar);
			PhotonNetwork.room.customProperties["flagOwner_"+flagName] = grabCar.nameID;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
	}
	
	private void removeFlagOwner(string flagName) {
		if (PhotonNetwork.isMasterClient) { // only master allowed to remove it
			print("removeFlagOwner:"+flagName);
			PhotonNetwork.room.customProperties["flagOwner_"+flagName] = string.Empty;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
	}
	
	void flagGrab() {
		if (g.mode != "battle") {
			return;
		}
		
		// time grace for YOU
	    string msg = g.player.nickname+" grabbed "+ g.player.enemyTeamName+" flag!";
		if (string.Equals(g.mode, "battle")) {
		    g.inform( msg, 1 );
		}
		
		photonView.RPC("RPCflagGrab", PhotonTargets.Others, g.player.nameID, msg); 
		
		// for other players, if master is getting the flag:
		if (PhotonNetwork.isMasterClient) {
			updateFlagOwner(g.player.enemyTeamName, g.player);
		}
	}
	[RPC] /** RECIEVED BY OTHER players **/
	void RPCflagGrab(string  carName, string msg) {
		if (string.Equals(g.mode, "battle")) {
		    g.inform( msg, 1 );
		}
		Car flagCarrier = g.getCarNamed(carName);
		
		if (flagCarrier) {
		    Flag flag = GameObject.Find("flag-"+flagCarrier.enemyTeamName).GetComponent<Flag>();
		    flag.attachTo(flagCarrier);
		    flagCarrier.flagAttached = flag;
		
			gameManager.cDisplayPlayers = 10f; // shoudl be prop!
		    
		    /** set flag owner **/
			if (PhotonNetwork.isMasterClient) {
				updateFlagOwner(flagCarrier.enemyTeamName, flagCarrier);
			}
		}
	}
	
	#region ranking
	public void sortThePlayerList() {  
		StartCoroutine(gameManager.refreshSortThePlayerList());
	}
	
	// when the player has finished the racing maze, tell everyone
	void rankWon() {
		gameManager.finish(); // Game:  for myself
		photonView.RPC("RPCrankWon", PhotonTargets.MasterClient, g.player.nameID, g.elapsedTime);
	}
	
	// this function is a veriation of RPCrankWon.  since there is no player NetCar in the scene
	// to send the &RPC--- it is done manually like this.
	void rankWonBot(string rankWonCarName) {
	
						
		Game.rankCount ++;
		Car botCar     = g.getCarNamed(rankWonCarName);
		botCar.rankWon = Game.rankCount;
		botCar.rankWonElapsedTime = g.elapsedTime;
		

		print("BOT! ---RPCrankWonInform-----------");
		print("BOT! rankWonCarName:"+rankWonCarName);
		print("BOT! rankWon:"+botCar.rankWon);
		print("BOT! rankWonElapsedTime:"+botCar.rankWonElapsedTime);
		
		string rankStr = string.Empty;
		switch (Game.rankCount) {
		case 1: 
			rankStr ="1st"; break;                               
		case 2:
			rankStr ="2nd"; break;
		case 3:                                  
			rankStr ="3rd"; break;
		default:
			rankStr =Game.rankCount+"th"; break;
		}
		
		string msg = botCar.nickname+" finished "+rankStr+" place!";
		g.inform(msg, 4);
		
		sortThePlayerList();
	}
	
	[RPC] /** RECIEVED BY MASTER ONLY **/
	void RPCrankWon(string rankWonCarName, double elapsedTime) {
		print("MasterClient=> RPCrankWon: "+rankWonCarName+" ... elapsedTime:"+elapsedTime);
		
		// check if anyone won the race before this..  compare elapsed time!
			
			if (elapsedTime < g.elapsedTime) {
				print("MasterClient=> RPCrankWon: time discrepancy="+(g.elapsedTime - elapsedTime) );
				if (g.elapsedTime - elapsedTime > 3.0) {
					elapsedTime = g.elapsedTime; // this is kind of dangerous anyways..  its only 3 seconds of lag max.
				}
			}
			
			if (gameManager.prevRankTime <= elapsedTime) {
				print("RPCrankWon=> WARNING: prevRankTime<elapsedTime for this player! (ADJUSTING) "+rankWonCarName);
				elapsedTime = (gameManager.prevRankTime - 0.1);
			}
		
		Game.rankCount ++;
		
		photonView.RPC("RPCrankWonInform", PhotonTargets.All, rankWonCarName, Game.rankCount, elapsedTime);
		print("XXXX CALL:RPCrankWonInform: "+rankWonCarName+":"+Game.rankCount+":"+elapsedTime);
	}
	
	[RPC]
	void RPCrankWonInform(string rankWonCarName, int rankNum, double elapsedTime) {
		if (rankNum > Game.rankCount) {
			Game.rankCount = rankNum;
		}
		
		Car rankCar      = g.getCarNamed(rankWonCarName);
		if (rankCar == null) {
			return;
		}
		rankCar.rankWon  = rankNum; 
		rankCar.rankWonElapsedTime = elapsedTime;
		
		print("---RPCrankWonInform-----------");
		print("rankWonCarName:"+rankWonCarName);
		print("rankWon:"+rankCar.rankWon);
		print("rankWonElapsedTime:"+rankCar.rankWonElapsedTime);
		
		// hitting the finish line...
		if (g.player != null && rankCar == g.player) { // this is the player (not enemy)
			gameManager.setMyCustomProp("rankWonElapsedTime", ""+elapsedTime);
			gameManager.setMyCustomProp("rankWon", ""+rankNum);
			
			// add/save honoreResolution
			gameManager.addMyHonorPoints();
			print("-- ADDED HONOR POINTS --");
			
			print("TODO: update the player's clock display to the now adjusted, authoritated elapsed time");
			

			
		} else { // if this was someone we are seeing:  try showing banner ..
			string rankStr = string.Empty;
			switch (rankNum) {
			case 1: 
				rankStr ="1st"; break;                               
			case 2:
				rankStr ="2nd"; break;
			case 3:                                  
				rankStr ="3rd"; break;
			default:
				rankStr =rankNum+"th"; break;
			}
			string msg = rankCar.nickname+" finished "+rankStr+" place!";
			g.inform( msg, 4 );
		}
		
		sortThePlayerList();
	}
	
	/** from external caller when singleplayer is the winner **/
	public void addMyHonorPoints() {      
		gameManager.addMyHonorPoints();
	}
	#endregion ranking
	
	#region [CAPTURE THE FLAG]
	void flagWon() {
		print("flagWon");
		
		// time grace for enemies .. has to be done by host?
		float diff  = Time.time - timeOfLastFlagWon;
		if (diff < 4f) {
			print("!!!!!!!!!!!!!!   CHEATER   !!!!!!!!!!!!!!!!!!!");
			return;
		}
		timeOfLastFlagWon = Time.time;
		
		
		if (!string.Equals(g.mode, "battle")) {
			// error
			return;
		}
		Car player  = g.player;
		player.flagsWon++;
		string msg = player.nickname+" captured the flag! +1 "+ player.teamName + " Team!";
		
		photonView.RPC("RPCflagWon", PhotonTargets.Others, g.player.nameID, msg);
        
        g.inform( msg, 5 );
		
		g.winningTeam = player.teamName;
		// temp hack!
		g.flagCaptured();

		// score += :
		if (g.winningTeam == "red") {
		    g.teamRedFlags++;
		} else if (g.winningTeam == "blue") {
		    g.teamBlueFlags++;
		}
		g.updateTeamStats();
		
		// ---- [START NETWORK PLAYER PROPERTIES] ----
		gameManager.setMyCustomProp("flagsWon",  ""+g.player.flagsWon);
		
		// BONUS for >we< capturing flag.. 
		
		int earnedXP = (int) (Game.flagWinBonusCoef * (g.getTeamEnemies().length+1));
		print("xpWon="+Game.flagWinBonusCoef+" x "+(g.getTeamEnemies().length+1)+" = "+earnedXP);
		
		/** add honor xp **/
		g.player.xpEarned += earnedXP;
		gameManager.informKillTexture(Mathf.FloorToInt(earnedXP * Game.xpCoef), "Flag");
		
		g.player.damageICausedSinceCapture = 0f; // clear since we won
	}
	
 	[RPC] /** RECIEVED BY OTHER players **/
	void RPCflagWon(string winningCarName, string msg) {
		/* if capture limit is reached, this will be the last call .. since the host closes the room */ 
		
		// check timediff here::::
		if (timeOfLastFlagWon != 0f) {	// cadibility while iterating
			float diff  = Time.time - timeOfLastFlagWon;
			if (diff < 4f) {
				print("This might be a CHEATER! If MasterClient, KICK THAT PLAYER!");
				return;
			}
			timeOfLastFlagWon = Time.time;
		}
		
		
		Car winner    = g.getCarNamed(winningCarName);
		if (winner == null) {
			return;
		}
		if (g.player != null && winner == g.player) {
			print("WARNING: receiving RPCflagWon, but i am the winner!  ABORTing");
			return;
		}
	    
        
		// return any flag that this patch instamce might have:
		if (winner.flagAttached) {
			winner.flagAttached.attachTo( GameObject.Find("BaseTeam-"+winner.enemyTeamName) );
		    winner.flagAttached = null;
		}
		g.inform( msg, 5 );
		
		g.winningTeam = winner.teamName;
		// temp hack!
		g.flagCaptured();	 
	
		/** if you are one of the players on the team that captured flag, give some XP **/
		if (g.player != null && g.winningTeam == g.player.teamName) {
			int captureAssistXP = Mathf.FloorToInt(g.player.damageICausedSinceCapture * 0.25f);  // flag

			print("--->g.player.damageICausedSinceCapture="+g.player.damageICausedSinceCapture);
			print("--->xpShareFlagBonus>>>captureAssistXP="+captureAssistXP);
			
			int maxPossible = Mathf.FloorToInt(Game.flagWinBonusCoef * (g.getTeamEnemies().length+1) * 0.5f);
		    if (captureAssistXP > maxPossible) { // don't ever expect this to happen!
				print("--->captureAssistXP is bigger than half the winner's earning.  Clamping to:"+maxPossible);
		        captureAssistXP = maxPossible; // don't allow bug to go through
		    }
		    if (captureAssistXP >= 10) { // show if more than 10xp earned
		        g.player.xpEarned += captureAssistXP;
		        gameManager.informKillTexture(Mathf.FloorToInt(captureAssistXP * Game.xpCoef), "Flag");
		    }
		}
		
		// clear incase won from afar or set to 0:
		if (g.player != null) {
		    g.player.damageICausedSinceCapture = 0f;
		}
		
		if (g.winningTeam == "red") {
		    g.teamRedFlags++;
		} else if (g.winningTeam == "blue") {
		    g.teamBlueFlags++;
		}
		g.updateTeamStats();
	}
	#endregion [FLAG]
	
	/** pass the Car Causing, this can be our own local Car, or remote Car ********** ******* */
	public void showFire(ArrayList p) { 
	    Car carFiring  = (Car) p[0];
		
		photonView.RPC("RPCshowFire", PhotonTargets.Others, carFiring.nameID);  
	}
	
	/** pass the Car name that Caused the firing, synced on ALL clients ********** ******* **/
	[RPC] //
	void RPCshowFire(string carFiring_Name) {
	    Car carFiring = g.getCarNamed(carFiring_Name);
		if (carFiring == null) {
			return;
		}
		
		// pitch the sound based on proximity to target:
		float pitch = 0f;
		// if the other cars make a lot of noise:
		float distToCar = carFiring.distToCam;
		// if one of my team, then this sound should be less:
		if (g.player != null) {
			Vector3 aimDir  = (carFiring.aimPos - carFiring.tf.position).normalized;
			Vector3 enemyCarDir = (g.player.tf.position - carFiring.tf.position).normalized;
			pitch = Vector3.Dot( aimDir, enemyCarDir );

			if (carFiring.teamName == g.player.teamName) { // if comrade is firing
				distToCar *= 2;
			}
		
		}
		if (distToCar < 4000f) {
			if (distToCar > 250) { // dont' mute if really near by
				if (pitch < 0.2 && Time.time - carFiring.timeOfLastShowFire < distToCar* 0.01f) {
					// too frequent. so don't make sound
					return;
				} else if (pitch < 0.6) {
					if (Time.time - carFiring.timeOfLastShowFire < distToCar* 0.001f) {
					// too frequent. so don't make sound
					return;
					}
				} else {
					if (Time.time - carFiring.timeOfLastShowFire < distToCar* 0.0005f) {
					// too frequent. so don't make sound
					return;
					}
				}
			} else { // if really near by
				if (pitch < 0f) {
					return;
				}
			}
			
			
			carFiring.showFire(null); 
		} else { // else its not even on our radar
		}
	}
	

	void updateTeamStats() {
		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.room.customProperties["blueKills"] = g.teamBlueKills;
			PhotonNetwork.room.customProperties["redKills"]  = g.teamRedKills;
			PhotonNetwork.room.customProperties["blueFlags"] = g.teamBlueFlags;
			PhotonNetwork.room.customProperties["redFlags"]  = g.teamRedFlags;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
	}
	
	
	void valentineKill() {
		int xpWon = 50;
		g.player.xpEarned += xpWon;
		gameManager.informKillTexture( Mathf.FloorToInt(xpWon * Game.xpCoef), "Valentine");
	}
	
	/** called by the client that is about to die.. on the client to send self-suicide to all clients that this client died **/
	void netSelfDestruct(string msg) { 
		if (g.player != null) {
			photonView.RPC("RPCselfDestruct", PhotonTargets.Others, g.player.nameID, msg); 
		}
	}
	
	/** on client to the instance of a Car that just died, to run the following death code **/
	[RPC] /** RECIEVELD BY OTHER players **/
	void RPCselfDestruct(string carName, string msg) { // since we can't post objects, we post netViewID, which is an int
	    Car carExploding = g.getCarNamed(carName);
	    if (carExploding==null)  {      
	        return;
	    }
		msg = carExploding.nickname+" "+msg;
		if (g.mode == "battle" || g.mode == "race" ) {
			g.inform( msg, 1 );
		}
		
		/** if i did caused some damage, and am getting assist **/
		if (g.player != null && carExploding.damageICaused > 0f) {
			int xpWon = carExploding.xpEarnedForDeath + carExploding.curLevel*5;
			print("RPCselfDestruct=====>You caused damage:"+carExploding.damageICaused);
			int assistXPbonus = Mathf.FloorToInt(xpWon * carExploding.damageICaused * 0.003f);
			print("RPCselfDestruct======> assistXPbonus="+assistXPbonus);
			
			if (assistXPbonus > xpWon) {
				assistXPbonus = xpWon;
				print("RPCselfDestruct======> assistXPbonus is GREATER than max .. RESET TO: "+assistXPbonus);
			}
			xpWon = assistXPbonus;
			
			carExploding.damageICaused = 0f; // allow no other assits on this car
			
			if (xpWon < 10) {
				print("RPCselfDestruct======> You did not do enough damage to earn assist XP");
			} else {
				g.player.xpEarned += xpWon;
				gameManager.informKillTexture(Mathf.FloorToInt(xpWon * Game.xpCoef), "Assist");
			}
		}
		
		carExploding.updateHealth(0f);
	}
	
    public void doDamageParams(ArrayList p) {
        Car enemy    = (Car) p[1];
        float dmg    = (float)p[2];

        doDamage(enemy, dmg);
    }

	public void doDamage(Car enemy, float dmg) {
		
		enemy.damageICaused += -dmg;
		g.player.damageICausedSinceCapture += -dmg;
		
		dmg *= enemy.armorCoef; // large numbers are good
		
		if (g.player.nameID == enemy.nameID) {
			return; // otherwise npc might shoot himself.
		}
		
		photonView.RPC("RPCdoDamage", PhotonTargets.All, g.player.nameID, enemy.nameID, dmg, enemy.health); 
	}
	[RPC] /** RECIEVED BY ALL **/
    void RPCdoDamage(string attackerName, string targetName, float dmg, float targetHealth, PhotonMessageInfo info) {
		Car attacker   = g.getCarNamed(attackerName);
		Car car        = g.getCarNamed(targetName); // could still be null on the other guy computer.. its not an error..
		
		if (!attacker || !car) {
			Debug.Log("Warning:  a car is missing! -> "+attacker+":"+car);
			return;
		}
		attacker.queueTarget( car ); 
		
		if (g.player != null && car == g.player && g.player.isActive) {
		    g.player.addHealth( dmg ); 
			
			// tell everyone your new health here!
			photonView.RPC("RPCnewHealth", PhotonTargets.All, g.player.nameID, g.player.health);
			
			// new for awards
			if (g.player.health <= 0) {
				photonView.RPC("RPCnewKill", PhotonTargets.All, attacker.nameID, car.nameID);
				
				// update team battle:
				if (g.player.teamName != string.Empty) {
					if (g.player.teamName == "red") {
						g.teamBlueKills ++;
					} else if (g.player.teamName == "blue") {
						g.teamRedKills ++;
					}
					g.updateTeamStats();
				}
			}
		} else if (car.isBot && car.isActive) { // receiving bot instance:
			if (PhotonNetwork.isMasterClient) {
				car.addHealth( dmg );
				photonView.RPC("RPCnewHealth", PhotonTargets.All, car.nameID, car.health);
				if (car.health <= 0) {
					photonView.RPC("RPCnewKill", PhotonTargets.All, attacker.nameID, car.nameID);
				}
			}
		}
    }
	
	
	[RPC] /** RECIEVED BY ALL **/
	void RPCnewKill(string carNameKiller, string carNameKilled) {
		Car carKiller = g.getCarNamed(carNameKiller);
		Car carKilled = g.getCarNamed(carNameKilled);
		if (!carKiller || !carKilled) {
			Debug.Log("RPCnewKill:Warning:  a car is missing! -> "+carKiller+":"+carKilled);
			return;
		}
		carKiller.killsWon ++;
		int xpWon = 0;
		
		// only save my score, not enemies score
		if (g.player != null && carKiller.teamName == g.player.teamName) {
			gameManager.setMyCustomProp("killsWon", ""+g.player.killsWon);
			
			// honor calc:
			xpWon = carKilled.xpEarnedForDeath + carKilled.curLevel*5;
			// if my car is worse than his, then add some of the difference
			int levelDiff = g.player.curLevel - carKilled.curLevel;
			if (levelDiff > 0) {
				xpWon -= levelDiff;
			} else if (levelDiff < 0) {
				xpWon += -levelDiff * 10;
			}
			
			int killsWonClamp =  Mathf.Clamp(carKilled.killsWon*100, 0, 1000);
			xpWon += killsWonClamp;
			
			if (Game.arenaMode == "ctf") {
				Car flagHolder = g.getTeamFlagger(g.player.teamName);
				if (flagHolder != null && flagHolder != g.player) {
					float distToFlagCarTarget = Vector3.Distance(carKilled.tf.position, flagHolder.tf.position);
					if (distToFlagCarTarget < 2000f) {
						int xpBonus = Mathf.FloorToInt( (2000f - distToFlagCarTarget) * 0.2f);
						xpBonus += Mathf.FloorToInt(xpWon * 1.5f);
						
						if (carKiller == g.player) {
                            g.inform("You earned Assist Bonus: +"+xpBonus+"XP");
						}
						xpWon += xpBonus;
					}
				}
			}// ctf
			
			
			// this is to punish campers! campers get slapped..
			if (xpWon > 0 && carKilled.secsSinceKilled < 100f) {
				xpWon = (int) (xpWon * (carKilled.secsSinceKilled * 0.01));
			}
			carKilled.secsSinceKilled = 0f; // prevent those with super high time from hitting you over and over..
			
			if (xpWon < 10) { 
				xpWon = 10;
			}
			if (carKilled.killedHoldingFlag) {
				xpWon += Game.xpEarnedForKillingFlagHolder;
			}
			
			// if this is death and someone else has caused more damage than i caused, then only give me assist XP points:
			if (carKiller != g.player) {
				int assistXPbonus = Mathf.FloorToInt(xpWon * carKilled.damageICaused * 0.003f);
				
				if (assistXPbonus > xpWon) {
					assistXPbonus = xpWon;
				}
				xpWon = assistXPbonus;
				
				carKilled.damageICaused = 0f;
				
				if (xpWon < 10) {
					xpWon = 0; // too little for an assist
				}
			}
			
			if (xpWon > 0) {
				g.player.xpEarned += xpWon;
				string killOrAssistTxt = "Kill";
				if (carKiller != g.player) {
					killOrAssistTxt = "Assist";
				}
				gameManager.informKillTexture(Mathf.FloorToInt(xpWon * Game.xpCoef), killOrAssistTxt);
			}
			carKilled.killedHoldingFlag = false;
			if (carKiller == g.player) { // i killed:
				print("YOU killed "+carKilled+" EARNED: "+xpWon+"  holdingFlag:"+carKilled.killedHoldingFlag+"  NEW xpEarned TOTAL: "+g.player.xpEarned);
			} else { // living on borrowed kills:
				print("YOU ASSIST-KILLED "+carKilled+" EARNED: "+xpWon+"  holdingFlag:"+carKilled.killedHoldingFlag+"  NEW xpEarned TOTAL: "+g.player.xpEarned);
			}
		}
		
		string msg = carKilled.nickname+" was killed by "+carKiller.nickname+"!  +1 "+ carKiller.teamName + " Team!";
		if (g.mode == "battle") {
		    g.inform( msg, 2 );    
		} 
	}

	/** RECIEVED BY ALL **/
	[RPC]
	void RPCnewHealth(string carName, float newHealth) {
		Car car = g.getCarNamed(carName);
		if (car == null) {
			Debug.Log("RPCnewHealth:Warning:  a car is missing! -> "+car);
			return;
		}
		
		// we have to make sure a new health is not resent to ourselves as a patch...
		// it will NOT update again the health in updateHealth, which is how we spread our dying boos
		if (g.player == null || car != g.player) {
			car.updateHealth(newHealth);
			if (newHealth <= 0) {
				// update team battle:
				if (car.teamName == "red") {
					g.teamBlueKills ++;
				} else if (car.teamName == "blue") {
					g.teamRedKills ++;
				}
				g.updateTeamStats();
			}
		}
	}
	
	void explodePlayer() {
		resetGun();
	}
	
	void resetGun() {
		if (gun != null) {
			gun.reset();
		}
	}
	
	void GunQueueTarget(Car target) {
		gun.queueTarget(target);
	}

	void GunShowFire(ArrayList p) {
	    Car carFiring  = (Car) p[0];
        gun.showFire(carFiring);
	}
	
	// test only
	void RPCsendDbMsg(string txt) { // such a mouthfull!
		photonView.RPC("SendDebugMessage", PhotonTargets.All, txt);
	}
	[RPC]
	void SendDebugMessage(string text, PhotonMessageInfo info)
	{
		Debug.Log("["+info.sender+"] "+text);
	}
	
	//---------------------[END RPC SENDERS]---------------------
	
	//------------ [BEGIN SERIALIZATION] -------------------
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		
		if (isSinglePlayer) {
		    return;
		}
		
		if (car.carTypeNum == 0) { // not ready to receive
			return;
		}
		
		if (!car.isActive) {
			return;
		}
		
		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
			stream.SendNext(rigidbody.velocity);
			stream.SendNext(car.throttle);
			stream.SendNext(car.steer);
			stream.SendNext(gun.aimPos);
			stream.SendNext(car.turboActive);
		}
		else
		{
			correctPlayerPos   = (Vector3) stream.ReceiveNext();
			correctPlayerRot   = (Quaternion) stream.ReceiveNext();
			rigidbody.velocity = (Vector3) stream.ReceiveNext();
			correctThrottle    = (float) stream.ReceiveNext();
			correctSteer       = (float) stream.ReceiveNext();
			correctAimPos      = (Vector3) stream.ReceiveNext();
			correctTurboActive = (bool) stream.ReceiveNext();
		}
	}	
	//---------- [END SERIALIZATION] ---------- 
	

	//----------[BEGIN UPDATES]----------
	void FixedUpdate() {
		if (isSinglePlayer) {
			return;
		}
		
		if (car.carTypeNum == 0) { // not ready to receive
			return;
		}
		
		if (!car.isActive) {
			return;
		}
		
		if (!photonView.isMine && car.isActive && car.cHideMe == 0
		) {
            if (Vector3.Distance(transform.position, correctPlayerPos) < 100f) { // throw away lag
                transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime);
            } else { // teleport
			    transform.position = correctPlayerPos;
            }
			transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 3);
			car.throttle   = correctThrottle;
			car.muTurboActive  = correctTurboActive;
			car.steer      = correctSteer;
			
			if (gun != null) {
				gun.aimPos     = correctAimPos;
			}
            
            if (nametag != null) {
                nametag.text = car.nickname+" - "+car.curLevel;
            }
		}
	}
	//----------[END UPDATES]----------
}
