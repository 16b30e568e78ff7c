using UnityEngine;
using System.Collections;

public class mgGun : Photon.MonoBehaviour {
	Game g;
	public WeaponLauncher[] weapons;
	bool mouseAimEnabled=true;
	[HideInInspector]
	int curWeaponNum=0;
	[HideInInspector]
	public Car car;
	[HideInInspector]
	public NetCar netCar;
	float speedRot=5;
	float firePower=0;
	float fireRate=10;
	float cShootLock=0;
	bool isPlayer=false;
	[HideInInspector]
	public Transform tf;
	float xmove;
	float ymove;
	GameObject turret;
	GameObject shaft;
	GameObject gunTip;
	Transform firePoint;
	float gunTipZ;
	[HideInInspector]
	bool isFiring = false;
	[HideInInspector]
	bool isPanning = false;
	float aimPosLimitDownY=-10;
	float enemyFireAheadCoef=0.01f;
	Vector2 prevMouseLoc=new Vector2(0,0);
	bool isPanningEnabled=true;
	[HideInInspector]
	Vector3 mousePos = new Vector3(0,0,0);
	[HideInInspector]
	Ray ray;
	[HideInInspector]
	public Vector3 aimPos=new Vector3(0,0,0);
	[HideInInspector]
	float damageUpgrade;

	void Start () {
		tf = transform;
		if (tf.parent.transform.FindChild("Turret")) {
			turret = tf.parent.transform.FindChild("Turret").gameObject;
			shaft = turret.transform.FindChild("Shaft").gameObject;
			gunTip = shaft.transform.FindChild("GunTip").gameObject;
			firePoint = gunTip.transform.FindChild("FirePoint");
			gunTipZ = gunTip.transform.localPosition.z;
		}

		car = transform.parent.GetComponent<Car>();
		netCar = transform.parent.GetComponent<NetCar>();
		g = FindObjectOfType(typeof(Game))as Game;
		if (car.type=="jet"){
			isPanningEnabled=false;
		}
		reset();
		setType(0);
		//tag the car's colliders so the aim raycast ignores them
		foreach(Collider child in car.transform.GetComponentsInChildren<Collider>()){
			child.tag="ignoreAim";
		}
	}

	void applyRechargeUpgrade(){
		// Each recharge upgrade level cuts 0.4 from the lock value; at base 10 and 5 levels the
		// result is 8. The floor of 2 caps fire at 30 shots per second.
		fireRate=weapons[curWeaponNum].GetComponent<WeaponLauncher>().FireRate-car.rechargeUpgrade*0.4f;
		if (fireRate<2){
			print ("WARNING: fireRate<2 !!!  ABORT! ..."+fireRate);
			fireRate=2;
		}
	}

	void setType(int newTypeNum){
		curWeaponNum=newTypeNum;
		applyRechargeUpgrade();
	}

	public void reset(){
		isFiring = false;
		isPanning=false;
		Screen.lockCursor=false;
		Screen.showCursor=true;
	}

	void setPanning(bool _bool){
		isPanning=_bool;
		Screen.lockCursor=_bool;
		// Resetting to screen centre on both start and end of panning keeps the next mouse delta
		// from jumping by the cursor's old offset.
		prevMouseLoc=new Vector2(Screen.width/2,Screen.height/2);
		mousePos=prevMouseLoc;
	}

	void Update () {
		if (!car.isPlayer){return;}
		if (!g.cam){return;}
		if (Game.optionsMenuVisible){return;}//check if some menu is currently showing
		if (mouseAimEnabled){
			// hotControl is nonzero while a GUI control owns the mouse, so clicks on buttons don't
			// start firing.
			if (Input.GetMouseButtonDown(0)&&GUIUtility.hotControl==0){//don't allow shoot control if clicking on a GUI element
				isFiring=true;
			} else if (Input.GetMouseButtonUp (0)){
				isFiring=false;
			}
			//right mouse button panning
			if (isPanningEnabled){
				if (Input.GetMouseButtonDown(1)){
					setPanning(true);
				} else if (Input.GetMouseButtonUp (1)){
					setPanning(false);
				}
			}
		} else { 
			//keyboard shoot control:
			if (Input.GetKeyDown("z")){
				isFiring=true;
			} else if (Input.GetKeyUp ("z")){
				isFiring=false;
			}
		}
	}

