/*
 * Holds one wheel's collider, graphics, drive and steer flags, plus its emission, skidmark and
 * speed state; lastSkidmark starts at -1.
 */
using UnityEngine;

[System.Serializable]
public class CarWheel
{
    public WheelCollider collider;
    public Transform wheelGraphic;
    public Transform tireGraphic;
    public bool driveWheel;
    public bool steerWheel;
    public int lastSkidmark = -1;
    public Vector3 lastEmitPosition;
    public float lastEmitTime;
    public Vector3 wheelVelo;
    public Vector3 groundSpeed;
}
