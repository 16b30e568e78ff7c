using System;
using System.IO;
using UnityEngine;
using Xunit;
using Hashtable = System.Collections.Hashtable;

public class RaceTests
{
    // ---- helpers ----

    static GameManagerRace Manager { get { return (GameManagerRace)UnityEngine.Object.FindObjectOfType(typeof(GameManagerRace)); } }
    static Stoplight Lights { get { return (Stoplight)UnityEngine.Object.FindObjectOfType(typeof(Stoplight)); } }

    /// <summary>Runs frames until done, for at most maxSecs of game time.</summary>
    static void RunUntil(Func<bool> done, float maxSecs = 30f)
    {
        float end = Time.time + maxSecs;
        while (!done() && Time.time < end) Host.Frame();
        Assert.True(done());
    }

    /// <summary>SkyRace raced to the start by a host player named Ann, with the other clients named
    /// joining during the countdown, each with its car.</summary>
    static Game StartRaceAsAnn(params string[] others)
    {
        Scene.Reset("race");
        PhotonNetwork.playerName = "Ann";
        Application.LoadLevel("SkyRace");
        Game g = Scene.G;
        Host.Frame();
        Host.Frame();
        foreach (string name in others)
            PhotonNetwork.Instantiate("Car1", Vector3.zero, Quaternion.identity, 0, PhotonNetwork.AddRemotePlayer(name));
        RunUntil(() => g.mode == "race");
        return g;
    }

    /// <summary>Drops the car into the finish box as if it had driven most of the lap.</summary>
    static void CrossFinishLine(Car car)
    {
        car.pcPathsMetCurLap = 700;
        car.rb.velocity = Vector3.zero;
        car.tf.position = GameObject.Find("FinishBox").transform.position + Vector3.down;
        Host.Frame();
        Host.Frame();
    }

    /// <summary>A bot car set up as GameManagerRace.startBots sets one.</summary>
    static Car MakeRaceBot(Game g, int botNum)
    {
        GameObject prefab = (GameObject)Resources.Load("Car1");
        GameObject botObj = (GameObject)UnityEngine.Object.Instantiate(prefab, g.player.tf.position, g.player.tf.rotation);
        Car bot = botObj.GetComponent<Car>();
        bot.isBot = true;
        bot.isRaceBot = true;
        bot.isEnemy = true;
        bot.isPlayer = false;
        bot.teamName = "bot";
        botObj.tag = "Enemy";
        bot.nickname = bot.carName + " Bot " + botNum;
        bot.nameID = bot.nickname;
        return bot;
    }

    /// <summary>A room made by another client (the master), with the props its host published; the
    /// local player is out of it again and will join as a guest.</summary>
    static PhotonPlayer RoomHostedByAnother(string curMode)
    {
        Scene.Reset("race");
        MainMenu.pIsHost = false;
        Host.Frame();
        Hashtable props = new Hashtable();
        props["levelName"] = "SkyRace";
        props["startTimeRaceCountdown"] = PhotonNetwork.time;
        props["curMode"] = curMode;
        props["countdownToRace"] = -1;
        PhotonNetwork.CreateRoom("Room1", true, true, Game.maxPlayers, props, null);
        Host.Frame();
        PhotonPlayer master = PhotonNetwork.AddRemotePlayer("Hostess");
        PhotonNetwork.LeaveRoom();
        Host.Frame();
        return master;
    }

    static string CaptureConsole(Action a)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    // ---- splash and level load ----

