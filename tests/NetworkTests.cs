// Aiming and firing, projectiles, network damage and kills, car sync, capture the
// flag, battle rounds, remote fire display, upgrades and teams, as the game and other clients drive them.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from a fresh scene (Scene.Reset, Scene.StartRace or Scene.LoadSkyRace), moves
/// time on with Host.Frame or Host.Run, and plays other clients by making remote players and
/// feeding their updates and RPCs straight into the views. Outgoing traffic is checked by counting
/// entries in PhotonNetwork.sentRPCs.
/// </summary>
public class NetworkTests
{
    // ---- helpers: the lobby, another client's car and messages ----

    static Game LoadWith(int[] upgrades)
    {
        Scene.Reset("race");
        // The upgrades are set before the level loads so that the player's car is built with them.
        phpLogin.upgrades = upgrades;
        Application.LoadLevel("SkyRace");
        Game g = Scene.G;
        while (g.mode != "race") Host.Frame();
        // Returns only once the countdown is over and the mode is "race", so callers can fire or
        // drive at once. The loop has no frame limit, so a level that never reaches "race" keeps
        // it spinning.
        return g;
    }

    static Game Arena()
    {
        Game g = Scene.StartRace();
        // Arena mode and the red team are set after the race has started. The player's car is then
        // red, a remote car given "blue" counts as an enemy and one given "red" counts as a
        // teammate.
        Game.multiplayerMode = "arena";
        g.player.assignTeam("red");
        return g;
    }

    // Another client's car, placed where its owner reports it.
    static Car Remote(string name, string team, Vector3 pos)
    {
        PhotonPlayer p = PhotonNetwork.AddRemotePlayer(name);
        // The team goes into the owner's properties before the car exists. Passing null leaves the
        // owner with no team, as the upgrade test does.
        if (team != null) p.customProperties["teamName"] = team;
        Car car = PhotonNetwork.Instantiate("Car1", pos, Quaternion.identity, 0, p).GetComponent<Car>();
        // An immediate owner update puts the car at pos with zero aim, zero throttle and no turbo.
        Sync(car, pos, Vector3.zero);
        Host.Frame();   // its scripts start
        return car;
    }

    // The owner's update of its car: position, rotation, velocity, throttle, steer, aim, turbo.
    static PhotonStream Sync(Car car, Vector3 pos, Vector3 aim, float throttle = 0f, float steer = 0f, bool turbo = false)
    {
        PhotonView v = car.GetComponent<PhotonView>();
        // The values go in the order the car's view reads them: position, rotation, velocity
        // (always zero here), throttle, steer, aim and turbo. The rotation is the car's current
        // one, so a sync never turns it.
        PhotonStream s = new PhotonStream(false, new object[] { pos, car.tf.rotation, Vector3.zero, throttle, steer, aim, turbo });
        // A stream built with false is a reading stream, so SerializeView takes these values in as
        // if they came from v.owner at the current network time.
        v.SerializeView(s, new PhotonMessageInfo(v.owner, PhotonNetwork.time, v));
        // The stream is returned so a caller can inspect what was read. The dead-remote test
        // expects all seven values in it.
        return s;
    }

    // An RPC arriving on a car's view from the client that owns `from`.
    static void Rpc(Car view, Car from, string method, params object[] args)
    {
        // The sender is the owner of from's view, not of view. This lets an RPC arrive on one car
        // as if another client sent it, such as Bob's damage report landing on my car.
        view.GetComponent<PhotonView>().ReceiveRPC(from.GetComponent<PhotonView>().owner, method, args);
    }

    /// <summary>
    /// Each sent RPC is logged as a space-separated string whose second word is the method name.
    /// Counting matches shows how many calls of one kind went out, including none.
    /// </summary>
    static int Sent(string method) { return PhotonNetwork.sentRPCs.Count(r => r.Split(' ')[1] == method); }

    /// <summary>
    /// A shot belongs to the car stored in its car field, whether it was fired here or only shown
    /// for a remote car.
    /// </summary>
    static mgProjectile[] ShotsOf(Car car) { return Object.FindObjectsOfType<mgProjectile>().Where(s => s.car == car).ToArray(); }

    /// <summary>
    /// Gives the screen position the mouse needs for the gun to aim at a world point. Callers pass
    /// a point 10000 units away along the wanted direction, so the aim line is nearly parallel to
    /// it.
    /// </summary>
    static Vector3 MouseAt(Vector3 worldPoint) { return Camera.main.WorldToScreenPoint(worldPoint); }

    static void Teleport(Car car, Vector3 pos)
    {
        car.tf.position = pos;
        // Velocity is zeroed and a frame is run so that triggers such as a base or a flag react to
        // the new position before the next assert.
        car.rb.velocity = Vector3.zero;
        Host.Frame();
    }

    // A team base with its capture trigger and its flag at home.
    static GameObject Base(string team, Vector3 pos)
    {
        // The names follow the pattern looked up later: BaseTeam-<team>, baseTrig-<team> and
        // flag-<team>. GameObject.Find uses the flag name to fetch the Flag.
        GameObject teamBase = new GameObject("BaseTeam-" + team);
        teamBase.transform.position = pos;
        GameObject trig = GameObject.CreatePrimitive(PrimitiveType.Cube);
        trig.name = "baseTrig-" + team;
        trig.transform.parent = teamBase.transform;
        trig.transform.localPosition = Vector3.up;
        // The trigger is an 8 x 6 x 8 box lifted 1 unit above the base, so a car teleported to the
        // base position lands inside it.
        trig.transform.localScale = new Vector3(8f, 6f, 8f);
        trig.collider.isTrigger = true;
        GameObject flag = GameObject.CreatePrimitive(PrimitiveType.Cube);
        flag.name = "flag-" + team;
        flag.transform.localScale = new Vector3(1f, 4f, 1f);
        flag.collider.isTrigger = true;
        // attachTo puts the flag at home on this base. Tests call it again later to move a flag
        // onto the other team's base.
        flag.AddComponent<Flag>().attachTo(teamBase);
        return teamBase;
    }

