/*
 * Moves this object each frame to where the mouse ray hits a collider named "ground", at a fixed
 * height of 5; the last such hit wins.
 */
using UnityEngine;

public class ReticleMovement : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		RaycastHit[] hits;

		hits = Physics.RaycastAll (ray);
		foreach (RaycastHit h in hits) {
			if (h.collider.name=="ground") {
				transform.position = new Vector3(h.point.x, 5f, h.point.z);
			}
		}
	}
}
