/*
 * Spawns a copy of Missile at the gun, moving along the gun's forward direction at Speed. With no
 * target and a car that is not a net enemy, the shot is fired as the car's own; otherwise it is
 * only shown.
 */
using UnityEngine;

public class WeaponLauncher : MonoBehaviour {
	public GameObject Missile;
	// mgGun's shot lock: 10 means a shot every 10/60 s before recharge upgrades.
	public float FireRate=10;
	public float Speed=100;

	public void Shoot (mgGun gun, Car target) {
		GameObject missile=(GameObject)Instantiate(Missile,gun.transform.position,gun.transform.rotation);
		missile.rigidbody.velocity=gun.transform.forward*Speed;
		mgProjectile projectile=missile.GetComponent<mgProjectile>();
		if (target==null && !gun.car.isNetEnemy){
			projectile.fire(gun.car);
		} else {
			projectile.showFire(gun.car,target);
		}
	}
}