    // ---- Aiming and firing ----

    [Fact]
    public void GunFiresWhereTheMousePointsAtTheRateItsRechargeUpgradeGives()
    {
        Game g = LoadWith(new[] { 0, 0, 5, 0, 0, 0, 0 });   // lock 10 - 5 x 0.4 = 8: a shot every 7 steps
        Transform gun = g.player.tf.Find("gun");
        // The wanted direction is 30 degrees to the side of the car's forward, so a shot that
        // simply flew straight ahead would fail the final dot-product check.
        Vector3 dir = Quaternion.AngleAxis(30f, Vector3.up) * g.player.tf.forward;
        Input.mousePosition = MouseAt(gun.position + dir * 10000f);
        Host.Run(0.5f);   // the gun turns toward the mouse
        Input.SetMouseButton(0, true);
        // Shots fired during this one second with the button held make up the count checked below.
        Host.Run(1f);
        Input.SetMouseButton(0, false);
        Host.Run(0.5f);
        mgProjectile[] shots = ShotsOf(g.player);
        Assert.Equal(8, shots.Length);   // without the upgrade: 6
        Assert.Equal(8, Sent("RPCshowFire"));   // each shot shown to the other clients
        // A dot product above 0.99 means the last shot flies within about 8 degrees of the aimed
        // direction.
        Assert.True(Vector3.Dot(shots.Last().rigidbody.velocity.normalized, dir) > 0.99f);
    }

    [Fact]
    public void GunHoldsFireInTheCountdownAndMenuAndNeverFiresFasterThanItsFloor()
    {
        Scene.Reset("race");
        phpLogin.upgrades = new[] { 0, 0, 25, 0, 0, 0, 0 };   // 10 - 25 x 0.4 = 0, floored to 2
        Application.LoadLevel("SkyRace");
        Game g = Scene.G;
        Host.Frame();
        // Only two frames are run, so the countdown is still on when the button goes down.
        Host.Frame();
        Input.mousePosition = new Vector3(512f, 500f, 0f);
        Input.SetMouseButton(0, true);
        Host.Run(1f);
        Assert.Equal("countdown", g.mode);
        Assert.Empty(ShotsOf(g.player));
        while (g.mode != "race") Host.Frame();
        // Counting from here leaves out the countdown, during which nothing fired.
        int before = ShotsOf(g.player).Length;
        Host.Run(1f);
        // 25 shots in one second, at one shot every second step, means the run takes 50 steps a
        // second.
        Assert.Equal(25, ShotsOf(g.player).Length - before);   // every second step, not every step
        // With the options menu showing, no new shot appears even though the button is still held.
        Game.optionsMenuVisible = true;
        before = ShotsOf(g.player).Length;
        Host.Run(0.5f);
        Assert.Equal(before, ShotsOf(g.player).Length);
    }

    [Fact]
    public void WithMouseAimOffTheZKeyFiresAlongTheGun()
    {
        Game g = Scene.StartRace();
        mgGun gun = g.player.GetComponentInChildren<mgGun>();
        // UnityScript's public mouseAimEnabled, unticked in the inspector
        typeof(mgGun).GetField("mouseAimEnabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gun, false);
        // The field is not public to C#, so it is switched off through reflection. Holding Z for
        // 0.2 s then gives two shots, which are checked against the car's forward direction rather
        // than any mouse point.
        Input.SetKey(KeyCode.Z, true);
        Host.Run(0.2f);
        Input.SetKey(KeyCode.Z, false);
        Host.Run(0.5f);
        mgProjectile[] shots = ShotsOf(g.player);
        Assert.Equal(2, shots.Length);
        Assert.True(Vector3.Dot(shots[0].rigidbody.velocity.normalized, g.player.tf.forward) > 0.99f);
    }

    [Fact]
    public void AiCarInSinglePlayerShootsThePlayerAheadWhoTakesATenthOfTheBlast()
    {
        Scene.Reset("");
        Game.dbNetOff = true;   // no room, no manager: the scene's own cars race
        Application.LoadLevel("SkyRace");
        GameObject prefab = (GameObject)Resources.Load("Car1");
        // The player is placed two path points ahead of the bot, so the bot has a target in front
        // of it.
        Point ahead = (Point)Game.paths.points[3], behind = (Point)Game.paths.points[1];
        Car player = Host.Instantiate(prefab, ahead.position, ahead.rotation, null).GetComponent<Car>();
        // The callback sets isPlayer to false on the new car, which makes it the AI car.
        Car bot = Host.Instantiate(prefab, behind.position, behind.rotation, go => go.GetComponent<Car>().isPlayer = false).GetComponent<Car>();
        while (player.health == 100f && Time.time < 3f) Host.Frame();
        // The wait before this ends at the first hit or after 3 s of game time, so the shots are
        // checked even if none landed. The upper bound of 14.6 leaves 0.1 over the 14.5 maximum
        // from impact plus blast.
        Assert.NotEmpty(ShotsOf(bot));
        // a hit costs the impact (a tenth of 100 speed) plus a tenth of the blast (at most 4.5)
        Assert.InRange(100f - player.health, 10f, 14.6f);
    }

    // ---- Projectiles ----

    [Fact]
    public void ShotPassingAnEnemyBurstsBesideItAndSendsTheDamage()
    {
        Game g = Arena();
        Car me = g.player;
        // Bob sits 40 ahead and 15 to the right, so the shot has to burst beside him rather than
        // strike him head-on.
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 40f + me.tf.right * 15f);
        Transform gun = me.tf.Find("gun");
        // The mouse points 1.5 above Bob's position, so the shot flies past close to his body.
        Input.mousePosition = MouseAt(gun.position + (bob.tf.position + Vector3.up * 1.5f - gun.position).normalized * 10000f);
        Host.Run(0.5f);
        Input.SetMouseButton(0, true);
        // Pressing for a single frame fires exactly one shot, which Single then demands.
        Host.Frame();
        Input.SetMouseButton(0, false);
        Host.Run(0.6f);
        mgProjectile shot = ShotsOf(me).Single();
        Assert.Equal(Vector3.zero, shot.rigidbody.velocity);   // burst, held still until it goes
        float dist = Vector3.Distance(shot.rigidbody.position, bob.rb.position);
        Assert.InRange(dist, 0.5f, 10f);
        Assert.Equal(1, Sent("RPCdoDamage"));
        // The bounds follow from the distance range: at 10 units 4 / 2.5 = 1.6, and at 0.5 units 4
        // / 0.125 = 32.
        Assert.InRange(bob.damageICaused, 4f / (10f * 0.25f), 4f / (0.5f * 0.25f));   // 4 / (dist / 4)
        Assert.Equal(100f, bob.health);   // Bob's own client takes the health off
        Host.Run(1.5f);
        // The burst lasts less than another 1.5 s, after which none of my shots remain.
        Assert.Empty(ShotsOf(me));
    }

