/*
 * A fired projectile that finds its targets, steers or triggers by proximity, and applies damage.
 * fire must run first: it sets the owning car, team colour FX, the enemy list and a 5-second
 * lifetime. FixedUpdate does nothing until then. A shot ends through explode, which is reached
 * from a collision, water entry or a proximity rule. explode runs at most once, guarded by alive.
 * It damages enemies in range, using distance-based multiplayer damage through NetCar or direct
 * health loss in single player. It then hides the shot and destroys it after a delay.
 */
using UnityEngine;
using System.Collections.Generic;


public class mgProjectile : MonoBehaviour
{		
	public GameObject Effect;
	public GameObject	jetHitBlastFX;
	
	public float ExplosionRadius  = 20.0f;
	public float ExplosionForce  = 1000.0f;
	public bool HitedActive = true;
	
	public bool Explosive = false;
	
	public float TimeActive = 0;
	
	public bool RandomTimeActive = false;
	private float timetemp;
	
	public GameObject DestroyAfterObject;
	public float DestryAfterDuration = 10f;
	
	Game g;
	Transform tf;
	Rigidbody rb;
	float dmgCoef = 4;
	
	[HideInInspector]
	public Car car;
	[HideInInspector]
	public NetCar netcar;
	
	bool alive;
	
	public float explodeDistThresh;
	/// <summary>
	/// Shared by the show-only homing and the player proximity trigger as the last closest
	/// distance; it starts huge so the first reading always counts as approaching.
	/// </summary>
	float prevDist = 999999f;
	public float additionalDamageArea = 20; 
	
	bool forShowOnly = false;
	Car closestEnemy;
	
	
	void Awake () {
		g = (Game)FindObjectOfType(typeof(Game));
		tf = transform;
		rb = rigidbody;	
	}
	
	
	public GameObject fx_splash;
	
	/// <summary>
	/// A forced target turns off collisions, so only the distance checks in FixedUpdate can end the
	/// shot.
	/// </summary>
	public void showFire (Car _car, Car forceTarget) {
		if (forceTarget != null) {
			enemyTargetForShowOnly = forceTarget;
			rigidbody.detectCollisions = false;
		}
		forShowOnly = true;
		fire (_car);	
	}

	
	public GameObject blueFX;
	public GameObject redFX;
	
	[HideInInspector]
	public Car enemyTargetForShowOnly;
	
	List<Car> teamEnemies;
	
	public void fire (Car _car) {
		alive = true;
		car = _car;
		
		if (car.teamName == "red") {
			redFX.SetActive(true);
		} else if (car.teamName == "blue") {
			blueFX.SetActive(true);
		}
		
		netcar = car.GetComponent<NetCar>();
		
		teamEnemies = getTeamEnemies();
		
		// Caps the shot's life at 5 seconds even if it never explodes.
		Destroy (gameObject, 5f);
	}
	
	
	
	void FixedUpdate () {
		
		if (tf == null) {
			alive = false;
			return;
		}
				
		if (!alive) {
			rb.velocity = Vector3.zero;
			return;
		}
		
		
		
		
		float dist;
		
		
		
		
		if (enemyTargetForShowOnly) {
			// Show-only shots aim 2 units above the target's up direction and keep their current
			// speed, only changing direction.
			Vector3 direction = enemyTargetForShowOnly.tf.position + enemyTargetForShowOnly.tf.up * 2.0f - tf.position;
			rb.velocity = direction.normalized * rb.velocity.magnitude;
			
			dist = Vector3.Distance(tf.position, enemyTargetForShowOnly.tf.position);
			// Explodes on getting within 4 units or once the distance starts growing, that is,
			// after passing the target.
			if (dist < 4.0f || dist > prevDist) {
				explode ();
			}
			prevDist = Vector3.Distance(tf.position, enemyTargetForShowOnly.tf.position);
			
			return;
		}
		
		
		
		
		if (g.water) {
			if (transform.position.y < Game.waterY && !CarCam.insideUnderwaterTunnel) {
				Instantiate (fx_splash, transform.position, Quaternion.Euler (-90f, 0f, 0f));
				explode ();
			}
		}
		
		
		
		
		
		// check distance to player and destroy if near enemy
		if (car.isPlayer  &&  explodeDistThresh > 0) {
			// The first enemy within explodeDistThresh that is no farther than the last recorded
			// distance is locked in as closestEnemy.
			foreach (Car e in teamEnemies) {
				if (e != null && e.tf != null) {
					dist = Vector3.Distance(tf.position, e.tf.position);
					if (dist < explodeDistThresh && dist <= prevDist) {
						closestEnemy = e;
						prevDist = dist;
						break;
					}
				}
			}
			
			if (closestEnemy != null) {
				dist = Vector3.Distance(tf.position, closestEnemy.tf.position);
				// Once the locked enemy starts getting farther away, the shot has made its closest
				// pass and detonates.
				if (dist > prevDist) {
					explode();
				}
				
				return;
			}
		}
		
		
		
	}
	
	
	void OnCollisionEnter (Collision collision)
	{
		if (Effect)
		{
			GameObject effect = (GameObject)Instantiate(Effect, transform.position, transform.rotation);
			Destroy(effect, 1f);
		}
		
		if (DestroyAfterObject)
		{
			DestroyAfterObject.transform.parent = null;
			
			if (DestroyAfterObject.particleSystem)
			{
				DestroyAfterObject.particleSystem.emissionRate = 0f;
			}
			Destroy(DestroyAfterObject, DestryAfterDuration);
		}
		

		GameObject hitGo = collision.gameObject;
		if (car.isPlayer) {
			// Walks up to the root object because the Car component sits on the top of the
			// hierarchy that was hit.
			while (hitGo.transform.parent != null) {
				hitGo = hitGo.transform.parent.gameObject;
			}
			Car _car = hitGo.GetComponent<Car>();
			if (_car && !_car.isEnemy && car.teamName != string.Empty) {
				g.inform("(TeamMate Protected)");
				g.informDmg(-1, transform.position);
			} 
		}
		
		// Every collision explodes the shot; teammates still take no damage because explode zeroes
		// same-team damage.
		explode();
		
	}





