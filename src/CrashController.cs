/*
 * Plays a crash sound scaled by impact strength and spawns a short-lived spark where the car hits
 * something. Main caches the car and the root's SoundController that collisions depend on.
 */
using System;
using UnityEngine;

public class CrashController : MonoBehaviour
{
    private SoundController soundController;
    private Car car;
    public virtual void OnCollisionEnter(Collision collInfo) {
        if (base.enabled && soundController) {
            // Maps impact speed to 0..1, e.g. 50 gives 0.5.
            double force = Mathf.Clamp01(collInfo.relativeVelocity.magnitude * 0.01f);
            if (collInfo.contacts.Length > 0) {
                // Contacts more than 0.5 below the car's position are skipped, so hits on the
                // ground it sits on make no crash.
                if (this.car.tf.position.y - collInfo.contacts[0].point.y > 0.5f) {
                    return;
                }
                // Head-on impacts keep full force; glancing ones fall to as little as 0.3 of it.
                force *= Mathf.Clamp01(0.3f + Mathf.Abs(Vector3.Dot(collInfo.relativeVelocity.normalized, collInfo.contacts[0].normal)));
                if (this.car.fx_spark != null) {
                    GameObject spark = (GameObject)UnityEngine.Object.Instantiate(this.car.fx_spark, collInfo.contacts[0].point, Quaternion.identity);
                    UnityEngine.Object.Destroy(spark, 1f);
                }
                soundController.Crash(force);
            }
        }
    }
    /// <summary>
    /// Main is UnityScript's script body: it runs after Awake, just before Start.
    /// </summary>
    public virtual void Main() {
        this.soundController = (SoundController)this.transform.root.GetComponent(typeof(SoundController));
        this.car = (Car)this.transform.GetComponent(typeof(Car));
    }
}
