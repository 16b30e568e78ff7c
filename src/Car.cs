/*
 * Drives one car, tank, jet or boat, whether the local player, a path-following AI, a networked
 * car or a pickup. Awake finds the Game, camera and child objects, and Start builds wheels, gears,
 * skidmarks and lights for the type, filling the wheels array that Main allocates. Update turns
 * keys or the race path into throttle, steer and turbo, and handles stuck, flip and drowning.
 * FixedUpdate settles grounding and buoyancy, then applies power, thrust and steering to the
 * rigidbody. Damage flows through addHealth to explode, then after a countdown to revive and
 * gotoCheckpoint, while triggers drive laps and arena flags and SendMessage informs sibling
 * components.
 */
using System.Collections;

[System.SerializableAttribute()]
public class Car : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Squared cosine between the nose and the direction of travel, from 0 when sliding sideways to
    /// 1 when moving straight along the nose. CalculateAerodynamicEffect writes it, and
    /// CalculateJetForces reads it for lift in the same step.
    /// </summary>
    private float aeroFactor;
    /// <summary>
    /// Scales how quickly velocity is bent toward the nose. At 50 forward with aeroFactor 1 and a
    /// 0.02 s step, the lerp weight is 50 × 0.02 × 0.02 = 0.02 per step.
    /// </summary>
    private float aerodynamicEffect = 0.02f;
    /// <summary>
    /// Forward speed at which the extra lift term in CalculateJetForces reaches zero. It is the
    /// first argument of the InverseLerp there.
    /// </summary>
    private float zeroLiftSpeed = 1f;
    private float lift = 0.002f;
    /// <summary>
    /// Multiplies the whole jet force, thrust plus lift, before AddForce. With jetThrottle 1 and no
    /// lift, the push along the nose is 1000.
    /// </summary>
    public float jetLiftCoef = 1000f;
    /// <summary>
    /// A float used as the per-wheel index in UpdateWheelGraphics and cast to int for skidmarkTime.
    /// SetupWheelColliders declares a local of the same name, which hides this field there.
    /// </summary>
    public float wheelCount;
    /// <summary>
    /// Set by the first assignUpgrades call. Every later call sees it and returns before changing
    /// any stat.
    /// </summary>
    System.Boolean uAssigned;
    /// <summary>
    /// The scene's Game, looked up in Awake. Update and FixedUpdate return at once while it is
    /// null, and most other methods dereference it without a check.
    /// </summary>
    Game g;
    /// <summary>
    /// Set nowhere in this class, and read nowhere in it either.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean isAdmin;
    /// <summary>
    /// Selects keyboard and mouse control, continuous collision, skidmarks and the camera moves.
    /// insertPlayer and ejectPlayer switch it at run time.
    /// </summary>
    public System.Boolean isPlayer;
    /// <summary>
    /// Recomputed by assignIsEnemy from the team names. While set, damage makes the nametag show
    /// its enemy tag.
    /// </summary>
    public System.Boolean isEnemy;
    /// <summary>
    /// Pickups get the PickUpCar tag, never count as in the car in Awake, and may look up the turbo
    /// meter like the player does.
    /// </summary>
    public System.Boolean isPickUp;
    /// <summary>
    /// Chooses the behavior branch throughout: "car", "tank", "jet" or "boat". Any other value gets
    /// no wheel setup in Start and no skidmarks.
    /// </summary>
    public string type = "car";
    public string carName = string.Empty;
    /// <summary>
    /// Also picks the Resources material that assignTeam loads when a renderer has no ColorMe
    /// material. The value 4 lowers maxAngVel in Start.
    /// </summary>
    public int carTypeNum = 1;
    public System.Boolean canGrabFlag = true;
    /// <summary>
    /// When set, the vertical axis only nudges jetThrottle and the throttle follows it. The jet's
    /// Space and C vertical boosts are also turned off.
    /// </summary>
    public System.Boolean isThrustAlwaysOn;
    /// <summary>
    /// Raises waterY by 5 in Start, lets a car drive and float on water in FixedUpdate, and adds
    /// the wake graphics in Update.
    /// </summary>
    public System.Boolean hasFloatTires;
    public int xpEarnedForDeath = 50;
    public System.Boolean jumpEnabled = true;
    public System.Boolean turboEnabled = true;
    public System.Boolean headlightsEnabled = true;
    /// <summary>
    /// Top speed that feeds SetupGears through assignTopSpeed. EvaluateSpeedToTurn also uses half
    /// of it as the speed where steering tightens to minimumTurn.
    /// </summary>
    public float topSpeed = 120;
    /// <summary>
    /// Multiplies driving power in ApplyThrottle but not the brake force. The AI code in Update
    /// recomputes it every frame, and assignTopSpeed sets it for jets.
    /// </summary>
    public float throttleCoef = 2f;
    public float turboJuiceBurnRate = 30f;
    public float turboJuiceRechargeRate = 5f;
    /// <summary>
    /// Power multiplier while turbo runs, for example 1.5 times and 3 times with super turbo. Turbo
    /// upgrades raise it.
    /// </summary>
    public float turboThrottleCoef = 1.5f;
    /// <summary>
    /// In this class it only sets the health bar width in LateUpdate, which is 1.5 / armorCoef: 1
    /// gives 1.5 and 0.5 gives 3. Shield upgrades lower it to no less than 0.5.
    /// </summary>
    public float armorCoef = 1f;
    /// <summary>
    /// Update heals half this value per second, so 1 restores 0.5 health per second. Each
    /// shield-recharge level adds 0.5, which is 0.25 more per second.
    /// </summary>
    public float healthRegenRate = 1f;
    /// <summary>
    /// Health lost per second while a car or jet is underwater. At 30, full health lasts about 3.3
    /// s submerged.
    /// </summary>
    public float waterDmg = 30f;
    /// <summary>
    /// Upward speed added by jump. For jets without always-on thrust it is instead applied per
    /// second while Space or C is held.
    /// </summary>
    public float pJumpForce = 30f;
    public float gun_rocket_firePower = 200f;
    public int gun_rocket_fireRate = 32;
    public float gun_cannon_firePower = 250f;
    public float gun_cannon_fireRate = 70f;
    /// <summary>
    /// Template collider. SetupWheel copies its spring, mass, radius, center, suspension distance
    /// and friction into a new collider per wheel, and leaves the wheel without a collider when
    /// this is unassigned.
    /// </summary>
    public UnityEngine.WheelCollider wheelCollider;
    /// <summary>
    /// Width passed to Skidmarks.AddSkidMark for each mark.
    /// </summary>
    public float skidmarkWidth = 1f;
    /// <summary>
    /// Scales the yaw rate in ApplySteering, the tank's fixed turn rate and the boat's direct yaw
    /// speed in FixedUpdate.
    /// </summary>
    public float handlingCoef = 1f;
    /// <summary>
    /// Steering angle in degrees given to the front wheel graphics at full steer, and the turn
    /// limit at rest in EvaluateSpeedToTurn.
    /// </summary>
    public int maximumTurn = 15;
    /// <summary>
    /// Turn limit in EvaluateSpeedToTurn at or above half of topSpeed.
    /// </summary>
    public int minimumTurn = 10;
    public UnityEngine.Vector3 flagPos = new UnityEngine.Vector3(-0.2407185f, 1.113588f, 1.941305f);
    private float turnSpeed;
    /// <summary>
    /// Renderers tinted by assignTeam. Materials whose names begin with ColorMe get the team color,
    /// and otherwise the whole material is replaced.
    /// </summary>
    public UnityEngine.MeshRenderer[] colorRenderers;
    /// <summary>
    /// Set by initPos when a dbcarpos object exists. It holds getPathNum at 0, and resetToTrack
    /// then uses startTrans.
    /// </summary>
    System.Boolean dbMode;
    /// <summary>
    /// Base AI speed factor. setID raises it by ID and unlock level, and Update subtracts a share
    /// of the turn before clamping the result.
    /// </summary>
    private float enemySpeedCoef = 0.35f;
    /// <summary>
    /// Gain from heading error to steer for the AI. A target 18° off (turn 0.1) gives steer 0.5.
    /// </summary>
    private float enemySteerCoef = 5f;
    /// <summary>
    /// How much AI throttleCoef drops per unit of heading error. At turn 0.1, 0.12 is taken off.
    /// </summary>
    private float enemySlowTurnsCoef = 1.2f;
    /// <summary>
    /// Once set, Update zeroes throttle and steer, holds the handbrake and cuts turbo, and
    /// addHealth ignores all changes.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean enemyIsFinished;
    /// <summary>
    /// Strength of the torque in ApplySteering that pushes pitch and roll back toward level.
    /// </summary>
    private float pUprightSpringCoef = 8;
    public int surfaceIndex;
    /// <summary>
    /// Starts at 1. newLap increments it, and going past g.totalLaps finishes the race.
    /// </summary>
    public int pCurLap = 1;
    /// <summary>
    /// Index into Game.paths.points of the point the car is tracked at. getPathNum moves it by one
    /// step at a time, and resetToTrack steps it back.
    /// </summary>
    public int pCurPathNum;
    /// <summary>
    /// Forward path steps made this lap. newLap clears it, and the finish checks compare it against
    /// the number of points.
    /// </summary>
    public int pcPathsMetCurLap;
    /// <summary>
    /// The AI steers toward this path point. updatePathPos recomputes it whenever pCurPathNum
    /// changes.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public int pGoalPathNum = 5;
    System.Boolean pFinished;
    public float topMph;
    /// <summary>
    /// The turbo meter bubbles object, slid along local z to show juice. For the player or a
    /// pickup, Awake finds it under the camera's speedometer if it is not assigned.
    /// </summary>
    public UnityEngine.GameObject turboMeter;
    /// <summary>
    /// Distance the bubbles travel between full and empty. Speedometer version 2 forces it to 5
    /// every frame.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public int turboMeterZ = 7;
    /// <summary>
    /// Turbo fuel from 0 to 100. It burns while turbo runs, recharges while it is off, and revive
    /// and the speed decal refill it to 100.
    /// </summary>
    private float turboJuice = 100;
    /// <summary>
    /// Turbo request for networked cars that are not bots, copied into canTurbo in Update.
    /// </summary>
    public System.Boolean muTurboActive;
    /// <summary>
    /// Optional child named HealthBar. Its HealthGreen child is scaled in y to health/100, so 40
    /// health gives 0.4.
    /// </summary>
    UnityEngine.GameObject healthBar;
    UnityEngine.Transform healthBarGreenTF;
    /// <summary>
    /// Kept at or below 100 by addHealth. Reaching 0 or less explodes the car.
    /// </summary>
    public float health = 100;
    /// <summary>
    /// Frames left to show the health bar. addHealth sets it, and LateUpdate counts it down and
    /// hides the bar at 0.
    /// </summary>
    private int cShowHealth;
    /// <summary>
    /// Frames until a dead car revives and moves to a checkpoint. explode sets it, and Update
    /// counts it down while the car is inactive.
    /// </summary>
    private int cGotoCheckpoint;
    /// <summary>
    /// Frames the car stays parked at y = 999999. explode sets it to 120 for networked non-player
    /// cars.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public int cHideMe;
    /// <summary>
    /// False from explode until revive. Dead cars skip control, take no damage, and only drift with
    /// damped horizontal speed.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean isActive = true;
    /// <summary>
    /// Consecutive frames with the car more than 4 below waterY. A value of 1 marks the frame of
    /// entry.
    /// </summary>
    private int isUnderWater;
    /// <summary>
    /// Consecutive fixed steps below waterY, outside underwater tunnels. Nonzero means on water for
    /// buoyancy, boat driving and the wake.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public int isOnWater;
    private int maxDistToTrack = Game.maxDistToTrack;
    public UnityEngine.AudioClip snd_Splash;
    public UnityEngine.AudioClip snd_Explode;
    public UnityEngine.AudioClip snd_Jump;
    public UnityEngine.AudioClip snd_Boost;
    public UnityEngine.AudioClip snd_ThrustPowerdown;
    public UnityEngine.AudioClip snd_Ignition;
    /// <summary>
    /// General sound source for splash, jump, explosion and ignition. Start creates it, so calls
    /// made before Start find it null.
    /// </summary>
    UnityEngine.AudioSource snd;
    /// <summary>
    /// Separate source for turbo boost and power-down, so Stop here does not touch snd.
    /// </summary>
    UnityEngine.AudioSource sndBoost;
    public UnityEngine.GameObject fx_explode;
    /// <summary>
    /// Prefab thrown once from each wheel graphic by explode, only when the car is not underwater.
    /// </summary>
    public UnityEngine.Rigidbody BlastTire;
    /// <summary>
    /// Debris prefabs that explode spawns about 2 units around a point 1 above the car.
    /// </summary>
    public UnityEngine.GameObject[] blastObjs;
    /// <summary>
    /// Size of the random push on each debris piece. At 0, explode skips every push, including the
    /// outward push and inherited velocity.
    /// </summary>
    public float blastObjRndForce = 1000;
    /// <summary>
    /// Empty until Start fills it with the four wheel graphics. explode throws a BlastTire from
    /// each entry.
    /// </summary>
    object[] wheelObjs = new object[0];
    public UnityEngine.GameObject fx_splash;
    public UnityEngine.GameObject fx_spark;
    public UnityEngine.GameObject fx_collide1;
    public UnityEngine.GameObject WheelFL;
    public UnityEngine.GameObject WheelFR;
    public UnityEngine.GameObject WheelBL;
    public UnityEngine.GameObject WheelBR;
    public UnityEngine.Light TailLightL;
    public UnityEngine.Light TailLightR;
    public UnityEngine.Light[] TurboDustLights;
    /// <summary>
    /// Fixed steps left before another jump is allowed. jump sets it, and FixedUpdate counts it
    /// down.
    /// </summary>
    private int cJumpLock;
    /// <summary>
    /// The car's Rigidbody. Awake gets it only when carTypeNum is above 0, so it stays null for
    /// carTypeNum 0.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public UnityEngine.Rigidbody rb;
    /// <summary>
    /// Rigidbody velocity in local space, where z is forward speed and x is sideways speed.
    /// FixedUpdate refreshes it, and Update passes the last value to the wheel and wake graphics.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public UnityEngine.Vector3 relativeVelocity = UnityEngine.Vector3.zero;
    /// <summary>
    /// Cached transform, set in Awake.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public UnityEngine.Transform tf;
    [UnityEngine.HideInInspector()]
    public UnityEngine.Vector3 aimPos;
    public UnityEngine.GameObject TurboDust;
    /// <summary>
    /// Suspension distance copied from the template in SetupWheel. explode sets every collider's
    /// suspension to 0, and revive restores this value.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float suspensionRange;
    /// <summary>
    /// Per-second rate at which an airborne wheel graphic eases toward half the suspension distance
    /// below its collider.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float wheelGraphicPosLerpCoef = 0.1f;
    /// <summary>
    /// Spin limit in radians per second. Above it, FixedUpdate halves the angular velocity each
    /// step. Cars with carTypeNum 4 use 1.6 and tanks use 1.2.
    /// </summary>
    private float maxAngVel = 2;
    public int maxAng = 45;
    private float handBrakeAngSlipCoef = 1.3f;
    public float handBrakeForwardThrottleCoef = 0.6f;
    public UnityEngine.Vector3 dragMultiplier = new UnityEngine.Vector3(2, 5, 1);
    /// <summary>
    /// Drive input from −1 to 1. Keys, the AI or jetThrottle set it, and active turbo forces 1.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float throttle;
    /// <summary>
    /// Steering from −1 to 1 for players. The AI writes turn × enemySteerCoef unclamped, so sharp
    /// AI turns can exceed 1.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float steer;
    /// <summary>
    /// Set by CheckHandbrake on reverse throttle or freeze, and by finishing. While moving forward
    /// it freezes the drive wheel graphics and switches skid slip to forward slip.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean handbrake;
    /// <summary>
    /// Whether turbo was wanted this frame. The release branch uses it so the power-down sound
    /// plays only when turbo was actually running.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean pressingTurbo;
    /// <summary>
    /// Whether boost is applied. It needs more than 20 juice to start, runs until juice or the
    /// request ends, and forces full throttle and the TurboDust graphic.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean turboActive;
    /// <summary>
    /// Optional marker whose local position becomes the rigidbody center of mass in Start.
    /// </summary>
    public UnityEngine.Transform centerOfMass;
    /// <summary>
    /// Each entry becomes a steer wheel under a new steer column in SetupWheel. Front wheels fill
    /// the first slots of wheels.
    /// </summary>
    public UnityEngine.Transform[] frontWheels;
    /// <summary>
    /// Each entry becomes a drive wheel, placed after the front wheels in wheels.
    /// </summary>
    public UnityEngine.Transform[] rearWheels;
    /// <summary>
    /// One CarWheel per wheel. Main sizes it, and Start fills it by type, with an empty array for
    /// boats.
    /// </summary>
    CarWheel[] wheels;
    /// <summary>
    /// Grounded wheel count from the latest FixedUpdate. Boats report 4 on water and 0 off it.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public int wheelsOnGround = 0;
    UnityEngine.WheelFrictionCurve wfc;
    /// <summary>
    /// Gear count for SetupGears. It must be at least 1.
    /// </summary>
    public int numberOfGears = 5;
    /// <summary>
    /// Seconds upside down in the air before FlipCar runs.
    /// </summary>
    private float resetTime = 2f;
    private float resetTimer;
    /// <summary>
    /// Power cap per gear, built by SetupGears as gear speed squared times the top-speed ratio.
    /// </summary>
    float[] engineForceValues;
    /// <summary>
    /// Cumulative speed limit per gear, built by SetupGears.
    /// </summary>
    float[] gearSpeeds;
    int currentGear = 0;
    /// <summary>
    /// Built-up drive force per unit mass. CalculateEnginePower raises or bleeds it, and
    /// ApplyThrottle multiplies it by mass and throttle sign.
    /// </summary>
    float currentEnginePower = 0f;
    public float handbrakeXDragFactor = 0.5f;
    public float initialDragMultiplierX = 10;
    float handbrakeTime = 0f;
    float handbrakeTimer = 1f;
    /// <summary>
    /// Ground-specific skidmark prefabs. Awake picks one by g.groundType for the player only.
    /// </summary>
    public Skidmarks skidmarks_Snow;
    public Skidmarks skidmarks_Dirt;
    public Skidmarks skidmarks_Street;
    /// <summary>
    /// Starts as the chosen prefab. SetUpSkidmarks replaces it with a scene instance for the player
    /// and clears it for everyone else.
    /// </summary>
    Skidmarks skidmarks;
    /// <summary>
    /// Particle emitter in the skidmark instance's children. It makes the smoke in
    /// UpdateWheelGraphics.
    /// </summary>
    UnityEngine.ParticleEmitter skidSmoke;
    /// <summary>
    /// Seconds gathered per wheel since the last skid sample. It has four entries, so skidmarks
    /// assume at most four wheels.
    /// </summary>
    public float[] skidmarkTime;
    /// <summary>
    /// Sideways ground speed that must be passed before tire smoke appears.
    /// </summary>
    public int skidThresh = 20;
    /// <summary>
    /// Slip above this value, on top of skidThresh, also draws marks and plays the skid sound.
    /// </summary>
    public int skidmarksThresh = 15;
    /// <summary>
    /// Found in Awake and initialized only while the car is in use. It receives skid intensity from
    /// UpdateWheelGraphics.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public SoundController sound;
    /// <summary>
    /// Recomputed each FixedUpdate by type. It is false for jets while the options menu is open and
    /// when not in the car.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean canSteer;
    System.Boolean canDrive;
    System.Boolean isFloating;
    System.Boolean superTurboActive;
    /// <summary>
    /// Nonzero means frozen, where inputs are zeroed, turbo is off and health cannot change.
    /// startFreezeMode and finishLine set 999999, and stopFreezeMode clears it.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public int cFreezeMode;
    private float wallFrictCoef = 0.98f;
    private int cStuckframes;
    /// <summary>
    /// A bare scene object holding the spawn pose. resetToTrack falls back to it in arena mode, in
    /// dbMode or without a path.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public UnityEngine.Transform startTrans;
    /// <summary>
    /// Prefab dropped by UpdateBoatGraphics to draw the wake.
    /// </summary>
    public WakeSeg wakeSeg;
    /// <summary>
    /// Wake spray objects found by name in Awake. UpdateBoatGraphics needs the left and right pair,
    /// and the back pair is optional.
    /// </summary>
    UnityEngine.GameObject wakeSprayL;
    UnityEngine.GameObject wakeSprayR;
    UnityEngine.GameObject wakeSprayLB;
    UnityEngine.GameObject wakeSprayRB;
    /// <summary>
    /// Height used for water checks. It stays 0 on levels without water and is raised for boats and
    /// float tires.
    /// </summary>
    private float waterY;
    /// <summary>
    /// Where the last wake segment was dropped, compared against the current position for spacing.
    /// </summary>
    UnityEngine.Vector3 prevWakeSegPos = UnityEngine.Vector3.zero;
    public int rocketDmg;
    /// <summary>
    /// Team color name. assignTeam treats "blue" as blue and any other value as the red side.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public string teamName = string.Empty;
    /// <summary>
    /// The opposing team, derived in assignTeam. A flag whose object name matches it can be
    /// grabbed.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public string enemyTeamName = string.Empty;
    /// <summary>
    /// Flag this car carries in arena mode. grabFlag sets it, and captureFlag or explode clears it.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public Flag flagAttached;
    /// <summary>
    /// Set when the car dies carrying a flag, and cleared by revive.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean killedHoldingFlag;
    public string nameID = "Guest";
    public string nickname = "Unnamed";
    /// <summary>
    /// Networked enemies are excluded from underwater damage and push in Update.
    /// </summary>
    public System.Boolean isNetEnemy;
    /// <summary>
    /// AI index set by setID, which also raises the AI speed factor.
    /// </summary>
    public int enemyID;
    public int curXPLevel;
    /// <summary>
    /// Written each FixedUpdate before the carTypeNum 0 return, so it is valid for every vehicle.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean isInFront;
    /// <summary>
    /// Distance to the main camera. It gates optimization above Game.playerOptimizeDist and
    /// skidmarks within 300.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float distToCam;
    /// <summary>
    /// True while a non-player car shows its proxy mesh. Update then skips wheel and wake graphics.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean optimized;
    [UnityEngine.HideInInspector()]
    public UnityEngine.Vector2 screenPos;
    UnityEngine.Transform proxyVis;
    UnityEngine.Transform carVis;
    UnityEngine.Transform gunVis;
    public UnityEngine.GameObject[] hideOnDeathObjs;
    /// <summary>
    /// The CarCam found in Awake, used to reach the speedometer's turbo meter.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public CarCam carCam;
    /// <summary>
    /// The checkpoint used last. gotoCheckpoint skips it so repeated resets move the car on.
    /// </summary>
    UnityEngine.GameObject prevRespawnObj;
    /// <summary>
    /// Time of the last accepted multiplayer reset, used for the 10-second cooldown.
    /// </summary>
    private float prevSuicideTime;
    /// <summary>
    /// Seconds left in a multiplayer reset countdown. FixedUpdate drains it and health, and explode
    /// cancels it.
    /// </summary>
    private float cCommitingSuicide;
    /// <summary>
    /// Time of the last frame any key was held, for the player only.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float timeOfLastActivity;
    [UnityEngine.HideInInspector()]
    public int xpEarned;
    [UnityEngine.HideInInspector()]
    public int flagsWon;
    [UnityEngine.HideInInspector()]
    public int killsWon;
    [UnityEngine.HideInInspector()]
    public System.Boolean addedMyHonorPoints;
    [UnityEngine.HideInInspector()]
    public int curXP;
    [UnityEngine.HideInInspector()]
    public int curLevel;
    [UnityEngine.HideInInspector()]
    public System.Boolean isInCar;
    /// <summary>
    /// Increases by the step time in every FixedUpdate that passes the guards.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float secsSinceKilled = 100;
    [UnityEngine.HideInInspector()]
    public float damageICaused;
    [UnityEngine.HideInInspector()]
    public float damageICausedSinceCapture;
    [UnityEngine.HideInInspector()]
    public int rankWon;
    [UnityEngine.HideInInspector()]
    public System.Double rankWonElapsedTime;
    /// <summary>
    /// Lets the car move during countdown, and makes triggers ignore the player.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean countdownFreeroamActive;
    /// <summary>
    /// Custom race spawn. initPos uses the zero vector as "none".
    /// </summary>
    [UnityEngine.HideInInspector()]
    public UnityEngine.Vector3 raceStartPos = new UnityEngine.Vector3(0, 0, 0);
    /// <summary>
    /// Nametag child found in Awake. assignTeam and damage to enemies call it without a null check.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public Nametag nametag;
    [UnityEngine.HideInInspector()]
    public System.Boolean isLockPlayerPos;
    /// <summary>
    /// Race bots use the path AI even in multiplayer, take collision damage and report a finish
    /// rank.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean isRaceBot;
    /// <summary>
    /// Bots use the AI turbo rule in multiplayer and keep gravity while optimized.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean isBot;
    /// <summary>
    /// Set and cleared by the CubeLoop enter and exit triggers.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public System.Boolean insideLoop;
    /// <summary>
    /// Rigidbody drag from Awake, restored by revive.
    /// </summary>
    private float originalDrag;
    UnityEngine.Vector3 startRBpos = UnityEngine.Vector3.zero;
    /// <summary>
    /// True between the player entering and leaving an AllowCutting trigger. getPathNum then
    /// searches ahead for the nearest point.
    /// </summary>
    System.Boolean insideAllowCutting;
    /// <summary>
    /// Gun damage level stored by assignUpgrades.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float damageUpgrade;
    /// <summary>
    /// Gun recharge level stored by assignUpgrades.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float rechargeUpgrade;
    public float jetAimYoffset = 35f;
    /// <summary>
    /// Time of the last showFire call.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float timeOfLastShowFire;
    /// <summary>
    /// Smoothed jet thrust from 0 to 1. With always-on thrust, throttle copies it, and
    /// ApplyThrottle scales jet power by it.
    /// </summary>
    [UnityEngine.HideInInspector()]
    public float jetThrottle;
    [UnityEngine.HideInInspector()]
    public float altitude;
    public virtual void Awake()
    {
        // Null when the scene has no Game. Update and FixedUpdate then return early, so the car
        // stays inert.
        g = UnityEngine.Object.FindObjectOfType(typeof(Game)) as Game;
        tf = transform;
        carCam = UnityEngine.Object.FindObjectOfType(typeof(CarCam)) as CarCam;
        // The Nametag child is optional here, but assignTeam and addHealth use nametag without
        // checking it.
        if (tf.Find("Nametag"))
        {
            nametag = tf.Find("Nametag").GetComponent(typeof(Nametag)) as Nametag;
        }
        // carTypeNum 0 has no rigidbody here. Code that uses rb checks carTypeNum first.
        if (carTypeNum > 0)
        {
            // Cars with carTypeNum above 0 must carry a Rigidbody, because its drag is read on the
            // next line.
            rb = GetComponent(typeof(UnityEngine.Rigidbody)) as UnityEngine.Rigidbody;
            originalDrag = rb.drag;
            if (!isPickUp)
            {
                // Pickups are never marked in-car here, but Update later copies the player's
                // isInCar into every car with carTypeNum above 0.
                isInCar = true;
            }
        }
        else
        {
            if (isPlayer)
            {
                // carTypeNum 0 locks the cursor for the player. There is no rigidbody to drive in
                // that case.
                UnityEngine.Screen.lockCursor = true;
            }
        }
        sound = transform.GetComponent(typeof(SoundController)) as SoundController;
        if (!sound)
        {
            UnityEngine.MonoBehaviour.print("Car WARNING: No SoundController attached!");
        }
        // The sound controller starts only for a car in use. insertPlayer calls init when a player
        // enters later.
        if (sound && isInCar)
        {
            sound.init();
        }
        else
        {
            UnityEngine.MonoBehaviour.print("Sound ignored!");
        }
        // Starts with the proxy hidden and the full body shown. FixedUpdate swaps them for distant
        // or behind-camera non-player cars.
        proxyVis = tf.FindChild("proxyVis");
        showChildren(proxyVis, false);
        carVis = tf.FindChild("Body");
        showChildren(carVis, true);
        if (tf.FindChild("gun"))
        {
            gunVis = tf.FindChild("gun").FindChild("GunVis");
        }
        if (gunVis)
        {
            showChildren(carVis, true);
        }
        // Only the player gets a skidmark prefab chosen by ground type. Other ground types leave
        // it unchanged, and SetUpSkidmarks clones whatever is there.
        if (isPlayer && g)
        {
            if (g.groundType == "street")
            {
                skidmarks = skidmarks_Street;
            }
            else
            {
                if (g.groundType == "dirt")
                {
                    skidmarks = skidmarks_Dirt;
                }
                else
                {
                    if (g.groundType == "snow")
                    {
                        skidmarks = skidmarks_Snow;
                    }
                }
            }
        }
        // Tags split pickups, the player and all others. Everything that is neither a pickup nor
        // the player is tagged Enemy.
        if (isPickUp)
        {
            gameObject.tag = "PickUpCar";
        }
        else
        {
            if (isPlayer)
            {
                gameObject.tag = "Player";
            }
            else
            {
                gameObject.tag = "Enemy";
            }
        }
        if (isPlayer || isPickUp)
        {
            // The path speedometer, Turbometer, TurbometerBubbles must be complete once
            // speedometer exists, because the later links are not checked.
            if (!turboMeter && carCam != null && carCam.transform.FindChild("speedometer"))
            {
                turboMeter = carCam.transform.FindChild("speedometer").transform.FindChild("Turbometer").transform.FindChild("TurbometerBubbles").gameObject;
            }
        }
        // wakeSprayR is looked up whenever wakeSprayL exists, and wakeSprayRB whenever wakeSprayLB
        // does, so the objects must come in pairs.
        if (tf.FindChild("wakeSprayL"))
        {
            wakeSprayL = tf.FindChild("wakeSprayL").gameObject;
            wakeSprayR = tf.FindChild("wakeSprayR").gameObject;
            if (tf.FindChild("wakeSprayLB"))
            {
                wakeSprayLB = tf.FindChild("wakeSprayLB").gameObject;
                wakeSprayRB = tf.FindChild("wakeSprayRB").gameObject;
            }
        }
        // The bar is optional. It stays hidden until damage shows it.
        if (tf.FindChild("HealthBar") != null)
        {
            healthBar = tf.FindChild("HealthBar").gameObject;
            healthBarGreenTF = healthBar.transform.FindChild("HealthGreen");
        }
    }

    public virtual void Start()
    {
        // Continuous collision only for the player, so a fast player car does not tunnel through
        // thin colliders.
        if (isPlayer && rb != null)
        {
            rb.collisionDetectionMode = UnityEngine.CollisionDetectionMode.Continuous;
        }
        // Two sources, so boost sounds can be stopped and replaced without affecting the other
        // effects.
        snd = gameObject.AddComponent(typeof(UnityEngine.AudioSource)) as UnityEngine.AudioSource;
        sndBoost = gameObject.AddComponent(typeof(UnityEngine.AudioSource)) as UnityEngine.AudioSource;

        // Without a water object, waterY stays 0 and water checks compare against height 0.
        if (g && g.water)
        {
            // Boats ride 0.4 above the water level. Float tires raise the level 5, so those cars
            // count as on water sooner.
            waterY = Game.waterY;
            if (type == "boat")
            {
                waterY += 0.4f;
            }
            else
            {
                if (hasFloatTires)
                {
                    waterY += 5;
                }
            }
        }
        // These four graphics are where tires are thrown when the car explodes.
        wheelObjs = new UnityEngine.GameObject[] { WheelFL, WheelFR, WheelBL, WheelBR };
        // Turbo dust starts hidden. Update shows it only while turbo is active.
        if (TurboDust != null)
        {
            showChildren(TurboDust, false);
        }
        // With headlights enabled, both lights come on. Non-player cars then keep only the left
        // light, moved to x 0 so one centered light stands in for the pair.
        if (headlightsEnabled && tf.FindChild("HeadlightL"))
        {
            tf.FindChild("HeadlightL").light.enabled = true;
            if (tf.FindChild("HeadlightR"))
            {
                tf.FindChild("HeadlightR").light.enabled = true;
            }
            if (!isPlayer)
            {
                if (tf.FindChild("HeadlightR"))
                {
                    tf.FindChild("HeadlightR").light.enabled = false;
                }
                UnityEngine.Vector3 localPosition = tf.FindChild("HeadlightL").light.transform.localPosition;
                localPosition.x = 0;
                tf.FindChild("HeadlightL").light.transform.localPosition = localPosition;
            }
        }
        else
        {
            if (tf.FindChild("HeadlightL"))
            {
                tf.FindChild("HeadlightL").light.enabled = false;
                if (tf.FindChild("HeadlightR"))
                {
                    tf.FindChild("HeadlightR").light.enabled = false;
                }
            }
        }
        // The type decides how wheels and skidmarks are built. The wheels array must already be
        // sized for the car, tank and jet branches.
        if (type == "car")
        {
            // carTypeNum 4 gets a lower spin limit, 1.6 instead of 2.
            if (carTypeNum == 4)
            {
                maxAngVel = 1.6f;
            }
            // Wheels are built from frontWheels then rearWheels before skidmarks, which need the
            // wheel count to fit skidmarkTime.
            SetupWheelColliders();
            SetUpSkidmarks();
        }
        else
        {
            // Tanks take their four colliders and graphics from fixed child names instead of
            // frontWheels and rearWheels. Each named child must exist.
            if (type == "tank")
            {
                maxAngVel = 1.2f;
                // Tanks reuse wheel 0's graphic as every wheel's tire graphic.
                wheels[0] = new CarWheel();
                // Collider and graphic for wheel 0, found by name. The other three tank wheels
                // follow the same pattern.
                wheels[0].collider = tf.FindChild("Collider_rolwheel_left_01").GetComponent(typeof(UnityEngine.WheelCollider)) as UnityEngine.WheelCollider;
                wheels[0].wheelGraphic = tf.FindChild("rolwheel_left_01");
                wheels[0].tireGraphic = wheels[0].wheelGraphic;
                wheels[1] = new CarWheel();
                wheels[1].collider = tf.FindChild("Collider_rolwheel_right_01").GetComponent(typeof(UnityEngine.WheelCollider)) as UnityEngine.WheelCollider;
                wheels[1].wheelGraphic = tf.FindChild("rolwheel_right_01");
                wheels[1].tireGraphic = wheels[0].wheelGraphic;
                wheels[2] = new CarWheel();
                wheels[2].collider = tf.FindChild("Collider_rolwheel_left_07").GetComponent(typeof(UnityEngine.WheelCollider)) as UnityEngine.WheelCollider;
                wheels[2].wheelGraphic = tf.FindChild("rolwheel_left_07");
                wheels[2].tireGraphic = wheels[0].wheelGraphic;
                wheels[3] = new CarWheel();
                wheels[3].collider = tf.FindChild("Collider_rolwheel_right_07").GetComponent(typeof(UnityEngine.WheelCollider)) as UnityEngine.WheelCollider;
                wheels[3].wheelGraphic = tf.FindChild("rolwheel_right_07");
                wheels[3].tireGraphic = wheels[0].wheelGraphic;
                SetUpSkidmarks();
            }
            else
            {
                // Jets use the same wheel setup as cars for their landing gear.
                if (type == "jet")
                {
                    SetupWheelColliders();
                    SetUpSkidmarks();
                }
                else
                {
                    if (type == "boat")
                    {
                        // Boats have no wheels. FixedUpdate gives them 4 or 0 wheelsOnGround from
                        // the water state.
                        wheels = new CarWheel[0];
                        skidmarks = null;
                        // The boat needs a child named proxy with a collider. Every water-tagged
                        // object that has a collider is excluded from it.
                        UnityEngine.GameObject[] objs = UnityEngine.GameObject.FindGameObjectsWithTag("water");
                        foreach (UnityEngine.GameObject obj in objs)
                        {
                            if (obj.collider)
                            {
                                // Boat proxies ignore water colliders so buoyancy forces can act
                                // instead.
                                UnityEngine.Physics.IgnoreCollision(transform.FindChild("proxy").collider, obj.collider);
                            }
                        }
                    }
                    else
                    {
                        // Any other type keeps the array Main allocated, unfilled, and gets no
                        // skidmarks.
                        skidmarks = null;
                    }
                }
            }
        }
        // This needs rb, so only cars with carTypeNum above 0 may set centerOfMass.
        if (centerOfMass != null)
        {
            rb.centerOfMass = centerOfMass.localPosition;
        }
        // Builds the gear tables from topSpeed. Jets also get their throttleCoef here.
        assignTopSpeed(topSpeed);
        initialDragMultiplierX = dragMultiplier.x;
        // Snapshot of the starting pose as a separate scene object. initPos replaces it later.
        startTrans = dupTrans(tf);
        if (type == "car")
        {
            // The physics cap is four times maxAngVel, so the halving in FixedUpdate does the
            // limiting.
            rb.SetMaxAngularVelocity(maxAngVel * 4);//*4 is a nick to ensure no capping
        }
        // The health bar stays hidden until addHealth shows it on damage.
        if (healthBar != null)
        {
            showChildren(healthBar, false);
        }
        // Tail lights act as brake lights. They stay off until CheckHandbrake or startFreezeMode
        // turns them on.
        if (TailLightL != null)
        {
            TailLightL.enabled = false;
            TailLightR.enabled = false;
        }
        // On play levels, places the main camera behind the player car at once.
        if (g && isPlayer && g.isPlayLevel)
        {
            moveCamToCar();
        }
    }

    /// <summary>
    /// Every top-speed change goes through here so the gear tables stay matched. assignUpgrades
    /// uses it after a speed upgrade.
    /// </summary>
    public virtual void assignTopSpeed(float newTopSpeed)
    {
        topSpeed = newTopSpeed;
        if (type == "jet")
        {
            // Jet throttle follows top speed: 120 gives 0.5 + 0.6 = 1.1.
            throttleCoef = 0.5f + (topSpeed / 200);
        }
        SetupGears();
    }

    /// <summary>
    /// AI speed rises 0.15 per ID and 0.1 per unlock level, capped at 2. Example: ID 2 at level 3
    /// gives 0.35 + 0.3 + 0.3 = 0.95.
    /// </summary>
    public virtual void setID(int num)
    {
        enemyID = num;
        enemySpeedCoef += enemyID * 0.15f;
        enemySpeedCoef += g.unlockLevel * 0.1f;
        if (enemySpeedCoef > 2f)
        {
            enemySpeedCoef = 2f;
        }
    }

    /// <summary>
    /// Creates a new scene object on every call. The returned transform keeps only position and
    /// rotation.
    /// </summary>
    public virtual UnityEngine.Transform dupTrans(UnityEngine.Transform origTF)
    {
        UnityEngine.Transform tmpTF = new UnityEngine.GameObject().transform;
        tmpTF.position = origTF.position;
        tmpTF.rotation = origTF.rotation;
        return tmpTF;
    }

    /// <summary>
    /// Makes this vehicle player-driven: sound starts, the ignition plays on snd, and the freeze is
    /// lifted.
    /// </summary>
    public virtual void insertPlayer()
    {
        isPlayer = true;
        optimized = false;
        sound.init();
        UnityEngine.MonoBehaviour.print("TODO: play ignition sound!");
        snd.PlayOneShot(snd_Ignition);
        stopFreezeMode();
    }

    /// <summary>
    /// Hands control back by clearing isPlayer and freezing the car, so it stops taking throttle
    /// and steer.
    /// </summary>
    public virtual void ejectPlayer()
    {
        isPlayer = false;
        UnityEngine.MonoBehaviour.print("ejectPlayer:  TODO: play engine power-down sound!");
        startFreezeMode();
    }

    /// <summary>
    /// Toggles renderers on the object and on children up to five levels deep. The Transform
    /// overload below reaches only three.
    /// </summary>
    public virtual void showChildren(UnityEngine.GameObject obj, System.Boolean @bool)
    {
        if (obj == null)
        {
            return;
        }
        if (obj.renderer)
        {
            obj.renderer.enabled = @bool;
        }
        for (int i = 0; i < obj.transform.GetChildCount(); i++)
        {
            UnityEngine.Transform kid = obj.transform.GetChild(i);
            if (kid.renderer)
            {
                kid.renderer.enabled = @bool;
            }
            for (int j = 0; j < kid.transform.GetChildCount(); j++)
            {
                UnityEngine.Transform kid2 = kid.transform.GetChild(j);
                if (kid2.renderer)
                {
                    kid2.renderer.enabled = @bool;
                }
                for (int k = 0; k < kid2.transform.GetChildCount(); k++)
                {
                    UnityEngine.Transform kid3 = kid2.transform.GetChild(k);
                    if (kid3.renderer)
                    {
                        kid3.renderer.enabled = @bool;
                    }
                    for (int l = 0; l < kid3.transform.GetChildCount(); l++)
                    {
                        UnityEngine.Transform kid4 = kid3.transform.GetChild(l);
                        if (kid4.renderer)
                        {
                            kid4.renderer.enabled = @bool;
                        }
                        for (int m = 0; m < kid4.transform.GetChildCount(); m++)
                        {
                            UnityEngine.Transform kid5 = kid4.transform.GetChild(m);
                            if (kid5.renderer)
                            {
                                kid5.renderer.enabled = @bool;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same toggling as the GameObject overload, for a Transform root. Awake passes proxyVis and
    /// carVis here.
    /// </summary>
    public virtual void showChildren(UnityEngine.Transform obj, System.Boolean @bool)
    {
        if (obj == null)
        {
            return;
        }
        if (obj.renderer)
        {
            obj.renderer.enabled = @bool;
        }
        for (int i = 0; i < obj.transform.GetChildCount(); i++)
        {
            UnityEngine.Transform kid = obj.transform.GetChild(i);
            if (kid.renderer)
            {
                kid.renderer.enabled = @bool;
            }
            for (int j = 0; j < kid.transform.GetChildCount(); j++)
            {
                UnityEngine.Transform kid2 = kid.transform.GetChild(j);
                if (kid2.renderer)
                {
                    kid2.renderer.enabled = @bool;
                }
                for (int k = 0; k < kid2.transform.GetChildCount(); k++)
                {
                    UnityEngine.Transform kid3 = kid2.transform.GetChild(k);
                    if (kid3.renderer)
                    {
                        kid3.renderer.enabled = @bool;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills wheels front first, then rear. The array needs at least frontWheels.Length +
    /// rearWheels.Length slots.
    /// </summary>
    public virtual void SetupWheelColliders()
    {
        int wheelCount = 0;
        foreach (UnityEngine.Transform t in frontWheels)
        {
            wheels[wheelCount] = SetupWheel(t, true);
            wheelCount++;
        }
        foreach (UnityEngine.Transform t in rearWheels)
        {
            wheels[wheelCount] = SetupWheel(t, false);
            wheelCount++;
        }
    }

    /// <summary>
    /// Sets both team names, tints or replaces the team materials, updates the nametag, decides
    /// enemy status against the player, and moves the car to its spawn.
    /// </summary>
    public virtual void assignTeam(string newTeamName)
    {
        teamName = newTeamName;
        if (teamName == "blue")
        {
            enemyTeamName = "red";
        }
        else
        {
            enemyTeamName = "blue";
        }
        foreach (UnityEngine.MeshRenderer renderer in colorRenderers)
        {
            System.Boolean found = false;
            foreach (UnityEngine.Material mat in renderer.materials)
            {
                // A material name must have at least seven characters, or Substring throws. Only
                // names starting with ColorMe are tinted.
                if (mat.name.Substring(0, 7) == "ColorMe")
                {
                    found = true;
                    if (teamName == "blue")
                    {
                        // Blue team cars get pure blue and red team cars pure red. Boats get
                        // softer shades with 0.4 in the other channels.
                        mat.color = UnityEngine.Color.blue;
                        if (type == "boat")
                        {
                            mat.color = new UnityEngine.Color(0.4f, 0.4f, 0.7f);
                        }
                    }
                    else
                    {
                        mat.color = UnityEngine.Color.red;
                        if (type == "boat")
                        {
                            mat.color = new UnityEngine.Color(0.7f, 0.4f, 0.4f);
                        }
                    }
                }
            }
            // With no ColorMe material, the whole material is replaced from Resources, for example
            // "car2blue" for carTypeNum 2 on blue.
            if (!found)
            {
                renderer.material = (UnityEngine.Material)UnityEngine.Resources.Load("car" + carTypeNum + newTeamName);
            }
        }
        // Needs the Nametag child. A car without one fails here.
        nametag.assignTeam(teamName);
        // Non-player cars decide enemy status only once the player exists.
        if (!isPlayer && g.player != null)
        {
            assignIsEnemy();
        }
        // Moving to spawn comes last, because the arena spawn depends on the team name just set.
        initPos();
    }

    public virtual void assignIsEnemy()
    {
        // Any car on a team other than the player's counts as an enemy, including when both names
        // are empty.
        isEnemy = teamName != g.player.teamName;
    }

    /// <summary>
    /// Picks a spawn by priority: a dbcarpos object, then the team spawnPos in arena mode, then the
    /// custom race position or path point 0. Jets are then moved to their air base.
    /// </summary>
    public virtual void initPos()
    {
        // A new scene object is made as the spawn holder. The arena branch replaces it with the
        // spawn object's own transform.
        UnityEngine.Transform spawnTF = new UnityEngine.GameObject().transform;
        // If a dbcarpos object exists, it overrides the spawn and sets dbMode, which fixes path
        // progress at 0.
        if (UnityEngine.GameObject.Find("dbcarpos"))
        {
            dbMode = true;
            spawnTF.transform.position = UnityEngine.GameObject.Find("dbcarpos").transform.position;
            spawnTF.transform.rotation = UnityEngine.GameObject.Find("dbcarpos").transform.rotation;
        }
        else
        {
            // Arena spawns come from an object named spawnPos_ plus the team. If it is missing,
            // the method returns before moving the car.
            if (Game.multiplayerMode == "arena")
            {
                if (!UnityEngine.GameObject.Find("spawnPos_" + teamName))
                {
                    UnityEngine.MonoBehaviour.print("initPos:WARNING:  no spawnPos_" + teamName + " found!  (ABORT)");
                    return;
                }
                spawnTF = UnityEngine.GameObject.Find("spawnPos_" + teamName).transform;
            }
            else
            {
                // Race spawns always face path point 0's rotation, even at a custom position.
                Point p = Game.paths.points[0] as Point;
                // A zero vector means no custom start position, so path point 0 is used.
                if (raceStartPos != new UnityEngine.Vector3(0, 0, 0))//custom pos
                {
                    spawnTF.position = raceStartPos;
                }
                else
                {
                    spawnTF.position = p.position;
                    UnityEngine.MonoBehaviour.print("______spawnPos=" + spawnTF.position);
                }
                spawnTF.rotation = p.rotation;
            }
        }
        if (spawnTF)
        {
            tf.position = spawnTF.position;
            tf.rotation = spawnTF.rotation;
            // The reset pose is rebuilt at the new spawn, making another scene object.
            startTrans = dupTrans(tf);
        }
        // Jets with a team air base leave from its launchPos child, which must exist.
        if (type == "jet" && UnityEngine.GameObject.Find("BaseTeamAir-" + teamName))
        {
            // Jets launch from the team air base, randomly 0 to 50 units up, so several jets do
            // not overlap.
            tf.position = UnityEngine.GameObject.Find("BaseTeamAir-" + teamName).transform.FindChild("launchPos").transform.position + UnityEngine.Vector3.up * UnityEngine.Random.Range(0f, 50f);
            tf.rotation = UnityEngine.GameObject.Find("BaseTeamAir-" + teamName).transform.FindChild("launchPos").transform.rotation;
        }
    }

    /// <summary>
    /// Builds one CarWheel: a collider copied from the template, the graphic, an optional tire
    /// child, and a steer column for front wheels.
    /// </summary>
    public virtual CarWheel SetupWheel(UnityEngine.Transform wheelTransform, System.Boolean isFrontWheel)
    {
        CarWheel carWheel = new CarWheel();
        UnityEngine.GameObject wheelColliderObj = null;
        UnityEngine.WheelCollider wc = null;
        if (wheelCollider)
        {
            // The collider object is parented to the rigidbody's transform at the wheel's pose, so
            // the physics body carries it.
            wheelColliderObj = new UnityEngine.GameObject(wheelTransform.name + " Collider");
            wheelColliderObj.transform.parent = rb.transform;
            wheelColliderObj.transform.position = wheelTransform.position;
            wheelColliderObj.transform.rotation = wheelTransform.rotation;
            wc = wheelColliderObj.AddComponent(typeof(UnityEngine.WheelCollider)) as UnityEngine.WheelCollider;
            wc.suspensionSpring = wheelCollider.suspensionSpring;
            wc.mass = wheelCollider.mass;
            wc.radius = wheelCollider.radius;
            wc.center = wheelCollider.center;
            wc.suspensionDistance = wheelCollider.suspensionDistance;
            wc.sidewaysFriction = wheelCollider.sidewaysFriction;
            wc.forwardFriction = wheelCollider.forwardFriction;
            carWheel.collider = wc;
            // Every wheel copies the same template, so this value is the same whichever wheel sets
            // it last.
            suspensionRange = carWheel.collider.suspensionDistance;
        }
        carWheel.wheelGraphic = wheelTransform;
        // Index 0 of GetComponentsInChildren is the transform itself, so index 1 is its first
        // descendant.
        if (wheelTransform.GetComponentsInChildren(typeof(UnityEngine.Transform)).Length > 1)
        {
            // The tire graphic is the first descendant. A wheel with no children keeps tireGraphic
            // null, and setVisible and the spin code then need one.
            carWheel.tireGraphic = wheelTransform.GetComponentsInChildren(typeof(UnityEngine.Transform))[1].transform;
        }
        // Front wheels are reparented under a steer column, so steering rotates the column and the
        // tire spins inside it.
        if (isFrontWheel)
        {
            carWheel.steerWheel = true;
            wheelColliderObj = new UnityEngine.GameObject(wheelTransform.name + " Steer Column");
            wheelColliderObj.transform.position = wheelTransform.position;
            wheelColliderObj.transform.rotation = wheelTransform.rotation;
            // The column sits under the car, and the wheel goes under the column. Steering later
            // sets the column's local yaw.
            wheelColliderObj.transform.parent = transform;
            wheelTransform.parent = wheelColliderObj.transform;
        }
        else
        {
            // Rear wheels are drive wheels. The handbrake freezes their spin, and throttle speeds
            // the decay of their airborne ground velocity.
            carWheel.driveWheel = true;
        }
        return carWheel;
    }

    /// <summary>
    /// Builds overlapping gear bands. Each gear adds a quarter of the speed still left. With
    /// topSpeed 120 and 5 gears the limits are 30, 52.5, 69.4, 82.0 and 91.5.
    /// </summary>
    public virtual void SetupGears()
    {
        // The arrays are rebuilt on every call, so assignTopSpeed can run again after an upgrade.
        // numberOfGears must be at least 1, or the last-index read below throws.
        engineForceValues = new float[numberOfGears];
        // Also rebuilt, so gearSpeeds always has the same length as engineForceValues.
        gearSpeeds = new float[numberOfGears];
        int i = 0;
        float gearSpeed = topSpeed;
        for (i = 0; i < numberOfGears; ++i)
        {
            if (i > 0)
            {
                gearSpeeds[i] = gearSpeed / 4 + gearSpeeds[i - 1];
            }
            else
            {
                // Gear 0's limit is a quarter of topSpeed. Each later gear adds a quarter of what
                // remained, so the limits never reach topSpeed.
                gearSpeeds[i] = gearSpeed / 4;
            }
            gearSpeed -= gearSpeed / 4;
        }
        // This scales the forces so the last band matches topSpeed. Example: 120 / 91.5 ≈ 1.31, so
        // gear 0 gets 30² × 1.31 ≈ 1180.
        float relativeTopMph = topSpeed / gearSpeeds[gearSpeeds.Length - 1];
        for (i = 0; i < numberOfGears; ++i)
        {
            float mph = gearSpeeds[i] * gearSpeeds[i];
            engineForceValues[i] = (mph) * (relativeTopMph);
        }
    }

    /// <summary>
    /// Only the player gets a skidmark instance. Every other car is set to null, so
    /// UpdateWheelGraphics skips marks and smoke for it.
    /// </summary>
    public virtual void SetUpSkidmarks()
    {
        if (!isPlayer)
        {
            skidmarks = null;
        }
        else
        {
            if (skidmarks)
            {
                // The prefab is cloned at the origin, so the player draws into its own Skidmarks
                // object.
                skidmarks = (Skidmarks)UnityEngine.Object.Instantiate(skidmarks, new UnityEngine.Vector3(0, 0, 0), UnityEngine.Quaternion.identity);
                skidSmoke = skidmarks.GetComponentInChildren(typeof(UnityEngine.ParticleEmitter)) as UnityEngine.ParticleEmitter;
                // Four timers, one per wheel index used in UpdateWheelGraphics.
                skidmarkTime = new float[4];
                for (int i = 0; i < skidmarkTime.Length; i++)
                {
                    skidmarkTime[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Damage and healing are ignored while dead, frozen or finished, so a wreck cannot be killed
    /// twice or healed back.
    /// </summary>
    public virtual void addHealth(float amount)
    {
        if (!isActive || health <= 0 || enemyIsFinished || cFreezeMode != 0)
        {
            return;
        }
        // Damage to an enemy shows its nametag enemy tag, so it needs a nametag.
        if (isEnemy && amount < 0)
        {
            nametag.showEnemyTag();
        }
        // Health is capped at 100. Only negative amounts below the cap show the health bar: 100
        // frames for others and 40 for the player.
        health += amount;
        if (health > 100)
        {
            health = 100;
        }
        else
        {
            if (healthBar != null && amount < 0)
            {
                if (!isPlayer)
                {
                    cShowHealth = 100;
                }
                else
                {
                    cShowHealth = 40;
                }
                showChildren(healthBar, true);
                UnityEngine.Vector3 localScale = healthBarGreenTF.localScale;
                localScale.y = health * 0.01f;
                healthBarGreenTF.localScale = localScale;
            }
            // Reaching zero or below explodes the car once. addHealth returns early afterwards
            // because health is no longer above 0.
            if (health <= 0)
            {
                cShowHealth = 0;
                // The bar is hidden at death even if it was shown a moment earlier.
                showChildren(healthBar, false);
                explode();
            }
        }
    }

    /// <summary>
    /// Turns an absolute health value into a delta, so the same guards and the explosion path
    /// apply.
    /// </summary>
    public virtual void updateHealth(float newHealth)
    {
        if (newHealth != health)
        {
            addHealth(newHealth - health);
        }
    }

    /// <summary>
    /// Kills the car once. It sounds the explosion, drops the suspension, hides the body, throws
    /// debris and tires, drops a carried flag and schedules the respawn.
    /// </summary>
    public virtual void explode()
    {
        // A second call on a dead car does nothing, so debris and sounds are not repeated.
        if (!isActive)
        {
            return;
        }
        // Clears a pending reset countdown so an explosion cannot trigger a second self-destruct.
        cCommitingSuicide = 0;
        // carTypeNum 0 forwards full damage to another component, and the player is also told
        // through explodePlayer.
        if (carTypeNum == 0)
        {
            SendMessage("totalDamage", 100);
        }
        if (isPlayer)
        {
            SendMessage("explodePlayer");
        }
        if (snd)
        {
            snd.PlayOneShot(snd_Explode, 1f);
        }
        else
        {
            UnityEngine.MonoBehaviour.print("WARNING: no snd!");
        }
        // isActive is cleared before the headlight lines below, so they copy false and switch off.
        isActive = false;
        // Zero suspension drops the body onto its wheels while it is dead.
        if (wheels != null)
        {
            foreach (CarWheel wc in wheels)
            {
                if (wc != null)
                {
                    wc.collider.suspensionDistance = 0;
                }
            }
        }
        if (carTypeNum > 0)
        {
            // Gravity is restored, because optimized non-bot cars may have it turned off.
            rb.useGravity = true;
        }
        if (headlightsEnabled && tf.FindChild("HeadlightL"))
        {
            tf.FindChild("HeadlightL").light.enabled = isActive;
            if (tf.FindChild("HeadlightR"))
            {
                tf.FindChild("HeadlightR").light.enabled = isActive;
            }
            if (!isPlayer)
            {
                tf.FindChild("HeadlightL").light.enabled = isActive;
            }
        }
        // Networked non-player cars respawn on the next frame but stay hidden for 120 frames.
        cGotoCheckpoint = (int)(60 * g.respawnDelay);
        if (!string.IsNullOrEmpty(Game.multiplayerMode) && !isPlayer)
        {
            cGotoCheckpoint = 1;
            cHideMe = 120;
        }
        // The effect is placed at the car with no rotation.
        if (fx_explode != null)
        {
            UnityEngine.Object.Instantiate(fx_explode, tf.position, UnityEngine.Quaternion.identity);
        }
        if (blastObjs != null && blastObjs.Length > 0 && carTypeNum > 0)
        {
            foreach (UnityEngine.GameObject go in blastObjs)
            {
                // Each piece starts 1 above the car plus up to 2 in a random direction.
                UnityEngine.GameObject newObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(go, tf.position + new UnityEngine.Vector3(0, 1, 0) + UnityEngine.Random.onUnitSphere * 2, UnityEngine.Quaternion.identity);
                if (blastObjRndForce != 0)
                {
                    // Pushes debris outward from the car's center, adds random scatter and
                    // inherits the car's velocity.
                    newObj.rigidbody.AddForce((newObj.transform.position - transform.position) * 900);
                    newObj.rigidbody.AddForce(UnityEngine.Random.onUnitSphere * blastObjRndForce);
                    newObj.rigidbody.velocity += rb.velocity;
                }
            }
        }
        // Tires are thrown only above water. isUnderWater is nonzero while the car is below the
        // water line.
        if (BlastTire != null && wheelObjs != null && wheelObjs.Length > 0 && carTypeNum > 0 && isUnderWater == 0)
        {
            foreach (UnityEngine.GameObject wheel in wheelObjs)
            {
                // One tire is spawned 1 above each wheel graphic, then pushed outward and randomly
                // like the debris.
                UnityEngine.Rigidbody newTire = (UnityEngine.Rigidbody)UnityEngine.Object.Instantiate(this.BlastTire, wheel.transform.position + new UnityEngine.Vector3(0, 1, 0), UnityEngine.Quaternion.identity);
                newTire.AddForce((newTire.transform.position - transform.position) * 900);
                newTire.AddForce(UnityEngine.Random.onUnitSphere * 1000);
                newTire.velocity += rb.velocity;
            }
        }
        // Hides the body, wheels, gun and hideOnDeath objects, but not colliders. The car can
        // still be hit while hidden.
        setVisible(false);
        // In arena mode a dying flag carrier drops the flag. killedHoldingFlag stays set until
        // revive.
        if (Game.multiplayerMode == "arena" && flagAttached)
        {
            flagAttached.drop();
            flagAttached = null;
            killedHoldingFlag = true;
        }
    }

    /// <summary>
    /// Shows or hides everything drawn for the car. TurboDust is only ever hidden here, and Update
    /// shows it again during turbo.
    /// </summary>
    public virtual void setVisible(System.Boolean @bool)
    {
        if (healthBar != null)
        {
            showChildren(healthBar, @bool);
        }
        if (carTypeNum > 0)
        {
            if (TurboDust != null && !@bool)
            {
                showChildren(TurboDust, false);
            }
            // Each wheel needs a tireGraphic here, including every tank wheel, which points at
            // wheel 0's graphic.
            if (wheels != null && wheels.Length > 0)
            {
                foreach (CarWheel wheel in wheels)
                {
                    wheel.tireGraphic.gameObject.active = @bool;
                }
            }
            showChildren(carVis, @bool);
            if (gunVis)
            {
                showChildren(gunVis, @bool);
            }
            foreach (UnityEngine.GameObject hideOnDeathObj in hideOnDeathObjs)
            {
                showChildren(hideOnDeathObj, @bool);
            }
        }
    }

    /// <summary>
    /// Undoes explode: graphics back, suspension restored, gravity and drag reset, lights on, and
    /// health and turbo full. Position is left to gotoCheckpoint.
    /// </summary>
    public virtual void revive()
    {
        setVisible(true);
        isActive = true;
        // Needs a collider on every wheel. Boats pass through with an empty array.
        foreach (CarWheel wc in wheels)
        {
            wc.collider.suspensionDistance = suspensionRange;
        }
        rb.useGravity = true;
        rb.drag = originalDrag;
        if (headlightsEnabled && tf.FindChild("HeadlightL"))
        {
            tf.FindChild("HeadlightL").light.enabled = isActive;
            if (tf.FindChild("HeadlightR"))
            {
                tf.FindChild("HeadlightR").light.enabled = isActive;
            }
            if (!isPlayer)
            {
                tf.FindChild("HeadlightL").light.enabled = isActive;
            }
        }
        killedHoldingFlag = false;
        // Health is set directly, not through addHealth, whose guards would refuse while health is
        // 0.
        health = 100;
        turboJuice = 100;
        if (healthBar != null)
        {
            showChildren(healthBar, false);
        }
        // carTypeNum 0 also tells its companion component to revive.
        if (carTypeNum == 0)
        {
            SendMessage("revivePlayer");
        }
    }

    /// <summary>
    /// Teleports to the object named respawn plus num, 15 above it. With no such object, nothing
    /// happens.
    /// </summary>
    public virtual void gotoCheckpointNum(int num)
    {
        UnityEngine.GameObject checkGo = null;
        if (UnityEngine.GameObject.Find("respawn" + num))
        {
            checkGo = UnityEngine.GameObject.Find("respawn" + num);
            cStuckframes = 0;
            tf.position = checkGo.transform.position + UnityEngine.Vector3.up * 15f;
            prevRespawnObj = checkGo;
            if (isPlayer)
            {
                moveCamToCar();
            }
        }
    }

    /// <summary>
    /// Respawn placement after death. It stops all motion, then uses the jet base, a checkpoint or
    /// resetToTrack.
    /// </summary>
    public virtual void gotoCheckpoint()
    {
        cGotoCheckpoint = 0;
        if (carTypeNum == 0)
        {
            // carTypeNum 0 has no rigidbody to move, so only the counter is cleared.
            return;
        }
        rb.velocity = UnityEngine.Vector3.zero;
        rb.angularVelocity = UnityEngine.Vector3.zero;
        // Jets respawn at their team base like in initPos, 0 to 50 above launchPos.
        if (type == "jet" && UnityEngine.GameObject.Find("BaseTeamAir-" + teamName))
        {
            tf.position = UnityEngine.GameObject.Find("BaseTeamAir-" + teamName).transform.FindChild("launchPos").transform.position + UnityEngine.Vector3.up * UnityEngine.Random.Range(0f, 50f);
            tf.rotation = UnityEngine.GameObject.Find("BaseTeamAir-" + teamName).transform.FindChild("launchPos").transform.rotation;
        }
        else
        {
            UnityEngine.GameObject checkGo = null;
            // A level without respawn1 skips the search and goes straight to resetToTrack.
            if (UnityEngine.GameObject.Find("respawn1"))
            {
                // Looks for respawnN objects in order until one is missing. It picks the first
                // checkpoint, other than the previous one, between 100 and 2000 away, and places
                // the car 15 above it.
                for (int i = 1; i < 999; i++)
                {
                    checkGo = UnityEngine.GameObject.Find("respawn" + i);
                    if (!checkGo)
                    {
                        break;
                    }
                    else
                    {
                        // Skipping the previous checkpoint means two deaths in a row do not land
                        // at the same place.
                        if (checkGo != prevRespawnObj)
                        {
                            float dist = UnityEngine.Vector3.Distance(tf.position, checkGo.transform.position);
                            if (dist > 100 && dist < 2000)
                            {
                                cStuckframes = 0;
                                tf.position = checkGo.transform.position + UnityEngine.Vector3.up * 15f;
                                prevRespawnObj = checkGo;
                                if (isPlayer)
                                {
                                    moveCamToCar();
                                }
                                return;
                            }
                        }
                    }
                }
            }
            //no checkpoints found
            resetToTrack();
        }
    }

    public virtual void moveCamToCar()
    {
        // The camera goes 10 behind and 5 above the car, aimed 2 above it. This avoids a long
        // sweep after a teleport.
        UnityEngine.Camera.main.transform.position = tf.position - tf.forward * 10 + new UnityEngine.Vector3(0, 5, 0);
        UnityEngine.Camera.main.transform.LookAt(tf.position + UnityEngine.Vector3.up * 2);
    }

    /// <summary>
    /// Puts the car back on the course. In races it steps back along the path, and elsewhere it
    /// uses startTrans. Motion and the stuck count are cleared first.
    /// </summary>
    public virtual void resetToTrack()
    {
        if (rb)
        {
            rb.velocity = UnityEngine.Vector3.zero;
            rb.angularVelocity = UnityEngine.Vector3.zero;
        }
        cStuckframes = 0;
        // The path is used only outside arena mode, outside dbMode and with at least one point.
        if (Game.multiplayerMode != "arena" && !dbMode && Game.paths != null && Game.paths.points.length > 0)
        {
            // Steps back 5 path points, clamped to 0.
            pCurPathNum -= 5;
            if (pCurPathNum < 0)
            {
                pCurPathNum = 0;
            }
            // Only cars on water levels search for dry road. Other types go straight to the new
            // point.
            if (type == "car" && g.water != null)
            {
                UnityEngine.MonoBehaviour.print("resetToTrack():Car");
                int numWaterHits = 0;
                // On water levels it keeps stepping back while the road under a point lies above
                // the water. It ends after 11 such points in a row or at point 1.
                for (int i = 1; i < 1000; i++)
                {
                    pCurPathNum--;
                    if (pCurPathNum < 1)
                    {
                        pCurPathNum = 1;
                        break;
                    }
                    UnityEngine.RaycastHit tempHit = new UnityEngine.RaycastHit();
                    // Casts down from 10 above each point. Only hits on Collider_Road decide
                    // whether the point is dry.
                    if (UnityEngine.Physics.Raycast((Game.paths.points[pCurPathNum] as Point).position + new UnityEngine.Vector3(0, 10, 0), -UnityEngine.Vector3.up, out tempHit, UnityEngine.Mathf.Infinity))
                    {
                        if (tempHit.transform.name == "Collider_Road")
                        {
                            if (tempHit.point.y > g.water.transform.position.y + 1)
                            {
                                numWaterHits++;
                                if (numWaterHits > 10)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        // A hit that is not dry road breaks the streak of dry points.
                        numWaterHits = 0;
                    }
                }
            }
            // The car is placed 2 above the chosen point, facing along it.
            tf.position = (Game.paths.points[pCurPathNum] as Point).position + new UnityEngine.Vector3(0, 2, 0);
            tf.rotation = (Game.paths.points[pCurPathNum] as Point).rotation;
        }
        else
        {
            // In arena, in dbMode or without a path, the car returns to its spawn pose.
            tf.position = startTrans.position;
            tf.rotation = startTrans.rotation;
        }
        if (isPlayer)
        {
            // Only the camera position is snapped here. It keeps its previous aim.
            UnityEngine.Camera.main.transform.position = tf.position - tf.forward * 10 + new UnityEngine.Vector3(0, 5, 0);
        }
        if (type == "jet")
        {
            // Jets reset 60 units higher.
            UnityEngine.Vector3 vector = tf.position;
            vector.y = tf.position.y + 60;
            tf.position = vector;
        }
    }

    /// <summary>
    /// Spawns an impact effect at the contact, turned so its up axis follows the surface normal.
    /// Dead cars spawn none.
    /// </summary>
    public virtual void collideFX(UnityEngine.Vector3 pos, UnityEngine.Vector3 norm, float mag)
    {
        if (fx_collide1 == null)
        {
            return;
        }
        if (health > 0)
        {
            UnityEngine.Quaternion rot = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.up, norm);
            UnityEngine.Object.Instantiate(fx_collide1, pos, rot);
        }
    }

    public virtual void OnCollisionEnter(UnityEngine.Collision col)
    {
        if (!isPlayer && !isRaceBot)
        {
            return;
        }
        // Collision damage is a tenth of the impact speed, so a hit at 50 costs 5 health. Only the
        // player and race bots take it.
        float dmg = col.relativeVelocity.magnitude * 0.1f;
        addHealth(-dmg);
        // Collisions can come with no contacts, so the effect is placed only when there is one.
        if (col.contacts.Length > 0){
            collideFX(col.contacts[0].point, col.contacts[0].normal, dmg);
        }
    }

    /// <summary>
    /// Bends velocity toward the nose in proportion to how aligned they already are, squared, and
    /// to forward speed. Sideways slides keep their direction.
    /// </summary>
    public virtual void CalculateAerodynamicEffect()
    {
        UnityEngine.Vector3 vector = transform.InverseTransformDirection(rigidbody.velocity);
        float forwardVel = UnityEngine.Mathf.Max(0, vector.z);
        // Skips normalizing a zero velocity.
        if (rigidbody.velocity.magnitude <= 0)
        {
            return;
        }
        // Dot product of unit vectors, from −1 to 1. Squaring makes backward motion align too,
        // from 0 to 1.
        aeroFactor = UnityEngine.Vector3.Dot(transform.forward, rigidbody.velocity.normalized);
        aeroFactor *= aeroFactor;
        UnityEngine.Vector3 velocity = UnityEngine.Vector3.Lerp(rigidbody.velocity, transform.forward * forwardVel, aeroFactor * forwardVel * aerodynamicEffect * UnityEngine.Time.deltaTime);
        rb.velocity = velocity;
    }

    /// <summary>
    /// Adds thrust along the nose plus low-speed lift, scaled by jetLiftCoef. ApplyThrottle runs it
    /// first on every fixed step for jets, whether or not the jet can drive.
    /// </summary>
    public virtual void CalculateJetForces()
    {
        CalculateAerodynamicEffect();
        UnityEngine.Vector3 vector = transform.InverseTransformDirection(rigidbody.velocity);
        float forwardVel = UnityEngine.Mathf.Max(0, vector.z);
        UnityEngine.Vector3 moveForces = UnityEngine.Vector3.zero;
        // Raw thrust equals jetThrottle, which is from 0 to 1 along the nose.
        moveForces += (jetThrottle * transform.forward);
        // The lift direction is perpendicular to both velocity and the wing axis.
        UnityEngine.Vector3 upVel = UnityEngine.Vector3.Cross(rigidbody.velocity, transform.right).normalized;
        // InverseLerp(1, 0, v) gives 1 at forward speed 0 and 0 at forward speed 1 or more, so
        // this lift term acts only below zeroLiftSpeed.
        float dragFactor = UnityEngine.Mathf.InverseLerp(zeroLiftSpeed, 0, forwardVel);
        float moveUp = forwardVel * forwardVel * lift * dragFactor * aeroFactor;
        moveForces += (moveUp * upVel);
        rb.AddForce(moveForces * jetLiftCoef);
    }

    /// <summary>
    /// Per-frame control: skips when inactive, runs countdown and hide timers, reads player input
    /// or steers the AI, manages turbo, and detects stuck, flipped and drowning states.
    /// </summary>
    public virtual void Update()
    {
        float turn = 0;
        // In the Garage scene only the wheel graphics update, with zero velocity.
        if (UnityEngine.Application.loadedLevelName == "Garage")
        {
            UpdateWheelGraphics(UnityEngine.Vector3.zero);
            return;
        }
        if (g == null || g.player == null)
        {
            return;
        }
        if (carTypeNum > 0)
        {
            // Every vehicle copies the player's in-car state, so when the player is out of a
            // vehicle, all of them stop here.
            isInCar = g.player.isInCar;
        }
        // Pan, init, pause and being out of the car skip the update. Countdown freezes cars as
        // kinematic unless free roam is on.
        if (g.mode == "pan" || g.mode == "init" || g.paused || !isInCar)
        {
            return;
        }
        if (g.mode == "countdown" && !countdownFreeroamActive)
        {
            if (type == "car")
            {
                rb.isKinematic = true;
            }
            return;
        }
        // Leaving countdown restores physics for any car left kinematic.
        if (rb.isKinematic)
        {
            rb.isKinematic = false;
        }
        if (cHideMe != 0)
        {
            // The int cast truncates. Each frame that subtracts less than a second removes exactly
            // 1, so cHideMe counts frames: 120 hides for 120 frames.
            cHideMe = (int)(cHideMe - UnityEngine.Time.deltaTime);
            if (cHideMe <= 0)
            {
                cHideMe = 0;
            }
            else
            {
                // While hidden, the car is parked far above the map and skips the rest of Update.
                UnityEngine.Vector3 position = tf.position;
                position.y = 999999;
                tf.position = position;
                return;
            }
        }
        if (!isActive)
        {
            if (cGotoCheckpoint != 0)
            {
                // This counter also drops by one per frame through the int cast. 60 × respawnDelay
                // is therefore a frame count, which matches seconds only at 60 fps.
                cGotoCheckpoint = (int)(cGotoCheckpoint - UnityEngine.Time.deltaTime);
                if (cGotoCheckpoint <= 0)
                {
                    cGotoCheckpoint = 0;
                    // revive comes first so the wheel suspension is restored before the car is
                    // placed at a checkpoint.
                    revive();
                    gotoCheckpoint();
                }
            }
            return;
        }
        // Regeneration goes through addHealth, so it stops at 100 and is ignored while dead or
        // frozen.
        addHealth(healthRegenRate * 0.5f * UnityEngine.Time.deltaTime);
        if (Game.multiplayerMode != "arena" && g.mode == "race")
        {
            // Path progress is tracked only in races outside arena mode.
            updatePathPos();
        }
        if (isPlayer)
        {
            if (UnityEngine.Input.anyKey)
            {
                timeOfLastActivity = UnityEngine.Time.time;
            }
            // Frozen players and carTypeNum 0 get no drive input, and the turbo flags are cleared
            // so turbo cannot continue.
            if (cFreezeMode != 0 || carTypeNum == 0)
            {
                pressingTurbo = false;
                turboActive = false;
                superTurboActive = false;
                throttle = 0;
                steer = 0;
            }
            else
            {
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Z))
                {
                    // Z ramps throttle toward 1 with a time constant of about 0.2 s, instead of
                    // jumping to full.
                    throttle = UnityEngine.Mathf.Lerp(throttle, 1, UnityEngine.Time.deltaTime * 5);
                }
                else
                {
                    // With thrust always on, the axis only nudges jetThrottle up or down at about
                    // 1 per second. Releasing the axis holds the current setting.
                    if (isThrustAlwaysOn)
                    {
                        throttle = UnityEngine.Input.GetAxis("Vertical");
                        if (throttle < 0)
                        {
                            jetThrottle = UnityEngine.Mathf.Lerp(jetThrottle, 0, UnityEngine.Time.deltaTime * 1f);
                        }
                        else
                        {
                            if (throttle > 0)
                            {
                                jetThrottle = UnityEngine.Mathf.Lerp(jetThrottle, 1, UnityEngine.Time.deltaTime * 1f);
                            }
                        }
                        throttle = jetThrottle;
                    }
                    else
                    {
                        throttle = UnityEngine.Input.GetAxis("Vertical");
                    }
                }
                // Runs after throttle is read, because reverse throttle engages the handbrake.
                CheckHandbrake();
                if (UnityEngine.Input.GetKeyDown("r"))
                {
                    if (!string.IsNullOrEmpty(Game.multiplayerMode))
                    {
                        // Multiplayer resets have a 10-second cooldown. An accepted reset starts a
                        // 3-second countdown handled in FixedUpdate.
                        float globalTimeCooldown = UnityEngine.Time.time - prevSuicideTime;
                        if (globalTimeCooldown > 10)
                        {
                            cCommitingSuicide = 3f;
                            g.inform("..RESETING..");
                            prevSuicideTime = UnityEngine.Time.time;
                        }
                        else
                        {
                            g.inform("[You cannot Reset for " + UnityEngine.Mathf.CeilToInt(10 - globalTimeCooldown) + " seconds]");
                        }
                    }
                    else
                    {
                        // Single-player resets are immediate, except in explore mode, where R does
                        // nothing.
                        if (Game.arenaMode != "explore")
                        {
                            resetToTrack();
                        }
                    }
                }
                // Only cars and boats jump. Jets use Space and C as vertical nudges instead.
                if (type == "car" || type == "boat")
                {
                    // Jump needs the lock expired and at least two wheels down or a floating
                    // state.
                    if (cJumpLock == 0)
                    {
                        if (wheelsOnGround >= 2 || isFloating)
                        {
                            if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Space) && jumpEnabled)
                            {
                                jump();
                            }
                        }
                    }
                }
                else
                {
                    if (type == "jet" && !isThrustAlwaysOn)
                    {
                        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Space) && jumpEnabled)
                        {
                            // Space raises and C lowers vertical speed by pJumpForce per second,
                            // for example 30 per second.
                            rb.velocity = rb.velocity + tf.up * pJumpForce * UnityEngine.Time.deltaTime;
                        }
                        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.C))
                        {
                            rb.velocity = rb.velocity - tf.up * pJumpForce * UnityEngine.Time.deltaTime;
                        }
                    }
                }
            }
        }
        else
        {
            // Single-player AI cars and race bots follow the path. Networked cars get input from
            // elsewhere.
            if (string.IsNullOrEmpty(Game.multiplayerMode) || isRaceBot)
            {
                if (Game.paths.points.length > 0)
                {
                    // pGoalPathNum is kept 8 points ahead by updatePathPos. The AI steers toward
                    // it.
                    Point tempPoint = Game.paths.points[pGoalPathNum] as Point;
                    // The target point in car space, where x is to the right and z ahead.
                    UnityEngine.Vector3 relative = tf.InverseTransformPoint(tempPoint.position);
                    // Atan2 / π gives a heading error from -1 to 1, where 0.5 means the point lies
                    // 90° to the side.
                    turn = UnityEngine.Mathf.Atan2(relative.x, relative.z) / UnityEngine.Mathf.PI;
                    // Example: a target 36° to the right gives turn 0.2 and steer 1.0.
                    steer = turn * enemySteerCoef;
                    // AI cars slow down in sharp turns. The result is later clamped to 0.8 to 1.2.
                    throttleCoef = enemySpeedCoef - UnityEngine.Mathf.Abs(turn * enemySlowTurnsCoef);
                    int pathsAheadOfPlayer = 0;
                    if (pCurLap == g.player.pCurLap)
                    {
                        // An AI on the same lap that is more than 15 points behind the player is
                        // moved to 10 points behind the player. This is skipped while the player
                        // is frozen.
                        pathsAheadOfPlayer = pCurPathNum + 1 - g.player.pCurPathNum;
                        // Example: the AI at point 20 and the player at point 40 gives 20 + 1 − 40
                        // = −19. The AI is placed at point 30 and its path state refreshed.
                        if (g.player.cFreezeMode == 0 && pathsAheadOfPlayer < -15)
                        {
                            pCurPathNum = g.player.pCurPathNum - 10;
                            if (pCurPathNum > 0)
                            {
                                tf.position = (Game.paths.points[pCurPathNum] as Point).position;
                                tf.rotation = (Game.paths.points[pCurPathNum] as Point).rotation;
                                UnityEngine.MonoBehaviour.print("Push lagging Enemy closer to player!");
                                updatePathPos();
                            }
                        }
                    }
                    // The unlock bonus adds 5% per level, capped at 25%.
                    float enemySpeedBonus = g.unlockLevel * 0.05f;
                    if (enemySpeedBonus > 0.25f)
                    {
                        enemySpeedBonus = 0.25f;
                    }
                    // Example: unlock level 2 gives 1.10 times, so a coefficient of 1.0 becomes
                    // 1.10 before the clamp.
                    throttleCoef *= (1 + enemySpeedBonus);
                    if (throttleCoef < 0.8f)
                    {
                        throttleCoef = 0.8f;
                    }
                    if (throttleCoef > 1.2f)
                    {
                        throttleCoef = 1.2f;
                    }
                    if (type == "boat")
                    {
                        // Boats get their multiplier after the clamp, so a boat's throttleCoef can
                        // exceed 1.2.
                        throttleCoef *= (2 + g.unlockLevel * 0.04f);
                    }
                    // The AI always asks for full throttle. Speed is governed through throttleCoef
                    // instead.
                    throttle = 1f;
                }
            }
        }
        // A finished AI brakes to a stop and cannot use turbo.
        if (enemyIsFinished)
        {
            throttle = 0;
            steer = 0;
            handbrake = true;
            turboActive = false;
            superTurboActive = false;
        }
        else
        {
            System.Boolean canTurbo = false;
            if (isPlayer)
            {
                if (turboEnabled)
                {
                    // Jets also turbo whenever they push forward with W, Z or the axis, not only
                    // with Shift.
                    if (type == "jet")
                    {
                        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.W) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.Z) || UnityEngine.Input.GetAxis("Vertical") > 0)
                        {
                            canTurbo = true;
                        }
                    }
                    if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightShift))
                    {
                        canTurbo = true;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(Game.multiplayerMode) || isBot)
                {
                    if (wheelsOnGround >= 2)
                    {
                        // AI cars use turbo only when nearly straight, within about 3.6° of their
                        // target, and on at least two wheels.
                        if (UnityEngine.Mathf.Abs(turn) < 0.02f)
                        {
                            canTurbo = true;
                        }
                    }
                }
                else
                {
                    // Networked cars that are not bots use the turbo state sent to muTurboActive.
                    canTurbo = muTurboActive;
                }
            }
            // The speed decal forces turbo on until juice falls below 20.
            if (superTurboActive)
            {
                canTurbo = true;
            }
            // Freezing overrides every turbo request.
            if (cFreezeMode != 0)
            {
                canTurbo = false;
            }
            if (canTurbo)
            {
                // Burn is 30 juice per second: a full tank lasts about 3.3 s. Super turbo burns
                // 3.5 times as fast, so it stops near 20 juice after about 0.9 s.
                if (turboJuice > 0)
                {
                    if (turboActive)
                    {
                        turboJuice -= UnityEngine.Time.deltaTime * turboJuiceBurnRate;
                        if (superTurboActive)
                        {
                            turboJuice -= UnityEngine.Time.deltaTime * turboJuiceBurnRate * 2.5f;
                        }
                    }
                    if (superTurboActive && turboJuice < 20)
                    {
                        superTurboActive = false;
                    }
                    if (turboJuice < 0)
                    {
                        turboJuice = 0;
                        if (turboActive)
                        {
                            sndBoost.Stop();
                            sndBoost.PlayOneShot(snd_ThrustPowerdown);
                        }
                    }
                }
                // Turbo starts only above 20 juice. A nearly empty tank cannot restart it, which
                // prevents stuttering on and off at zero.
                if (!turboActive && turboJuice > 20)
                {
                    sndBoost.Stop();
                    sndBoost.PlayOneShot(snd_Boost);
                    sndBoost.volume = 1f;
                    pressingTurbo = true;
                    turboActive = true;
                }
                pressingTurbo = true;
            }
            else
            {
                // Letting go ends turbo with the power-down sound, but only when turbo was
                // actually running.
                if (pressingTurbo && turboActive)
                {
                    turboActive = false;
                    superTurboActive = false;
                    sndBoost.Stop();
                    sndBoost.PlayOneShot(snd_ThrustPowerdown);
                }
                turboActive = false;
                superTurboActive = false;
            }
            // Recharges only while turbo is off. At 5 per second, 0 to 100 takes 20 s.
            if (!turboActive && turboJuice < 100)
            {
                turboJuice += UnityEngine.Time.deltaTime * turboJuiceRechargeRate;
            }
            // Empty juice always cuts turbo, even while it is still requested.
            if (!(turboJuice > 0))
            {
                turboActive = false;
                superTurboActive = false;
            }
            if (isPlayer && turboMeter != null)
            {
                if (Game.speedometerVers == 2)
                {
                    turboMeterZ = 5;
                    UnityEngine.Vector3 localPosition = turboMeter.transform.localPosition;
                    // The bubbles slide from z = 0 at full to z = turboMeterZ when empty. Example:
                    // z 7, juice 50 gives 3.5.
                    localPosition.z = turboMeterZ - (turboJuice / 100f * turboMeterZ);
                    turboMeter.transform.localPosition = localPosition;
                    localPosition = turboMeter.transform.localPosition;
                    // Version 2 shifts the whole range back by 2.25, so z runs from −2.25 full to
                    // 2.75 empty.
                    localPosition.z = turboMeter.transform.localPosition.z - 2.25f;
                    turboMeter.transform.localPosition = localPosition;
                } else
                {
                    UnityEngine.Vector3 localPosition = turboMeter.transform.localPosition;
                    localPosition.z = turboMeterZ - (turboJuice / 100f * turboMeterZ);
                    turboMeter.transform.localPosition = localPosition;
                }
            }
            if (turboActive)
            {
                // Active turbo forces full throttle, even while the player holds nothing.
                throttle = 1f;
            }
            if (TurboDust != null)
            {
                if (turboActive)
                {
                    showChildren(TurboDust, true);
                }
                else
                {
                    showChildren(TurboDust, false);
                }
            }
            if (string.IsNullOrEmpty(Game.multiplayerMode) || isRaceBot)
            {
                // Stuck detection starts only after more than 3 path points this lap, so a slow
                // start is not counted. It resets after 31 slow frames with throttle held.
                if (pcPathsMetCurLap > 3)
                {
                    // Counts frames with throttle held below speed 3. Any faster or coasting frame
                    // restarts the count.
                    if (throttle != 0 && rb.velocity.magnitude < 3)
                    {
                        cStuckframes++;
                        if (cStuckframes > 30)
                        {
                            UnityEngine.MonoBehaviour.print("STUCK");
                            cStuckframes = 0;
                            resetToTrack();
                        }
                    }
                    else
                    {
                        cStuckframes = 0;
                    }
                }
            }
            // Counts time spent in the air with a roll between 80° and 280°. After resetTime (2 s)
            // the car is flipped upright.
            if (wheelsOnGround == 0 && tf.localEulerAngles.z > 80 && tf.localEulerAngles.z < 280)
            {
                resetTimer += UnityEngine.Time.deltaTime;
            }
            else
            {
                resetTimer = 0;
            }
            if (resetTimer > resetTime)
            {
                FlipCar();
            }
            // Optimized cars skip wheel and wake graphics. Float-tire cars draw both.
            if (!optimized)
            {
                if (type != "boat")
                {
                    if (carTypeNum > 0)
                    {
                        UpdateWheelGraphics(relativeVelocity);
                        if (hasFloatTires)
                        {
                            UpdateBoatGraphics(relativeVelocity);
                        }
                    }
                }
                else
                {
                    UpdateBoatGraphics(relativeVelocity);
                }
            }
            // The car counts as underwater once it is 4 below waterY. The splash plays only on the
            // first frame.
            if (tf.position.y < waterY - 4)
            {
                // Counts frames below the line, so the splash and its effect play once per dive.
                isUnderWater++;
                if (isUnderWater == 1)
                {
                    snd.PlayOneShot(snd_Splash);
                    if (fx_splash != null)
                    {
                        UnityEngine.Object.Instantiate(fx_splash, tf.position, UnityEngine.Quaternion.identity);
                    }
                }
                // Cars and jets lose health and 3% speed per frame underwater. Boats and networked
                // enemies do not.
                if ((type == "car" || type == "jet") && !isNetEnemy)
                {
                    addHealth(-waterDmg * UnityEngine.Time.deltaTime);
                    rb.velocity = rb.velocity * 0.97f;
                    if (type == "jet")
                    {
                        // The push upward grows with depth below the limit. Jets get six times the
                        // car strength.
                        rb.AddForce(0, rb.mass * (waterY - 4 - tf.position.y) * 30, 0);
                    }
                    else
                    {
                        // Cars get a depth push of 5 × mass per unit below the limit. At 2 below,
                        // that is 10 × mass upward.
                        rb.AddForce(0, rb.mass * (waterY - 4 - tf.position.y) * 5, 0);
                    }
                    // Drowning is reported through selfDestruct, so the networked player gets a
                    // kill message.
                    if (health <= 0)
                    {
                        selfDestruct("Drowned!");
                    }
                }
            }
            else
            {
                isUnderWater = 0;
            }
        }
    }

    /// <summary>
    /// Refreshes the health bar's fill and width while it is shown, and hides it when the frame
    /// counter runs out.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (cShowHealth != 0)
        {
            // cShowHealth only becomes nonzero through addHealth while healthBar exists, so both
            // transforms are set here.
            UnityEngine.Vector3 localScale = healthBarGreenTF.localScale;
            localScale.y = health * 0.01f;
            healthBarGreenTF.localScale = localScale;
            UnityEngine.Vector3 barScale = healthBar.transform.localScale;
            barScale.z = 1 / armorCoef * 1.5f;
            healthBar.transform.localScale = barScale;
            // cShowHealth counts frames. The bar hides when it reaches zero.
            if ((cShowHealth -= 1) == 0 && healthBar != null)
            {
                showChildren(healthBar, false);
            }
        }
    }


    /// <summary>
    /// Kills through addHealth(−100). If that killed a networked player car, the reason is passed
    /// on to the NetCar component.
    /// </summary>
    public virtual void selfDestruct(System.Object msg)
    {
        addHealth(-100);
        // isActive is false only if the car died, because a guarded addHealth leaves it alive.
        if (!isActive && isPlayer && !string.IsNullOrEmpty(Game.multiplayerMode) && carTypeNum > 0)
        {
            if (GetComponent("NetCar"))
            {
                gameObject.SendMessage("netSelfDestruct", msg);
            }
        }
    }

    /// <summary>
    /// Physics step: camera checks and optimization, water drag and buoyancy, grounding by type,
    /// then engine power, throttle, steering, the reset countdown and the spin limit.
    /// </summary>
    public virtual void FixedUpdate()
    {
        // The guards require a Game, a player, a main camera, no pause, a rigidbody and a
        // non-kinematic body.
        if (g == null)
        {
            return;
        }
        if (g.player == null)
        {
            return;
        }
        if (!UnityEngine.Camera.main)
        {
            return;
        }
        if (g.paused)
        {
            return;
        }
        if (rb == null)
        {
            return;
        }
        if (rb.isKinematic)
        {
            return;
        }
        // A positive z in camera space means the car is in front of the camera.
        if (UnityEngine.Camera.main.transform.InverseTransformPoint(tf.position).z > 0)
        {
            isInFront = true;
        }
        else
        {
            isInFront = false;
        }
        // Computed before the carTypeNum 0 return, so the camera distance is known for every
        // vehicle.
        distToCam = UnityEngine.Vector3.Distance(tf.position, UnityEngine.Camera.main.transform.position);
        if (carTypeNum == 0)
        {
            return;
        }
        if (!isPlayer)
        {
            // Other vehicles behind the camera or beyond the optimize distance switch to the proxy
            // mesh. Non-bots also lose gravity, so they do not fall unseen.
            if (!isInFront || distToCam > Game.playerOptimizeDist)
            {
                if (!optimized)
                {
                    optimized = true;
                    showChildren(proxyVis, true);
                    showChildren(carVis, false);
                    if (!isBot)
                    {
                        rb.useGravity = false;
                    }
                }
            }
            else
            {
                if (optimized)
                {
                    showChildren(proxyVis, false);
                    showChildren(carVis, true);
                    optimized = false;
                    rb.useGravity = true;
                }
            }
        }
        // Increases by the step time on every step that passes the guards.
        secsSinceKilled += UnityEngine.Time.deltaTime;
        float lerp = 0;
        // Local velocity for this step, used by steering, throttle, buoyancy torque and the
        // graphics.
        relativeVelocity = tf.InverseTransformDirection(rb.velocity);
        if (isUnderWater != 0)
        {
            // Water drag per fixed step: cars keep 93% of their speed and tanks keep 98%.
            if(type=="car"){
                // Cars lose 7% of speed and spin per step while underwater. Tanks lose 2%, and
                // other types none.
                rb.velocity = rb.velocity * 0.93f;
                rb.angularVelocity = rb.angularVelocity * 0.93f;
            }else{
                if(type=="tank"){
                    rb.velocity = rb.velocity * 0.98f;
                    rb.angularVelocity = rb.angularVelocity * 0.98f;
                }
            }
        }
        // Water contact is any height below waterY, outside underwater tunnels.
        if (tf.position.y < waterY && !CarCam.insideUnderwaterTunnel)
        {
            isOnWater++;
        }
        else
        {
            isOnWater = 0;
        }
        if (!isActive)
        {
            // Dead cars keep falling but lose 4% of horizontal speed per step, so wrecks slide to
            // a halt.
            UnityEngine.Vector3 velocity = rb.velocity;
            velocity.x = rb.velocity.x * 0.96f;
            rb.velocity = velocity;
            velocity = rb.velocity;
            velocity.z = rb.velocity.z * 0.96f;
            rb.velocity = velocity;
        }
        else
        {
            // Boats and floating cars steer by setting yaw speed directly, not by turning around a
            // pivot.
            if (type == "boat" || isFloating)
            {
                if (isPlayer && cFreezeMode == 0)
                {
                    // Holding Q eases steer toward full left. Otherwise steer follows the
                    // horizontal axis.
                    if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Q))
                    {
                        steer = UnityEngine.Mathf.Lerp(steer, -1, UnityEngine.Time.deltaTime * 5);
                    }
                    else
                    {
                        steer = UnityEngine.Input.GetAxis("Horizontal");
                    }
                }
                // isOnWater equals 2 only on the second consecutive step on water, so the splash
                // fires once per entry.
                if (isOnWater == 2)
                {
                    // The splash sounds only for a hard landing, falling faster than 15.
                    if (rb.velocity.y < -15)
                    {
                        snd.PlayOneShot(snd_Splash);
                        UnityEngine.Object.Instantiate(fx_splash, tf.position, UnityEngine.Quaternion.identity);
                    }
                }
                UnityEngine.Vector3 angularVelocity = rb.angularVelocity;
                // Yaw speed is set directly: steer 1 with handlingCoef 1 gives 1 radian per
                // second.
                angularVelocity.y = steer * handlingCoef;
                rb.angularVelocity = angularVelocity;
                // Boats keep 80% of their spin per step in water. Floating cars keep 95%.
                lerp = 0.8f;
                float depth = waterY - tf.position.y;
                if (isOnWater != 0)
                {
                    if (type == "boat")
                    {
                        // Water drag per step: boats keep 97% of speed and floating cars 98%.
                        rb.velocity = rb.velocity * 0.97f;
                    }
                    else
                    {
                        rb.velocity = rb.velocity * 0.98f;
                    }
                    if (depth > 0)
                    {
                        // Buoyancy grows with depth. At depth 1, the upward force is 70 × mass.
                        rb.AddForce(new UnityEngine.Vector3(0, depth * rb.mass * 70, 0));
                        // Vertical speed is also cut by 7% per step, so the body settles instead
                        // of bobbing.
                        rb.velocity = new UnityEngine.Vector3(rb.velocity.x, rb.velocity.y * 0.93f, rb.velocity.z);
                        // These torques level pitch and roll in proportion to depth + 1.
                        rb.AddRelativeTorque(new UnityEngine.Vector3(tf.forward.y * rb.mass * 100 * (depth + 1), 0, 0));
                        rb.AddRelativeTorque(new UnityEngine.Vector3(0, 0, (-tf.right.y) * rb.mass * 100 * (depth + 1)));
                        // Forward speed lifts the bow, with a pitch torque against forward motion,
                        // until the pitch rate reaches −0.2.
                        if (relativeVelocity.z > 0)
                        {
                            if (rb.angularVelocity.x > -0.2f)
                            {
                                rb.AddRelativeTorque(new UnityEngine.Vector3(-relativeVelocity.z * rb.mass * 0.1f, 0, 0));
                            }
                        }
                        // Forward speed times yaw rate adds roll, so the hull leans in turns.
                        rb.AddRelativeTorque(new UnityEngine.Vector3(0, 0, (-relativeVelocity.z) * (rb.angularVelocity.y) * rb.mass * 0.2f));
                        if (type == "boat")
                        {
                            rb.angularVelocity = rb.angularVelocity * lerp;
                        }
                        else
                        {
                            rb.angularVelocity = rb.angularVelocity * 0.95f;
                        }
                    }
                }
                else
                {
                    if (type == "boat")
                    {
                        // A boat out of water falls 0.1 faster each step, and its spin halves each
                        // step.
                        rb.velocity = new UnityEngine.Vector3(rb.velocity.x, rb.velocity.y - 0.1f, rb.velocity.z);
                        rb.angularVelocity = rb.angularVelocity * 0.5f;
                    }
                }
            }
            // Cars brake gently when coasting with no steer on more than two wheels.
            if (type == "car")
            {
                // Coasting brake: speed 5 is scaled by 0.9 each step. Below 2 the car stops and
                // its spin halves.
                if (throttle == 0 && steer == 0)
                {
                    if (wheelsOnGround > 2)
                    {
                        if (rb.velocity.magnitude < 10)
                        {
                            float velo = 0.8f + (rb.velocity.magnitude * 0.02f);
                            rb.velocity = rb.velocity * velo;
                            if (rb.velocity.magnitude < 2)
                            {
                                rb.velocity = rb.velocity * 0;
                                rb.angularVelocity = rb.angularVelocity * 0.5f;
                            }
                        }
                    }
                }
                // Grounding is recounted from the wheel colliders every step. One grounded wheel
                // enables drive.
                canDrive = false;
                canSteer = true;
                isFloating = false;
                wheelsOnGround = 0;
                // Every car wheel needs a collider, so the template wheelCollider must be set for
                // cars.
                foreach (CarWheel wc in wheels)
                {
                    if (wc.collider.isGrounded)
                    {
                        canDrive = true;
                        wheelsOnGround++;
                    }
                }
                // Float tires count as driving on water even when no wheel touches ground.
                if (hasFloatTires && isOnWater != 0)
                {
                    canDrive = true;
                    isFloating = true;
                }
            }
            else
            {
                if (type == "boat")
                {
                    if (isOnWater > 0)
                    {
                        // Boats report full contact on water so the thrust scaling in
                        // ApplyThrottle stays at 1.
                        wheelsOnGround = 4;
                    }
                    else
                    {
                        wheelsOnGround = 0;
                    }
                    // Boats drive only on water, except that turbo also drives them in the air.
                    canDrive = isOnWater != 0;
                    canSteer = true;
                    if (turboActive)
                    {
                        canDrive = true;
                    }
                }
                else
                {
                    if (type == "jet")
                    {
                        // With the options menu open, jets neither drive nor steer.
                        if (Game.optionsMenuVisible)
                        {
                            canDrive = false;
                            canSteer = false;
                        }
                        else
                        {
                            canDrive = true;
                            canSteer = true;
                            // Jets lose 70% of their physics spin each step, because their
                            // rotation is set by the mouse below.
                            rb.angularVelocity = rb.angularVelocity * 0.3f;
                            if (isPlayer && cFreezeMode == 0)
                            {
                                UnityEngine.Vector3 mp = UnityEngine.Input.mousePosition;
                                // The mouse is clamped to the screen, so the aim and bank stay
                                // bounded when it leaves the window.
                                mp.x = UnityEngine.Mathf.Clamp(mp.x, 0, UnityEngine.Screen.width);
                                mp.y = UnityEngine.Mathf.Clamp(mp.y, 0, UnityEngine.Screen.height);
                                float lerpSpeed = 2f;
                                // The jet aims at a point 1000 along the camera ray through the
                                // mouse.
                                UnityEngine.Vector3 lookPos = UnityEngine.Camera.main.ScreenPointToRay(mp).GetPoint(1000);
                                UnityEngine.Quaternion lookRotation = UnityEngine.Quaternion.LookRotation(lookPos - tf.position);
                                // The jet counts its own grounded wheels here because the car
                                // branch above does not run for jets.
                                wheelsOnGround = 0;
                                foreach (CarWheel wc in wheels)
                                {
                                    if (wc.collider.isGrounded)
                                    {
                                        wheelsOnGround++;
                                    }
                                }
                                float rotZ;
                                float rotX;
                                if (wheelsOnGround == 0)
                                {
                                    // Bank follows the mouse's offset from screen center: 300 px
                                    // right gives −60°, and the result is clamped to ±75°. It
                                    // applies only in the air.
                                    rotZ = -(mp.x - (UnityEngine.Screen.width / 2)) * 0.2f;
                                    rotZ = UnityEngine.Mathf.Clamp(rotZ, -75, 75);
                                    UnityEngine.Vector3 eulerAngles = lookRotation.eulerAngles;
                                    eulerAngles.z = rotZ;
                                    lookRotation.eulerAngles = eulerAngles;
                                }
                                // Pitch follows the vertical mouse offset, clamped to −45 to 65,
                                // with a 10° nose-up offset.
                                rotX = UnityEngine.Mathf.Clamp(-(mp.y - (UnityEngine.Screen.height / 2)) * 0.18f, -45, 65);
                                UnityEngine.Vector3 eulerAngles2 = lookRotation.eulerAngles;
                                eulerAngles2.x = rotX - 10;
                                lookRotation.eulerAngles = eulerAngles2;
                                // Turns about 2 × step time of the way toward the aim each step,
                                // which is a smooth chase.
                                tf.rotation = UnityEngine.Quaternion.Slerp(tf.rotation, lookRotation, lerpSpeed * UnityEngine.Time.deltaTime);
                            }
                        }
                    }
                }
            }
            // Engine power updates before throttle is applied, and it still changes when out of
            // the car.
            CalculateEnginePower(relativeVelocity);
            if (!isInCar)
            {
                // Out of the car, nothing drives or steers, and speed bleeds 2% per step.
                canDrive = false;
                canSteer = false;
                throttle = 0;
                steer = 0;
                rb.velocity = rb.velocity * 0.98f;
            }
            else
            {
                ApplyThrottle(canDrive, relativeVelocity);
                // Boats get no ApplySteering. They turned in the water branch above.
                if (type == "car" || type == "tank" || type == "jet")
                {
                    ApplySteering(canSteer, relativeVelocity);
                    if (wheelsOnGround > 0)
                    {
                        // Grounded cars, tanks and jets lose 1% of speed per step.
                        rb.velocity = rb.velocity * 0.99f;
                    }
                }
            }
            if (isPlayer && cCommitingSuicide > 0)
            {
                // Only the player runs the countdown started by R in multiplayer.
                cCommitingSuicide -= UnityEngine.Time.deltaTime;
                // Drains 1 health per fixed step but stops at 2. The final kill comes from
                // selfDestruct, so it is credited as a suicide.
                if (health > 2)
                {
                    addHealth(-1);
                }
                if (cCommitingSuicide < 0)
                {
                    selfDestruct("Commited Suicide!");
                    cCommitingSuicide = 0;
                }
            }
            if (cJumpLock != 0)
            {
                // Counts down one per step until 0 allows another jump.
                cJumpLock--;
            }
            // Above maxAngVel the spin is halved each step. Start sets the physics cap to four
            // times this value.
            if (!(rb.angularVelocity.magnitude <= maxAngVel))
            {
                rb.angularVelocity = rb.angularVelocity * 0.5f;
            }
        }
    }

    /// <summary>
    /// Adds pJumpForce to vertical speed and locks further jumps for 50 steps.
    /// </summary>
    public virtual void jump()
    {
        // cJumpLock counts fixed steps: 50 steps is one second at 50 Hz.
        cJumpLock = 50;
        snd.PlayOneShot(snd_Jump, 0.4f);
        UnityEngine.Vector3 velocity = rb.velocity;
        velocity.y = rb.velocity.y + pJumpForce;
        rb.velocity = velocity;
        if (type == "car")
        {
            // Cars lose 80% of their spin when jumping, so they leave the ground level.
            rb.angularVelocity = rb.angularVelocity * 0.2f;
        }
        else if(type == "boat"){
            // A boat's upward speed after a jump is capped at pJumpForce, so jumping again in
            // midair cannot stack.
            if(rb.velocity.y > pJumpForce){
                velocity = rb.velocity;
                velocity.y = pJumpForce;
                rb.velocity = velocity;
            }
        }
    }

    public virtual void CheckHandbrake()
    {
        // Reverse throttle or freeze acts as a handbrake. The 0.98 slowdown happens once, on the
        // step it engages.
        if (throttle < 0 || cFreezeMode != 0)
        {
            if (!handbrake)
            {
                handbrake = true;
                // Tail lights come on with the handbrake as brake lights.
                if (TailLightL != null)
                {
                    TailLightL.enabled = true;
                    TailLightR.enabled = true;
                }
                if (rb)
                {
                    rb.velocity = rb.velocity * 0.98f;
                }
            }
        }
        else
        {
            if (handbrake)
            {
                handbrake = false;
                if (TailLightL != null)
                {
                    TailLightL.enabled = false;
                    TailLightR.enabled = false;
                }
            }
        }
    }

    public virtual void FlipCar()
    {
        // LookRotation with the default up vector clears roll while keeping heading. The lift lets
        // the car settle back down.
        tf.rotation = UnityEngine.Quaternion.LookRotation(tf.forward);
        tf.position = tf.position + UnityEngine.Vector3.up * 0.5f;
        // Tanks are lifted 2 more, 2.5 in all, because they sit lower.
        if (type == "tank")
        {
            tf.position = tf.position + UnityEngine.Vector3.up * 2;
        }
        rb.angularVelocity = rb.angularVelocity * 0.8f;
        resetTimer = 0;
        // Engine power starts from zero after a flip.
        currentEnginePower = 0;
    }

    /// <summary>
    /// Poses and spins wheel graphics from the colliders, and for the player emits tire smoke,
    /// skidmarks and skid sound.
    /// </summary>
    public virtual void UpdateWheelGraphics(UnityEngine.Vector3 relativeVelocity)
    {
        // wheelCount starts at −1 and increments at the top of the loop, so it matches the index
        // into skidmarkTime.
        wheelCount = -1;
        foreach (CarWheel wheel in wheels)
        {
            wheelCount += 1;
            // Only the first two tank wheels are drawn, and the return ends the whole pass.
            if (type == "tank" && wheelCount > 1)
            {
                return;
            }
            // A missing collider is reported, but the next line still uses it.
            UnityEngine.WheelCollider wc = wheel.collider;
            UnityEngine.WheelHit hit = new UnityEngine.WheelHit();
            var lastPos = new UnityEngine.Vector3();
            if (wc == null)
            {
                UnityEngine.MonoBehaviour.print("WARNING:  a Wheel Collider must be assigned!");
            }
            // Grounded wheels are placed at the contact point plus the radius. Tanks keep their
            // graphics in place.
            if (wc.GetGroundHit(out hit))
            {
                if (type != "tank")
                {
                    wheel.wheelGraphic.localPosition = new UnityEngine.Vector3(0, wc.transform.InverseTransformPoint(hit.point).y + wc.radius, 0);
                }
                // Velocity of the body at the contact, and the same in the wheel's frame. Slip,
                // smoke and spin come from these.
                wheel.wheelVelo = rb.GetPointVelocity(hit.point);
                wheel.groundSpeed = wheel.wheelGraphic.InverseTransformDirection(wheel.wheelVelo);
                // Smoke and marks need a skidmark instance and the camera within 300. The player
                // alone has the instance.
                if (skidmarks && distToCam < 300)
                {
                    // Skidmarks are batched about every 0.02 s per wheel. skidDt keeps the time
                    // gathered to place the mark ahead by that much travel.
                    if (skidmarkTime[(int)wheelCount] < 0.02f && wheel.lastSkidmark != -1)
                    {
                        skidmarkTime[(int)wheelCount] += UnityEngine.Time.deltaTime;
                    }
                    else
                    {
                        // The batch time, or the current frame time when no time was gathered.
                        float skidDt = skidmarkTime[(int)wheelCount] != 0 ? skidmarkTime[(int)wheelCount] : UnityEngine.Time.deltaTime;
                        skidmarkTime[(int)wheelCount] = 0;
                        // Sideways slip above skidThresh makes smoke. A handbrake on forward
                        // motion uses forward slip instead.
                        float skidMag = UnityEngine.Mathf.Abs(wheel.groundSpeed.x) - skidThresh;
                        if (handbrake && relativeVelocity.z >= 0)
                        {
                            skidMag = UnityEngine.Mathf.Abs(wheel.groundSpeed.z);
                        }
                        // Smoke inherits the emitter's set velocities, turned into world space.
                        UnityEngine.Vector3 emitVelo = tf.TransformDirection(skidSmoke.localVelocity) + skidSmoke.worldVelocity;
                        // Throttle smoke thins with speed: it is emitted every 1 + ⌊speed/10⌋
                        // frames.
                        if (throttle != 0 && Game.cframe % (1 + UnityEngine.Mathf.FloorToInt(wheel.wheelVelo.magnitude * 0.1f)) == 0)
                        {
                            skidSmoke.Emit(hit.point + new UnityEngine.Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), emitVelo + wheel.wheelVelo * 0.05f, UnityEngine.Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * UnityEngine.Mathf.Clamp(skidMag * 0.1f, 0.5f, 1), UnityEngine.Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), UnityEngine.Color.white);
                        }
                        // No slip breaks the chain with −1, so the next mark starts a new strip.
                        if (skidMag > 0)
                        {
                            // With a chain in progress, the code fills in puffs between the last
                            // mark and the contact.
                            if (wheel.lastSkidmark != -1)
                            {
                                float emitRate = UnityEngine.Random.Range(skidSmoke.minEmission, skidSmoke.maxEmission);
                                float currTime = wheel.lastEmitTime * emitRate;
                                float emitStartTime = UnityEngine.Time.time * emitRate;
                                // Fills the gap since the last emit, interpolating positions at
                                // the emission rate, so fast wheels leave an even trail.
                                int emitCount = UnityEngine.Mathf.CeilToInt(emitStartTime) - UnityEngine.Mathf.CeilToInt(currTime);
                                int emitTimeBase = UnityEngine.Mathf.CeilToInt(currTime);
                                for (int n = 0; n <= emitCount; n++)
                                {
                                    float emitTime = UnityEngine.Mathf.InverseLerp(currTime, emitStartTime, emitTimeBase + n);
                                    skidSmoke.Emit(UnityEngine.Vector3.Lerp(wheel.lastEmitPosition, hit.point, emitTime) + new UnityEngine.Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), emitVelo + wheel.wheelVelo * 0.05f, UnityEngine.Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * UnityEngine.Mathf.Clamp(skidMag * 0.1f, 0.5f, 1), UnityEngine.Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), UnityEngine.Color.white);
                                }
                            }
                            else
                            {
                                skidSmoke.Emit(hit.point + new UnityEngine.Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), emitVelo + wheel.wheelVelo * 0.05f, UnityEngine.Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * UnityEngine.Mathf.Clamp(skidMag * 0.1f, 0.5f, 1), UnityEngine.Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), UnityEngine.Color.white);
                            }

                            // Marks and skid sound need more slip than smoke, or a forward
                            // handbrake.
                            if (skidMag > skidmarksThresh || handbrake && relativeVelocity.z >= 0)
                            {
                                if (isPlayer)
                                {
                                    // Skid volume is 0.05 × slip, capped at 1, so slip 20 is full
                                    // volume.
                                    sound.Skid(UnityEngine.Mathf.Clamp01(skidMag * 0.05f));
                                }
                                if (!optimized)
                                {
                                    // A new mark is placed only after the wheel has moved the
                                    // skidmarks' minimum distance.
                                    if (UnityEngine.Vector3.Distance(hit.point, wheel.lastEmitPosition) > skidmarks.minDistance)
                                    {
                                        wheel.lastEmitPosition = hit.point;
                                        wheel.lastEmitTime = UnityEngine.Time.time;
                                        // Mark intensity follows the load on the wheel relative to
                                        // the spring, times the slip.
                                        float intensity = UnityEngine.Mathf.Clamp01(hit.force / wc.suspensionSpring.spring) * skidMag;
                                        // Returns the new mark's index, which links the next mark
                                        // into the same strip.
                                        wheel.lastSkidmark = skidmarks.AddSkidMark(hit.point + rb.velocity * skidDt, hit.normal, intensity * 0.1f, wheel.lastSkidmark, skidmarkWidth);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Slip below the smoke threshold ends any strip.
                            wheel.lastSkidmark = -1;
                        }
                    }
                }
            }
            else
            {
                if (type != "tank")
                {
                    // An airborne wheel drifts toward half the suspension distance below its
                    // collider.
                    lastPos = wc.transform.position + -tf.up * wc.suspensionDistance * 0.5f;
                    wheel.wheelGraphic.position = UnityEngine.Vector3.Lerp(wheel.wheelGraphic.position, lastPos, UnityEngine.Time.deltaTime * wheelGraphicPosLerpCoef);
                }
                if (wheel.steerWheel)
                {
                    // Airborne spin velocity decays: steer wheels keep 90% per frame, and drive
                    // wheels keep 0.9 × (1 − throttle), for example 45% at throttle 0.5.
                    wheel.wheelVelo = wheel.wheelVelo * 0.9f;
                }
                else
                {
                    wheel.wheelVelo = wheel.wheelVelo * (0.9f * (1 - throttle));
                }
                // Leaving the ground ends the current strip.
                if (skidmarks)
                {
                    wheel.lastSkidmark = -1;
                }
            }
            if (isFloating)
            {
                // Floating wheels spin at the car's speed, as if rolling on the water.
                wheel.groundSpeed.z = relativeVelocity.magnitude;
            }
            if (wheel.steerWheel)
            {
                UnityEngine.Vector3 localEulerAngles = wheel.wheelGraphic.parent.localEulerAngles;
                // The column turns the front graphic: steer 1 with maximumTurn 15 gives 15°.
                localEulerAngles.y = steer * maximumTurn;
                wheel.wheelGraphic.parent.localEulerAngles = localEulerAngles;
                // Spin in degrees per frame is ground speed over radius, converted from radians.
                wheel.tireGraphic.Rotate(UnityEngine.Vector3.right * (wheel.groundSpeed.z / wc.radius) * UnityEngine.Time.deltaTime * UnityEngine.Mathf.Rad2Deg);
            }
            else
            {
                if (wheel.driveWheel)
                {
                    // A handbrake while moving forward locks the drive wheels' spin.
                    if (handbrake && relativeVelocity.z >= 0)
                    {
                        continue;
                    }
                    // Drive wheels spin by ground speed over radius. At speed 20 and radius 0.5,
                    // that is 40 radians per second.
                    wheel.tireGraphic.Rotate(UnityEngine.Vector3.right * (wheel.groundSpeed.z / wc.radius) * UnityEngine.Time.deltaTime * UnityEngine.Mathf.Rad2Deg);
                }
            }
        }
    }

    /// <summary>
    /// Drops wake segments on water and aims the side spray emitters from local velocity. Floating
    /// cars use it too.
    /// </summary>
    public virtual void UpdateBoatGraphics(UnityEngine.Vector3 relativeVelocity)
    {
        // A wake segment is dropped every 4 to 6 units traveled on water, at the water height,
        // with no pitch or roll.
        if (isOnWater != 0 && UnityEngine.Vector3.Distance(prevWakeSegPos, tf.position) > (3 + UnityEngine.Random.Range(1f, 3f)))
        {
            // Each segment gets this car as its parent reference.
            WakeSeg segInst = (WakeSeg)UnityEngine.Object.Instantiate(wakeSeg, tf.position, tf.rotation);
            segInst.setParent(this);
            UnityEngine.Vector3 position = segInst.transform.position;
            // Segments sit 0.2 above the water object, which must exist.
            position.y = this.g.water.transform.position.y + 0.2f;
            segInst.transform.position = position;
            UnityEngine.Quaternion localRotation = segInst.transform.localRotation;
            localRotation.x = 0;
            segInst.transform.localRotation = localRotation;
            localRotation = segInst.transform.localRotation;
            localRotation.z = 0;
            segInst.transform.localRotation = localRotation;
            prevWakeSegPos = tf.position;
        }
        // Local velocity at 90%, so forward 40 becomes 36.
        UnityEngine.Vector3 normVelo = tf.InverseTransformDirection(rb.velocity) * 0.9f;
        // Right spray goes out with forward speed and sideways drift. The left side mirrors it
        // with a negative clamp.
        float sideSpeed = UnityEngine.Mathf.Abs(normVelo.z) * 0.1f + normVelo.x * 1.2f;
        UnityEngine.Vector3 localVelocity = wakeSprayR.particleEmitter.localVelocity;
        // Right spray goes outward only: forward 36 with no drift gives 3.6.
        localVelocity.x = UnityEngine.Mathf.Clamp(sideSpeed, 0, 100);
        wakeSprayR.particleEmitter.localVelocity = localVelocity;
        UnityEngine.Vector3 worldVelocity = wakeSprayR.particleEmitter.worldVelocity;
        // Drift sends spray down: 10 sideways gives −2.
        worldVelocity.y = -UnityEngine.Mathf.Abs(normVelo.x) * 0.2f;
        wakeSprayR.particleEmitter.worldVelocity = worldVelocity;
        localVelocity = wakeSprayR.particleEmitter.localVelocity;
        // Spray trails at half forward speed along z.
        localVelocity.z = normVelo.z * 0.5f;
        wakeSprayR.particleEmitter.localVelocity = localVelocity;
        // Off water the spray size decays 2% per frame. On water it is set from speed: at 40 the
        // minimum size is 1 and the maximum 2.
        if (isOnWater == 0)
        {
            wakeSprayR.particleEmitter.minSize = wakeSprayR.particleEmitter.minSize * 0.98f;
            wakeSprayR.particleEmitter.maxSize = wakeSprayR.particleEmitter.maxSize * 0.98f;
        }
        else
        {
            wakeSprayR.particleEmitter.minSize = rb.velocity.magnitude * 0.025f;
            wakeSprayR.particleEmitter.maxSize = wakeSprayR.particleEmitter.minSize * 2;
        }
        UnityEngine.Vector3 localPosition = wakeSprayR.transform.localPosition;
        // The spray sits 0.3 × maxSize to the side. Speed 40 gives size 2 and an offset of 0.6.
        localPosition.x = wakeSprayR.particleEmitter.maxSize * 0.3f;
        wakeSprayR.transform.localPosition = localPosition;
        if (hasFloatTires)
        {
            // Float tires move the spray 3 farther out on each side.
            wakeSprayR.transform.localPosition = new UnityEngine.Vector3(wakeSprayR.transform.localPosition.x + 3, wakeSprayR.transform.localPosition.y, wakeSprayR.transform.localPosition.z);
        }
        if (wakeSprayRB)
        {
            // The back spray copies the front one's velocity, size and offset.
            wakeSprayRB.particleEmitter.localVelocity = wakeSprayR.particleEmitter.localVelocity;
            worldVelocity = wakeSprayRB.particleEmitter.worldVelocity;
            worldVelocity.y = wakeSprayR.particleEmitter.worldVelocity.y;
            wakeSprayRB.particleEmitter.worldVelocity = worldVelocity;
            wakeSprayRB.particleEmitter.minSize = wakeSprayR.particleEmitter.minSize;
            wakeSprayRB.particleEmitter.maxSize = wakeSprayR.particleEmitter.maxSize;
            localPosition = wakeSprayRB.transform.localPosition;
            localPosition.x = wakeSprayR.transform.localPosition.x;
            wakeSprayRB.transform.localPosition = localPosition;
        }
        // The left spray mirrors the right one, with its outward speed clamped to −100 through 0.
        sideSpeed = -(UnityEngine.Mathf.Abs(normVelo.z) * 0.1f) + normVelo.x * 1.2f;
        localVelocity = wakeSprayL.particleEmitter.localVelocity;
        localVelocity.x = UnityEngine.Mathf.Clamp(sideSpeed, -100, 0);
        wakeSprayL.particleEmitter.localVelocity = localVelocity;
        worldVelocity = wakeSprayL.particleEmitter.worldVelocity;
        worldVelocity.y = -UnityEngine.Mathf.Abs(normVelo.x) * 0.2f;
        wakeSprayL.particleEmitter.worldVelocity = worldVelocity;
        localVelocity = wakeSprayL.particleEmitter.localVelocity;
        localVelocity.z = normVelo.z * 0.5f;
        wakeSprayL.particleEmitter.localVelocity = localVelocity;
        if (isOnWater == 0)
        {
            wakeSprayL.particleEmitter.minSize = wakeSprayL.particleEmitter.minSize * 0.98f;
            wakeSprayL.particleEmitter.maxSize = wakeSprayL.particleEmitter.maxSize * 0.98f;
        }
        else
        {
            wakeSprayL.particleEmitter.minSize = rb.velocity.magnitude * 0.025f;
            wakeSprayL.particleEmitter.maxSize = wakeSprayL.particleEmitter.minSize * 2;
        }
        localPosition = wakeSprayL.transform.localPosition;
        localPosition.x = -wakeSprayL.particleEmitter.maxSize * 0.3f;
        wakeSprayL.transform.localPosition = localPosition;
        if (hasFloatTires)
        {
            wakeSprayL.transform.localPosition = new UnityEngine.Vector3(wakeSprayL.transform.localPosition.x - 3, wakeSprayL.transform.localPosition.y, wakeSprayL.transform.localPosition.z);
        }
        if (wakeSprayLB)
        {
            wakeSprayLB.particleEmitter.localVelocity = wakeSprayL.particleEmitter.localVelocity;
            wakeSprayLB.particleEmitter.worldVelocity = new UnityEngine.Vector3(wakeSprayLB.particleEmitter.worldVelocity.x, wakeSprayL.particleEmitter.worldVelocity.y, wakeSprayLB.particleEmitter.worldVelocity.z);
            wakeSprayLB.particleEmitter.minSize = wakeSprayL.particleEmitter.minSize;
            wakeSprayLB.particleEmitter.maxSize = wakeSprayL.particleEmitter.maxSize;
            wakeSprayLB.transform.localPosition = new UnityEngine.Vector3(wakeSprayL.transform.localPosition.x, wakeSprayLB.transform.localPosition.y, wakeSprayLB.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Raises or bleeds engine power by throttle and direction, then clamps it to the current
    /// gear's band.
    /// </summary>
    public virtual void CalculateEnginePower(UnityEngine.Vector3 relativeVelocity)
    {
        // With no throttle, power bleeds at 200 per second. Throttle against the direction of
        // travel bleeds it faster, at 300 per second.
        if (throttle == 0)
        {
            currentEnginePower -= UnityEngine.Time.deltaTime * 200;
        }
        else
        {
            if (HaveTheSameSign(relativeVelocity.z, throttle))
            {
                // Power is measured against half the top gear's force, so normPower reaches 2 at
                // full top-gear power.
                float normPower = currentEnginePower / engineForceValues[engineForceValues.Length - 1] * 2;
                // From zero the rate is 200 × 10 = 2000 per second. With topSpeed 120, the gear 0
                // cap of about 1180 takes a little over 0.6 s, because the multiplier falls to
                // about 8 near it.
                currentEnginePower += UnityEngine.Time.deltaTime * 200 * EvaluateNormPower(normPower);
            }
            else
            {
                currentEnginePower -= UnityEngine.Time.deltaTime * 300;
            }
        }
        // Nothing in this class assigns currentGear after its initializer, so this branch clamps
        // power to between 0 and engineForceValues[0].
        if (currentGear == 0)
        {
            currentEnginePower = UnityEngine.Mathf.Clamp(currentEnginePower, 0, engineForceValues[0]);
        }
        else
        {
            currentEnginePower = UnityEngine.Mathf.Clamp(currentEnginePower, engineForceValues[currentGear - 1], engineForceValues[currentGear]);
        }
    }

    /// <summary>
    /// Turns throttle into force along the nose. Matching direction uses engine power, opposing
    /// uses a fixed brake force, and both are scaled by turbo and wheel contact.
    /// </summary>
    public virtual void ApplyThrottle(System.Boolean canDrive, UnityEngine.Vector3 relativeVelocity)
    {
        if (type == "jet")
        {
            // Jet thrust and lift are added even with no throttle and before the canDrive check.
            CalculateJetForces();
        }
        float power = 0;
        float negPower = 0;
        if (canDrive)
        {
            // Throttle along the motion uses the built-up engine power. Throttle against the
            // motion brakes with the fixed first-gear force instead.
            if (HaveTheSameSign(relativeVelocity.z, throttle))
            {
                // Force is scaled by mass, so acceleration does not depend on mass. The sign
                // follows the throttle.
                power = UnityEngine.Mathf.Sign(throttle) * currentEnginePower * rb.mass;
            }
            else
            {
                // Braking uses gear 0's cap. It is not multiplied by throttleCoef below.
                negPower = UnityEngine.Mathf.Sign(throttle) * engineForceValues[0] * rb.mass;
            }
            if (turboActive)
            {
                // Turbo multiplies only driving power. Super turbo doubles it again, for example
                // 1.5 to 3 times.
                power *= turboThrottleCoef;
                if (superTurboActive)
                {
                    power *= 2;
                }
                // A boat on turbo but out of the water keeps only a fifth of its thrust. This cuts
                // the drive that turbo allows in the air, since canDrive is forced true while
                // turbo is active.
                if (type == "boat" && isOnWater == 0)
                {
                    power *= 0.2f;
                }
            }
            if (throttle != 0)
            {
                if (type == "jet")
                {
                    // For a jet, thrust follows the smoothed jetThrottle, not the raw axis.
                    power *= jetThrottle;
                }

                // Time.deltaTime appears here because this runs in FixedUpdate, where it holds the
                // fixed step.
                UnityEngine.Vector3 applyForce = tf.forward * UnityEngine.Time.deltaTime * (power * throttleCoef + negPower);
                // Scales thrust by grounded wheels: 4 wheels gives ×1, 3 wheels ×1.25, 2 wheels
                // 5/3 × 0.2 ≈ 0.33, 1 wheel 0.5 and 0 wheels 1.0.
                if (wheelsOnGround < 4)
                {
                    // Example with 3 wheels: force × 5 / 4 = 1.25 times.
                    applyForce = applyForce * 5 / (wheelsOnGround + 1);

                    if (wheelsOnGround <= 2)
                    {
                        applyForce *= 0.2f;
                    }
                }
                rb.AddForce(applyForce);

            }
        }
    }

    /// <summary>
    /// Reads player steer, applies the upright torque, then yaws the body around a side pivot at a
    /// rate limited by speed.
    /// </summary>
    public virtual void ApplySteering(System.Boolean canSteer, UnityEngine.Vector3 relativeVelocity)
    {
        // Player steering is read here for wheeled vehicles. Boats and floating cars read it in
        // FixedUpdate instead.
        if (isPlayer)
        {
            // Frozen players cannot steer.
            if (cFreezeMode != 0)
            {
                steer = 0;
            }
            else
            {
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Q))
                {
                    steer = UnityEngine.Mathf.Lerp(steer, -1, UnityEngine.Time.deltaTime * 5);
                }
                else
                {
                    steer = UnityEngine.Input.GetAxis("Horizontal");
                }
            }
        }
        // Both values are 0 when the body is level. The torque below pushes them back toward 0 and
        // acts as the upright spring.
        float angleOfRoad = tf.forward.y;
        float tiltDir = -tf.right.y;
        float dirCoef = 1.2f;
        // The upright spring works at full strength only while the car is partly grounded, with 1
        // to 3 wheels down. It drops to a fifth with all four wheels down or none.
        if (!(wheelsOnGround > 0 && wheelsOnGround < 4))
        {
            dirCoef *= 0.2f;
        }
        // Both terms are scaled by mass, so the spring feels the same on any vehicle.
        rb.AddRelativeTorque(new UnityEngine.Vector3(angleOfRoad * rb.mass * pUprightSpringCoef * dirCoef, 0, tiltDir * rb.mass * pUprightSpringCoef * dirCoef));
        // Turning radius from steer. steer 0 gives 3 / sin 90° = 3, and steer ±1 gives 3 / sin 60°
        // ≈ 3.46.
        float radius = 3 / UnityEngine.Mathf.Sin((90 - steer * 30) * UnityEngine.Mathf.Deg2Rad);
        float minRad = EvaluateSpeedToTurn(rb.velocity.magnitude);
        // Yaw rate is speed over radius, capped at a tenth of the speed-based limit. At 30 with
        // topSpeed 120 the limit is 12.5, so the cap is ±1.25.
        float velocitychange = UnityEngine.Mathf.Clamp(relativeVelocity.z / radius, -minRad / 10, minRad / 10);
        velocitychange *= handlingCoef;
        // In the air the sign is dropped, so backward speed cannot flip the steering direction.
        // The multiply by steer below still sets the direction.
        if (wheelsOnGround == 0)
        {
            velocitychange = UnityEngine.Mathf.Abs(velocitychange);
        }
        if (type == "tank")
        {
            // The tank ignores speed and turns at a fixed rate that falls with missing wheels.
            // With 4 wheels: 100 × handlingCoef × (1 − 3 × 0.05) = 85.
            velocitychange = (100f * handlingCoef);
            velocitychange *= (1f - (7 - wheelsOnGround) * 0.05f);
            // Tanks pivot around a point 1 unit to the side per unit of steer.
            tf.RotateAround(tf.position + tf.right * steer, tf.up, velocitychange * UnityEngine.Time.deltaTime * steer);
        }
        else
        {
            if (wheelsOnGround == 0)
            {
                // Airborne cars and jets turn at 40% rate.
                velocitychange *= 0.4f;
            }
            // The car rotates around a pivot radius × steer to the side, so larger steer moves the
            // pivot outward.
            tf.RotateAround(tf.position + tf.right * radius * steer, tf.up, velocitychange * UnityEngine.Mathf.Rad2Deg * UnityEngine.Time.deltaTime * steer);
        }
    }

    /// <summary>
    /// Mathf.Sign(0) returns 1, so a zero speed or zero throttle counts as positive. Standing still
    /// with throttle forward therefore drives, and reverse throttle takes the negPower path.
    /// </summary>
    public virtual System.Boolean HaveTheSameSign(float first, float second)
    {
        return UnityEngine.Mathf.Sign(first) == UnityEngine.Mathf.Sign(second);
    }

    /// <summary>
    /// Linear from maximumTurn at rest to minimumTurn at half topSpeed, then flat. Example with
    /// topSpeed 120: speed 30 gives 10 + 0.5 × 5 = 12.5.
    /// </summary>
    public virtual float EvaluateSpeedToTurn(float speed)
    {
        float turn;
        if (speed > topSpeed / 2)
        {
            turn = minimumTurn;
        }
        else
        {
            float normalSpeed = 1 - (speed / (topSpeed / 2));
            turn = minimumTurn + normalSpeed * (maximumTurn - minimumTurn);
        }
        return turn;
    }

    /// <summary>
    /// Maps engine power to a rate multiplier. Low power climbs fast and high power climbs slowly:
    /// 0 gives 10, 0.5 gives 5.5, 1 gives 1.0, 2 gives 0.1.
    /// </summary>
    public virtual float EvaluateNormPower(float normPower)
    {
        return normPower >= 1 ? 1.9f - normPower * 0.9f : 10 - normPower * 9;
    }

    public virtual float GetGearState()
    {
        UnityEngine.Vector3 vector = tf.InverseTransformDirection(rb.velocity);
        float lastGearSpeed = currentGear != 0 ? gearSpeeds[currentGear - 1] : 0;
        return (((vector.z - lastGearSpeed) / gearSpeeds[(int)(currentGear - lastGearSpeed)]) * (1 - currentGear * 0.1f)) + currentGear * 0.1f;
    }

    /// <summary>
    /// Stops turbo with the power-down sound, lights the tail lights, clears input and marks the
    /// car frozen.
    /// </summary>
    public virtual void startFreezeMode()
    {
        if (TailLightL != null)
        {
            TailLightL.enabled = true;
            TailLightR.enabled = true;
        }
        if (turboActive)
        {
            sndBoost.Stop();
            sndBoost.PlayOneShot(snd_ThrustPowerdown);
            if (pressingTurbo)
            {
                sndBoost.Stop();
                sndBoost.PlayOneShot(snd_ThrustPowerdown);
            }
            if (TurboDust != null)
            {
                showChildren(TurboDust, false);
            }
            turboActive = false;
            superTurboActive = false;
        }
        pressingTurbo = false;
        throttle = 0;
        steer = 0;
        // A large counter value marks frozen. stopFreezeMode clears it to 0.
        cFreezeMode = 999999;
    }

    /// <summary>
    /// Only clears the freeze and the tail lights. Input and turbo come back from the next frame.
    /// </summary>
    public virtual void stopFreezeMode()
    {
        cFreezeMode = 0;
        if (TailLightL != null)
        {
            TailLightL.enabled = false;
            TailLightR.enabled = false;
        }
    }

    /// <summary>
    /// Leaving the cutting zone returns getPathNum to its step-by-step tracking.
    /// </summary>
    public virtual void OnTriggerExit(UnityEngine.Collider col)
    {
        if (isPlayer && col.name == "AllowCutting")
        {
            insideAllowCutting = false;
        }
    }

    /// <summary>
    /// Handles track triggers: wrong-way and cutting zones for the player, instant kill on bot
    /// road, speed decal, finish line, loops and arena flag grab or capture.
    /// </summary>
    public virtual void OnTriggerEnter(UnityEngine.Collider col)
    {
        if (isPlayer)
        {
            // During free-roam countdown the player ignores every trigger, including flags.
            if(countdownFreeroamActive){ return; }
            if (col.name == "ResetCube")
            {
                // Touching a ResetCube costs 100 health, so the car explodes unless guarded.
                wrongWay();
            }
            else
            {
                if (col.name == "AllowCutting")
                {
                    insideAllowCutting = true;
                }
            }
        }
        if (col.name == "Collider_Road_Bot")
        {
            UnityEngine.MonoBehaviour.print("HIT Collider_Road_Bot !!!");
            // Any vehicle touching the bot road collider takes 100 damage.
            addHealth(-100);
        }
        else
        {
            if (col.name == "Decal_Speed")
            {
                // The speed decal refills juice and starts super turbo.
                superTurboActive = true;
                turboJuice = 100;
            }
        }
        if (col.name == "FinishBox")
        {
            // Multi-lap tracks count a lap, and the lap shown is updated every crossing even when
            // no lap counted.
            if (g.totalLaps > 1)
            {
                // More than half the path points must be met for the finish box to count as a lap.
                if (pcPathsMetCurLap > (Game.paths.points.length / 2))
                {
                    newLap();
                }
                if (isPlayer)
                {
                    // The lap display updates for the player whether or not a lap counted.
                    g.setLap(pCurLap);
                }
            }
            else
            {
                // In the editor, dbFinish skips the progress check.
                if (UnityEngine.Application.isEditor && g.dbFinish || pcPathsMetCurLap > (Game.paths.points.length * 0.8f))
                {
                    if (isPlayer)
                    {
                        if (g.mode == "race")
                        {
                            UnityEngine.MonoBehaviour.print("finishLine! pcPathsMetCurLap=" + pcPathsMetCurLap);
                            finishLine();
                        }
                    }
                    else
                    {
                        if (isRaceBot && !enemyIsFinished)
                        {
                            UnityEngine.MonoBehaviour.print("nameID=" + nameID);
                            // A race bot reports its finish rank only once, and it is then marked
                            // finished.
                            gameObject.SendMessage("rankWonBot", nameID);
                        }
                        enemyIsFinished = true;
                    }
                }
            }
        }
        else
        {
            if (col.name == "CubeLoop_enter")
            {
                // The loop flag is set on entry and cleared on exit.
                insideLoop = true;
            }
            else
            {
                if (col.name == "CubeLoop_exit")
                {
                    insideLoop = false;
                }
            }
        }
        // Flags can be grabbed only by an active player. The enemy flag is grabbed on touch, and
        // touching your own base trigger starts a capture.
        if (Game.multiplayerMode == "arena")
        {
            if (isPlayer && isActive && canGrabFlag)
            {
                if (col.name == "flag-" + enemyTeamName)
                {
                    grabFlag(col.gameObject.GetComponent(typeof(Flag)) as Flag);
                }
                else
                {
                    if (col.name == "baseTrig-" + teamName)
                    {
                        // The capture waits in a coroutine, so the base trigger works before
                        // battle starts.
                        StartCoroutine_Auto(captureFlag(col.gameObject.transform.parent.gameObject));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Attaches a free enemy flag to the player in battle mode. Only the player reaches this,
    /// through OnTriggerEnter.
    /// </summary>
    public virtual void grabFlag(Flag flag)
    {
        // Flags still on their base, or touched outside battle mode, cannot be grabbed.
        if (g.mode != "battle" || flag.attachedToBase)
        {
            UnityEngine.MonoBehaviour.print("IGNORING grabFlag:  because it is still attached to base!");
        }
        else
        {
            // Only one flag can be carried. Touching another while carrying does nothing.
            if (!flagAttached)
            {
                UnityEngine.MonoBehaviour.print("i have no flag attached, therefore i am grabbing " + enemyTeamName);
                flag.attachTo(g.player);
                flagAttached = flag;
                // Tells sibling components that a flag was taken.
                gameObject.SendMessage("flagGrab");
            }
        }
    }

    /// <summary>
    /// Waits in 0.2 s steps until battle mode, then hands a carried flag to the base.
    /// </summary>
    public virtual IEnumerator captureFlag(UnityEngine.GameObject @base)
    {
        while (g.mode != "battle")
        {
            yield return new UnityEngine.WaitForSeconds(0.2f);
        }
        if (flagAttached)
        {
            UnityEngine.MonoBehaviour.print(teamName + " i do have a flag attached, therefore i am claiming " + enemyTeamName);
            // The flag is handed to the base object, and the win goes to sibling components.
            flagAttached.attachTo(@base);
            flagAttached = null;
            gameObject.SendMessage("flagWon");
        }
    }

    /// <summary>
    /// Starts a new lap: counts it, clears progress, and finishes the race once past totalLaps.
    /// </summary>
    public virtual void newLap()
    {
        pCurLap++;
        pcPathsMetCurLap = 0;
        pCurPathNum = 0;
        UnityEngine.MonoBehaviour.print(gameObject + ": newLap: " + pCurLap);
        if (isPlayer)
        {
            if (pCurLap > g.totalLaps)
            {
                finishLine();
            }
        }
        else
        {
            // An AI past the last lap reports its rank once and stops.
            if (pCurLap > g.totalLaps)
            {
                if (isRaceBot && !enemyIsFinished)
                {
                    gameObject.SendMessage("rankWonBot", nameID);
                }
                enemyIsFinished = true;
            }
        }
    }

    /// <summary>
    /// Freezes the player and switches the game to finish mode through a coroutine.
    /// </summary>
    public virtual void finishLine()
    {
        UnityEngine.MonoBehaviour.print("finishLine()");
        cFreezeMode = 999999;
        StartCoroutine_Auto(g.setMode("finish"));
    }

    public virtual void updatePathPos()
    {
        if (Game.paths == null)
        {
            return;
        }
        UnityScript.Lang.Array points = Game.paths.points;
        // getPathNum may also call wrongWay, which costs health.
        int pathNum = getPathNum();
        if (pCurPathNum != pathNum)
        {
            // The goal point is 8 ahead. Multi-lap tracks wrap it. Single-lap tracks hold it on
            // the last point.
            pGoalPathNum = pCurPathNum + 8;
            if (pGoalPathNum >= points.length)
            {
                if (g.totalLaps > 1)
                {
                    pGoalPathNum -= points.length;
                }
                else
                {
                    pGoalPathNum = points.length - 1;
                }
            }
            // Only forward progress counts toward pcPathsMetCurLap. The finish checks require more
            // than half the points on multi-lap tracks and more than 80% on single-lap tracks.
            if (pathNum > pCurPathNum)
            {
                pcPathsMetCurLap++;
            }
        }
        pCurPathNum = pathNum;
    }

    /// <summary>
    /// Warns the player unless the same message is already the last one, then always deals 100
    /// damage.
    /// </summary>
    public virtual void wrongWay()
    {
        if (isPlayer)
        {
            string msg = "WRONG WAY!";
            if (g.lastInformMsg != msg)
            {
                StartCoroutine_Auto(g.inform(msg, 0.5f, UnityEngine.Color.red));
            }
        }
        addHealth(-100);
    }

    /// <summary>
    /// Searches at most numAhead points starting at the current one and returns the nearest.
    /// Cutting zones use this.
    /// </summary>
    public virtual int getClosestNextPointNum(int numAhead)
    {
        float closest = 999999;
        int tempNum = 0;
        for (int i = pCurPathNum; i < Game.paths.points.length; i++)
        {
            float dist = UnityEngine.Vector3.Distance(tf.position, (Game.paths.points[i] as Point).position);
            if (dist < closest)
            {
                tempNum = i;
                closest = dist;
            }
            // Stops after numAhead points, so 100 checks at most 100 points.
            if ((--numAhead) <= 0)
            {
                break;
            }
        }
        return tempNum;
    }

    /// <summary>
    /// Moves the path index by at most one point per call: forward if the next point is closer,
    /// back if the previous one is.
    /// </summary>
    public virtual int getPathNum()
    {
        int result;
        if (dbMode)
        {
            // dbMode holds progress at point 0.
            result = 0;
        }
        else
        {
            int curNum = pCurPathNum;
            if (curNum + 1 < Game.paths.points.length)
            {
                if (insideAllowCutting)
                {
                    // In a cutting zone the nearest of the next 100 points is taken, so shortcuts
                    // may skip several points.
                    result = getClosestNextPointNum(100);
                }
                else
                {
                    float distToCurPoint = UnityEngine.Vector3.Distance(tf.position, (Game.paths.points[curNum] as Point).position);
                    float distToNextPoint = UnityEngine.Vector3.Distance(tf.position, (Game.paths.points[curNum + 1] as Point).position);
                    // Being beyond maxDistToTrack from both the current and next points counts as
                    // going the wrong way, which costs 100 health.
                    if (distToCurPoint > Game.maxDistToTrack && distToNextPoint > Game.maxDistToTrack)
                    {
                        UnityEngine.MonoBehaviour.print("Too Far From Track!  Wrong Way!   distToCurPoint:" + distToCurPoint + "    isPlayer=" + isPlayer);
                        wrongWay();
                    }
                    int distToPrevPoint;
                    if (curNum >= 1)
                    {
                        // Truncated to an int before comparing. Point 0 uses 999999, so it never
                        // steps back.
                        distToPrevPoint = (int)UnityEngine.Vector3.Distance(tf.position, (Game.paths.points[curNum - 1] as Point).position);
                    }
                    else
                    {
                        distToPrevPoint = 999999;
                    }
                    // A closer next point moves forward one point.
                    if (distToCurPoint > distToNextPoint)
                    {
                        curNum++;
                    }
                    else
                    {
                        // A closer previous point moves back one point, never below 0.
                        if (distToCurPoint > distToPrevPoint)
                        {
                            curNum--;
                            if (curNum < 0)
                            {
                                curNum = 0;
                            }
                        }
                    }
                    result = curNum;
                }
            }
            else
            {
                // On multi-lap tracks, reaching the last point wraps the index to 0.
                if (g.totalLaps > 1)
                {
                    UnityEngine.MonoBehaviour.print("NEW LAP!");
                    curNum = 0;
                    result = curNum;
                }
                else
                {
                    // A single-lap track stays on the last point.
                    result = curNum;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Stores XP and the level Game.calcLevel derives from it.
    /// </summary>
    public virtual void assignLevel(int xp)
    {
        curXP = xp;
        curLevel = Game.calcLevel(xp);
    }

    /// <summary>
    /// Runs only once per car. A second call is refused, so upgrades are not applied twice.
    /// </summary>
    public virtual void assignUpgrades(int[] upgrades)
    {
        if (uAssigned)
        {
            UnityEngine.MonoBehaviour.print("WARNING: uAssigned!!!");
            return;
        }
        uAssigned = true;
        if (upgrades[Game.kSpeed] > 0)
        {
            // Speed levels add levels × g.speedUpgradeInfluence to topSpeed, which also rebuilds
            // the gears.
            assignTopSpeed(topSpeed + ((upgrades[Game.kSpeed] * g.speedUpgradeInfluence)));
        }
        if (upgrades[Game.kGunDamage] > 0)
        {
            damageUpgrade = upgrades[Game.kGunDamage];
        }
        if (upgrades[Game.kGunRecharge] > 0)
        {
            rechargeUpgrade = upgrades[Game.kGunRecharge];
        }
        if (upgrades[Game.kShield] > 0)
        {
            // Each shield level removes 0.035 of damage taken, floored at 0.5. Levels beyond about
            // 14 have no further effect.
            armorCoef -= (upgrades[Game.kShield] * 0.035f);
            if (armorCoef < 0.5f)
            {
                UnityEngine.MonoBehaviour.print("WARNING:  armorCoef<0.5  ABORT!!");
                armorCoef = 0.5f;
            }
        }
        if (upgrades[Game.kShieldRecharge] > 0)
        {
            // Each level adds 0.5, which heals 0.25 more health per second.
            healthRegenRate += (upgrades[Game.kShieldRecharge] * 0.5f);
        }
        if (upgrades[Game.kTurbo] > 0)
        {
            // Each turbo level adds 0.065 to the turbo multiplier. Each turbo-recharge level adds
            // 2 juice per second.
            turboThrottleCoef += (upgrades[Game.kTurbo] * 0.065f);
        }
        if (upgrades[Game.kTurboRecharge] > 0)
        {
            // Example: 3 turbo-recharge levels turn 5 per second into 11, so a full refill takes
            // about 9 s.
            turboJuiceRechargeRate += (upgrades[Game.kTurboRecharge] * 2);
        }
    }

    /// <summary>
    /// Passes a non-null target to the gun component. A null target is only reported.
    /// </summary>
    public virtual void queueTarget(Car target)
    {
        if (target == null)
        {
            UnityEngine.MonoBehaviour.print("WARNING: queueTarget is NULL:" + target);
        }
        else
        {
            SendMessage("GunQueueTarget", target);
        }
    }

    public virtual void showFire(Car target)
    {
        // Records when fire was last shown.
        timeOfLastShowFire = UnityEngine.Time.time;
        // The target is wrapped in a list because SendMessage passes a single argument.
        System.Collections.ArrayList tempList = new System.Collections.ArrayList();
        tempList.Add(target);
        SendMessage("GunShowFire", tempList);
    }

    public virtual void Main()
    {
        // Sizes the wheel array before Awake and Start run. SetupWheelColliders fills it front
        // wheels first, then rear wheels. The tank branch in Start writes indices 0 to 3, so
        // frontWheels plus rearWheels must hold at least four entries.
        wheels = new CarWheel[frontWheels.Length + rearWheels.Length];
    }
}
