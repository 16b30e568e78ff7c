/*
 * Scales a car's jet particles with that car's speed every physics step. Only on the local
 * player's car are the lens flare and optional halo kept on, and only while that player is active;
 * on other cars they are switched off at start.
 */
using UnityEngine;

public class JetEffect : MonoBehaviour {
	LensFlare _lensFlare;
	Behaviour _halo;
	ParticleSystem _particles;
	
	bool isPlayer;
	bool isEnabled=true;
	Car car;
	Game g;
	
	// Use this for initialization
	void Start () {
		g = GameObject.FindObjectOfType<Game>();
		// The car is taken from this object's grandparent.
		car = Game.getGrandparent(transform).GetComponent<Car>();
		isPlayer = car==g.player;
		
		_lensFlare = GetComponent<LensFlare>();
		_particles = GetComponent<ParticleSystem>();
		_halo = GetComponent("Halo") as Behaviour;
		
		if (!isPlayer) setEnabled(false);
	}
	
	void setEnabled(bool _bool) {
		isEnabled=_bool;
		_lensFlare.enabled =_bool;
		if (_halo!=null)_halo.enabled=_bool;
	}
	
	void FixedUpdate() {
		float curspeed = car.rb.velocity.magnitude;
		_particles.emissionRate = Mathf.Clamp(curspeed, 0, 100);
		_particles.startSize = Mathf.Clamp(curspeed * 0.03f, 0f, 3f);
		_particles.startSpeed = Mathf.Clamp(curspeed, 0, 120);
	}
	
	// Update is called once per frame
	void Update () {
		if (!isPlayer) return;
		
		if (g.player.isActive && !isEnabled)
			setEnabled(true);
		else if (!g.player.isActive && isEnabled)
			setEnabled(false);
	}
}
