using UnityEngine;
using System.Collections;

/// <summary>
/// The start line: the flag girl, then the lights going on one a second.
/// </summary>
public class Stoplight : MonoBehaviour {
	public GameObject flagGirl;
	public GameObject[] lights;
	[HideInInspector]
	public bool isActive;
	[HideInInspector]
	public bool isFlagGirlActive;
	/// <summary>
	/// Lights on so far; 0 until the lights start.
	/// </summary>
	public static int cCount;
	
	void Awake () {
		cCount = 0;
	}
	
	public void startFlagGirl () {
		isFlagGirlActive = true;
		if (flagGirl) flagGirl.SetActive(true);
	}
	
	public IEnumerator startCountdown () {
		isActive = true;
		foreach (GameObject light in lights) {
			cCount++;
			light.SetActive(true);
			yield return new WaitForSeconds(1f);
		}
	}
}
