using UnityEngine;

/// <summary>
/// The finish line trigger; its children are the celebration shown on finishing.
/// </summary>
public class FinishBox : MonoBehaviour {
	
	public void finish () {
		for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(true);
	}
}
