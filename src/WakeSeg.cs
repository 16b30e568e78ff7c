using UnityEngine;

public class WakeSeg : MonoBehaviour
{
    public float lifeTime = 3f;
    /// <summary>
    /// The segment goes under the boat's parent, so it stays where it was dropped in the boat's
    /// space instead of moving with the boat, and is destroyed lifeTime seconds later.
    /// </summary>
    public virtual void setParent(Car car) {
        this.transform.parent = car.transform.parent;
        UnityEngine.Object.Destroy(this.gameObject, this.lifeTime);
    }
}
