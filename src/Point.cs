/*
 * Pairs a position and rotation; PathRecord records these, and CarCam aims its arrow at one.
 */
using System;
using UnityEngine;

[Serializable]
public class Point
{
    public Vector3 position;
    public Quaternion rotation;
    public Point(Vector3 _pos, Quaternion _rot) {
        this.position = _pos;
        this.rotation = _rot;
    }
}
