/*
 * Builds skid mark strips as one mesh. Marks live in a ring buffer of maxMarks sections;
 * AddSkidMark writes the next slot and returns a running index that the caller passes back as
 * lastIndex to chain the next mark onto it, or -1 to start a new strip. LateUpdate rebuilds the
 * whole mesh only after a mark was added, emitting one quad for every section that links to a
 * predecessor still in the buffer. Intensity becomes vertex alpha, so fading depends on the
 * material.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Skidmarks : MonoBehaviour
{
    public int maxMarks;
    public float groundOffset;
    public float minDistance;
    private int indexShift;
    private int numMarks;
    private Mesh mesh;
    private int cframe;
    private markSection[] skidmarks;
    private bool updated;
    public Skidmarks() {
        maxMarks = 1024;
        groundOffset = 0.02f;
        minDistance = 0.1f;
    }
    public virtual void Awake() {
        this.mesh = ((MeshFilter)this.GetComponent(typeof(MeshFilter))).mesh;
        this.skidmarks = new markSection[this.maxMarks];
        int i = 0;
        while (i < this.maxMarks) {
            this.skidmarks[i] = new markSection();
            i++;
        }
        if (((MeshFilter)this.GetComponent(typeof(MeshFilter))).mesh == null) {
            ((MeshFilter)this.GetComponent(typeof(MeshFilter))).mesh = new Mesh();
        }
    }
    /// <summary>
    /// Returns the new mark's running index, or -1 for negative intensity, which also breaks the
    /// strip when passed back.
    /// </summary>
    public virtual int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex, float markWidth) {
        if (intensity > 1) {
            intensity = 1f;
        }
        if (intensity < 0) {
            return -1;
        }
        // The running count wraps into the buffer, e.g. mark 1030 with 1024 slots lands in slot 6
        // and replaces what was there.
        markSection mark = this.skidmarks[this.numMarks % this.maxMarks];
        mark.pos = pos + normal * this.groundOffset;
        mark.normal = normal;
        mark.intensity = intensity;
        mark.lastIndex = lastIndex;
        if (lastIndex != -1) {
            markSection lastMark = this.skidmarks[lastIndex % this.maxMarks];
            Vector3 dir = mark.pos - lastMark.pos;
            // side is perpendicular to travel along the surface; the strip edges lie half a width
            // either side of the centre.
            Vector3 side = Vector3.Cross(dir, normal).normalized;
            mark.posl = mark.pos + side * markWidth * 0.5f;
            mark.posr = mark.pos - side * markWidth * 0.5f;
            mark.tangent = new Vector4(side.x, side.y, side.z, 1);
            // A strip's first mark has no direction of its own, so its edges and tangent are set
            // here from this mark's position and side.
            if (lastMark.lastIndex == -1) {
                lastMark.tangent = mark.tangent;
                lastMark.posl = mark.pos + side * markWidth * 0.5f;
                lastMark.posr = mark.pos - side * markWidth * 0.5f;
            }
        }
        this.numMarks++;
        this.updated = true;
        return this.numMarks - 1;
    }
    public virtual void LateUpdate() {
        if (!this.updated) {
            return;
        }
        this.updated = false;
        this.mesh.Clear();
        int segmentCount = 0;
        int i = 0;
        // Counts segments first so every array is allocated at exactly its final size.
        while (i < this.numMarks && i < this.maxMarks) {
            // A predecessor only counts while its index is above numMarks - maxMarks, e.g. 76 with
            // 1100 marks and 1024 slots.
            if (this.skidmarks[i].lastIndex != -1 && this.skidmarks[i].lastIndex > this.numMarks - this.maxMarks) {
                segmentCount++;
            }
            i++;
        }
        Vector3[] vertices = new Vector3[segmentCount * 4];
        Vector3[] normals = new Vector3[segmentCount * 4];
        Vector4[] tangents = new Vector4[segmentCount * 4];
        Color[] colors = new Color[segmentCount * 4];
        Vector2[] uvs = new Vector2[segmentCount * 4];
        int[] triangles = new int[segmentCount * 6];
        segmentCount = 0;
        int j = 0;
        while (j < this.numMarks && j < this.maxMarks) {
            if (this.skidmarks[j].lastIndex != -1 && this.skidmarks[j].lastIndex > this.numMarks - this.maxMarks) {
                markSection curr = this.skidmarks[j];
                markSection last = this.skidmarks[curr.lastIndex % this.maxMarks];
                int v = segmentCount * 4;
                vertices[v + 0] = last.posl;
                vertices[v + 1] = last.posr;
                vertices[v + 2] = curr.posl;
                vertices[v + 3] = curr.posr;
                normals[v + 0] = last.normal;
                normals[v + 1] = last.normal;
                normals[v + 2] = curr.normal;
                normals[v + 3] = curr.normal;
                tangents[v + 0] = last.tangent;
                tangents[v + 1] = last.tangent;
                tangents[v + 2] = curr.tangent;
                tangents[v + 3] = curr.tangent;
                colors[v + 0] = new Color(0, 0, 0, last.intensity);
                colors[v + 1] = new Color(0, 0, 0, last.intensity);
                colors[v + 2] = new Color(0, 0, 0, curr.intensity);
                colors[v + 3] = new Color(0, 0, 0, curr.intensity);
                uvs[v + 0] = new Vector2(0, 0);
                uvs[v + 1] = new Vector2(1, 0);
                // u runs across the strip width and v along it from the previous mark to this one.
                uvs[v + 2] = new Vector2(0, 1);
                uvs[v + 3] = new Vector2(1, 1);
                int t = segmentCount * 6;
                // The quad splits into triangles (v0, v2, v1) and (v2, v3, v1).
                triangles[t + 0] = v + 0;
                triangles[t + 2] = v + 1;
                triangles[t + 1] = v + 2;
                triangles[t + 3] = v + 2;
                triangles[t + 5] = v + 1;
                triangles[t + 4] = v + 3;
                segmentCount++;
            }
            j++;
        }
        // Vertices are assigned after Clear and before triangles, so the indices point at existing
        // vertices.
        this.mesh.vertices = vertices;
        this.mesh.normals = normals;
        this.mesh.tangents = tangents;
        this.mesh.triangles = triangles;
        this.mesh.colors = colors;
        this.mesh.uv = uvs;
    }
}
