// Driving, AI, track progress, health, chase camera, crush damage and skid marks (Car, CarCam,
// CarDmgZone, Skidmarks), played through keys, triggers, RPCs and frames.
using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test builds a scene (Scene.StartRace, Scene.LoadSkyRace or a Solo level), drives it by
/// setting Input axes and keys and stepping Host frames, then asserts on Car, Game, camera and
/// PhotonNetwork state; the comments' frame counts (40 frames in 0.8 s) put the step at 50 frames a
/// second.
/// </summary>
public class CarTests
{
    // ---- small levels and helpers ----

    static GameObject Box(string name, Vector3 pos, Vector3 size, bool trigger = false)
    {
        GameObject box = Levels.Box(name, pos, size);
        // The named triggers the tests place (FinishBox, Collider_Road_Bot, CubeLoop_enter,
        // CubeLoop_exit) pass true here; the road and walls stay solid colliders.
        box.collider.isTrigger = trigger;
        return box;
    }

    static Vector3[] Straight(int n) // points every 20 along +z from the origin
    {
        Vector3[] t = new Vector3[n];
        // The y of 0.5 sets each point half a unit above the road top at y 0, so Straight(3) gives
        // (0, 0.5, 0), (0, 0.5, 20) and (0, 0.5, 40).
        for (int i = 0; i < n; i++) t[i] = new Vector3(0f, 0.5f, i * 20f);
        return t;
    }

    /// <summary>A single-player level: camera with Game and CarCam, a flat road at y 0, the cars
    /// and objects the builder adds, and the given track.</summary>
    static Game Solo(Vector3[] track, Action<Game> build)
    {
        Scene.Reset("");
        // The builder is only registered here; it runs when LoadLevel("Solo") is called below, so
        // the cars exist before the track points are pushed.
        Host.AddLevel("Solo", () =>
        {
            // Centred at y -0.5 with a height of 1, the road's top face is at y 0; centred at z
            // 500 and 3000 long, it covers z -1000 to 2000, enough for Straight(150) up to z 2980.
            Box("Collider_Road", new Vector3(0f, -0.5f, 500f), new Vector3(3000f, 1f, 3000f));
            GameObject cam = new GameObject("Main Camera");
            // The MainCamera tag lets the tests reach this camera through Camera.main.
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            Game game = cam.AddComponent<Game>();
            cam.AddComponent<CarCam>();
            // The builder gets the level's Game so it can set fields such as water, totalLaps or
            // unlockLevel before the first frame runs Game.Start.
            build(game);
        });
        Application.LoadLevel("Solo");
        for (int i = 0; i < track.Length; i++)
        {
            // Each point faces the next one, and the last reuses the direction from its
            // predecessor, so every Straight point faces +z; a track needs at least two points,
            // since with one the index i - 1 is -1.
            Vector3 dir = i + 1 < track.Length ? track[i + 1] - track[i] : track[i] - track[i - 1];
            // Game.paths is static, so the points are pushed after the load and before the first
            // frame.
            Game.paths.points.Push(new Point(track[i], Quaternion.LookRotation(dir)));
        }
        Host.Frame();                                        // Game.Start: the race is on
        // Scene.G is the Game of the level just loaded, the one attached to the camera above.
        return Scene.G;
    }

    /// <summary>A Car1 as a scene holds it: the player's tagged Player, rivals Enemy.</summary>
    static Car Spawn(bool player, Vector3 pos, float yaw, string type = "car")
    {
        // The yaw turns the prefab about the world y axis: 0 faces +z, 180 faces -z.
        GameObject go = (GameObject)Object.Instantiate(Resources.Load("Car1"), pos, Quaternion.Euler(0f, yaw, 0f));
        go.tag = player ? "Player" : "Enemy";
        Car c = go.GetComponent<Car>();
        c.isPlayer = player;
        c.type = type;
        // Only boats get the two child ParticleEmitter objects named wakeSprayL and wakeSprayR;
        // other types get no children here.
        if (type == "boat")
            foreach (string n in new[] { "wakeSprayL", "wakeSprayR" })
            {
                GameObject spray = new GameObject(n);
                spray.transform.parent = go.transform;
                spray.AddComponent<ParticleEmitter>();
            }
        return c;
    }

    /// <summary>
    /// The key is held for exactly one frame and then released, so a check for a key going down
    /// sees one press.
    /// </summary>
    static void Press(KeyCode k)
    {
        Input.SetKey(k, true);
        Host.Frame();
        Input.SetKey(k, false);
    }

    /// <summary>
    /// Visibility is read from the Renderer's enabled flag, which the health bar and Body tests use
    /// to tell shown from hidden.
    /// </summary>
    static bool Shown(Transform t) { return t.GetComponent<Renderer>().enabled; }

    // ---- Driving ----

