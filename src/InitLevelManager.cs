/*
 * Shows a splash image over a black background while the next scene in build order loads. The
 * object survives the load, and drawing stops once OnLevelWasLoaded fires.
 */
using UnityEngine;

public class InitLevelManager : MonoBehaviour {
	public Texture2D splash;
	
	Texture2D background;
	bool loading = true;
	
	
	void Start () {
		// A 2×2 black texture stretched over the whole screen serves as the backdrop.
		background = new Texture2D(2, 2);
		background.SetPixels(new Color[]{Color.black, Color.black, Color.black, Color.black});
		background.Apply();

		DontDestroyOnLoad(gameObject);
		
		Application.LoadLevel (Application.loadedLevel + 1);
	}
	
	
	void OnLevelWasLoaded (int level) {
		loading = false;
	}
	
	
	void OnGUI () {
		if (loading) {
			
			
			float width_r = splash.width;
			float height_r = splash.height;
			
			
			// The splash is only scaled down, keeping its aspect; 2048×1024 on a 1024-wide screen
			// gives coef 0.5, so 1024×512, then it is centred.
			if (width_r > Screen.width) {
				float coef = Screen.width/width_r;
				width_r *= coef;
				height_r *= coef;
			}
			
			
			
			GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), background);
			
			
			GUI.DrawTexture (
				new Rect ((Screen.width - width_r) * 0.5f, (Screen.height - height_r) * 0.5f,
				width_r,  height_r), 
				splash);
			
		}
	}
	
}
