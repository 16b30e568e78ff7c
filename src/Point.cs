using System;
using UnityEngine;

[Serializable]
public class Point
{
    public Vector3 position;
    public Quaternion rotation;
    /// <summary>
    /// The argument overwrites the zero at once.
    /// </summary>
    public Point(Vector3 _pos, Quaternion _rot) {
        this.position = Vector3.zero;
        this.position = _pos;
        this.rotation = _rot;
    }
}
