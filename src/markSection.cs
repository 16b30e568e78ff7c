/*
 * Plain data for one mark section: points, normal, tangent, intensity and an index.
 */
using UnityEngine;

public class markSection
{
    public Vector3 pos;
    public Vector3 normal;
    public Vector4 tangent;
    public Vector3 posl;
    public Vector3 posr;
    public float intensity;
    public int lastIndex;
}
