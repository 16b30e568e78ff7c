// Loads the example's levels for a test, with the game's statics as a fresh start leaves them.
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    public static void Reset(string multiplayerMode)
    {
        Levels.Register();
        PhotonNetwork.Reset();
        Game.multiplayerMode = multiplayerMode;
        Game.arenaMode = string.Empty;
        Game.dbNetOff = false;
        Game.rankCount = 0;
        Game.chosenCarNum = 1;
        Game.totalTimeRaceCountdown = 30.0;
        Game.waterY = 0f;
        Game.optionsMenuVisible = false;
        Game.showMenu = false;
        MainMenu.pRoomName = "Room1";
        MainMenu.pIsHost = true;
        phpLogin.honorPoints = 0;
        phpLogin.formLogin = string.Empty;
        phpLogin.upgrades = new int[7];
        CarCam.eventCam = null;
        CarCam.insideUnderwaterTunnel = false;
    }

    public static Game G { get { return (Game)Object.FindObjectOfType(typeof(Game)); } }

    /// <summary>SkyRace as the lobby hands it over: the host's room made, the player's car counting down.</summary>
    public static Game LoadSkyRace()
    {
        Reset("race");
        Application.LoadLevel("SkyRace");
        Host.Frame();
        Host.Frame();
        return G;
    }

    /// <summary>SkyRace with the countdown run out: the race is on.</summary>
    public static Game StartRace()
    {
        Game g = LoadSkyRace();
        while (g.mode != "race") Host.Frame();
        return g;
    }
}
