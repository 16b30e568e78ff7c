/*
 * Drives the player's follow camera. Start finds the Game object and, while the game mode is
 * "pan", jumps the camera between CamPan1..CamPanN every six seconds. Update and LateUpdate watch
 * whether the camera is below the water surface and swap fog settings and the water's rotation as
 * it crosses. FixedUpdate picks distance, height and speed per vehicle, adjusts them for the
 * player's state, then places and aims the camera according to the game mode. Update, LateUpdate
 * and most of FixedUpdate return until Start has found a Game, and then use the cached transform
 * tf that Start sets.
 */
using UnityEngine;
using System.Collections;

public partial class CarCam : MonoBehaviour 
{
private Game g;
[HideInInspector]
public Rigidbody target;
[System.NonSerialized]
static public Camera eventCam;
[System.NonSerialized]
static public bool insideUnderwaterTunnel;
public bool isEnabled = true;
public bool isFlagCam = false;
public int camVersion = 1;
public bool flipWater = true;
public int finishDelay = 100;
private float height = 1.0f;
private float targetHeight = 2.0f;
private float distance = 7.5f;
private float speed = 0.2f;
public int totalPans = 3;
public bool isUnderwater = false;
public Transform insideCarCamT;
private Transform tf;
private float fogFar = 0;
private Color fogClr;
/// <summary>
/// Counts FixedUpdate steps spent in finish or flagCaptured mode; reset to zero when neither mode
/// holds.
/// </summary>
private int cFinishDelay = 0;
private float FOV = 0;
private float FOVzoom = 60;
private float FOVturbo = 80;
/// <summary>
/// Mode seen on the last FixedUpdate that reached its end, used to choose between easing and
/// snapping.
/// </summary>
private string prevMode = "";
public GameObject arrowPointer;
private Vector3 arrowPointAtPos;
private Quaternion waterRotOrig;

	public virtual void Awake () 
	{
		// Default fog is kept here so Update can restore it when the camera leaves the water.
		fogFar = RenderSettings.fogEndDistance;
		fogClr = RenderSettings.fogColor;
		FOV = Camera.main.fieldOfView;
		
		if (GameObject.FindGameObjectWithTag("Player"))
			target = GameObject.FindGameObjectWithTag("Player").rigidbody;
		
		if (arrowPointer != null)
			arrowPointer.SetActive(false);
	}
	
	/// <summary>
	/// Runs as a coroutine so the pan loop can wait between positions.
	/// </summary>
	public virtual IEnumerator Start ()
	{
		tf = transform;
		g = (Game)FindObjectOfType(typeof(Game));
		
		if (!g)
			yield break;

		if (g.water != null)
			waterRotOrig = g.water.transform.rotation;

		int camPanNum = 0;
	
		while (g.mode == "pan")
		{
			// Wraps the index to 1..totalPans, e.g. with 3 pans: 1, 2, 3, 1.
			if (++camPanNum > totalPans)
				camPanNum = 1;

			transform.position = GameObject.Find("CamPan"+camPanNum).transform.position;
			print("CamPan:"+transform.position);
			yield return new WaitForSeconds(6);
		}
	}
	
	public virtual void LateUpdate ()
	{
		if (isFlagCam || !g)
			return;

		if (g.water != null)
			if (tf.position.y > g.water.transform.position.y)
				insideUnderwaterTunnel = false;
	}
	

	public virtual void Update ()
	{
		if (isFlagCam || !g)
			return;

		if (g.water != null)
		{
			// Entering and leaving are separate branches keyed on isUnderwater, so each crossing
			// applies its settings once.
			if (!isUnderwater)
				if ((tf.position.y < g.water.transform.position.y) && !insideUnderwaterTunnel)
				{
					if (flipWater)
					{
						Quaternion rot = g.water.transform.rotation;
						Vector3 eulerAngles = rot.eulerAngles;
				
						// Setting z to 180 turns the water object upside down; leaving the water
						// restores the rotation saved in Start.
						eulerAngles.z = 180;
						rot.eulerAngles = eulerAngles;

						g.water.transform.rotation = rot;
					}
					
					isUnderwater = true;
					
					if (Game.title == "Haunted")
					{
		    			RenderSettings.fogEndDistance = 20;
		    			RenderSettings.fogColor = new Color(0.05f,0.1f,0.15f);
		    		}
		    		else
		    		{
		    			RenderSettings.fogEndDistance = 55;
		    			RenderSettings.fogColor = new Color(0.2f,0.25f,0.3f);

		    			// The "Haunted" branch skips this message on entry, and the exit branch
		    			// below skips it there too.
		    			gameObject.SendMessage("isUnderwater", isUnderwater);
		    		}
					// Returning here keeps the exit check from running in the same frame as entry.
					return;
				}
			
			if (isUnderwater)
				if (tf.position.y > g.water.transform.position.y)
				{
					g.water.transform.rotation = waterRotOrig;
					isUnderwater = false;
					RenderSettings.fogEndDistance = fogFar;
					RenderSettings.fogColor = fogClr;
					
					if (Game.title == "Haunted")
						return;

					gameObject.SendMessage("isUnderwater", isUnderwater);
				}
		}
	}
	