	void OnGUI () {
		if (!car.isPlayer||!g.targetAim||Game.showMenu||g.mode=="finish"){return;}
		if (car.cFreezeMode>0){return;}
		Rect r;
		if (isPanning){
			r = new Rect (Screen.width / 2 - g.targetAim.width / 2, Screen.height / 2 - g.targetAim.height / 2, g.targetAim.width, g.targetAim.height);
		} else {
			r = new Rect (Input.mousePosition.x-g.targetAim.width/2, Screen.height-Input.mousePosition.y - g.targetAim.height / 2, g.targetAim.width, g.targetAim.height);
		}
		GUI.Label (r, g.targetAim);
		// The system cursor is hidden once the crosshair is drawn in its place; reset shows it
		// again.
		if (Screen.showCursor){
			Screen.showCursor=false;
		}
	}

	void FixedUpdate () {
		if (car==null||g==null)return;
		if (!car.isActive)return;
		if (g.mode != "race" && g.mode != "battle" && g.mode != "flagCaptured" && !car.countdownFreeroamActive){return;}
		if (Game.optionsMenuVisible){return;}//check if some menu is currently showing

		ray=new Ray(tf.position,tf.forward);
		RaycastHit hit=new RaycastHit();
		// The mask excludes the Ignore Raycast and Projectile layers so the aim ray doesn't stop
		// on the gun's own shots.
		int ignoreRaycastMask=1 << LayerMask.NameToLayer("Ignore Raycast");
		int projectileMask=1 << LayerMask.NameToLayer("Projectile");
		int mask=~(ignoreRaycastMask|projectileMask);

		if (car.isPlayer){
			if (mouseAimEnabled){
				if (isPanning){//mouse panning camera control mode
					print ("isPanning");
				} else {
					//normal mouse aiming mode
					mousePos=Input.mousePosition;
					ray=Camera.main.ScreenPointToRay(mousePos);
					aimPos=ray.GetPoint(10000);
				}
			} else {
				//non mouse aiming mode
				aimPos=ray.GetPoint(10000);
			}
		} else {
			//AI

			if (Game.multiplayerMode.Length<1){
				//single-player game
				if (car.enemyIsFinished){return;}
				int pathDistance = Mathf.Abs(car.pCurPathNum-g.player.pCurPathNum);
				float realDistance = Vector3.Distance(tf.position,g.player.tf.position);
				float activationDistanceMax=10f;
				float activationDistanceMin=1f;
				if (pathDistance>activationDistanceMin&&pathDistance<activationDistanceMax){//fire at close enemies
					isFiring=true;
					Vector3 playerSpeedVec=g.player.rb.velocity;
					if (car.type=="car"){
						// For a car the lead is half a second of player velocity plus a forward
						// and upward offset that grow linearly with distance; at 50 units with
						// coefficient 0.01 that is 0.5 forward and 1.5 up.
						aimPos = g.player.tf.position + playerSpeedVec*0.5f + g.player.tf.forward*realDistance*enemyFireAheadCoef + new Vector3(0,3,0) * realDistance * enemyFireAheadCoef;
					} else {
						// For other types the forward offset is scaled by distance squared times
						// the coefficient squared, so at 50 units it is 0.25 forward; height is
						// then pinned one unit above the player.
						aimPos = g.player.tf.position + playerSpeedVec*0.5f + g.player.tf.forward*realDistance*enemyFireAheadCoef * realDistance * enemyFireAheadCoef;
						aimPos.y=g.player.tf.position.y+1;
					}
				} else {
					isFiring=false;
					aimPos=ray.GetPoint(100);
				}
			}
		}
		Quaternion newRot=Quaternion.identity;
		//rotate gun toward aim pos
		if (!isPanning){
			newRot=Quaternion.LookRotation(aimPos - transform.position);
			//if this is a jet, keep the parent's x rotation so no vertical auto-rolling occurs
			if (car.type=="jet"){
				newRot.eulerAngles=new Vector3(transform.parent.rotation.eulerAngles.x,newRot.eulerAngles.y,newRot.eulerAngles.z);
			}
			
			// Roll is copied from the parent so the gun banks with the vehicle instead of the look
			// rotation's level horizon.
			newRot.eulerAngles=new Vector3(newRot.eulerAngles.x,newRot.eulerAngles.y,transform.parent.rotation.eulerAngles.z);
			transform.rotation=Quaternion.Slerp(transform.rotation,newRot,speedRot * Time.deltaTime);
		}

		// cShootLock counts down 60 per second regardless of frame rate, so a fireRate of 10 means
		// a shot every 10/60 of a second, about 6 per second.
		if (cShootLock>0){
			cShootLock-=60*Time.deltaTime;//depletes at a given 'fpsLikeness' per second, like the update was fixed to 60 fps
		}
		if (isFiring && cShootLock<=0) {
			if (car.rb==null){
				print ("WARNING: Gun parent is destroyed:"+car);
				return;
			}
			//extra: update the real aim pos right before shooting, so if your center crosshair is pointing at your target you won't miss with the dynamic inaccurate shooting method..
			if (car.isPlayer && !isPanning){//AI only uses standard gun rotation to at the target point
				if (Physics.Raycast (ray,out hit, Mathf.Infinity,mask)){
					if (hit.collider.tag!="ignoreAim"){
						aimPos=hit.point;
						//rotate gun toward aim pos manually for extra accuracy with the jet's gun moded..
						newRot=Quaternion.LookRotation(aimPos - transform.position);
						if (car.type=="jet"){
							newRot.eulerAngles=new Vector3(transform.parent.rotation.eulerAngles.x,newRot.eulerAngles.y,newRot.eulerAngles.z);
						}
						newRot.eulerAngles=new Vector3(newRot.eulerAngles.x,newRot.eulerAngles.y,transform.parent.rotation.eulerAngles.z);
						transform.rotation=newRot;
					}
				}
			}
			//fire...
			//spawn projectile
			shoot();
			// The lock is set only after a shot, so holding fire shoots at the recharge rate.
			cShootLock=fireRate;
			// Only the local player reports its shots; the target list holds the player itself.
			if (Game.multiplayerMode.Length>0 && car.isPlayer){
				ArrayList targets = new ArrayList();
				targets.Add(g.player);
				netCar.showFire(targets);
				g.player.timeOfLastActivity=Time.time;
			}
		}
		//pass the aimpos to the car so the plane or car can pitch towards it
		car.aimPos=aimPos;
	}
	public void shoot(){
		weapons[curWeaponNum].Shoot(this,null);
	}
	public void shootTarget(Car target){//for auto target missiles
		weapons[curWeaponNum].Shoot(this,target);
	}
	/// <summary>
	/// Picks this car's projectile nearest the target across all projectiles in the scene.
	/// </summary>
	public void queueTarget(Car target){//assign the target to the closest projectile fired by this car
		if (!target){
			print ("WARNING: mgGun.queueTarget -> no target:"+target);
			return;
		}//this can go wrong: two ppl shooting simultaneously before firing occurs
		mgProjectile[] mgps = FindObjectsOfType<mgProjectile>();
		mgProjectile closestMGP = null;
		float distance=999999;
		foreach(mgProjectile mgp in mgps){
			if (mgp.car==car){
				float mgpTargetDistance=Vector3.Distance(mgp.transform.position,target.tf.position);
				if (mgpTargetDistance<distance){
					closestMGP=mgp;
					distance=mgpTargetDistance;
				}
			}
		}
		if (closestMGP){
			closestMGP.enemyTargetForShowOnly=target;
		} else {//in online mode, the other person might get the bullet, in this case force the showFire of the missile mesh
			// With no own projectile found, a new one is fired at the target so the missile still
			// appears.
			showFire(target);
		}
	}
	public void showFire(Car target){
		// The gun may be destroyed while a remote fire message is still arriving.
		if (!tf){
			return;
		}
		shootTarget(target);
	}
}
