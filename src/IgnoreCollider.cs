/*
 * Turns off physics contact between this object's collider and otherCollider, once at Start.
 */
using UnityEngine;

public class IgnoreCollider : MonoBehaviour {

	public Collider otherCollider;
	void Start ()
	{
		Physics.IgnoreCollision(transform.collider, otherCollider);
	}
}
