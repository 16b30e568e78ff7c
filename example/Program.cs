// Plays the host's part: loads Splash as the lobby hands over a race room, runs the frames and
// holds the throttle once the race is on, printing what the scripts print and the screen's text.
using System;
using UnityEngine;

public static class Program
{
    static void Show(string when)
    {
        // Shows the time to two decimals and the screen's lines joined by " | ", with line breaks
        // flattened to spaces so each report fits on one line.
        Console.WriteLine("== " + when + " (t=" + Time.time.ToString("0.00") + "s) screen: " + string.Join(" | ", Host.screenLines).Replace("\n", " "));
    }

    public static int Main()
    {
        Levels.Register();
        // The room, host flag and race mode are set before level 0 loads, because the level's
        // scripts read these statics.
        MainMenu.pRoomName = "Room1";
        MainMenu.pIsHost = true;
        Game.multiplayerMode = "race";
        Application.LoadLevel(0);
        Host.Frame();
        Show("Splash");
        Host.Frame();
        Show("SkyRace loaded");
        Game g = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
        Console.WriteLine("Track points: " + Game.paths.points.length);
        Host.Frame();
        Console.WriteLine("Room " + PhotonNetwork.room.name + ", players " + PhotonNetwork.playerList.Length
            + ", car at " + g.player.tf.position + " (path point 0 at " + ((Point)Game.paths.points[0]).position + ")");
        Stoplight stoplight = (Stoplight)UnityEngine.Object.FindObjectOfType(typeof(Stoplight));
        for (int i = 0; i < 5; i++)
        {
            Host.Run(1f);
            Show("mode " + g.mode + ", clock " + g.clockTxt.text + ", flag girl " + stoplight.isFlagGirlActive
                + ", lights on " + Stoplight.cCount);
        }
        while (g.mode != "race" && Time.time < 30f) Host.Frame();
        Show("race on, mode " + g.mode);
        // Input.mousePosition counts from the bottom-left corner, so this click is centred
        // horizontally at 70% of the screen's height.
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height * 0.7f, 0f);
        Input.SetMouseButton(0, true);
        Host.Frame();
        Input.SetMouseButton(0, false);
        // The gun's position is read right after the click frame and before the next 0.1 s run, so
        // the printout compares where the shot left from with where it is now.
        Vector3 gunPos = g.player.tf.Find("gun").position;
        Host.Run(0.1f);
        foreach (mgProjectile shot in UnityEngine.Object.FindObjectsOfType<mgProjectile>())
            Console.WriteLine("mouse click: shot fired from the gun at " + gunPos + ", now at " + shot.transform.position);
        Input.SetAxis("Vertical", 1f);
        for (int i = 0; i < 4; i++)
        {
            Host.Run(1f);
            Console.WriteLine("speed " + g.player.rb.velocity.magnitude.ToString("0.0") + ", wheels on the ground " + g.player.wheelsOnGround + ", clock " + g.clockTxt.text);
        }
        Input.SetAxis("Vertical", 0f);
        Input.SetKey("r", true);
        Host.Frame();
        Input.SetKey("r", false);
        Show("end, R pressed");
        // The exit code is 0 only if the mode is still "race" after R is pressed, and 1 otherwise.
        return g.mode == "race" ? 0 : 1;
    }
}