	public virtual void FixedUpdate ()
	{
		if (isFlagCam)
			return;
		
		if (Application.loadedLevelName == "Garage")
		{
			// In the Garage scene the camera only drifts toward this fixed point at a slow rate
			// and skips all follow logic.
			Vector3 goalPos = new Vector3 (-2, 5, -10);
			transform.position = Vector3.Lerp (transform.position, goalPos, Time.deltaTime * 0.2f );
			return;
		}

		if (!isEnabled || !g || !g.player)
			return;
		
		if (!g.player.isInCar)
			return;

		if (g.player.isLockPlayerPos)
			return;

		if (target == null)
			return;
		
		// The arrow eases toward the player's current goal path point at rate deltaTime*10 instead
		// of snapping to it.
		if (arrowPointer && arrowPointer.active && Game.paths.points.length > 0)
		{
			Vector3 posArrow = (Game.paths.points[g.player.pGoalPathNum] as Point).position;
			arrowPointAtPos = Vector3.Lerp(arrowPointAtPos, posArrow, Time.deltaTime * 10);
			arrowPointer.transform.LookAt(arrowPointAtPos);
		}

		if (g.player.type == "jet")
		{
			speed = 15;
			// Jets with carTypeNum 200 or more get the closer framing; lower numbers get the wide
			// one.
			if (g.player.carTypeNum >= 200)
			{
				// levitate
				height = 5;
				targetHeight = 0;
				distance = 22;
			}
			else
			{
				// plane
				height = 15;
				targetHeight = -10;
				distance = 40;
			}
		}
		else
		switch (g.player.carTypeNum)
		{
		case 20:
			height = 8;
			distance = 10;
			speed = 13;
			targetHeight = 3;
			break;
		case 21:
			height = 10;
			distance = 12;
			speed = 13;
			targetHeight = 4;
			break;
		case 22:
			height = 12;
			distance = 12;
			speed = 13;
			targetHeight = 4;
			break;
		// Cases 3, 4 and 9 leave targetHeight unchanged, so it keeps whatever an earlier frame
		// set.
		case 3:
			height = 4;
			distance = 14;
			speed = 6;
			break;
		case 4:
			height = 4;
			distance = 15;
			speed = 17;
			break;
		case 6:
			speed = 10;
			height = 6;
			distance = 17;
			targetHeight = 0;
			break;
		case 7:
			height = 15;
			distance = 40;
			targetHeight = -10;
			speed = 15;
			break;
		case 8:
			height = 5;
			distance = 12;
			targetHeight = 0;
			speed = 26;
			break;
		case 9:
			height = 4;
			distance = 15;
			speed = 17;
			break;
		case 11:
			speed = 10;
			height = 8;
			distance = 18;
			targetHeight = -5;
			break;
		case 12:
			speed = 20;
			height = 6;
			distance = 14;
			targetHeight = 0;
			break;
		default:
			height = 5;
			targetHeight = 0;
			distance = 11;
			speed = 15;
			break;
		}
		
		// Inactive player: e.g. the default car goes from height 5 and distance 11 to 40 and 44,
		// with speed 5.
		if (!g.player.isActive)
		if (g.player.type == "jet")
		{
			speed *= 0.5f;
			height *= 8;
		}
		else
		{
			distance *= 4;
			height *= 8;
			speed = 5;
		}
		
		if (isUnderwater)
			speed /= 4;
		
		// Reversing raises speed and pulls the camera back, e.g. relativeVelocity.z of -10 adds 10
		// to speed and 2 to distance.
		if (g.player.relativeVelocity.z < 0)
		{
			speed -= g.player.relativeVelocity.z;
			distance -= g.player.relativeVelocity.z * 0.2f;
		}

		float sp = speed;
		if (g.mode == "pan")
			sp = 0.1f;

		Vector3 pivot = new Vector3();
		Vector3 pos = new Vector3();
		if (target)
		{
			pivot = new Vector3();
			// Version 1 lifts the pivot along world up; version 2 uses the height along the car's
			// own up axis but keeps only its y.
			if (camVersion == 1)
				pivot = target.position + Vector3.up * height;
			else
			{
				pivot = target.position;
				pivot.y = (target.position + target.transform.up * height).y;
			}
			
			pos = new Vector3();

			if (g.mode == "finish")
			{
				// Until finishDelay steps have passed the camera stays where it is; after that it
				// moves ahead of the car, 7 units above, and looks back.
				if (++cFinishDelay > finishDelay)
				{
					pos = target.position + target.transform.forward * distance;
					pos.y = target.position.y + 7;

					sp = 8;
					transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime * sp);
					transform.LookAt(pivot + Vector3.up * targetHeight);

					Vector3 localAngles = transform.localEulerAngles;
					// Zeroing x removes the pitch that LookAt gave, leaving the camera level.
					localAngles.x = 0;
					transform.localEulerAngles = localAngles;
				}
				return;
			}
			
			// The else branches bind to the flagCaptured check, so all three cases apply only in
			// multiplayer.
			if (!string.IsNullOrEmpty(Game.multiplayerMode))
			if (g.mode == "flagCaptured")
			{
				cFinishDelay++;

				// Only the first step of flagCaptured creates the event camera, and only if none
				// exists yet.
				if (cFinishDelay == 1)
				{
					if (!string.IsNullOrEmpty(g.winningTeam) && !eventCam)
						createEventCam();
				}
			}
			else
			if (g.mode == "resetBattle")
			{
				if (!string.IsNullOrEmpty(g.winningTeam))
				if (GameObject.Find("BaseTeam-" + g.winningTeam).transform != null)
				{
					// Places the camera 120 units along the negative right axis of the winning
					// base and 30 up, facing the base.
					tf.position = GameObject.Find("BaseTeam-" + g.winningTeam).transform.position - GameObject.Find("BaseTeam-" + g.winningTeam).transform.right * 120;
					float y = tf.position.y + 30;
					Vector3 vec = tf.position;
					vec.y = y;
					tf.position = vec;
					tf.LookAt(GameObject.Find("BaseTeam-"+g.winningTeam).transform.position);
					return;
				}
			}
			else
			if (cFinishDelay > 0)
			{
				if (eventCam)
					Destroy(eventCam.gameObject);
				
				cFinishDelay = 0;
			}
		}

