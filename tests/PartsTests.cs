/*
 * Tests individual car and level components on a simulated Unity host: crash sound and sparks,
 * path recording, foliage ground normals in edit mode, the sound clip registry, ignored collider
 * pairs, jet exhaust and the aiming reticle. Each test builds a scene, either a one-level game
 * through LoadLevel or a started race through Scene, and advances game time with Host.Frame or
 * Host.Run. It then reads back what the components left behind, such as played clip volumes, Debug
 * lines, transforms and particle settings. Helpers such as Played, Foliage and LoadReticleLevel
 * build or gather the shared fixtures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PartsTests
{
    /// <summary>A one-level game: Splash and SkyRace stay registered, the test's level is loaded by name.</summary>
    static void LoadLevel(Action build)
    {
        Scene.Reset("");
        // The level must be registered before Application.LoadLevel asks for it by name; callers
        // read objects that build created right after LoadLevel returns, so build has run by then.
        Host.AddLevel("Test", build);
        Application.LoadLevel("Test");
    }

    /// <summary>The volumes the car's sources played the clip at.</summary>
    static List<float> Played(Car car, AudioClip clip)
    {
        List<float> volumes = new List<float>();
        foreach (AudioSource s in car.GetComponents<AudioSource>())
            for (int i = 0; i < s.played.Count; i++) if (s.played[i] == clip) volumes.Add(s.playedVolumes[i]);
        return volumes;
    }

    // 20. Crash sound and sparks
    [Fact]
    public void DrivingIntoAWallPlaysTheCrashAtImpactVolumeWithASpark()
    {
        Car car = Scene.StartRace().player;
        // Only plays of this new clip are counted by Played, so sounds from the first 0.6 s of the
        // race are ignored.
        Host.Run(0.6f);
        AudioClip clip = car.GetComponent<SoundController>().crashSound = new AudioClip("crash");
        car.fx_spark = new GameObject("spark");
        // The wall sits 12 units ahead of the car and 1 unit up, and is 20 wide, 4 high and 1
        // deep, so the car cannot steer past it.
        GameObject wall = Levels.Box("Wall", car.tf.position + car.tf.forward * 12f + Vector3.up, new Vector3(20f, 4f, 1f));
        float speed = 0f;
        Input.SetAxis("Vertical", 1f);
        // Drive until the wall stops the car (the body box also bumps the road now and then).
        for (int i = 0; i < 200 && (car.rb.velocity.magnitude > 0.5f || speed < 10f); i++)
        {
            speed = car.rb.velocity.magnitude;
            Host.Frame();
        }
        List<float> volumes = Played(car, clip);
        // A head-on hit plays at speed times 0.01, e.g. a 25 units/s impact gives 0.25, accepted
        // from 0.24 to 0.26.
        Assert.InRange(volumes[volumes.Count - 1], speed * 0.01f - 0.01f, speed * 0.01f + 0.01f);
        // Half of the wall's 1-unit depth from its centre is one of its z faces; the spark clone
        // must lie within 0.5 of it.
        float face = wall.transform.position.z + 0.5f;
        Transform spark = Array.Find(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "spark(Clone)" && Mathf.Abs(t.position.z - face) < 0.5f);
        Assert.NotNull(spark);
        // The spark clone is gone within 1.05 s.
        Host.Run(1.05f);
        Assert.True(spark == null);
    }

    [Fact]
    public void GlancingHitsAreQuieterAndADisabledCrashControllerIsSilent()
    {
        Car car = Scene.StartRace().player;
        Host.Run(0.6f);
        AudioClip clip = car.GetComponent<SoundController>().crashSound = new AudioClip("crash");
        Vector3 body = car.tf.position + new Vector3(0f, 0.8f, 0f);
        // Each crate starts 1.6 units to the car's -x side at body height, flies without gravity
        // for 0.1 s and is destroyed; the extra frame lets the destroy take effect before the next
        // throw.
        Action<Vector3> throwCrate = v =>
        {
            GameObject crate = Levels.Box("Crate", body - new Vector3(1.6f, 0f, 0f), new Vector3(0.6f, 0.6f, 0.6f));
            Rigidbody rb = crate.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.velocity = v;
            Host.Run(0.1f);
            UnityEngine.Object.Destroy(crate);
            Host.Frame();
        };
        throwCrate(new Vector3(30f, 0f, 0f));
        // A straight 30 units/s hit gives 30 × 0.01 = 0.30.
        Assert.Equal(0.30f, Played(car, clip)[0], 2);
        throwCrate(new Vector3(10f, 0f, 30f));
        float f = Mathf.Sqrt(1000f) * 0.01f;
        // For a velocity of (10, 0, 30), the speed is √1000 ≈ 31.62, so f ≈ 0.316. The x share
        // scales it by 0.3 + 10/31.62 ≈ 0.616, giving a volume of about 0.195.
        Assert.Equal(f * (0.3f + 10f / Mathf.Sqrt(1000f)), Played(car, clip)[1], 2);
        car.GetComponent<CrashController>().enabled = false;
        throwCrate(new Vector3(30f, 0f, 0f));
        // With the controller disabled, the third hit adds no play, so only the first two volumes
        // remain.
        Assert.Equal(2, Played(car, clip).Count);
    }

    // 22. Path recording
    [Fact]
    public void PathRecordDropsAMarkerEveryTwentyUnitsAndLogsThePathOnP()
    {
        GameObject rec = null;
        LoadLevel(() => { rec = new GameObject("Recorder"); rec.AddComponent<PathRecord>(); });
        PathRecord path = rec.GetComponent<PathRecord>();
        // The first frame runs with the recorder at the origin, which is the distance reference
        // before any point exists.
        Host.Frame();
        foreach (float x in new[] { 15f, 25f })
        {
            rec.transform.position = new Vector3(x, 0f, 0f);
            Host.Frame();
        }
        // 15 is not more than 20 from the origin, but 25 is, so exactly one point is recorded, at
        // 25.
        Assert.Equal(new Vector3(25f, 0f, 0f), Assert.Single(path.points).position);
        GameObject marker = GameObject.Find("Sphere");
        Assert.Equal(new Vector3(25f, 0f, 0f), marker.transform.position);
        // The marker sphere's collider is off, so it cannot block anything driving the path.
        Assert.False(marker.collider.enabled);

        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        try
        {
            // The key is held for one frame and released on the next.
            Input.SetKey("p", true);
            Host.Frame();
            Input.SetKey("p", false);
            Host.Frame();
        }
        finally { Console.SetOut(stdout); }
        // Each point is logged as a line of source text that pushes a Point with its position and
        // rotation.
        Assert.Contains("points.Push(new Point( Vector3(25.0, 0.0, 0.0), Quaternion(0.0, 0.0, 0.0, 1.0)));", log.ToString());
    }

    [Fact]
    public void PathRecordMeasuresFromTheLastPointAndNeedsMoreThanTwenty()
    {
        GameObject rec = null;
        LoadLevel(() => { rec = new GameObject("Recorder"); rec.AddComponent<PathRecord>(); });
        PathRecord path = rec.GetComponent<PathRecord>();
        Host.Frame();
        foreach (float x in new[] { 20f, 21f, 40f, 42f })
        {
            rec.transform.position = new Vector3(x, 0f, 0f);
            Host.Frame();
        }
        // 20 is exactly 20 from the origin, so no point; 21 is recorded. 40 is only 19 from 21,
        // but 42 is 21 from it, so distance is measured from the last point, not from the previous
        // frame.
        Assert.Equal(new[] { 21f, 42f }, path.points.ConvertAll(p => p.position.x).ToArray());
    }

    // 23. Ground normals in edit mode
    static CombineChildrenAFS Foliage(float maxDistance, params Vector3[] meshes)
    {
        // The parent holds the combiner and the debug drawer; each given position becomes a child
        // tuft with a mesh filter and renderer.
        GameObject grass = new GameObject("Grass");
        CombineChildrenAFS cc = grass.AddComponent<CombineChildrenAFS>();
        cc.GroundMaxDistance = maxDistance;
        grass.AddComponent<DebugNormalsInEditmode>();
        foreach (Vector3 p in meshes)
        {
            GameObject tuft = new GameObject("Tuft");
            tuft.transform.parent = grass.transform;
            tuft.transform.position = p;
            tuft.AddComponent<MeshFilter>();
            tuft.AddComponent<MeshRenderer>();
        }
        return cc;
    }

    [Fact]
    public void InTheEditorEachFoliageMeshShowsItsGroundNormalOrAnUpwardMiss()
    {
        Scene.Reset("");
        Host.AddLevel("Test", () =>
        {
            Levels.Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
            Foliage(4f, new Vector3(1f, 1f, 1f), new Vector3(5f, 10f, 5f));
        });
        // isPlaying is cleared before the level loads, so the debug drawer runs in edit mode.
        Application.isPlaying = false;
        Application.LoadLevel("Test");
        Host.Frame();
        // The tuft at y 1 gets two lines and the tuft 10 above the ground gets one, three in all.
        Assert.Equal(3, Debug.lines.Count);
        // The green probe runs from 2 above to 2 below the tuft, spanning the maxDistance of 4.
        Assert.Equal(new Vector3(1f, 3f, 1f), Debug.lines[0].start);
        Assert.Equal(new Vector3(1f, -1f, 1f), Debug.lines[0].end);
        Assert.Equal(Color.green, Debug.lines[0].color);
        Assert.Equal(new Vector3(1f, 2f, 1f), Debug.lines[1].end);
        Assert.Equal(Color.red, Debug.lines[1].color);
        // The high tuft is out of reach, so it only gets a yellow line ending one unit above it.
        Assert.Equal(new Vector3(5f, 11f, 5f), Debug.lines[2].end);
        Assert.Equal(Color.yellow, Debug.lines[2].color);
        Application.isPlaying = true;
        // Once playing, a frame draws no debug lines.
        Host.Frame();
        Assert.Empty(Debug.lines);
    }

    [Fact]
    public void TerrainHitsShowTheTerrainNormalAndANegativeDistanceBecomesTiny()
    {
        CombineChildrenAFS cc = null;
        Scene.Reset("");
        Host.AddLevel("Test", () =>
        {
            Levels.Box("Rock", new Vector3(20f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            GameObject land = Levels.Box("Land", new Vector3(0f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            Terrain terrain = land.AddComponent<Terrain>();
            terrain.terrainData = new TerrainData { normal = new Vector3(0f, 1f, 1f) };
            cc = Foliage(4f, new Vector3(0f, 1f, 0f), new Vector3(20f, 1f, 0f));
            cc.UnderlayingTerrain = terrain;
            cc.debugNormals = true;
        });
        Application.isPlaying = false;
        Application.LoadLevel("Test");
        Host.Frame();
        DebugLine[] blue = Array.FindAll(Debug.lines.ToArray(), l => l.color == Color.blue);
        // Only the tuft over the terrain gets a blue line: its end is the tuft plus the terrain's
        // normal, normalized, (0, 0.707, 0.707). The tuft over the rock box gets no blue line.
        Assert.Equal(new Vector3(0f, 1f, 0f) + new Vector3(0f, 1f, 1f).normalized, Assert.Single(blue).end);
        cc.GroundMaxDistance = -1f;
        Host.Frame();
        // After a frame, a negative GroundMaxDistance is replaced by 0.01.
        Assert.Equal(0.01f, cc.GroundMaxDistance);
    }

    // 24. Sound clip registry
    static AudioClip[] LoadSounds(params string[] names)
    {
        // Each name becomes one clip carrying that name; GetClip is static and answers from the
        // loaded level's manager.
        AudioClip[] clips = Array.ConvertAll(names, n => new AudioClip(n));
        LoadLevel(() => new GameObject("Sounds").AddComponent<GameSoundManager>().clips = clips);
        return clips;
    }

    [Fact]
    public void TheLevelsSoundManagerHandsOutItsClipsByName()
    {
        AudioClip[] clips = LoadSounds("crash", "skid");
        Assert.Same(clips[0], GameSoundManager.GetClip("crash"));
        Assert.Same(clips[1], GameSoundManager.GetClip("skid"));
    }

    [Fact]
    public void TheFirstOfTwoClipsWithOneNameIsKeptAndUnknownNamesGiveNull()
    {
        AudioClip[] clips = LoadSounds("boom", "boom");
        Assert.Same(clips[0], GameSoundManager.GetClip("boom"));
        // A name that no clip carries yields null.
        Assert.Null(GameSoundManager.GetClip("crash"));
    }

    // 25. Ignored collider pairs
    [Fact]
    public void ACrateFallsThroughTheFloorItIgnoresButLandsOnOthers()
    {
        GameObject ghost = null, plain = null;
        LoadLevel(() =>
        {
            // The floor's top is at y 0 and the basement's top is at y -10, so the unit crates
            // rest at 0.5 or -9.5.
            GameObject floor = Levels.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            Levels.Box("Basement", new Vector3(0f, -10.5f, 0f), new Vector3(10f, 1f, 10f));
            ghost = Levels.Box("Ghost", new Vector3(-3f, 2f, 0f), Vector3.one);
            ghost.AddComponent<Rigidbody>();
            ghost.AddComponent<IgnoreCollider>().otherCollider = floor.collider;
            plain = Levels.Box("Plain", new Vector3(3f, 2f, 0f), Vector3.one);
            plain.AddComponent<Rigidbody>();
        });
        Host.Run(2.5f);
        Assert.Equal(-9.5f, ghost.transform.position.y, 1);
        Assert.Equal(0.5f, plain.transform.position.y, 1);
    }

    // 26. Jet exhaust effect
    static GameObject AddJetToCarPrefab()
    {
        GameObject jet = new GameObject("Jet");
        // The Jet is parented under the Car1 prefab's Body, so every car spawned from the prefab
        // carries a Body/Jet child.
        jet.transform.parent = ((GameObject)Resources.Load("Car1")).transform.Find("Body");
        jet.AddComponent<ParticleSystem>();
        jet.AddComponent<LensFlare>();
        jet.AddComponent<Halo>();
        jet.AddComponent<JetEffect>();
        return jet;
    }

    static Game StartRaceWithJets()
    {
        Scene.Reset("race");
        // The prefab is changed after the reset and before SkyRace loads, so the race's cars are
        // spawned with the jet.
        AddJetToCarPrefab();
        Application.LoadLevel("SkyRace");
        Game g = null;
        // This waits up to 400 frames for a Game in race mode.
        for (int i = 0; i < 400 && (g == null || g.mode != "race"); i++) { Host.Frame(); g = Scene.G; }
        return g;
    }

    [Fact]
    public void ThePlayersJetExhaustGrowsWithSpeedAndShowsItsFlare()
    {
        Car car = StartRaceWithJets().player;
        Input.SetAxis("Vertical", 1f);
        Host.Run(0.8f);
        Transform jet = car.tf.Find("Body/Jet");
        ParticleSystem ps = jet.GetComponent<ParticleSystem>();
        float speed = car.rb.velocity.magnitude;
        Assert.InRange(speed, 5f, 100f);
        // The emission rate follows speed, the start size is the rate × 0.03 and the start speed
        // equals the rate; e.g. at 40 units/s that gives a size of 1.2.
        Assert.InRange(ps.emissionRate, speed - 1f, speed + 1f);
        Assert.Equal(ps.emissionRate * 0.03f, ps.startSize, 4);
        Assert.Equal(ps.emissionRate, ps.startSpeed);
        Assert.True(jet.GetComponent<LensFlare>().enabled);
        Assert.True(jet.GetComponent<Halo>().enabled);
    }

    [Fact]
    public void JetFlaresShowOnlyForTheActivePlayerAndExhaustIsCapped()
    {
        Car car = StartRaceWithJets().player;
        PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob");
        // This car is owned by a remote player, so its flare and halo stay off.
        GameObject other = PhotonNetwork.Instantiate("Car1", car.tf.position + new Vector3(20f, 0f, 0f), Quaternion.identity, 0, bob);
        Host.Frame();
        Transform otherJet = other.transform.Find("Body/Jet");
        Assert.False(otherJet.GetComponent<LensFlare>().enabled);
        Assert.False(otherJet.GetComponent<Halo>().enabled);

        Transform jet = car.tf.Find("Body/Jet");
        car.rb.velocity = car.tf.forward * 150f;
        Host.Frame();
        ParticleSystem ps = jet.GetComponent<ParticleSystem>();
        // At 150 units/s, emission is capped at 100 and the size at 100 × 0.03 = 3, while the
        // start speed is capped at 120 rather than following the rate.
        Assert.Equal(100f, ps.emissionRate);
        Assert.Equal(3f, ps.startSize);
        Assert.Equal(120f, ps.startSpeed);

        // Once the player has lost 200 health, the flare and halo switch off after a frame.
        car.addHealth(-200f);
        Host.Frame();
        Assert.False(jet.GetComponent<LensFlare>().enabled);
        Assert.False(jet.GetComponent<Halo>().enabled);
    }

    // 27. Aiming reticle
    static GameObject LoadReticleLevel(bool crates)
    {
        GameObject reticle = null;
        LoadLevel(() =>
        {
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            // The camera looks down at the origin from 50 up and 50 back.
            cam.transform.position = new Vector3(0f, 50f, -50f);
            cam.transform.LookAt(Vector3.zero);
            Levels.Box("ground", new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f));
            if (crates)
            {
                Levels.Box("crate", new Vector3(0f, 2f, 0f), new Vector3(4f, 4f, 4f));
                Levels.Box("crate", new Vector3(100f, 2f, 0f), new Vector3(4f, 4f, 4f));
            }
            reticle = new GameObject("Reticle");
            // The reticle starts far off so that a move onto the ground is visible.
            reticle.transform.position = new Vector3(99f, 99f, 99f);
            reticle.AddComponent<ReticleMovement>();
        });
        // The mouse is at the 1024 × 768 screen centre, so the ray meets the ground at the origin.
        Input.mousePosition = new Vector3(512f, 384f, 0f);
        return reticle;
    }

    [Fact]
    public void TheReticleSitsWhereTheMouseMeetsTheGround()
    {
        GameObject reticle = LoadReticleLevel(false);
        Host.Frame();
        // The reticle sits 5 units above the hit point.
        Assert.Equal(new Vector3(0f, 5f, 0f), reticle.transform.position);
        Input.mousePosition = new Vector3(700f, 384f, 0f);
        Host.Frame();
        Vector3 p = reticle.transform.position;
        // Moving the mouse right shifts the hit to positive x at the same height.
        Assert.True(p.x > 1f && p.y == 5f, p.ToString());
    }

    [Fact]
    public void TheReticleLooksPastOtherObjectsAndStaysPutOffTheGround()
    {
        GameObject reticle = LoadReticleLevel(true);
        Host.Frame();
        // The 4-unit crate at the origin is passed through; the reticle still sits 5 above the
        // ground, not above the crate's top.
        Assert.Equal(new Vector3(0f, 5f, 0f), reticle.transform.position);
        // Only the camera's position moves, so the ray now meets the crate at x 100, past the
        // 40-wide ground, and with no ground hit the reticle keeps its last position.
        Camera.main.transform.position = new Vector3(100f, 50f, -50f);
        Host.Frame();
        Assert.Equal(new Vector3(0f, 5f, 0f), reticle.transform.position);
    }
}