    [Fact]
    public void SplashIsDrawnWhileTheNextLevelLoadsAndGoneAfter()
    {
        Scene.Reset("race");
        Application.LoadLevel("Splash");
        Host.Frame();
        Assert.Contains("splash", Host.screenLines);
        // 2048 x 1024 shrunk to the 1024 screen width, centred; the black background fills the screen
        Assert.Equal(new Rect(0f, 0f, 1024f, 768f), Host.textureRects[0]);
        Assert.Equal(new Rect(0f, 128f, 1024f, 512f), Host.textureRects[1]);
        Assert.Equal("SkyRace", Application.loadedLevelName);
        Host.Frame();
        Assert.DoesNotContain("splash", Host.screenLines);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(InitLevelManager)));
    }

    // ---- race room ----

    [Fact]
    public void HostCreatesTheRoomWithItsLobbyProperties()
    {
        Scene.LoadSkyRace();
        Room room = PhotonNetwork.room;
        Assert.Equal("Room1", room.name);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(Game.maxPlayers, room.maxPlayers);
        Assert.Equal("SkyRace", room.customProperties["levelName"]);
        Assert.Equal(Game.netVersion, room.customProperties["netVersion"]);
        Assert.Equal(new[] { "levelName", "countdownToRace", "netVersion" }, room.propertiesListedInLobby);
        Assert.Equal(6, room.customProperties["countdownToRace"]);
    }

    [Fact]
    public void GuestJoinsTheRoomOnItsOwnGridSlotAndCountsDownFromTheRoomsStartTime()
    {
        PhotonPlayer master = RoomHostedByAnother("countdown");
        Host.Run(15f);
        Application.LoadLevel("SkyRace");
        Host.Frame();
        Host.Frame();
        Game g = Scene.G;
        Assert.Equal("Room1", PhotonNetwork.room.name);
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.Equal(2, PhotonNetwork.playerList.Length);
        // slot 2: 20 to the right of path point 0 (the track's right is -x here, as slot 1 shows)
        Vector3 start = ((Point)Game.paths.points[0]).position;
        Assert.Equal(start.x - 20f, g.player.tf.position.x, 1);
        // 30 s with others, counted from the master's stamp: some 15 s are left
        Assert.Equal(30.0, Game.totalTimeRaceCountdown);
        Assert.Equal((double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"], g.startTimeRaceCountdown);
        Assert.InRange(g.curTimeLeft, 14.5, 15.1);
        Assert.Equal("countdown", g.mode);
        Assert.Contains("Waiting For Players", Host.screenLines);
        Assert.False(Lights.isFlagGirlActive);
        RunUntil(() => g.curTimeLeft <= 6.0);
        Host.Frame();
        Assert.True(Lights.isFlagGirlActive);
        Assert.Equal(0, Stoplight.cCount);
        RunUntil(() => g.curTimeLeft <= 3.0);
        Host.Frame();
        Assert.Equal(1, Stoplight.cCount);
        // the guest does not start by itself; the master's RPCstartRace does it
        Host.Run(3f);
        Assert.Equal("countdown", g.mode);
        Assert.Equal(-1, PhotonNetwork.room.customProperties["countdownToRace"]);
        GameObject masterCar = PhotonNetwork.Instantiate("Car1", Vector3.zero, Quaternion.identity, 0, master);
        masterCar.GetComponent<PhotonView>().ReceiveRPC(master, "RPCstartRace");
        Assert.Equal("race", g.mode);
    }

    [Fact]
    public void RoomErrorsSendBackToSplashOrRemoveTheManager()
    {
        // a guest arriving after the race started leaves for the lobby
        RoomHostedByAnother("race");
        Application.LoadLevel("SkyRace");
        Host.Frame();
        Host.Frame();
        Assert.Equal("Splash", Application.loadedLevelName);
        Host.Frame();
        Assert.Null(PhotonNetwork.room);

        // no room name from the lobby: back to Splash
        Scene.Reset("race");
        MainMenu.pRoomName = null;
        Application.LoadLevel("SkyRace");
        Host.Frame();
        Assert.Equal("Splash", Application.loadedLevelName);

        // dbNetOff: the manager goes and no room is made
        Scene.Reset("race");
        Game.dbNetOff = true;
        Application.LoadLevel("SkyRace");
        Host.Frame();
        Host.Frame();
        Assert.Null(Manager);
        Assert.Null(GameObject.Find("Photon"));
        Assert.Null(PhotonNetwork.room);
    }

    // ---- race start ----

    [Fact]
    public void RaceStartsAfterTheCountdownWithTheCarOnItsGridSlot()
    {
        phpLogin.honorPoints = 250;
        Game g = Scene.LoadSkyRace();
        // player props published
        Hashtable mine = PhotonNetwork.player.customProperties;
        Assert.Equal("999", mine["rankWon"]);
        Assert.Equal("0", mine["xpEarned"]);
        Assert.Equal(phpLogin.getUpgradesTxt(), mine["upgrades"]);
        // car on grid slot 1: 10 to the left of path point 0
        Assert.Equal("countdown", g.mode);
        Vector3 start = ((Point)Game.paths.points[0]).position;
        Assert.Equal(start.x + 10f, g.player.tf.position.x, 1);
        Assert.True((g.player.tf.position - g.player.raceStartPos).magnitude < 0.1f);
        // alone: 6 s from the stamp the room holds; flag girl at once (6 s left)
        Assert.Equal(6.0, Game.totalTimeRaceCountdown);
        Assert.Equal(g.startTimeRaceCountdown, (double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"]);
        Assert.True(Lights.isFlagGirlActive);
        Assert.True(Lights.flagGirl.activeSelf);
        Host.Frame();
        Assert.Contains("GET READY!", Host.screenLines);
        // stoplight from 3 s left, one light a second
        RunUntil(() => g.curTimeLeft <= 3.1);
        Assert.Equal(0, Stoplight.cCount);
        Host.Run(0.2f);
        Assert.Equal(1, Stoplight.cCount);
        Assert.True(Lights.lights[0].activeSelf);
        Assert.DoesNotContain("GET READY!", Host.screenLines);
        RunUntil(() => g.mode == "race");
        Assert.InRange(Time.time - g.startTimeRaceCountdown, 5f, 5.1f);
        Assert.Equal(3, Stoplight.cCount);
        Assert.Equal("race", (string)PhotonNetwork.room.customProperties["curMode"]);
        Assert.Equal(0, g.player.cFreezeMode);
    }

    [Fact]
    public void MasterWithNoCountdownStampYetPublishesItUnderTheKeyGuestsRead()
    {
        Game g = Scene.LoadSkyRace();
        Host.Run(1f);
        g.startTimeRaceCountdown = 0.0;
        Manager.SendMessage("startRaceCountdown");
        Assert.True(g.startTimeRaceCountdown > 0.0);
        Assert.Equal(g.startTimeRaceCountdown, (double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"]);
    }

    // ---- bots ----

    [Fact]
    public void RaceHasNoBotsAndARaceBotCrossingTheLineIsRankedFirst()
    {
        Game g = StartRaceAsAnn();
        // startBots' bot count is 0: the player races alone
        Assert.Empty(GameObject.FindGameObjectsWithTag("Enemy"));
        Assert.Single((Car[])UnityEngine.Object.FindObjectsOfType(typeof(Car)));

        Car bot = MakeRaceBot(g, 1);
        Host.Frame();
        CrossFinishLine(bot);
        Assert.Equal(1, bot.rankWon);
        Assert.Equal(1, Game.rankCount);
        Assert.True(bot.rankWonElapsedTime > 0.0);
        Assert.Equal("Car1 Bot 1 finished 1st place!", g.lastInformMsg);

        // the player comes second: the board lists the bot first
        CrossFinishLine(g.player);
        Assert.Equal(2, g.player.rankWon);
        Host.Frame();
        int botRow = Host.screenLines.IndexOf("#1. Car1 Bot 1:");
        Assert.True(botRow >= 0);
        // a bot's row holds only its name and time: no kills, xp or level
        Assert.Equal("#2. Ann:", Host.screenLines[botRow + 2]);
    }

    // ---- ranking and results ----

    [Fact]
    public void PlayerCrossingTheLineIsRankedPaidAndShownOnTheResultsBoard()
    {
        Game g = StartRaceAsAnn();
        Host.Run(1f);
        g.player.xpEarned = 120;
        CrossFinishLine(g.player);
        Assert.Equal("finish", g.mode);
        Assert.True(GameObject.Find("FinishBox").transform.Find("Fireworks").gameObject.activeSelf);
        Assert.Equal(1, g.player.rankWon);
        Assert.Equal(1, Game.rankCount);
        Hashtable mine = PhotonNetwork.player.customProperties;
        Assert.Equal("1", mine["rankWon"]);
        Assert.Equal(g.player.rankWonElapsedTime.ToString(), mine["rankWonElapsedTime"]);
        // alone: (1 racer - rank 1 + 1) * 10 rank points, and the xp once
        Assert.Equal(130, phpLogin.honorPoints);
        Assert.Equal("10", mine["honorPoints"]);        // readers add the published xpEarned
        Assert.Equal("120", mine["xpEarned"]);

        Host.Frame();
        Assert.Contains("bgResultsRace", Host.screenLines);
        Assert.Contains("#1. Ann:", Host.screenLines);
        Assert.Contains(Game.getClockTxt((float)g.player.rankWonElapsedTime, true), Host.screenLines);
        Assert.Contains("<< Lobby", Host.screenLines);

        string console = CaptureConsole(() => { Host.Click("Games >>"); Host.Frame(); });
        Assert.Contains("OpenURL: http://quadaria.com", console);
        Assert.Equal("SkyRace", Application.loadedLevelName);

        Host.Click("<< Lobby");
        Host.Frame();
        Assert.Equal("Splash", Application.loadedLevelName);
        Host.Frame();
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void RankPointsGoOnlyToRanksBelowMaxPlayersAndNeverBelowZero()
    {
        Scene.LoadSkyRace();
        GameManagerRace m = Manager;
        int racers = Game.totalRacers;
        try
        {
            Game.totalRacers = 4;
            Assert.Equal(40, m.getMyRankPointsEarned(1));
            Assert.Equal(10, m.getMyRankPointsEarned(4));
            Assert.Equal(0, m.getMyRankPointsEarned(0));
            Assert.Equal(0, m.getMyRankPointsEarned(6));                 // (4-6+1)*10 < 0
            Game.totalRacers = 10;
            Assert.Equal(40, m.getMyRankPointsEarned(Game.maxPlayers - 1));   // (10-7+1)*10
            Assert.Equal(0, m.getMyRankPointsEarned(Game.maxPlayers));
        }
        finally { Game.totalRacers = racers; }
    }

    [Fact]
    public void MasterRanksRemoteFinishersInOrderAndCapsTheirLag()
    {
        Game g = StartRaceAsAnn("Bob", "Cat");
        PhotonPlayer bob = PhotonNetwork.playerList[1], cat = PhotonNetwork.playerList[2];
        Car bobCar = g.getCarByID(bob.ID), catCar = g.getCarByID(cat.ID);
        Assert.Equal(3, Game.totalRacers);
        Host.Run(6f);
        double masterTime = g.elapsedTime;

        // more than 3 s behind the master's clock: the master's time is taken
        bobCar.GetComponent<PhotonView>().ReceiveRPC(bob, "RPCrankWon", bobCar.nameID, masterTime - 5.0);
        Assert.Equal(masterTime, bobCar.rankWonElapsedTime);
        Assert.Equal("Bob finished 1st place!", g.lastInformMsg);
        // within 3 s: the finisher's own time stands
        catCar.GetComponent<PhotonView>().ReceiveRPC(cat, "RPCrankWon", catCar.nameID, masterTime - 2.0);
        Assert.Equal(masterTime - 2.0, catCar.rankWonElapsedTime);
        Assert.Equal("Cat finished 2nd place!", g.lastInformMsg);
        Assert.Equal(2, Game.rankCount);
        Assert.Equal(0, phpLogin.honorPoints);   // others' finishes pay the local player nothing

        // the player's own rank paid once, however often it is told
        PhotonView mine = g.player.GetComponent<PhotonView>();
        mine.ReceiveRPC(bob, "RPCrankWonInform", g.player.nameID, 3, masterTime);
        int paid = phpLogin.honorPoints;
        Assert.Equal((Game.totalRacers - 3 + 1) * 10, paid);
        mine.ReceiveRPC(bob, "RPCrankWonInform", g.player.nameID, 3, masterTime);
        Assert.Equal(paid, phpLogin.honorPoints);
        Assert.Equal(3, Game.rankCount);
        // a higher rank heard from the master raises the count
        bobCar.GetComponent<PhotonView>().ReceiveRPC(bob, "RPCrankWonInform", bobCar.nameID, 5, masterTime);
        Assert.Equal(5, Game.rankCount);
    }

    [Fact]
    public void ResultsBoardListsOnlyFinishersWithTheRemoteRanksTheyPublished()
    {
        Game g = StartRaceAsAnn("Bob", "Cat");
        PhotonPlayer bob = PhotonNetwork.playerList[1];
        Host.Run(4.5f);
        // Bob finishes first; his client then publishes what the master told it
        g.getCarByID(bob.ID).GetComponent<PhotonView>().ReceiveRPC(bob, "RPCrankWon", g.getCarByID(bob.ID).nameID, 4.5);
        Hashtable bobProps = new Hashtable();
        bobProps["rankWon"] = "1";
        bobProps["rankWonElapsedTime"] = "4.5";
        bobProps["killsWon"] = "3";
        bobProps["xpEarned"] = "20";
        bobProps["honorPoints"] = "1980";
        bob.SetCustomProperties(bobProps);
        CrossFinishLine(g.player);
        Host.Frame();
        // Bob (rank 1 published) above Ann; Cat, unfinished, gets no row
        int bobRow = Host.screenLines.IndexOf("#1. Bob:");
        Assert.True(bobRow >= 0);
        Assert.Equal("0:04.50", Host.screenLines[bobRow + 1]);
        Assert.Equal("3", Host.screenLines[bobRow + 2]);
        Assert.Equal("+20", Host.screenLines[bobRow + 3]);
        Assert.Equal("2", Host.screenLines[bobRow + 4]);   // level of 1980 + 20 xp
        Assert.Equal("#2. Ann:", Host.screenLines[bobRow + 5]);
        Assert.DoesNotContain(Host.screenLines, l => l.Contains("Cat"));
    }

    // ---- inactivity logout ----

    [Fact]
    public void IdleRacerIsWarnedEachSecondThenLoggedOut()
    {
        Game g = StartRaceAsAnn();
        Manager.inactivityLogout = 3f;
        Input.SetKey(KeyCode.W, true);
        Host.Frame();
        Input.SetKey(KeyCode.W, false);
        float lastActive = g.player.timeOfLastActivity;
        Assert.InRange(Time.time - lastActive, 0f, 0.05f);
        string console = CaptureConsole(() =>
        {
            Host.Run(2.9f);
            Assert.Equal(string.Empty, g.lastInformMsg);
            RunUntil(() => Application.loadedLevelName == "Splash", 12f);
        });
        Assert.Equal("Splash", Application.loadedLevelName);
        Assert.InRange(Time.time - lastActive, 13f, 13.1f);
        for (int n = 10; n >= 1; n--)
        {
            string warning = "[INACTIVE] You will be logged out in:" + n + Environment.NewLine;
            Assert.Equal(1, console.Split(warning).Length - 1);
        }
        Host.Frame();
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void InactivityCountsOnlyWhileRacingAndAnyKeyStopsIt()
    {
        Game g = Scene.LoadSkyRace();
        Manager.inactivityLogout = 1f;
        // idle through the countdown: no warning before the race
        Host.Run(4f);
        Assert.Equal(string.Empty, g.lastInformMsg);
        RunUntil(() => g.mode == "race");
        Host.Run(0.9f);                                   // idleness counts from the race start
        Assert.Equal(string.Empty, g.lastInformMsg);
        Host.Run(0.2f);
        Assert.StartsWith("[INACTIVE]", g.lastInformMsg);
        // a key held keeps the racer in
        Input.SetKey(KeyCode.Space, true);
        Host.Run(15f);
        Input.SetKey(KeyCode.Space, false);
        Assert.Equal("SkyRace", Application.loadedLevelName);
        Assert.NotNull(PhotonNetwork.room);
    }

    // ---- options menu toggle ----

    [Fact]
    public void MenuButtonTogglesTheOptionsMenuWhichHidesTheRaceBoard()
    {
        Game g = StartRaceAsAnn();
        Host.Frame();
        Assert.Contains("Ann\nLvl: 0\nK: 0", Host.screenLines);
        Host.Click("MENU");
        Host.Frame();
        Assert.True(Game.optionsMenuVisible);
        Assert.Contains("MENU", Host.screenLines);
        Assert.DoesNotContain("Ann\nLvl: 0\nK: 0", Host.screenLines);
        Host.Click("MENU");
        Host.Frame();
        Assert.False(Game.optionsMenuVisible);
        Assert.Contains("Ann\nLvl: 0\nK: 0", Host.screenLines);
    }
}
