/*
 * Deals crush damage when the player's car runs into another car. A trigger on a car's child finds
 * its car through the grandparent and disables itself unless that car is the player. On contact
 * with another car it works out a negative damage from relative speed and vertical drop, sends it
 * to its own car and reports the amount through Game.
 */
using UnityEngine;
using System.Collections;

public class CarDmgZone : MonoBehaviour
{
    public float dmgCoef;
    private Car car;
    private Game g;
    public CarDmgZone() {
        dmgCoef = 1f;
    }
    public virtual void Awake() {
        this.g = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
    }
    public virtual void Start() {
        this.car = (Car)Game.getGrandparent(this.gameObject.transform).GetComponent(typeof(Car));
        if (this.car != this.g.player) {
            this.collider.enabled = false;
        }
    }
    public virtual void OnTriggerEnter(Collider col) {
        if (this.car != this.g.player) {
            UnityEngine.MonoBehaviour.print("WARNING: CarDmgZone is still enabled for enemy car!");
        } else {
            Car enemyCar = (Car)Game.getGrandparent(col.gameObject.transform).GetComponent(typeof(Car));
            if (!enemyCar) {
                return;
            }
            // Damage applies when this car has no team or the cars are on different teams.
            if (this.car.teamName == string.Empty || enemyCar.teamName != this.car.teamName) {
                // Either car killed less than 10 seconds ago blocks damage.
                if (enemyCar.secsSinceKilled < 10f || this.car.secsSinceKilled < 10f) {
                    UnityEngine.MonoBehaviour.print("No Damage during SPAWN!");
                } else if (enemyCar == this.car) {
                    UnityEngine.MonoBehaviour.print("ABORT enemy and car are the same!");
                } else {
                    System.Collections.ArrayList dmgParams = new System.Collections.ArrayList();
                    // The message receives this car, the enemy and the damage, in that order.
                    dmgParams.Add(this.car);
                    dmgParams.Add(enemyCar);
                    // E.g. own speed 20, enemy 10: -2, then -2 more for the speed gap; falling
                    // onto it at relative vy -4 adds -2, so -6, then -1.8 after coefficient 1 and
                    // 0.3.
                    float dmg = -this.car.rb.velocity.magnitude * 0.1f;
                    if (this.car.rb.velocity.magnitude > enemyCar.rb.velocity.magnitude) {
                        dmg -= (this.car.rb.velocity.magnitude - enemyCar.rb.velocity.magnitude) * 0.2f;
                    }
                    if (this.car.rb.position.y > enemyCar.rb.position.y && this.car.rb.velocity.y - enemyCar.rb.velocity.y < 0f) {
                        dmg += (this.car.rb.velocity.y - enemyCar.rb.velocity.y) * 0.5f;
                    }
                    dmg *= this.dmgCoef;
                    dmg *= 0.3f;
                    dmgParams.Add(dmg);
                    this.car.gameObject.SendMessage("doDamageParams", dmgParams);
                    // For -1.8 this gives floor(-1 - 18) = -19, shown as "CRUSH 19 !".
                    dmg = Mathf.FloorToInt(-1f + dmg * 10f);
                    this.g.informDmg((int)dmg, enemyCar.tf.position);
                    this.g.inform("CRUSH  " + Mathf.Abs(dmg) + " !");
                }
            }
        }
    }
}