    [Fact]
    public void ShotsSpareTeammatesAndSpawnProtectedEnemies()
    {
        Game g = Arena();
        Car me = g.player;
        Car ann = Remote("Ann", "red", me.tf.position + me.tf.forward * 20f);
        // Ann, a teammate, is in the line of fire 20 ahead. Bob, an enemy, is 25 ahead and 6
        // aside, close enough to the burst, but his time since death is zero.
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 25f + me.tf.right * 6f);
        bob.secsSinceKilled = 0f;   // just respawned
        Transform gun = me.tf.Find("gun");
        Input.mousePosition = MouseAt(gun.position + (ann.tf.position + Vector3.up * 0.8f - gun.position).normalized * 10000f);
        Host.Run(0.5f);
        Input.SetMouseButton(0, true);
        Host.Frame();
        Input.SetMouseButton(0, false);
        Host.Run(0.3f);
        // The shot still bursts, yet no damage goes out and neither car changes.
        Assert.Equal(Vector3.zero, ShotsOf(me).Single().rigidbody.velocity);
        Assert.Equal(0, Sent("RPCdoDamage"));
        Assert.Equal(0f, bob.damageICaused);
        Assert.Equal(100f, ann.health);
        // The message names spawn protection, which ties Bob's untouched state to his respawn
        // timer rather than to his distance.
        Assert.Equal("(Spawn Protected)", g.lastInformMsg);
    }

    [Fact]
    public void WithoutTeamsMyShotsHurtEveryRivalAndABlastOutOfReachHealsNobody()
    {
        Scene.Reset("");
        Game.dbNetOff = true;   // single player: no car has a team
        Application.LoadLevel("SkyRace");
        GameObject prefab = (GameObject)Resources.Load("Car1");
        Point p = (Point)Game.paths.points[3];
        Car me = Host.Instantiate(prefab, p.position, p.rotation, null).GetComponent<Car>();
        // The bot sits 20 units to my right in the path point's frame.
        Car bot = Host.Instantiate(prefab, p.position + p.rotation * Vector3.right * 20f, p.rotation, go => go.GetComponent<Car>().isPlayer = false).GetComponent<Car>();
        Host.Frame();
        mgGun gun = me.GetComponentInChildren<mgGun>();
        gun.transform.LookAt(bot.tf.position - bot.tf.forward * 5f + Vector3.up);   // passing behind it
        // shoot() fires straight from the gun's current facing, without mouse or key input.
        gun.shoot();
        Host.Run(0.5f);
        // Health at or below 90 means the bot lost at least 10 from a shot that only passed behind
        // it.
        Assert.InRange(bot.health, 0f, 90f);
        gun.transform.LookAt(bot.tf.position + bot.tf.forward + Vector3.up * 0.8f);   // straight at it
        gun.shoot();
        Host.Run(0.5f);
        // Without teams the bot is not treated as a teammate, so the teammate-protection message
        // does not appear.
        Assert.NotEqual("(TeamMate Protected)", Scene.G.lastInformMsg);

        // the bot's shot bursts on a wall 15 ahead of me: out of reach, it neither hurts nor heals
        me.addHealth(-20f);
        // Starting me at 80 shows both outcomes: above 80.3 would mean the blast healed me, below
        // 80 that it hurt me. The wall stands 15 ahead of me, in the bot's line of fire.
        Levels.Box("Wall", me.tf.position + me.tf.forward * 15f + Vector3.up, new Vector3(2f, 4f, 2f));
        mgGun botGun = bot.GetComponentInChildren<mgGun>();
        botGun.transform.LookAt(me.tf.position + me.tf.forward * 15f + Vector3.up);
        botGun.shoot();
        Host.Run(0.5f);
        Assert.InRange(me.health, 80f, 80.3f);   // its own slow recovery alone
    }

    [Fact]
    public void RemoteHitWithNoShotInFlightShowsAHomingShotThatBurstsAtTheTarget()
    {
        Game g = Arena();
        Car me = g.player;
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 40f);
        Car ann = Remote("Ann", "red", me.tf.position + me.tf.forward * 40f + me.tf.right * 30f);
        Host.Frame();
        // Bob's client reports that Bob hit Ann for 5. No shot of Bob's is in flight, so receiving
        // the report makes one aimed at Ann for display.
        Rpc(bob, bob, "RPCdoDamage", bob.nameID, ann.nameID, -5f, 100f);
        mgProjectile shot = ShotsOf(bob).Single();
        Assert.Same(ann, shot.enemyTargetForShowOnly);
        // Collisions are off for the displayed shot, so it cannot hit anything on the way.
        Assert.False(shot.rigidbody.detectCollisions);
        float closest = 999f;
        // Up to 40 frames are stepped, stopping once the shot's velocity is zero. closest records
        // its nearest approach to Ann.
        for (int i = 0; i < 40 && shot.rigidbody.velocity != Vector3.zero; i++)
        {
            Host.Frame();
            closest = Mathf.Min(closest, Vector3.Distance(shot.transform.position, ann.tf.position));
        }
        Assert.Equal(Vector3.zero, shot.rigidbody.velocity);
        Assert.InRange(closest, 0f, 4f);
        Assert.Equal(0, Sent("RPCdoDamage"));   // only shown: Ann's client deals with the damage
        Assert.Equal(100f, me.health);
    }

    // ---- Network damage, health, kills and XP ----

    [Fact]
    public void RemoteHitsCostHealthAndKillsScoreForTeamAndKiller()
    {
        Game g = Arena();
        Car me = g.player;
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 30f);
        Rpc(me, bob, "RPCdoDamage", bob.nameID, me.nameID, -30f, 100f);
        Assert.Equal(70f, me.health);
        Assert.Equal(1, Sent("RPCnewHealth"));   // everyone hears my new health
        // An 80 hit on 70 health takes me below zero. That kills me and scores a kill for Bob and
        // for blue.
        Rpc(me, bob, "RPCdoDamage", bob.nameID, me.nameID, -80f, 70f);
        Assert.False(me.isActive);
        Assert.Equal(1, bob.killsWon);
        Assert.Equal(1, g.teamBlueKills);
        Assert.Equal(1, PhotonNetwork.room.customProperties["blueKills"]);
        // Dying earns me no XP.
        Assert.Equal(0, me.xpEarned);

        // Bob's client reports him shot down by me
        Rpc(me, bob, "RPCnewHealth", bob.nameID, 0f);
        // Bob's health of 0 arrives first, then the kill is credited to me.
        Rpc(me, bob, "RPCnewKill", me.nameID, bob.nameID);
        Assert.False(bob.isActive);
        Assert.Equal(1, g.teamRedKills);
        Assert.Equal(1, me.killsWon);
        // killsWon is kept as a string in my player properties.
        Assert.Equal("1", PhotonNetwork.player.customProperties["killsWon"]);
        Assert.Equal(150, me.xpEarned);   // 50 for his death + 100 for his one kill
        // One frame lets the XP notice reach the screen.
        Host.Frame();
        Assert.Contains("+150xp", Host.screenLines);
    }

    [Fact]
    public void AssistXpFollowsTheDamageIDidWithAFloorOfTenAndACap()
    {
        Game g = Arena();
        Car me = g.player;
        Car ann = Remote("Ann", "red", me.tf.position + me.tf.right * 30f);
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 30f);
        Car cid = Remote("Cid", "blue", me.tf.position + me.tf.forward * 60f);

        // doDamage is called on my NetCar directly, as though my shot had hit Bob for 20.
        me.GetComponent<NetCar>().doDamage(bob, -20f);   // my shot grazed Bob
        // Bob destroys himself with no killer, so my 20 damage is the only thing that could earn
        // an assist.
        Rpc(bob, bob, "RPCselfDestruct", bob.nameID, "drowned");
        Assert.Equal(0, me.xpEarned);   // 50 x 20 x 0.003 = 3: too little for an assist
        Assert.False(bob.isActive);     // but he is gone all the same

        // 1000 damage on Cid would give 50 x 1000 x 0.003 = 150, which the cap cuts to 50.
        cid.damageICaused = 1000f;
        Rpc(cid, cid, "RPCselfDestruct", cid.nameID, "fell");
        Assert.Equal(50, me.xpEarned);  // capped at his whole worth

        bob.revive();
        bob.damageICaused = 200f;
        bob.secsSinceKilled = 50f;      // killed 50 s ago: half pay
        // Ann kills Bob, so my 200 recorded damage on him counts as an assist.
        Rpc(ann, ann, "RPCnewKill", ann.nameID, bob.nameID);
        Assert.Equal(50 + 15, me.xpEarned);   // 25 x 200 x 0.003
        Rpc(me, ann, "RPCnewKill", me.nameID, bob.nameID);
        Assert.Equal(50 + 15 + 10, me.xpEarned);   // killed again at once: worth nothing, floored at 10

        // valentineKill adds 50 on its own.
        me.gameObject.SendMessage("valentineKill");
        Assert.Equal(50 + 15 + 10 + 50, me.xpEarned);

        // Ann's kill with none of my damage: no assist, yet the kill is told and his flag forgotten
        g.mode = "battle";
        // In battle mode the kill is announced with the team point, as the message check shows.
        bob.killedHoldingFlag = true;
        Rpc(ann, ann, "RPCnewKill", ann.nameID, bob.nameID);
        Assert.Equal(50 + 15 + 10 + 50, me.xpEarned);
        Assert.False(bob.killedHoldingFlag);
        Assert.Equal("Bob was killed by Ann!  +1 red Team!", g.lastInformMsg);
    }

    [Fact]
    public void DamageForUnknownCarsOrADeadPlayerChangesNothing()
    {
        Game g = Arena();
        Car me = g.player;
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 30f);
        // 9999 matches no car's nameID, so both RPCs naming it change nothing.
        Rpc(me, bob, "RPCdoDamage", "9999", me.nameID, -30f, 100f);
        Rpc(me, bob, "RPCnewHealth", "9999", 10f);
        Rpc(me, bob, "RPCnewHealth", me.nameID, 10f);   // my own health is mine to tell
        Assert.Equal(100f, me.health);
        me.explode();
        Rpc(me, bob, "RPCdoDamage", bob.nameID, me.nameID, -30f, 100f);
        Assert.Equal(0, Sent("RPCnewHealth"));
        Assert.Equal(0, bob.killsWon);
    }

    // ---- Network car sync ----

    [Fact]
    public void RemoteCarsEaseToTheirOwnersUpdatesAndMyCarSendsItsState()
    {
        Game g = Scene.LoadSkyRace();
        // Bob joins before the race begins, so the room is not empty when it starts. In the
        // dead-remote test the race began alone and my car sent nothing.
        PhotonPlayer bobPlayer = PhotonNetwork.AddRemotePlayer("Bob");
        // 2500 honor points end up as the 2 in Bob's nametag checked below.
        bobPlayer.customProperties["honorPoints"] = "2500";
        Vector3 at = g.player.tf.position + g.player.tf.right * 30f;
        Car bob = PhotonNetwork.Instantiate("Car1", at, Quaternion.identity, 0, bobPlayer).GetComponent<Car>();
        Sync(bob, at, Vector3.zero);
        while (g.mode != "race") Host.Frame();

        PhotonView mine = g.player.GetComponent<PhotonView>();
        // A stream built with true is a writing stream, so my view serializes its state into it.
        PhotonStream outgoing = new PhotonStream(true, null);
        mine.SerializeView(outgoing, new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, mine));
        object[] sent = outgoing.ToArray();
        // There are seven values, in the same order Sync writes: position first and aim sixth.
        Assert.Equal(7, sent.Length);
        Assert.Equal(g.player.tf.position, (Vector3)sent[0]);
        Assert.Equal(g.player.aimPos, (Vector3)sent[5]);

        Vector3 from = bob.tf.position, aim = new Vector3(1f, 2f, 3f);
        // This update moves Bob 10 units along x, with an aim, throttle 0.5 and steer -0.25.
        Sync(bob, from + new Vector3(10f, 0f, 0f), aim, 0.5f, -0.25f);
        Host.Frame();   // one fixed step eases 2% of the way
        // 2% of 10 is 0.2, checked to two decimal places.
        Assert.Equal(from.x + 0.2f, bob.tf.position.x, 2);
        Assert.Equal(0.5f, bob.throttle);
        Assert.Equal(-0.25f, bob.steer);
        Assert.Equal(aim, bob.GetComponentInChildren<mgGun>().aimPos);
        // The nametag shows the name, a dash, and the level taken from his honor points.
        Assert.Equal("Bob - 2", bob.tf.Find("Nametag").GetComponent<TextMesh>().text);

        // A 300-unit move with turbo on.
        Sync(bob, from + new Vector3(300f, 0f, 0f), aim, 0f, 0f, true);
        Host.Frame();   // too far to ease: jumps
        Assert.Equal(from.x + 300f, bob.tf.position.x, 1);
        Assert.True(bob.muTurboActive);
    }

    [Fact]
    public void RemoteCarStaysWhereItWasMadeUntilItsOwnersFirstUpdate()
    {
        Game g = Scene.StartRace();
        Vector3 at = g.player.tf.position + g.player.tf.right * 30f;
        Quaternion rot = Quaternion.Euler(0f, 90f, 0f);
        // No Sync follows Instantiate, so this car never gets an owner update.
        Car bob = PhotonNetwork.Instantiate("Car1", at, rot, 0, PhotonNetwork.AddRemotePlayer("Bob")).GetComponent<Car>();
        Host.Run(0.5f);
        // Half a second later it is still within 1 unit of where it was made and keeps its
        // 90-degree heading.
        Assert.True(Vector3.Distance(at, bob.tf.position) < 1f, "not pulled to the origin: " + at + " " + bob.tf.position);
        Assert.Equal(90f, bob.tf.eulerAngles.y, 1);
        Assert.True(bob.isActive);
    }

    [Fact]
    public void AloneMyCarSendsNothingAndADeadRemoteReadsNothing()
    {
        Game g = Arena();
        PhotonView mine = g.player.GetComponent<PhotonView>();
        PhotonStream outgoing = new PhotonStream(true, null);
        mine.SerializeView(outgoing, new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, mine));
        Assert.Empty(outgoing.ToArray());   // the race began with nobody else in the room

        Car bob = Remote("Bob", "blue", g.player.tf.position + g.player.tf.forward * 30f);
        // Bob is dead, yet the stream still holds all seven values after his view handles it.
        bob.explode();
        Assert.Equal(7, Sync(bob, Vector3.zero, Vector3.zero).ToArray().Length);
    }

    // ---- Capture the flag ----

    [Fact]
    public void CarryingTheEnemyFlagToTheHomeBaseScoresForTheTeam()
    {
        Game g = Arena();
        Car me = g.player;
        Vector3 start = me.tf.position;
        // The blue base lies 60 ahead and the red base 40 behind, so each Teleport enters only one
        // trigger.
        GameObject blueBase = Base("blue", start + me.tf.forward * 60f);
        GameObject redBase = Base("red", start - me.tf.forward * 40f);
        Flag blueFlag = GameObject.Find("flag-blue").GetComponent<Flag>();
        // One blue enemy in the room.
        Remote("Bob", "blue", start + me.tf.right * 40f);
        me.gameObject.SendMessage("resetBattle");   // the round begins
        Assert.Equal("battle", g.mode);

        // Landing in the blue base's trigger, where the blue flag is at home, grabs the flag.
        Teleport(me, blueBase.transform.position);
        Assert.Same(blueFlag, me.flagAttached);
        Assert.Equal(me.nameID, PhotonNetwork.room.customProperties["flagOwner_blue"]);
        Assert.Equal(1, Sent("RPCflagGrab"));

        Teleport(me, redBase.transform.position);
        Assert.Same(redBase.transform, blueFlag.transform.parent);
        Assert.Null(me.flagAttached);
        Assert.Equal(1, me.flagsWon);
        Assert.Equal(1, g.teamRedFlags);
        Assert.Equal(1, PhotonNetwork.room.customProperties["redFlags"]);
        Assert.Equal(1, Sent("RPCflagWon"));
        Assert.Equal("flagCaptured", g.mode);
        Assert.Equal(200, me.xpEarned);   // 100 x (1 enemy + 1)

        // After the flagCaptured pause the mode is back to battle and the blue flag is home again.
        Host.Run(5.1f);   // next round: flag home again
        Assert.Equal("battle", g.mode);
        Assert.Same(blueBase.transform, blueFlag.transform.parent);
        // Going back to the start first means the next Teleport enters the trigger afresh.
        Teleport(me, start);
        Teleport(me, blueBase.transform.position);
        Assert.Same(blueFlag, me.flagAttached);
    }

    [Fact]
    public void FlagIsNotGrabbedOutsideBattleNorFromABaseAndQuickRepeatCapturesAreIgnored()
    {
        Game g = Arena();
        Car me = g.player;
        Vector3 start = me.tf.position, field = start + me.tf.right * 20f;
        GameObject blueBase = Base("blue", start + me.tf.forward * 60f);
        GameObject redBase = Base("red", start - me.tf.forward * 40f);
        Flag blueFlag = GameObject.Find("flag-blue").GetComponent<Flag>();
        // Touching the enemy base while the mode is still "race" grabs nothing.
        Teleport(me, blueBase.transform.position);
        Assert.Null(me.flagAttached);   // still racing, not battling

        me.gameObject.SendMessage("resetBattle");
        blueFlag.attachTo(redBase);     // captured: it waits on our base
        // Leaving and re-entering my base with no flag carried gives nothing to capture.
        Teleport(me, start);
        Teleport(me, redBase.transform.position);
        Assert.Null(me.flagAttached);
        Assert.Equal(0, Sent("RPCflagWon"));   // nothing to capture

        // The dropped flag lies in the field. Driving over it picks it up, and carrying it home
        // scores one capture.
        blueFlag.drop();
        blueFlag.transform.position = field;
        Teleport(me, start);
        Teleport(me, field);
        Teleport(me, redBase.transform.position);
        Assert.Equal(1, g.teamRedFlags);

        // resetRound starts a new round, yet the next capture still comes too soon after the last
        // one.
        g.resetRound();
        blueFlag.drop();
        blueFlag.transform.position = field;
        Teleport(me, start);
        Teleport(me, field);
        Assert.Same(blueFlag, me.flagAttached);
        Teleport(me, redBase.transform.position);   // within 4 s of the last capture
        Assert.Equal(1, g.teamRedFlags);
        // The flagWon count stays at one, so the second capture was not sent either.
        Assert.Equal(1, Sent("RPCflagWon"));
    }

    [Fact]
    public void RemoteGrabAndCaptureMoveTheFlagAndScoreForTheirTeam()
    {
        Game g = Arena();
        Car me = g.player;
        Vector3 start = me.tf.position;
        GameObject redBase = Base("red", start - me.tf.forward * 40f);
        Flag redFlag = GameObject.Find("flag-red").GetComponent<Flag>();
        Car bob = Remote("Bob", "blue", start + me.tf.forward * 30f);
        me.gameObject.SendMessage("resetBattle");
        // 100 damage since the last capture is set here so the other team's capture can be seen
        // clearing it.
        me.damageICausedSinceCapture = 100f;

        // Bob's client reports grabbing the red flag. This client moves the flag onto Bob and
        // records him as its owner.
        Rpc(bob, bob, "RPCflagGrab", bob.nameID, "Bob grabbed red flag!");
        Assert.Same(bob.tf, redFlag.transform.parent);
        Assert.Same(redFlag, bob.flagAttached);
        Assert.Equal(bob.nameID, PhotonNetwork.room.customProperties["flagOwner_red"]);
        Assert.Equal("Bob grabbed red flag!", g.lastInformMsg);

        // Bob's capture puts the red flag back on the red base and scores for blue.
        Rpc(bob, bob, "RPCflagWon", bob.nameID, "Bob captured the flag!");
        Assert.Same(redBase.transform, redFlag.transform.parent);
        Assert.Equal(1, g.teamBlueFlags);
        Assert.Equal("flagCaptured", g.mode);
        Assert.Equal(0, me.xpEarned);   // the other team's capture
        Assert.Equal(0f, me.damageICausedSinceCapture);
    }

    // ---- Battle round control ----

    [Fact]
    public void MasterStartsTheBattleItsClockAndItsRounds()
    {
        Game g = Arena();
        Car me = g.player;
        GameManager manager = GameObject.Find("Photon").GetComponent<GameManager>();
        // The counts are set above zero so the reset can be seen clearing them.
        g.teamRedKills = 3;
        g.teamBlueFlags = 2;
        me.gameObject.SendMessage("resetBattle");
        Assert.Equal("battle", g.mode);
        Assert.Equal("battle", PhotonNetwork.room.customProperties["curMode"]);
        Assert.Equal(0, g.teamRedKills + g.teamBlueFlags);
        Assert.Equal(1, Sent("RPCresetBattle"));

        // resetClock stores the current network time as startTime, and the clock shows 5:00 at
        // once.
        me.gameObject.SendMessage("resetClock");
        Assert.Equal(PhotonNetwork.time, (double)PhotonNetwork.room.customProperties["startTime"]);
        Assert.Equal("5:00", g.clockTxt.text);
        Host.Run(1.05f);
        // 1.05 s later 300 - 1.05 = 298.95 s are left, which shows as 4:59.
        Assert.InRange(g.curTimeLeft, 298.9, 299.1);
        Assert.Equal("4:59", g.clockTxt.text);

        PhotonNetwork.player.customProperties["xpEarned"] = "500";
        // xpEarned is set to 500 first so the stats reset has something to clear.
        me.gameObject.SendMessage("resetBattleStats");
        Assert.Equal("0", PhotonNetwork.player.customProperties["xpEarned"]);
        Assert.Equal("999", PhotonNetwork.player.customProperties["rankWon"]);
        Assert.Equal(0, PhotonNetwork.room.customProperties["redKills"]);
        Assert.Null(manager.sortedPlayerList);

        g.flagCaptured();
        Assert.Equal("flagCaptured", g.mode);
        Assert.Equal("battle", PhotonNetwork.room.customProperties["curMode"]);   // not published
        // Just over 5 s later the mode is back to battle.
        Host.Run(5.1f);
        Assert.Equal("battle", g.mode);

        me.gameObject.SendMessage("nextRound");
        Assert.Equal(1, Sent("RPCnextRound"));
        Assert.Equal(10f, manager.cDisplayPlayers);
    }

    [Fact]
    public void NextRoundPutsTheCarStillOnItsTeamsSpawn()
    {
        Game g = Arena();
        Car me = g.player;
        // The red spawn point is placed where the car starts, so driving away shows nextRound
        // bringing the car back.
        new GameObject("spawnPos_red").transform.position = me.tf.position;
        // Driving forward for 1.5 s gives the car both speed and distance from the spawn.
        Input.SetAxis("Vertical", 1f);
        Host.Run(1.5f);
        Input.SetAxis("Vertical", 0f);
        me.gameObject.SendMessage("nextRound");
        // nextRound leaves the car still.
        Assert.Equal(Vector3.zero, me.rb.velocity);
        Vector3 spawn = me.tf.position;
        // Half a second later it is within 1 unit of where nextRound left it.
        Host.Run(0.5f);
        Assert.True(Vector3.Distance(spawn, me.tf.position) < 1f, "stays on its spawn: " + me.tf.position);
    }

    [Fact]
    public void BattleClockStopsAtZeroAndARemoteResetStartsTheBattleHere()
    {
        Game g = Arena();
        GameManager manager = GameObject.Find("Photon").GetComponent<GameManager>();
        // A 1-second battle makes the clock run out within the 1.5 s run.
        manager.battleSecs = 1.0;
        g.player.gameObject.SendMessage("resetClock");
        Host.Run(1.5f);
        Assert.Equal("0:00", g.clockTxt.text);
        // The time left goes below zero while the text stays at 0:00.
        Assert.True(g.curTimeLeft < 0.0);

        Car bob = Remote("Bob", "blue", g.player.tf.position + g.player.tf.forward * 30f);
        // Blue's kills are set so the remote reset can be seen clearing them.
        g.teamBlueKills = 4;
        Rpc(bob, bob, "RPCresetBattle");
        Assert.Equal("battle", g.mode);
        Assert.Equal(0, g.teamBlueKills);
        Assert.Equal(0, Sent("RPCresetBattle"));   // heard, not passed on
    }

    // ---- Remote fire display ----

    [Fact]
    public void RemoteFireShowsAShotFromTheShootersGunThatHomesOnItsTarget()
    {
        Game g = Arena();
        Car me = g.player;
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 40f);
        // Bob's update aims at my position, so the shown shot has me in its path.
        Sync(bob, bob.tf.position, me.tf.position);   // aiming at me
        Host.Run(0.3f);
        Rpc(bob, bob, "RPCshowFire", bob.nameID);
        mgProjectile shot = ShotsOf(bob).Single();
        // timeOfLastShowFire is stamped with the current time. The spacing rules in the next test
        // measure the gap from this stamp.
        Assert.Equal(Time.time, bob.timeOfLastShowFire);
        // The shot starts within 0.01 of Bob's gun.
        Assert.True(Vector3.Distance(shot.transform.position, bob.tf.Find("gun").position) < 0.01f);

        // Damage reported while the shot is already flying reuses that shot, so no second one
        // appears.
        Rpc(me, bob, "RPCdoDamage", bob.nameID, me.nameID, -5f, 100f);
        Assert.Same(me, shot.enemyTargetForShowOnly);   // the shot in flight is the one that hit
        Assert.Single(ShotsOf(bob));
        float closest = 999f;
        for (int i = 0; i < 40 && shot.rigidbody.velocity != Vector3.zero; i++)
        {
            Host.Frame();
            closest = Mathf.Min(closest, Vector3.Distance(shot.transform.position, me.tf.position));
        }
        Assert.InRange(closest, 0f, 4f);
        Assert.Equal(0f, me.damageICaused + me.damageICausedSinceCapture);   // shown only: its owner reports its hits
    }

    [Fact]
    public void RemoteFireIsShownLessOftenTheFartherAwayAndTheMoreAsideItAims()
    {
        Game g = Arena();
        Car me = g.player;
        // At 500 units, the least gap between shown shots while aiming at me is 500 x 0.0005 =
        // 0.25 s.
        Car bob = Remote("Bob", "blue", me.tf.position + me.tf.forward * 500f);
        Sync(bob, bob.tf.position, me.tf.position);
        Host.Run(0.3f);
        Rpc(bob, bob, "RPCshowFire", bob.nameID);
        Rpc(bob, bob, "RPCshowFire", bob.nameID);   // within 500 x 0.0005 s: not again
        Assert.Single(ShotsOf(bob));
        // 0.3 s is more than that gap, so the next call shows a second shot.
        Host.Run(0.3f);
        Rpc(bob, bob, "RPCshowFire", bob.nameID);
        Assert.Equal(2, ShotsOf(bob).Length);

        // The aim is mirrored to point away from me. The gap then grows to 500 x 0.01 = 5 s, which
        // 0.3 s does not reach.
        Sync(bob, bob.tf.position, bob.tf.position - (me.tf.position - bob.tf.position));   // aiming away
        Host.Run(0.3f);
        Rpc(bob, bob, "RPCshowFire", bob.nameID);   // needs 500 x 0.01 s between
        Assert.Equal(2, ShotsOf(bob).Length);

        // Cid is only 100 away but aims sideways, away from me, and his fire is not shown.
        Car near = Remote("Cid", "blue", me.tf.position + me.tf.right * 100f);
        Sync(near, near.tf.position, near.tf.position + me.tf.right * 10f);   // near, aiming away
        Host.Run(0.3f);
        Rpc(near, near, "RPCshowFire", near.nameID);
        Assert.Empty(ShotsOf(near));

        // Dan aims straight at me but from 4500 away, and none of his fire is shown.
        Car far = Remote("Dan", "blue", me.tf.position + me.tf.forward * 4500f);
        Sync(far, far.tf.position, me.tf.position);
        Host.Run(0.3f);
        Rpc(far, far, "RPCshowFire", far.nameID);
        Assert.Empty(ShotsOf(far));
    }

    // ---- Upgrades and levels ----

    [Fact]
    public void UpgradesBoughtInTheShopTravelWithTheCarToEveryClient()
    {
        // Each of the seven numbers is one upgrade level, in the order the asserts follow: speed,
        // damage, recharge, armor, health regen, turbo throttle and turbo recharge.
        Game g = LoadWith(new[] { 2, 3, 5, 4, 2, 2, 1 });
        Car me = g.player;
        Assert.Equal("2,3,5,4,2,2,1", PhotonNetwork.player.customProperties["upgrades"]);
        Assert.Equal(130f, me.topSpeed);   // 120 + 2 x 5
        Assert.Equal(3f, me.damageUpgrade);
        Assert.Equal(5f, me.rechargeUpgrade);
        // Armor level 4 gives 1 - 4 x 0.035 = 0.86.
        Assert.Equal(1f - 4 * 0.035f, me.armorCoef, 4);
        Assert.Equal(2f, me.healthRegenRate);
        // Turbo throttle level 2 gives 1.5 + 2 x 0.065 = 1.63.
        Assert.Equal(1.5f + 2 * 0.065f, me.turboThrottleCoef, 4);
        // One level of turbo recharge gives a rate of 7.
        Assert.Equal(7f, me.turboJuiceRechargeRate);

        PhotonPlayer bobPlayer = PhotonNetwork.AddRemotePlayer("Bob");
        // Bob's upgrades arrive as a comma-separated string in his player properties, set before
        // his car is made.
        bobPlayer.customProperties["upgrades"] = "0,4,0,0,0,0,0";
        bobPlayer.customProperties["honorPoints"] = "3500";
        Car bob = PhotonNetwork.Instantiate("Car1", me.tf.position + me.tf.right * 30f, Quaternion.identity, 0, bobPlayer).GetComponent<Car>();
        Assert.Equal(4f, bob.damageUpgrade);
        Assert.Equal(120f, bob.topSpeed);
        // 3500 honor points put Bob at level 3.
        Assert.Equal(3, bob.curLevel);
        Assert.Equal("Bob", bob.nickname);
    }

    [Fact]
    public void UpgradesApplyOnceAndTheShieldStopsAtHalfDamage()
    {
        Game g = Scene.StartRace();
        Car bob = Remote("Bob", null, g.player.tf.position + g.player.tf.right * 30f);   // no upgrades published
        // 20 armor levels would give 1 - 20 x 0.035 = 0.3, but the coefficient stops at 0.5.
        bob.assignUpgrades(new[] { 0, 0, 0, 20, 0, 0, 0 });
        Assert.Equal(0.5f, bob.armorCoef);
        // A second call leaves damageUpgrade at 0, so a car takes its upgrades only once.
        bob.assignUpgrades(new[] { 0, 9, 0, 0, 0, 0, 0 });
        Assert.Equal(0f, bob.damageUpgrade);
        // A short list is padded with zeros to seven entries.
        Assert.Equal(new[] { 1, 2, 0, 0, 0, 0, 0 }, phpLogin.getUpgradesList("1,2"));
        // A negative level is raised to 0.
        bob.assignLevel(-50);
        Assert.Equal(0, bob.curLevel);
    }

    // ---- Teams ----

    [Fact]
    public void TeamsColourCarsAndNametagsAndMarkTheOtherTeamAsEnemies()
    {
        Game g = Scene.StartRace();
        Game.multiplayerMode = "arena";
        // the car model's paint: a "ColorMe" body material and a plain stripe swapped per team
        Car prefab = ((GameObject)Resources.Load("Car1")).GetComponent<Car>();
        MeshRenderer body = prefab.transform.Find("Body").GetComponent<MeshRenderer>();
        body.material = new Material { name = "ColorMe_body" };
        MeshRenderer stripe = prefab.transform.Find("Body").gameObject.AddComponent<MeshRenderer>();
        stripe.material = new Material { name = "stripes" };
        prefab.colorRenderers = new[] { body, stripe };
        // The team materials are registered under the names the blue and red cars end up with on
        // their stripe.
        Host.AddAsset("car1blue", new Material { name = "car1blue" });
        Host.AddAsset("car1red", new Material { name = "car1red" });

        g.player.assignTeam("red");
        Car ann = Remote("Ann", "red", g.player.tf.position + g.player.tf.right * 30f);
        Car bob = Remote("Bob", "blue", g.player.tf.position + g.player.tf.forward * 30f);
        Assert.False(ann.isEnemy);
        Assert.True(bob.isEnemy);
        Assert.Equal("red", bob.enemyTeamName);
        Assert.Equal(Color.blue, bob.tf.Find("Nametag").GetComponent<TextMesh>().color);
        Assert.Equal(Color.red, ann.tf.Find("Nametag").GetComponent<TextMesh>().color);
        Assert.Equal(Color.blue, bob.colorRenderers[0].materials[0].color);
        Assert.Equal(Color.red, ann.colorRenderers[0].materials[0].color);   // each car its own paint
        // The stripe renderer has its material replaced by the team material, while the body keeps
        // its own material and is tinted.
        Assert.Equal("car1blue", bob.colorRenderers[1].material.name);
        Assert.Equal("car1red", ann.colorRenderers[1].material.name);
    }
}