    [Fact]
    public void PlayerDrivesSteersBoostsAndJumpsWithTheKeys()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        float z0 = c.tf.position.z;
        // One second of full throttle from rest on SkyRace, where the player's car starts facing
        // -z.
        Input.SetAxis("Vertical", 1f);
        Host.Run(1f);
        Assert.True(c.relativeVelocity.z > 15f, "throttle drives forward: " + c.relativeVelocity);
        Assert.True(c.tf.position.z < z0 - 10f);            // the car faces -z on SkyRace
        Input.SetAxis("Horizontal", 1f);
        Host.Run(0.4f);
        // With the car facing -z its right-hand side is -x, so a right turn swings forward.x
        // negative.
        Assert.True(c.tf.forward.x < -0.2f, "steering right turns the car: " + c.tf.forward);
        Input.SetAxis("Horizontal", 0f);
        // Both axes are back at zero, so the turbo and full throttle asserted next come from Left
        // Shift alone.
        Input.SetAxis("Vertical", 0f);
        Input.SetKey(KeyCode.LeftShift, true);
        Host.Frame();
        Assert.True(c.turboActive);
        Assert.Equal(1f, c.throttle);                       // turbo holds full throttle
        Input.SetKey(KeyCode.LeftShift, false);
        // Space is held for one frame only; the upward speed over 25 must come from that single
        // frame.
        Input.SetKey(KeyCode.Space, true);
        Host.Frame();
        Input.SetKey(KeyCode.Space, false);
        Assert.True(c.rb.velocity.y > 25f, "space jumps: " + c.rb.velocity);
    }

    [Fact]
    public void ReverseBrakesWithTheHandbrakeAndAnIdleCarCoastsToAStop()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        Input.SetAxis("Vertical", 1f);
        Host.Run(1f);
        // The forward speed after one second is kept to measure how much the reverse input slows
        // the car.
        float fast = c.relativeVelocity.z;
        Input.SetAxis("Vertical", -1f);
        Host.Run(0.3f);
        Assert.True(c.handbrake);
        Assert.True(c.relativeVelocity.z < fast - 5f, "reverse against the motion brakes");
        while (c.relativeVelocity.z > -1f) Host.Frame();
        Assert.True(c.handbrake);                           // still reversing: then it drives backwards
        Input.SetAxis("Vertical", 0f);
        // Half a second with no input; the car must drop the handbrake and come to rest.
        Host.Run(0.5f);
        Assert.False(c.handbrake);
        Assert.Equal(0f, c.rb.velocity.magnitude, 2);      // coasting brake stops a slow car
    }

    [Fact]
    public void TurboJuiceRunsOutAndRestartsOnlyAboveTwenty()
    {
        // Straight(150) gives a 2980 long track on the Solo road, so the car never runs out of
        // road during the 8 seconds of turbo.
        Game g = Solo(Straight(150), game => Spawn(true, new Vector3(0f, 0.5f, 0f), 0f));
        Car c = g.player;
        Host.Frame();
        Input.SetKey(KeyCode.LeftShift, true);
        // The times trace a tank that empties near 3.3 s, then recharges at 5 a second: about 18.5
        // by 7.0 s, still under 20, and about 22.5 by 7.8 s, past it.
        Host.Run(3.1f);
        Assert.True(c.turboActive, "a full tank lasts about 3.3 s");
        Host.Run(0.4f);
        Assert.False(c.turboActive, "empty tank");
        Host.Run(3.5f);
        Assert.False(c.turboActive, "below 20 juice turbo stays off while held");
        Host.Run(0.8f);
        Assert.True(c.turboActive, "recharged past 20 at 5 a second");
    }

    [Fact]
    public void ResetKillsTheCarAfterThreeSecondsAndRefusesAnotherWithinTen()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        // Time.time counts from the scene start, so this runs the clock to 10.1 s whatever the
        // start took.
        Host.Run(10.1f - Time.time);                         // ten seconds after the game started
        Press(KeyCode.R);
        Assert.Equal("..RESETING..", g.lastInformMsg);
        Host.Run(1f);
        // The refusal one second after the reset counts down the ten second window: 10 - 1 leaves
        // 9 seconds.
        Press(KeyCode.R);
        Assert.Equal("[You cannot Reset for 9 seconds]", g.lastInformMsg);
        // 2.5 s after the reset the car is still alive with health run down to between 1 and 2; it
        // dies between 2.5 and 3.1 s.
        Host.Run(1.5f);
        Assert.True(c.isActive);
        Assert.InRange(c.health, 1f, 2f);                   // drained one a step while above 2
        Host.Run(0.6f);
        Assert.False(c.isActive);
        // The player's death by reset is told to the other clients as RPCselfDestruct.
        Assert.Contains(PhotonNetwork.sentRPCs, s => s.EndsWith("RPCselfDestruct Others"));

        // reset, then over the line within the 3 s: the finished car lives, so no death is told
        Host.Run(13f);
        Press(KeyCode.R);
        // finishLine is called straight away, so the car has finished before the 3 s reset runs
        // out.
        c.finishLine();
        Host.Run(3.5f);
        Assert.True(c.isActive);
        // Still one RPCselfDestruct in the list: the first reset's, none from this one.
        Assert.Single(PhotonNetwork.sentRPCs, s => s.EndsWith("RPCselfDestruct Others"));
    }

    [Fact]
    public void CarUpsideDownInTheAirIsFlippedUprightAfterTwoSeconds()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        // Lifted 60 above the road and turned 180 about y and z, the car faces -z upside down,
        // high enough to stay airborne past the 2 s.
        c.tf.position += Vector3.up * 60f;
        c.tf.rotation = Quaternion.Euler(0f, 180f, 180f);
        // At 1.9 s the car is still upside down; by 2.1 s it must be upright.
        Host.Run(1.9f);
        Assert.True(c.tf.up.y < -0.9f);
        Host.Run(0.2f);
        Assert.True(c.tf.up.y > 0.99f, "flipped: " + c.tf.up);
        Assert.True(c.tf.forward.z < -0.99f);                // heading kept
    }

    [Fact]
    public void StuckCarIsPutBackOnTheTrackOnlyAfterThreePathPoints()
    {
        GameObject wall = null;
        Game g = Solo(Straight(20), game =>
        {
            Spawn(true, new Vector3(0f, 0.5f, 0f), 0f);
            // The wall spans z 51 to 53, 20 wide and 4 tall; the car from z 0 passes only points 1
            // and 2 (z 20 and 40) before it hits it.
            wall = Box("Wall", new Vector3(0f, 2f, 52f), new Vector3(20f, 4f, 2f));
        });
        Car c = g.player;
        Input.SetAxis("Vertical", 1f);
        Host.Run(3f);
        // After 3 s blocked by a wall past only two points, the car is still at the wall: being
        // stuck there does not put it back.
        Assert.True(c.tf.position.z > 40f, "stuck at the first wall after two points");
        // Moving the wall to span z 131 to 133 lets the car go on until it stops again beyond
        // point 6 at z 120.
        wall.transform.position = new Vector3(0f, 2f, 132f);
        while (c.pCurPathNum < 6) Host.Frame();
        Host.Run(3f);
        // Stuck past point 6, the car is put back to point 1 at z 20, so its z drops under 60.
        Assert.True(c.tf.position.z < 60f, "reset five points back: " + c.tf.position);
        Input.SetAxis("Vertical", 0f);
        Host.Run(0.5f);
        Press(KeyCode.R);                                     // single player: R resets at once
        Assert.Equal(0, c.pCurPathNum);
        // The 2.5 is point 0's y of 0.5 plus the 2 above a point that the wreck respawn test also
        // expects.
        Assert.Equal(2.5f, c.tf.position.y, 1);
    }

    [Fact]
    public void UnderwaterCarTakesWaterDamageAndDrowns()
    {
        AudioClip splash = new AudioClip("splash");
        Game g = Solo(Straight(10), game =>
        {
            game.water = new GameObject("Water");
            game.water.transform.position = new Vector3(0f, 30f, 0f);   // the level's water sets Game.waterY
            // The splash clip is given to the player's car so its plays can be counted on the
            // car's AudioSources.
            Spawn(true, new Vector3(0f, 0.5f, 0f), 0f).snd_Splash = splash;
        });
        Car c = g.player;
        Host.Run(1f);
        // Net loss of 29.5 a second from 100 brings health to about 0 at 3.4 s, hence dead after
        // 3.6 s.
        Assert.InRange(c.health, 68f, 73f);                   // 30 a second, less 0.5 regeneration
        Host.Run(2.6f);
        Assert.False(c.isActive, "drowned");
        int splashes = 0;
        // Every AudioSource on the car is searched, so the splash counts once whichever source
        // played it.
        foreach (AudioSource s in c.GetComponents<AudioSource>()) splashes += s.played.FindAll(a => a == splash).Count;
        // The car sits under the water for the whole test, yet the splash must sound once only.
        Assert.Equal(1, splashes);
    }

    [Fact]
    public void BoatFloatsDrivesOnTheWaterAndLeavesAWake()
    {
        Car rival = null;
        Game g = Solo(Straight(60), game =>
        {
            game.water = new GameObject("Water");
            // Water at y 10; the boats start at y 12, two above it, and must settle at the
            // surface.
            game.water.transform.position = new Vector3(0f, 10f, 0f);
            Car boat = Spawn(true, new Vector3(0f, 12f, 0f), 0f, "boat");
            // The WakeSeg prefab is assigned to the player's boat only; the rival gets none.
            boat.wakeSeg = Host.AddPrefab("WakeSeg", () => new GameObject("WakeSeg")).AddComponent<WakeSeg>();
            // The rival boat starts 30 to the side with the same heading, so its yaw can be
            // compared while the keys are held.
            rival = Spawn(false, new Vector3(30f, 12f, 0f), 0f, "boat");
        });
        Car c = g.player;
        Host.Run(2f);
        Assert.InRange(c.tf.position.y, 9.5f, 10.4f);         // buoyancy holds it at the surface
        Input.SetAxis("Vertical", 1f);
        Host.Run(1.5f);
        Assert.True(c.relativeVelocity.z > 5f, "drives on water: " + c.relativeVelocity);
        WakeSeg[] wake = (WakeSeg[])Object.FindObjectsOfType(typeof(WakeSeg));
        Assert.NotEmpty(wake);
        // The wake segment sits at y 10.2, 0.2 above the water at y 10.
        Assert.Equal(10.2f, wake[0].transform.position.y, 2);
        Input.SetAxis("Horizontal", 1f);
        float yaw = c.tf.eulerAngles.y, rivalYaw = rival.tf.eulerAngles.y;
        Host.Run(0.5f);
        // Adding 360 before the modulo keeps a right turn positive even when the yaw crosses 360
        // back to 0.
        Assert.InRange((c.tf.eulerAngles.y - yaw + 360f) % 360f, 5f, 180f);
        // Adding 540 maps an unchanged yaw to 180, so a rival that did not turn passes the 178 to
        // 182 range even if its yaw wobbles across 0.
        Assert.InRange((rival.tf.eulerAngles.y - rivalYaw + 540f) % 360f, 178f, 182f);   // my keys steer only mine
        Input.SetAxis("Vertical", 0f);
        Input.SetAxis("Horizontal", 0f);
        Host.Run(3.1f);
        // Comparing to null checks that the segment was destroyed after its 3 s.
        Assert.True(wake[0] == null, "a segment goes after 3 s");
    }

    // ---- AI driving ----

    static Vector3[] Bend() // 8 points along +z, a quarter circle of radius 100 to the right, 10 along +x
    {
        // 26 points: indices 0 to 7 straight, 8 to 15 on the arc, 16 to 25 along +x.
        Vector3[] t = new Vector3[26];
        for (int i = 0; i < 8; i++) t[i] = new Vector3(0f, 0.5f, i * 20f);
        for (int i = 1; i <= 8; i++)
        {
            // a goes from π/16 at i 1 to π/2 at i 8, so the arc ends facing +x.
            float a = i * Mathf.PI / 16f;
            // The arc's centre is (100, 0.5, 140); at a 0 it would be point 7 at (0, 0.5, 140),
            // and i 8 gives (100, 0.5, 240).
            t[7 + i] = new Vector3(100f - 100f * Mathf.Cos(a), 0.5f, 140f + 100f * Mathf.Sin(a));
        }
        // The straight after the bend starts at (120, 0.5, 240) and ends at (300, 0.5, 240).
        for (int i = 1; i <= 10; i++) t[15 + i] = new Vector3(100f + i * 20f, 0.5f, 240f);
        return t;
    }

    [Fact]
    public void RivalDrivesAlongTheWaypointsRoundTheBend()
    {
        Car rival = null;
        Game g = Solo(Bend(), game =>
        {
            Spawn(true, new Vector3(-6f, 0.5f, 0f), 0f);
            rival = Spawn(false, new Vector3(6f, 0.5f, 0f), 0f);
        });
        Host.Run(10f);
        // Index 15 is the arc's last point at (100, 0.5, 240), where the road turns onto +x.
        Assert.True(rival.pCurPathNum >= 15, "rival came round the bend: " + rival.pCurPathNum);
        Assert.True(rival.tf.forward.x > 0.9f, "heading along +x: " + rival.tf.forward);
        // Array holds objects, so each point is cast back to Point before use.
        Point p = (Point)Game.paths.points[rival.pCurPathNum];
        Assert.True(Vector3.Distance(rival.tf.position, p.position) < 30f, "near the track: " + rival.tf.position);
        Assert.True(rival.isActive);
    }

    [Fact]
    public void LaggingRivalIsPushedUpBehindThePlayerUnlessThePlayerIsFrozen()
    {
        Car rival = null;
        Game g = Solo(Straight(60), game =>
        {
            Spawn(true, new Vector3(-6f, 0.5f, 0f), 0f);
            // The rival starts 50 behind the player's start line.
            rival = Spawn(false, new Vector3(6f, 0.5f, -50f), 0f);
        });
        Car c = g.player;
        // drive moves the player onto each point in turn with no speed, one frame per point, so
        // path progress climbs by one a frame.
        Action<int, int> drive = (from, to) =>
        {
            for (int i = from; i <= to; i++)
            {
                c.rb.position = ((Point)Game.paths.points[i]).position;
                c.rb.velocity = Vector3.zero;
                Host.Frame();
            }
        };
        c.startFreezeMode();
        // Driven up to point 20 at z 400 while frozen, the player leaves the rival behind z 0.
        drive(1, 20);
        Assert.True(rival.tf.position.z < 0f, "not while the player is frozen");
        c.stopFreezeMode();
        // One more point after the freeze ends, at z 420, is enough to pull the rival forward.
        drive(21, 21);
        Assert.InRange(rival.pCurPathNum, 11, 12);           // ten behind the player
        // 220 is point 11 times the 20 between points.
        Assert.Equal(220f, rival.tf.position.z, 0);
    }

    [Fact]
    public void RivalThrottleIsClampedAndBoatsGetTheirBonusAfterTheClamp()
    {
        Car ahead = null, boat = null, turned = null;
        Game g = Solo(Straight(10), game =>
        {
            // unlockLevel 10 makes the boat bonus 2 + 0.04 × 10 = 2.4.
            game.unlockLevel = 10;
            Spawn(true, new Vector3(-6f, 0.5f, 0f), 0f);
            ahead = Spawn(false, new Vector3(6f, 0.5f, 0f), 0f);
            boat = Spawn(false, new Vector3(12f, 0.5f, 0f), 0f, "boat");
            // The third rival starts 10 behind the player and faces backwards (yaw 180).
            turned = Spawn(false, new Vector3(0f, 0.5f, -10f), 180f);
        });
        Host.Frame();
        Assert.Equal(1.2f, ahead.throttleCoef, 3);           // 1.5 x 1.25, clamped
        Assert.Equal(1.2f * 2.4f, boat.throttleCoef, 3);     // clamped, then x (2 + 0.04 x 10)
        Assert.Equal(0.8f, turned.throttleCoef, 3);          // (1.8 - 1.2) x 1.25 (bonus capped at 25%), clamped
        Assert.Equal(1f, turned.throttle);
    }

    // ---- Track progress, laps, wrong way and finish ----

    static void Teleport(Car c, Vector3 pos, Quaternion rot)
    {
        // Position, rotation and zero speed are set on the rigidbody, then one frame runs so
        // triggers and path tracking see the new place.
        c.rb.position = pos;
        c.rb.rotation = rot;
        c.rb.velocity = Vector3.zero;
        Host.Frame();
    }

    [Fact]
    public void DrivingTheWholeTrackFinishesTheRaceAtTheFinishBox()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        // length is the Array's count of pushed points.
        int n = Game.paths.points.length;
        // The loop stops as soon as the mode leaves race, so points after the finish are never
        // visited.
        for (int i = 0; i < n && g.mode == "race"; i++)
        {
            Point p = (Point)Game.paths.points[i];
            // Each point is raised 0.6 so the car sits above the road at that spot.
            Teleport(c, p.position + Vector3.up * 0.6f, p.rotation);
            if (i == 3) Assert.Equal(3, c.pcPathsMetCurLap);  // the finish box at point 1 did not count
        }
        Assert.Equal("finish", g.mode);
        // More than 80% of the points must count as met this lap.
        Assert.True(c.pcPathsMetCurLap > n * 0.8f);
        Assert.Equal(n - 1, c.pGoalPathNum);                 // one lap: the goal stays on the last point
        // A finished car is put into a freeze mode.
        Assert.True(c.cFreezeMode != 0);
    }

    [Fact]
    public void WrongWayAndBackwardsProgress()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        // Forward to point 3 and back again to point 1.
        foreach (int i in new[] { 1, 2, 3, 2, 1 })
        {
            Point p = (Point)Game.paths.points[i];
            Teleport(c, p.position + Vector3.up * 0.6f, p.rotation);
        }
        Assert.Equal(1, c.pCurPathNum);
        Assert.Equal(3, c.pcPathsMetCurLap);                 // going back does not count
        // 150 to the side of the track with the same heading, the car is judged off course.
        Teleport(c, c.tf.position + Vector3.right * 150f, c.tf.rotation);
        Assert.Equal("WRONG WAY!", g.lastInformMsg);
        Assert.False(c.isActive);                            // it costs 100 health
    }

    [Fact]
    public void LapsCountAtTheFinishBoxAfterHalfTheTrackAndTheLastEndsTheRace()
    {
        const int n = 16;
        Vector3[] ring = new Vector3[n];
        for (int i = 0; i < n; i++)
        {
            float a = i * 2f * Mathf.PI / n;
            // 16 points on a circle of radius 60 centred at (0, 0.5, 60): point 0 is at the origin
            // and point 4 (a = π/2) at (60, 0.5, 60).
            ring[i] = new Vector3(60f * Mathf.Sin(a), 0.5f, 60f - 60f * Mathf.Cos(a));
        }
        Game g = Solo(ring, game =>
        {
            game.totalLaps = 2;
            // Yaw 90 faces +x, the way round the ring from point 0 towards point 1.
            Spawn(true, ring[0], 90f);
            // The 4 wide finish box trigger at the origin covers point 0 only.
            Box("FinishBox", new Vector3(0f, 1f, 0f), new Vector3(4f, 4f, 4f), true);
        });
        Car c = g.player;
        // i modulo n lets to(16) mean point 0 again, facing point 1.
        Action<int> to = i => Teleport(c, ring[i % n], Quaternion.LookRotation(ring[(i + 1) % n] - ring[i % n]));
        foreach (int i in new[] { 1, 2, 1, 0 }) to(i);       // back over the line early: no lap
        Assert.Equal(1, c.pCurLap);
        Assert.Equal("LAP 1 / 2", g.lastInformMsg);
        bool goalWrapped = false;
        // Going round, the goal point, running ahead of the current one, passes point 15 and wraps
        // to a low index at least once.
        for (int i = 1; i < n; i++) { to(i); goalWrapped |= c.pGoalPathNum < c.pCurPathNum; }
        Assert.True(goalWrapped, "the goal point wraps past the last point");
        // Back at point 0 after the whole ring, the finish box counts the lap.
        to(0);
        Assert.Equal(2, c.pCurLap);
        Assert.Equal(0, c.pCurPathNum);
        Assert.Equal("LAP 2 / 2", g.lastInformMsg);
        // to(16) is the finish box again, which ends the second and last lap.
        for (int i = 1; i <= n && g.mode == "race"; i++) to(i);
        Assert.Equal("finish", g.mode);

        // 18. The finish view holds still for 100 steps, then swings in front of the car, 7 above.
        Transform cam = Camera.main.transform;
        // The camera position is kept to check it stays put during the first 1.9 s.
        Vector3 held = cam.position;
        Host.Run(1.9f);
        Assert.Equal(held, cam.position);
        Host.Run(1.5f);
        Assert.True(c.tf.InverseTransformPoint(cam.position).z > 9f, "in front: " + c.tf.InverseTransformPoint(cam.position));
        // Precision 0 rounds both sides, so the camera must be within about half a unit of 7 above
        // the car.
        Assert.Equal(c.tf.position.y + 7f, cam.position.y, 0);
        Assert.Equal(0f, cam.localEulerAngles.x, 3);
    }

    // ---- Health, damage, explosion, respawn ----

    [Fact]
    public void CrashShowsTheHealthBarAndAWreckRespawnsOnTheTrack()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        // The green part of the health bar is found by its path under the car.
        Transform green = c.tf.Find("HealthBar/HealthGreen");
        Host.Run(1f);                                        // landed, the bar hidden again
        Assert.False(Shown(green));
        // Vector3.forward is world +z, so the wall is placed 40 ahead of the car, which faces -z.
        Box("Wall", c.tf.position - Vector3.forward * 40f, new Vector3(20f, 6f, 2f));
        float before = c.health;
        Input.SetAxis("Vertical", 1f);
        // Up to 150 frames of throttle, stopping as soon as the crash costs more than 1 health.
        for (int i = 0; i < 150 && c.health > before - 1f; i++) Host.Frame();
        Input.SetAxis("Vertical", 0f);
        Assert.True(c.health < before - 1f, "a crash costs a tenth of the speed");
        Assert.True(Shown(green));
        // The green bar's y scale is health over 100; at 95 health it is 0.95.
        Assert.Equal(c.health / 100f, green.localScale.y, 3);
        Host.Run(0.8f);                                      // 40 frames for the player
        Assert.False(Shown(green));

        // A Collider_Road_Bot trigger at the car's position kills it on the next frame.
        Box("Collider_Road_Bot", c.tf.position, new Vector3(4f, 4f, 6f), true);
        Host.Frame();
        Assert.False(c.isActive);
        Assert.False(Shown(c.tf.Find("Body")));
        Host.Run(3.4f);
        Assert.False(c.isActive);
        Host.Run(0.3f);                                      // 60 x respawnDelay frames
        Assert.True(c.isActive);
        Assert.Equal(100f, c.health);
        Assert.True(Shown(c.tf.Find("Body")));
        // The wreck comes back 2 above point 0 of the track.
        Vector3 start = ((Point)Game.paths.points[0]).position + Vector3.up * 2f;
        Assert.True(Vector3.Distance(start, c.tf.position) < 1f, "back on the track: " + c.tf.position);

        // one on foot, with no rigidbody of its own, blows up all the same
        Car foot = Host.Instantiate(Resources.Load("Car1"), c.tf.position + c.tf.right * 10f, c.tf.rotation, go => go.GetComponent<Car>().carTypeNum = 0).GetComponent<Car>();
        Host.Frame();
        // A loss of 100 from full health wrecks the car.
        foot.addHealth(-100f);
        Assert.False(foot.isActive);
    }

    [Fact]
    public void HealthBarKeepsItsLengthFromOneShowingToTheNext()
    {
        Car c = Scene.StartRace().player;
        Transform bar = c.tf.Find("HealthBar");
        // With armorCoef 0.5 the bar's z scale is 1 / 0.5 × 1.5 = 3.
        c.armorCoef = 0.5f;
        for (int i = 0; i < 2; i++)
        {
            // The bar is shown twice, and the second showing must keep the same length as the
            // first.
            c.addHealth(-5f);
            Host.Run(1f);                                    // shown 40 frames, then hidden
            Assert.Equal(3f, bar.localScale.z, 3);           // 1 / armorCoef * 1.5
        }
    }

    static Car Rival(Vector3 pos, PhotonPlayer owner)
    {
        // The car is created over the network, owned by the given remote player and facing -z (yaw
        // 180).
        Car rival = PhotonNetwork.Instantiate("Car1", pos, Quaternion.Euler(0f, 180f, 0f), 0, owner).GetComponent<Car>();
        // A stream built with false is passed to SerializeView, so the view reads one state whose
        // first two values are the spawn position and rotation.
        rival.GetComponent<PhotonView>().SerializeView(new PhotonStream(false, new object[] {
            pos, Quaternion.Euler(0f, 180f, 0f), Vector3.zero, 0f, 0f, Vector3.zero, false }), null);
        return rival;
    }

    [Fact]
    public void RemoteCarHealthIsCappedAndAWreckIsHiddenThenRespawned()
    {
        Game g = Scene.StartRace();
        PhotonPlayer other = PhotonNetwork.AddRemotePlayer("Rival");
        Car rival = Rival(g.player.tf.position + Vector3.right * 20f, other);
        PhotonView view = rival.GetComponent<PhotonView>();
        Transform green = rival.tf.Find("HealthBar/HealthGreen");
        Host.Frame();
        // The remote owner reports a new health of 40 for this car by its nameID.
        view.ReceiveRPC(other, "RPCnewHealth", rival.nameID, 40f);
        Assert.Equal(40f, rival.health, 1);
        Host.Run(1.9f);
        Assert.True(Shown(green), "others' bars show 100 frames");
        Host.Run(0.2f);
        Assert.False(Shown(green));
        view.ReceiveRPC(other, "RPCnewHealth", rival.nameID, 150f);
        // A reported 150 is capped at 100.
        Assert.Equal(100f, rival.health);
        // A reported 0 wrecks the car.
        view.ReceiveRPC(other, "RPCnewHealth", rival.nameID, 0f);
        Assert.False(rival.isActive);
        view.ReceiveRPC(other, "RPCnewHealth", rival.nameID, 50f);
        // Once wrecked, a later report of 50 does not bring health back above 0.
        Assert.True(rival.health <= 0f, "a wreck is not healed");
        Host.Run(2f);
        Assert.Equal(999999f, rival.tf.position.y);          // parked out of sight for 120 frames
        // After the parked time the car comes back with full health and below y 300.
        Host.Run(0.5f);
        Assert.True(rival.isActive);
        Assert.Equal(100f, rival.health);
        Assert.True(rival.tf.position.y < 300f);
    }

    [Fact]
    public void WreckRespawnsAtTheFirstCheckpointBetween100And2000Away()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        Host.Run(0.5f);
        Vector3 at = c.tf.position;
        // respawn1 is 50 back, under the 100 minimum; respawn2 at 150 is the first within range;
        // respawn3 at 250 is also in range but comes later.
        new GameObject("respawn1").transform.position = at - Vector3.forward * 50f;
        new GameObject("respawn2").transform.position = at - Vector3.forward * 150f;
        new GameObject("respawn3").transform.position = at - Vector3.forward * 250f;
        Box("Collider_Road_Bot", at, new Vector3(4f, 4f, 6f), true);
        while (c.isActive) Host.Frame();
        while (!c.isActive) Host.Frame();
        // The car comes back at respawn2 raised 15.
        Assert.Equal(at - Vector3.forward * 150f + Vector3.up * 15f, c.tf.position);
    }

    // ---- Chase camera ----

    [Fact]
    public void ChaseCameraLooksBackBeforeTheLightsThenFollowsAndWidensWithSpeed()
    {
        // SkyRace is loaded without waiting for the race, so the first frame runs before the
        // stoplights.
        Game g = Scene.LoadSkyRace();
        Host.Frame();
        Car c = g.player;
        Transform cam = Camera.main.transform;
        Assert.Equal(0, Stoplight.cCount);
        // Before the lights the camera sits 17 in front of the car and 11 above it, looking back
        // at the car.
        Assert.True(Vector3.Distance(c.tf.position + c.tf.forward * 17f + c.tf.up * 11f, cam.position) < 0.01f);
        Assert.True(Vector3.Dot(cam.forward, (c.tf.position - cam.position).normalized) > 0.95f);
        while (g.mode != "race") Host.Frame();
        Input.SetAxis("Vertical", 1f);
        Host.Run(2f);
        Vector3 local = c.tf.InverseTransformPoint(cam.position);
        Assert.InRange(local.z, -15f, -10f);                 // 11 behind, lagging a little
        Assert.InRange(cam.position.y - c.tf.position.y, 4.5f, 5.5f);
        Assert.True(c.relativeVelocity.z > 30f);
        // The field of view grows 0.13 per unit of forward speed from 60; at 40 it is 65.2.
        Assert.Equal(60f + c.relativeVelocity.z * 0.13f, Camera.main.fieldOfView, 0);
    }

    [Fact]
    public void CameraDistanceByCarTypeLoopViewAndPulledBackForAWreck()
    {
        // carTypeNum 3 is set in the builder, before the first frame positions the camera.
        Game g = Solo(Straight(10), game => Spawn(true, new Vector3(0f, 0.5f, 0f), 0f).carTypeNum = 3);
        Car c = g.player;
        Transform cam = Camera.main.transform;
        Host.Run(0.5f);
        // The car faces +z, so behind is negative z in world terms.
        Vector3 rel = cam.position - c.tf.position;
        Assert.Equal(-14f, rel.z, 1);                        // type 3: 14 behind, 4 up
        Assert.Equal(4f, rel.y, 1);
        // A CubeLoop_enter trigger at the car's position puts it inside a loop.
        Box("CubeLoop_enter", c.tf.position, new Vector3(4f, 4f, 6f), true);
        Host.Run(1.5f);
        Assert.True(c.insideLoop);
        rel = cam.position - c.tf.position;
        Assert.Equal(14f, rel.y, 0);                         // behind and above by the distance
        Assert.Equal(-14f, rel.z, 0);
        // The exit trigger and the kill trigger are placed together, so the car leaves the loop
        // and is wrecked on the same frame.
        Box("CubeLoop_exit", c.tf.position, new Vector3(4f, 4f, 6f), true);
        Box("Collider_Road_Bot", c.tf.position, new Vector3(4f, 4f, 6f), true);
        Host.Frame();
        Assert.False(c.isActive);
        Assert.False(c.insideLoop);
        Host.Run(2f);
        rel = cam.position - c.tf.position;
        // For a wreck the type 3 distances are scaled: 4 × 14 = 56 back and 8 × 4 = 32 up.
        Assert.Equal(-56f, rel.z, 0);                        // 4 x further, 8 x higher
        Assert.Equal(32f, rel.y, 0);
    }

    [Fact]
    public void UnderwaterFogAndFlippedWaterWhileTheCameraIsBelowTheSurface()
    {
        Game g = Solo(Straight(10), game => Spawn(true, new Vector3(0f, 0.5f, 0f), 0f));
        // The water is added after the load at y 50, above the camera near the road.
        GameObject water = new GameObject("Water");
        water.transform.position = new Vector3(0f, 50f, 0f);
        g.water = water;
        // CarCam.insideUnderwaterTunnel is static, so setting it here reaches the camera's next
        // frame.
        CarCam.insideUnderwaterTunnel = true;
        Host.Frame();
        Assert.Equal(300f, RenderSettings.fogEndDistance);   // inside a tunnel: no switch
        CarCam.insideUnderwaterTunnel = false;
        Host.Frame();
        // Below the water's surface the fog closes to 55 with a blue-grey colour and the water is
        // turned 180 about z.
        Assert.Equal(55f, RenderSettings.fogEndDistance);
        Assert.Equal(new Color(0.2f, 0.25f, 0.3f), RenderSettings.fogColor);
        Assert.Equal(180f, water.transform.eulerAngles.z, 1);
        // Moving the water under the camera puts back the fog of 300 and grey, and turns the water
        // upright.
        water.transform.position = new Vector3(0f, -50f, 0f);
        Host.Frame();
        Assert.Equal(300f, RenderSettings.fogEndDistance);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), RenderSettings.fogColor);
        Assert.Equal(0f, water.transform.eulerAngles.z, 1);
    }

    [Fact]
    public void PanModeShowsEachCamPanForSixSeconds()
    {
        Scene.Reset("race");
        Host.AddLevel("Pan", () =>
        {
            // Three pan points at x 100, 200 and 300, 10 up.
            for (int i = 1; i <= 3; i++) new GameObject("CamPan" + i).transform.position = new Vector3(i * 100f, 10f, 0f);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            // The level starts in pan mode, with no cars or track.
            cam.AddComponent<Game>().mode = "pan";
            cam.AddComponent<CarCam>();
        });
        Application.LoadLevel("Pan");
        Host.Frame();
        Transform cam = Camera.main.transform;
        // The camera starts at CamPan1 and moves to CamPan2 after 6 s.
        Assert.Equal(100f, cam.position.x);
        Host.Run(6f);
        Assert.Equal(200f, cam.position.x);
        Scene.G.mode = "race";
        Host.Run(6f);
        Assert.Equal(200f, cam.position.x);                  // the pans stop with the mode
    }

    [Fact]
    public void CapturedFlagShowsTheEventCameraUntilTheRoundResets()
    {
        Game g = Scene.StartRace();
        // The blue base sits at (0, 220, -1900).
        GameObject teamBase = new GameObject("BaseTeam-blue");
        teamBase.transform.position = new Vector3(0f, 220f, -1900f);
        g.winningTeam = "blue";
        // flagCaptured is called directly after winningTeam is set to blue.
        g.flagCaptured();
        Host.Frame();
        Assert.True(CarCam.eventCam != null);
        Transform ev = CarCam.eventCam.transform;
        // The event camera is 120 towards -x and 30 above the winning base.
        Assert.Equal(new Vector3(-120f, 250f, -1900f), ev.position);
        // It looks along +x, towards the base.
        Assert.True(Vector3.Dot(ev.forward, Vector3.right) > 0.95f);
        // 5.1 s later the round has reset to battle and the event camera is destroyed.
        Host.Run(5.1f);
        Assert.Equal("battle", g.mode);
        Assert.True(CarCam.eventCam == null, "gone once the round resets");
    }

    // ---- Crush damage ----

    static CarDmgZone AddDmgZone(Car car)
    {
        GameObject zone = new GameObject("DmgZone");
        zone.transform.parent = car.tf;
        // The zone sits 2.5 in front of the car and 0.8 up, in the car's own frame.
        zone.transform.localPosition = new Vector3(0f, 0.8f, 2.5f);
        zone.transform.localRotation = Quaternion.identity;
        BoxCollider box = zone.AddComponent<BoxCollider>();
        // A 2 × 1 × 1 trigger box, so a car entering the zone touches it without a solid
        // collision.
        box.size = new Vector3(2f, 1f, 1f);
        box.isTrigger = true;
        return zone.AddComponent<CarDmgZone>();
    }

    [Fact]
    public void RammingARivalDealsCrushDamageByTheSpeed()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        // The rival starts at rest 40 ahead, in the player's path.
        Car rival = Rival(c.tf.position - Vector3.forward * 40f, PhotonNetwork.AddRemotePlayer("Rival"));
        rival.teamName = "red";                              // as assignTeam gives it in arena mode
        AddDmgZone(c);
        Host.Run(0.5f);
        Input.SetAxis("Vertical", 1f);
        float speed = 0f;
        // Each frame's speed is kept before stepping, so speed holds the value from the frame the
        // hit lands.
        for (int i = 0; i < 150 && rival.damageICaused == 0f; i++) { speed = c.rb.velocity.magnitude; Host.Frame(); }
        Input.SetAxis("Vertical", 0f);
        Assert.Contains(PhotonNetwork.sentRPCs, s => s.EndsWith("RPCdoDamage All"));
        float dmg = -rival.damageICaused;
        Assert.Equal(-0.09f * speed, dmg, 0);                // (-0.1 v - 0.2 v) x 0.3 against a car at rest
        // At 30 the damage is -2.7, FloorToInt(-1 - 27) is -28, and the message reads CRUSH  28 !.
        Assert.Equal("CRUSH  " + Mathf.Abs(Mathf.FloorToInt(-1f + dmg * 10f)) + " !", g.lastInformMsg);
    }

    [Fact]
    public void NoCrushDamageFromRivalsZonesTeammatesOrDuringSpawnProtection()
    {
        Game g = Scene.StartRace();
        Car c = g.player;
        PhotonPlayer other = PhotonNetwork.AddRemotePlayer("Rival");
        Car rival = Rival(c.tf.position - Vector3.forward * 40f, other);
        CarDmgZone rivalZone = AddDmgZone(rival);
        AddDmgZone(c);
        Host.Frame();
        Assert.False(rivalZone.collider.enabled);            // only the player's car deals crush damage
        // ram clears the sent RPCs, places the rival 3.5 ahead inside the zone for one frame, then
        // moves it 40 away so the next call enters the trigger afresh.
        Func<bool> ram = () =>
        {
            PhotonNetwork.sentRPCs.Clear();
            rival.rb.position = c.tf.position + c.tf.forward * 3.5f;
            Host.Frame();
            bool hit = PhotonNetwork.sentRPCs.Exists(s => s.EndsWith("RPCdoDamage All"));
            rival.rb.position = c.tf.position + c.tf.forward * 40f;
            Host.Frame();
            return hit;
        };
        Assert.True(ram(), "no teams: every car is a rival");
        // Both cars on blue: a teammate takes no crush damage.
        c.teamName = rival.teamName = "blue";
        Assert.False(ram(), "same team");
        rival.teamName = "red";
        // The remote owner reports a kill involving both cars, which starts the rival's 10 s
        // protection.
        rival.GetComponent<PhotonView>().ReceiveRPC(other, "RPCnewKill", c.nameID, rival.nameID);
        Assert.False(ram(), "killed less than 10 s ago");
        Host.Run(10f);
        Assert.True(ram());
    }

    // ---- Skid marks, smoke and sound ----

    static AudioClip skid;

    static Game SkyRaceWithSkidmarks()
    {
        Scene.Reset("race");
        GameObject marks = Host.AddPrefab("Skidmarks", () =>
        {
            GameObject go = new GameObject("Skidmarks");
            go.AddComponent<Skidmarks>();
            GameObject smoke = new GameObject("SkidSmoke");
            smoke.transform.parent = go.transform;
            smoke.AddComponent<ParticleEmitter>();
            return go;
        });
        // The Car1 prefab is changed before SkyRace loads, so the player's car gets the Skidmarks
        // prefab and the skid clip.
        GameObject car = (GameObject)Resources.Load("Car1");
        car.GetComponent<Car>().skidmarks_Street = marks.GetComponent<Skidmarks>();
        skid = new AudioClip("skid", 1f);
        car.GetComponent<SoundController>().skidSound = skid;
        Application.LoadLevel("SkyRace");
        Game g = Scene.G;
        while (g.mode != "race") Host.Frame();
        return g;
    }

    /// <summary>
    /// Counts the vertices of the one Skidmarks mesh; a quad between two linked marks adds 4, so 0
    /// means no marks.
    /// </summary>
    static int Marks() { return ((Skidmarks)Object.FindObjectOfType(typeof(Skidmarks))).GetComponent<MeshFilter>().mesh.vertices.Length; }
    static ParticleEmitter Smoke() { return ((Skidmarks)Object.FindObjectOfType(typeof(Skidmarks))).GetComponentInChildren<ParticleEmitter>(); }
    /// <summary>
    /// System.Array.Find returns null when none of the car's sources holds the skid clip.
    /// </summary>
    static AudioSource SkidSource(Car c) { return Array.Find(c.GetComponents<AudioSource>(), s => s.clip == skid); }

    [Fact]
    public void BrakingHardLeavesSkidMarksSmokeAndTheSkidSound()
    {
        Game g = SkyRaceWithSkidmarks();
        Car c = g.player;
        Input.SetAxis("Vertical", 1f);
        // 1.5 s straight at full throttle must leave no marks.
        Host.Run(1.5f);
        Assert.Equal(0, Marks());
        // Reverse while moving fast brakes hard for 0.3 s.
        Input.SetAxis("Vertical", -1f);
        Host.Run(0.3f);
        Input.SetAxis("Vertical", 0f);
        // At least 8 vertices means two or more quads.
        Assert.True(Marks() >= 8, "a strip of marks");
        Assert.True(Smoke().emitted > 0);
        AudioSource s = SkidSource(c);
        Assert.Contains(skid, s.played);
        Assert.Equal(1f, s.volume);                          // slip over 20 plays at full volume
        Host.Run(0.2f);
        Assert.False(s.isPlaying, "quiet soon after the skid ends");
        // A second brake after the sound stopped must start it again.
        Input.SetAxis("Vertical", -1f);
        Host.Run(0.2f);
        Input.SetAxis("Vertical", 0f);
        Assert.True(s.isPlaying, "a new skid sounds again");
    }

    [Fact]
    public void SteeringHardAtSpeedSkidsOnlyPastTheSlipThresholdAndOnlyThePlayerMarks()
    {
        Game g = SkyRaceWithSkidmarks();
        Car c = g.player;
        Rival(c.tf.position + Vector3.right * 20f, PhotonNetwork.AddRemotePlayer("Rival"));
        Host.Frame();
        // Only one Skidmarks object exists, the one set on the player's car prefab.
        Assert.Single(Object.FindObjectsOfType(typeof(Skidmarks)));  // none for other cars
        Input.SetAxis("Vertical", 1f);
        Host.Run(2f);
        Assert.Equal(0, Marks());                            // straight: no sideways slip
        Assert.Empty(SkidSource(c).played);
        Input.SetAxis("Horizontal", 1f);
        // Up to 100 frames of hard steering at speed, stopping at the first mark.
        for (int i = 0; i < 100 && Marks() == 0; i++) Host.Frame();
        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
        Assert.True(Marks() > 0, "sliding sideways past 35 marks the road");
        // The handbrake is off, so the marks come from sideways slip alone.
        Assert.False(c.handbrake);
        Assert.Contains(skid, SkidSource(c).played);
    }

    [Fact]
    public void SkidmarkStripsKeepOnlyMarksWhosePredecessorIsStillInTheRing()
    {
        Scene.Reset("");
        GameObject prefab = Host.AddPrefab("Marks", () =>
        {
            GameObject go = new GameObject("Marks");
            // A ring of 4 marks.
            go.AddComponent<Skidmarks>().maxMarks = 4;
            return go;
        });
        Skidmarks sm = ((GameObject)Object.Instantiate(prefab)).GetComponent<Skidmarks>();
        Mesh mesh = sm.GetComponent<MeshFilter>().mesh;
        // The first mark has no predecessor (-1) and gets index 0 with intensity 0.5.
        Assert.Equal(0, sm.AddSkidMark(Vector3.zero, Vector3.up, 0.5f, -1, 1f));
        // Linked to mark 0, with intensity 2 that is clamped to 1.
        Assert.Equal(1, sm.AddSkidMark(Vector3.forward, Vector3.up, 2f, 0, 1f));
        // A negative intensity adds no mark and returns -1.
        Assert.Equal(-1, sm.AddSkidMark(Vector3.forward * 2f, Vector3.up, -0.1f, 1, 1f));
        Host.Frame();
        // Marks 0 and 1 are linked, so the mesh has one quad.
        Assert.Equal(4, mesh.vertices.Length);               // one quad
        Assert.Equal(0.5f, mesh.colors[0].a);
        Assert.Equal(1f, mesh.colors[2].a);                  // intensity clamped to 1
        // Vertex 2 is mark 1 at (0, 0, 1) moved half its width of 1 aside and 0.02 up.
        Assert.Equal(new Vector3(-0.5f, 0.02f, 1f), mesh.vertices[2]); // half the width aside, 0.02 up
        int last = 1;
        for (int i = 2; i < 6; i++) last = sm.AddSkidMark(Vector3.forward * i, Vector3.up, 1f, last, 1f);
        // The returned index keeps counting past the ring size: the sixth mark gets 5.
        Assert.Equal(5, last);
        Host.Frame();
        Assert.Equal(8, mesh.vertices.Length);               // 6 marks in a ring of 4: quads for marks 4 and 5
    }
}