		// FOV widens with forward speed, e.g. a car at 50 gets 66.5 and a boat 63; reversing
		// narrows it below 60.
		if (g.player.type == "car")
			Camera.main.fieldOfView = 60 + g.player.relativeVelocity.z * 0.13f;
		else
		if (g.player.type == "boat")
			Camera.main.fieldOfView = 60 + g.player.relativeVelocity.z * 0.06f;
		else
			Camera.main.fieldOfView = 60 + g.player.relativeVelocity.z * 0.02f;

		if (target)
		{
			if (g.player.insideLoop)
			{
				// In a loop the camera sits behind and along the car's up axis and uses the
				// player's up vector, so it rolls with the car.
				pos = target.position - (target.transform.forward * distance) + (target.transform.up * distance);
				tf.position = Vector3.Lerp(tf.position, pos, Time.deltaTime * sp );
				tf.LookAt(target.position + g.player.tf.up * 3, g.player.tf.up);
				return;
			}

			if (g.mode == "countdown")
			if (Stoplight.cCount == 0)
			{
				pos = target.position + target.transform.forward * 17 + target.transform.up * distance;
				tf.position = pos;
				tf.LookAt(target.position + g.player.tf.up * 6, Vector3.up);
				return;
			}
			
			if (camVersion == 1)
			{
				pos = target.position - (target.transform.forward * distance);
				pos.y += height;
			}
			else
			{
				pos = target.position - (target.transform.forward * distance) + (target.transform.up * distance);
				pos.y = pivot.y;
			}
		
			// Easing only happens while the mode is unchanged; a new mode other than pan snaps
			// straight to the goal, and pan leaves the position alone.
			if (g.mode == prevMode)
				tf.position = Vector3.Lerp(tf.position, pos, Time.deltaTime * sp );
			else
			if (g.mode != "pan")
				tf.position = pos;
			
			if (g.player.isActive)
			{
				if (camVersion == 1)
					tf.LookAt(pivot + Vector3.up * targetHeight);
				else
					tf.LookAt(g.player.tf.position + g.player.tf.forward * distance + g.player.tf.up * targetHeight, g.player.tf.up);
			}
			else
			if (camVersion == 1)
				tf.LookAt(g.player.tf.position);
			else
				tf.LookAt(g.player.tf.position, g.player.tf.up);
		
		}
		// Every early return above skips this, so prevMode keeps the mode of the last frame that
		// reached this line.
		prevMode = g.mode;
	}

	/// <summary>
	/// A second camera looking at the winning team's base from its side and above, as the
	/// resetBattle view does.
	/// </summary>
	void createEventCam ()
	{
		Transform baseTf = GameObject.Find("BaseTeam-" + g.winningTeam).transform;
		GameObject camObj = new GameObject("EventCam");
		// Stored in the static field, which FixedUpdate checks before creating one.
		eventCam = camObj.AddComponent<Camera>();
		camObj.transform.position = baseTf.position - baseTf.right * 120 + Vector3.up * 30;
		camObj.transform.LookAt(baseTf.position);
	}
}
