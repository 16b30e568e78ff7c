/*
 * Records a path while its object moves, adding a waypoint and a sphere marker each time the
 * object gets more than SepDist units from the last waypoint. Pressing P logs every waypoint as a
 * points.Push line of code.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathRecord : MonoBehaviour
{
    private Transform Obj;
    private int SepDist;
    public List<Point> points;
    private Point prevPoint;
    public PathRecord() {
        this.SepDist = 20;
        this.points = new List<Point>();
    }
    public virtual void Start() {
        MonoBehaviour.print("START PATH RECORD");
        this.Obj = this.transform;
        this.prevPoint = new Point(this.Obj.position, this.Obj.rotation);
    }
    public virtual void Update() {
        // Distance is measured from the last recorded point, not from the previous frame, so slow
        // movement still adds points.
        float magnitude = (this.Obj.position - this.prevPoint.position).magnitude;
        if (magnitude > this.SepDist) {
            this.points.Add(new Point(this.Obj.position, this.Obj.rotation));
            this.prevPoint = new Point(this.Obj.position, this.Obj.rotation);
            GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The marker collider is switched off so the spheres don't block the recording object.
            marker.collider.enabled = false;
            marker.transform.position = this.Obj.position;
        }
        if (Input.GetKeyUp("p")) {
            string output = string.Empty;
            foreach (Point point in this.points) {
                // Relies on the ToString forms of Vector3 and Quaternion to produce constructor
                // arguments.
                output += "points.Push(new Point( Vector3" + point.position + ", Quaternion" + point.rotation + "));\n";
            }
            Debug.Log(output);
        }
    }
}