	void explode () {
		if (!alive) 
			return;
		alive = false;
		
		
		if (g == null) {
			Destroy (gameObject);
			return;
		}






		if (teamEnemies != null) {
		foreach (Car e in teamEnemies) {			
			if (e == null)
				continue;
				
			// Enemies are damaged out to explodeDistThresh plus additionalDamageArea.
			float dist = Vector3.Distance(rigidbody.position, e.rigidbody.position);
			if (dist < explodeDistThresh + additionalDamageArea) {

				float dmg = 0;
				if (Game.multiplayerMode.Length > 0) {
					// Multiplayer damage falls off inversely with distance: base 4, no upgrade,
					// dist 8 gives -4/(8*0.25) = -2; dist 2 gives -8.
					dmg = - (dmgCoef + car.damageUpgrade);
					
					if (dist > 0) {
						dmg /= dist * 0.25f;
					}
					
					if (dmg > 0) {
						print ("NO DAMAGE:"+dmg);
						dmg = 0;
					}
					
					// if same team, cant damage team mate
					if (car.teamName != string.Empty  &&  e.teamName == car.teamName) {
						dmg = 0;
					}
					
					
					// if enemy player is spawn protected, don't send packets, show message
					if (e.secsSinceKilled < 10) {
						dmg = 0;
						g.inform("(Spawn Protected)");
					}
					
					
					// show damage effect
					if (dmg < -2  &&  jetHitBlastFX != null) {
							GameObject _effect = (GameObject)Instantiate (jetHitBlastFX, transform.position, transform.rotation);
							Destroy (_effect, 2f);
					}
					

					// send packets to other players
					if (dmg < 0 && !forShowOnly) {
						netcar.doDamage (e, dmg);	// show damage digit on my screen
						// The shown damage figure is scaled by ten; -2 shows as -20.
						g.informDmg (Mathf.FloorToInt(dmg * 10), e.tf.position);
					}
				
				} else {
					
					// single-player mode, just subtract health
					print ("WARNING: SINGLE-PLAYER MODE!");
					// Single-player damage grows linearly inside the threshold: threshold 10, dist
					// 5 gives -5-20 = -25. Past the threshold the term turns positive, so dist 12
					// gives +3, clamped to 0.
					dmg = -5 - (explodeDistThresh - dist) * dmgCoef;
					if (dmg > 0) {
						dmg = 0; // out of reach: no damage, as in multiplayer
					}
					
					if (e.isPlayer) {
						// The player takes a tenth of the damage enemies take.
						e.addHealth (dmg * 0.1f);
					} else {
						e.addHealth (dmg);
					}				
				}
				
				
				
				
				
				
				if (dist < explodeDistThresh/2)
						dist = explodeDistThresh/2;
			}
			
		}
		}
		
		

		// The shot is hidden instead of removed, and the object is destroyed 1.5 seconds later.
		if (renderer) {
			renderer.enabled = false;
		}
		
		if (tf.childCount > 0) {
			if (tf.GetChild(0).renderer != null) {
				tf.GetChild(0).renderer.enabled = false;
			}
			else {
				Destroy(tf.gameObject);
			}
		}
		
		
		
		
		Destroy (gameObject, 1.5f);
		
	}
	
	
	
	
	List<Car> getTeamEnemies () {
		List<Car> res = new List<Car>();
		
		
		// Shots fired by non-player cars target only the player.
		if (!car.isPlayer) {
			if (g.player != null) {
				res.Add (g.player);
			}
			return res;
		}
		
		
		// registry of all players
		GameObject[] go = GameObject.FindGameObjectsWithTag("Enemy");
		foreach (GameObject _go in go) {
			Car c = _go.GetComponent<Car>();
			// Cars sharing this shot's team name are left out; with no team, every car is a target.
			if (car.teamName == string.Empty || c.teamName != car.teamName) {
				res.Add (c);
			}
		} 
		
		return res;
	}
	
}
