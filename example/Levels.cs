// The host's part: the levels Splash (0) and SkyRace (1) as the game's scenes would hold them,
// with blank art (empty objects and plain boxes), and the prefabs in Resources.
using UnityEngine;

/// <summary>
/// BuildSplash, BuildSkyRace and BuildCarPrefab are passed as delegates, so none of them runs here.
/// The levels are added in the order Splash, then SkyRace, after Host.Reset.
/// </summary>
public static class Levels
{
    public static void Register()
    {
        Host.Reset();
        Host.AddLevel("Splash", BuildSplash);
        Host.AddLevel("SkyRace", BuildSkyRace);
        // Building Car1 also registers the mgProjectile prefab (see BuildCarPrefab), so the
        // projectile prefab is added only when Car1 is built.
        Host.AddPrefab("Car1", BuildCarPrefab);
    }

    static void BuildSplash()
    {
        GameObject manager = new GameObject("InitLevelManager");
        manager.AddComponent<InitLevelManager>().splash = new Texture2D(2048, 1024) { name = "splash" };
    }

    /// <summary>
    /// The parent is set before localPosition, so the offset is relative to the parent. For
    /// example, the second light sits at (0, 2, 0) from the Stoplight's origin.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPos)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPos;
        return child;
    }

    /// <summary>
    /// A primitive cube is one unit on each side, so localScale gives the size in world units while
    /// the box has no parent. The position is in world space.
    /// </summary>
    public static GameObject Box(string name, Vector3 pos, Vector3 size)
    {
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.name = name;
        box.transform.position = pos;
        box.transform.localScale = size;
        return box;
    }

    static void BuildSkyRace()
    {
        GameObject clock = new GameObject("Clock");
        TextMesh clockTxt = clock.AddComponent<TextMesh>();

        GameObject finishBox = Box("FinishBox", new Vector3(-17f, 222f, -1808f), new Vector3(60f, 10f, 4f));
        // As a trigger, the box lets cars drive through it. Its only child, Fireworks, starts
        // inactive, and FinishBox.finish switches on every child.
        finishBox.collider.isTrigger = true;
        Child(finishBox, "Fireworks", Vector3.zero).SetActive(false);

        // The road is 1 high, centred at y 219.5, so its top is at y 220. It spans z -2150 to
        // -1650, which covers the finish box at z -1808. That box is 10 high at y 222, so it
        // reaches from y 217 to 227 and stands across the road surface.
        Box("Collider_Road", new Vector3(-17f, 219.5f, -1900f), new Vector3(200f, 1f, 500f));

        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        // Game, CarCam and Camera share the camera object. Game gets its camera script, clock
        // text, finish box and aim texture assigned here directly.
        Game game = cam.AddComponent<Game>();
        game.cam = cam.AddComponent<CarCam>();
        game.clockTxt = clockTxt;
        game.finishBox = finishBox.AddComponent<FinishBox>();
        game.targetAim = new Texture2D(32, 32) { name = "targetAim" };

        GameObject stoplightObj = new GameObject("Stoplight");
        Stoplight stoplight = stoplightObj.AddComponent<Stoplight>();
        stoplight.flagGirl = Child(stoplightObj, "FlagGirl", Vector3.zero);
        stoplight.flagGirl.SetActive(false);
        // Three lights named Light1 to Light3 are stacked 2 units apart (y 0, 2, 4). They are all
        // inactive, so Stoplight.startCountdown can turn them on one at a time.
        stoplight.lights = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            stoplight.lights[i] = Child(stoplightObj, "Light" + (i + 1), new Vector3(0f, i * 2f, 0f));
            stoplight.lights[i].SetActive(false);
        }

        GameObject photon = new GameObject("Photon");
        GameManagerRace manager = photon.AddComponent<GameManagerRace>();
        manager.stoplight = stoplight;
        // The only player car offered is the Car component of the Car1 prefab loaded from
        // Resources.
        manager.playerPrefabs = new Car[] { ((GameObject)Resources.Load("Car1")).GetComponent<Car>() };
        manager.customSkin = new GUISkin();
        // Apart from these three named custom styles, the skin is blank.
        manager.customSkin.customStyles = new GUIStyle[] {
            new GUIStyle { name = "headerBig" }, new GUIStyle { name = "header" }, new GUIStyle { name = "huge" } };
        manager.bgResultsRace = new Texture2D(600, 400) { name = "bgResultsRace" };
        photon.AddComponent<ChatVik>();
    }

    /// <summary>
    /// The shot is a 0.3 x 0.3 x 0.6 box. With gravity off, it keeps the straight-line velocity
    /// that WeaponLauncher.Shoot gives it.
    /// </summary>
    static GameObject BuildProjectilePrefab()
    {
        GameObject projectile = Box("mgProjectile", Vector3.zero, new Vector3(0.3f, 0.3f, 0.6f));
        projectile.AddComponent<Rigidbody>().useGravity = false;
        mgProjectile shot = projectile.AddComponent<mgProjectile>();
        shot.explodeDistThresh = 10f;
        // the team-coloured trails a shot switches on when fired (mgProjectile.fire)
        shot.redFX = Child(projectile, "redFX", Vector3.zero);
        shot.redFX.AddComponent<MeshRenderer>();
        shot.redFX.SetActive(false);
        shot.blueFX = Child(projectile, "blueFX", Vector3.zero);
        shot.blueFX.AddComponent<MeshRenderer>();
        shot.blueFX.SetActive(false);
        return projectile;
    }

    static GameObject BuildCarPrefab()
    {
        // The projectile is registered while Car1 is being built. The GameObject returned here
        // becomes the launcher's Missile further down.
        GameObject projectile = Host.AddPrefab("mgProjectile", BuildProjectilePrefab);

        GameObject car = new GameObject("Car1");
        Rigidbody rb = car.AddComponent<Rigidbody>();
        rb.mass = 1000f;
        Car c = car.AddComponent<Car>();
        c.type = "car";
        c.carName = "Car1";
        c.isPlayer = true;
        car.AddComponent<NetCar>();
        car.AddComponent<PhotonView>();
        car.AddComponent<SoundController>();
        car.AddComponent<CrashController>();

        // The body's collider sits on a child, as the game's car models hold them: mgGun tags its
        // car's colliders "ignoreAim", which must not retag the car itself (Player/Enemy).
        GameObject bodyObj = Child(car, "Body", Vector3.zero);
        bodyObj.AddComponent<MeshRenderer>();
        // The body box is 2 wide, 0.8 high and 4 long. Its centre is raised 0.8, so it spans y 0.4
        // to 1.2 and z -2 to 2 from the car's origin.
        BoxCollider body = bodyObj.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.8f, 0f);
        body.size = new Vector3(2f, 0.8f, 4f);
        GameObject nametag = Child(car, "Nametag", new Vector3(0f, 3f, 0f));
        nametag.AddComponent<TextMesh>();
        nametag.AddComponent<Nametag>();
        GameObject healthBar = Child(car, "HealthBar", new Vector3(0f, 2.5f, 0f));
        Child(healthBar, "HealthGreen", Vector3.zero).AddComponent<MeshRenderer>();

        // The gun is 1.5 up and 2.5 forward, which puts it just ahead of the body's front face at
        // z 2.
        GameObject gun = Child(car, "gun", new Vector3(0f, 1.5f, 2.5f));
        mgGun mg = gun.AddComponent<mgGun>();
        WeaponLauncher launcher = gun.AddComponent<WeaponLauncher>();
        launcher.Missile = projectile;
        mg.weapons = new WeaponLauncher[] { launcher };

        GameObject template = Child(car, "WheelTemplate", Vector3.zero);
        // Car gets this single template as wheelCollider. The four wheel objects below carry only
        // transforms and tire renderers.
        WheelCollider wc = template.AddComponent<WheelCollider>();
        wc.radius = 0.4f;
        wc.suspensionDistance = 0.3f;
        wc.suspensionSpring = new JointSpring { spring = 5000f };
        c.wheelCollider = wc;
        string[] names = { "WheelFL", "WheelFR", "WheelBL", "WheelBR" };
        Transform[] wheels = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // An even index puts the wheel on the left (x -1), and i < 2 puts it at the front (z
            // 1.5). So i 0 gives WheelFL at (-1, 0.3, 1.5) and i 3 gives WheelBR at (1, 0.3,
            // -1.5), matching the order of names.
            GameObject wheel = Child(car, names[i], new Vector3(i % 2 == 0 ? -1f : 1f, 0.3f, i < 2 ? 1.5f : -1.5f));
            Child(wheel, "Tire", Vector3.zero).AddComponent<MeshRenderer>();
            wheels[i] = wheel.transform;
        }
        c.WheelFL = wheels[0].gameObject;
        c.WheelFR = wheels[1].gameObject;
        c.WheelBL = wheels[2].gameObject;
        c.WheelBR = wheels[3].gameObject;
        // frontWheels and rearWheels hold the same transforms as WheelFL to WheelBR.
        c.frontWheels = new Transform[] { wheels[0], wheels[1] };
        c.rearWheels = new Transform[] { wheels[2], wheels[3] };
        return car;
    }
}
