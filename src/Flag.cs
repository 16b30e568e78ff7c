using UnityEngine;

public class Flag : MonoBehaviour
{
    public bool attachedToBase;
    /// <summary>
    /// The carrier holds the flag at its flagPos.
    /// </summary>
    public virtual void attachTo(Car car) {
        this.transform.parent = car.transform;
        this.transform.localPosition = car.flagPos;
        this.transform.localRotation = Quaternion.identity;
        this.attachedToBase = false;
    }
    /// <summary>
    /// A flag on a base cannot be grabbed (Car.grabFlag).
    /// </summary>
    public virtual void attachTo(GameObject @base) {
        this.transform.parent = @base.transform;
        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;
        this.attachedToBase = true;
    }
    /// <summary>
    /// Left where it is, free to be grabbed again.
    /// </summary>
    public virtual void drop() {
        this.transform.parent = null;
        this.attachedToBase = false;
    }
}
