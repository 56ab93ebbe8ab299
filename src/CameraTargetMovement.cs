/*
 * Moves a camera target ahead of the player hero along its velocity, by up to forwDistance units
 * in proportion to the ratio of current speed to maximum speed, and publishes that ratio as
 * playerSpeedPerc. If no player is assigned, it is found among objects tagged Hero whose
 * HeroController marks it as the player, and this search repeats each frame while none is found.
 */
using UnityEngine;

[AddComponentMenu("Hero/Camera movement")]
[System.Serializable]
public class CameraTargetMovement : MonoBehaviour {
	[DoNotSerialize] public Transform player;
	
	[DoNotSerialize] [HideInInspector] public float playerSpeedPerc; //in percentage
	private Rigidbody playerBody;
	private float playerMaxSpeed;
	Transform mTransform;
	Vector3 targetPos;
	float forwDistance = 9f;

    public virtual void Start () {
		if(player==null) {
			HeroController plr;
			foreach(GameObject go in GameObject.FindGameObjectsWithTag("Hero")) {
				plr = go.GetComponent(typeof(HeroController)) as HeroController;
				if(plr!=null && plr.player)
					player = go.transform;
			}
		}
		
		playerBody = player.rigidbody;
	
		if(player.GetComponent(typeof(HeroMovement))!=null)
			playerMaxSpeed = (player.GetComponent(typeof(HeroMovement)) as HeroMovement).GetMaxSpeed();
		else 
			playerMaxSpeed = (player.GetComponent(typeof(FollowerMovement)) as FollowerMovement).maxSpeed;
				
		// Detaching keeps the world position set in Update from being shifted by any former
		// parent's movement.
		transform.parent = null;
		mTransform = transform;
	}
	
	//this is being called automatically each frame
	public virtual void Update () {
		if(GlobalUpdater.CameraFixed()) {
			if(player!=null) {
				// Example: speed 5 with maximum speed 10 gives 0.5, placing the target 0.5 * 9 =
				// 4.5 units ahead.
				playerSpeedPerc = playerBody.velocity.magnitude/playerMaxSpeed;
				mTransform.position =  player.position + Vector3.Normalize(playerBody.velocity)*playerSpeedPerc*forwDistance;
			}
			else {
				HeroController plr;
				foreach(GameObject go in GameObject.FindGameObjectsWithTag("Hero")) {
					plr = go.GetComponent(typeof(HeroController)) as HeroController;
					if(plr!=null && plr.player)
						player = go.transform;
				}
				if(player!=null) {
					playerBody = player.rigidbody;
					playerMaxSpeed = (player.GetComponent(typeof(HeroMovement)) as HeroMovement).GetMaxSpeed();
				}
			}
		}
	}
}
