/*
 * Colours the tag's text by team and shows its renderer for showEnemyTagSecs after showEnemyTag.
 * Update then hides it again. A hideTime of -1 means no hide is pending, and a repeat call pushes
 * the hide time later.
 */
using UnityEngine;

public class Nametag : MonoBehaviour
{
    public float showEnemyTagSecs = 3f;
    private float hideTime = -1f;
    /// <summary>
    /// Blue for the blue team, red otherwise, as Car.assignTeam colours the car.
    /// </summary>
    public virtual void assignTeam(string team) {
        TextMesh textMesh = (TextMesh)this.GetComponent(typeof(TextMesh));
        if (team == "blue") {
            textMesh.color = Color.blue;
        } else {
            textMesh.color = Color.red;
        }
    }
    public virtual void showEnemyTag() {
        if (this.renderer) {
            this.renderer.enabled = true;
            this.hideTime = Time.time + this.showEnemyTagSecs;
        }
    }
    public virtual void Update() {
        if (this.hideTime >= 0 && Time.time >= this.hideTime) {
            this.hideTime = -1f;
            this.renderer.enabled = false;
        }
    }
}
