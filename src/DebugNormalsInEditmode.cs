/*
 * In edit mode only, every frame, probes the ground under each child MeshFilter and draws debug
 * lines showing which surface normal each mesh would get. Probe distance, terrain and the
 * debugNormals switch all come from the CombineChildrenAFS component on this object, which must be
 * present. Each probe is a downward raycast centred on the mesh position. A hit draws the probe in
 * green and the hit normal in red; a miss draws a yellow up vector. When the hit object is the
 * underlying terrain, the terrain's interpolated normal is also drawn in blue.
 */
using UnityEngine;
[ExecuteInEditMode]
public class DebugNormalsInEditmode : MonoBehaviour {

	private CombineChildrenAFS cc;

	void Update () {
		
		if(!Application.isPlaying)
		{
			cc = this.GetComponent<CombineChildrenAFS>();
			
			// GET ALL MESHE CHILDS
			Component[] filters = GetComponentsInChildren (typeof(MeshFilter));
			
			
			// EVERY MESH...
			for (int i=0;i<filters.Length;i++) 
			{
					Renderer curRenderer = filters[i].renderer;
					Vector3 pos = curRenderer.transform.position;
					
					// A negative distance is written back to the shared component as 0.01, so the
					// raycast length is never negative.
					if(cc.GroundMaxDistance < 0) cc.GroundMaxDistance = 0.01f;
					
					RaycastHit hit;
					
					// The ray starts half the distance above the mesh and runs the full distance,
					// so it covers half above to half below; with 2, from y+1 down to y-1.
					if(Physics.Raycast(pos + Vector3.up*cc.GroundMaxDistance*0.5f,Vector3.down,out hit,cc.GroundMaxDistance))
					{
						
						Debug.DrawLine(pos + Vector3.up*cc.GroundMaxDistance*0.5f,pos - cc.GroundMaxDistance*Vector3.up*0.5f,Color.green,0.1f);
						
						Debug.DrawLine(pos,pos+1f*hit.normal,Color.red,0.1f);
						
						if(cc.UnderlayingTerrain)
						{
							// GetInterpolatedNormal takes 0–1 coordinates across the terrain. This
							// line divides all axes by size.x, so z is recomputed with size.z
							// next.
							Vector3 _relativePos = (hit.point - cc.UnderlayingTerrain.transform.position)/cc.UnderlayingTerrain.terrainData.size.x;	
							_relativePos.z = (hit.point.z - cc.UnderlayingTerrain.transform.position.z)/cc.UnderlayingTerrain.terrainData.size.z;
							
							// The terrain is recognised by matching object names, not by
							// reference.
							if(hit.transform.gameObject.name == cc.UnderlayingTerrain.name)
							{
								if(cc.debugNormals) Debug.DrawLine(pos,pos+cc.UnderlayingTerrain.terrainData.GetInterpolatedNormal(_relativePos.x,_relativePos.z),Color.blue,5f);
								
								hit.normal = cc.UnderlayingTerrain.terrainData.GetInterpolatedNormal(_relativePos.x,_relativePos.z);
							}
						}
					}
					else
					{	
						hit.normal = new Vector3(0f,1f,0f);
						Debug.DrawLine(pos,pos+1f*hit.normal,Color.yellow,0.1f);
					}
			}
		}
		
	}
}
