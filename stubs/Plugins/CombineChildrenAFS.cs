// Stand-in for CombineChildrenAFS of the Advanced Foliage Shader asset (third-party, not shipped):
// only the three fields DebugNormalsInEditmode reads; it combines no meshes.
using UnityEngine;

public class CombineChildrenAFS : MonoBehaviour {
	public float GroundMaxDistance;
	public Terrain UnderlayingTerrain;
	public bool debugNormals;
}
