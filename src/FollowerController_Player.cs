/*
 * Steers a player-controlled creature and lets it bite enemies. On each physics step it does one
 * of three things: it shrinks the creature toward a tunnel point, steers it toward the mouse or
 * the first touch while player controls are on, or hands steering to scripted waypoints.
 * FollowerMovement turns these targets and speed factors into forces. followerType picks the tag,
 * the enemy tag list and slot 0 or 1 of every material and color array. Init applies these, and
 * SetType re-applies them after a type change and re-registers the creature with GlobalUpdater.
 * Collisions go through Bite, which damages an enemy-tagged target in front of the creature
 * through the target's HealthController.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(HealthController))]
[RequireComponent(typeof(ScriptedMovementController))]
[RequireComponent(typeof(LevelController))]
[RequireComponent(typeof(FollowerMovement))]
public class FollowerController_Player : MonoBehaviour {
	
	/// <summary>
	/// Follower selects index 0 and antifollower index 1 in every material and color array below,
	/// and also decides the tag and enemy list set by SetAppropriateTag.
	/// </summary>
	public FollowerType followerType = FollowerType.follower;
	
	[DoNotSerialize]
	public Material[] materials = new Material[2];
	[DoNotSerialize]
	public Material[] finMaterials = new Material[2];
	[DoNotSerialize]
	public  Material[] glowMaterials = new Material[2];
	[DoNotSerialize]
	public Renderer glowRenderer_ForMaterialUpdate;
	
	[DoNotSerialize]
	public  Color[] particleColors = new Color[2];
	
	[DoNotSerialize]
	public  AudioClip[] biteSounds;
	
	/// <summary>
	/// Cooldown in seconds between bites on creatures tagged "Follower" or "Antifollower"; other
	/// targets can be bitten every collision callback.
	/// </summary>
	private float minTimeBetweenAttacks = 0.75f;
	/// <summary>
	/// Time.time of the last bite that passed the tag and angle checks. It starts at 0, so creature
	/// targets become biteable once Time.time exceeds 0.75.
	/// </summary>
	private float lastAttackTime;
	private int  damage = 1;	
	
	private FollowerMovement followerMovement;
	private ScriptedMovementController scriptedMovement;
	
	/// <summary>
	/// Tags this creature may bite. It is null until SetAppropriateTag runs, and Bite returns early
	/// while it is null.
	/// </summary>
	private string[] enemyTags;
	
	
	private Transform myTransform;
	
	public void Awake () {	
		myTransform = transform;
	}

	public void Start () {
		Init(false);
		GlobalUpdater.RegisterFollower(myTransform, followerType == FollowerType.antifollower);
	}
	
	[HideInInspector]
	[DoNotSerialize]
	public bool enteringTunnel;
	
	/// <summary>
	/// evilizing is true only when called from SetType, which keeps the current facing instead of
	/// randomizing it.
	/// </summary>
	public void Init (bool evilizing) {

		// Runs first so the tag and enemyTags exist before any collision calls Bite.
		SetAppropriateTag();
		
		followerMovement = (FollowerMovement)GetComponent(typeof(FollowerMovement));
		scriptedMovement = (ScriptedMovementController)GetComponent(typeof(ScriptedMovementController));

		UpdateMaterial( gameObject);
		
		CustomObjectGenerator customObjGen = (CustomObjectGenerator)GetComponentInChildren(typeof(CustomObjectGenerator));
		if(customObjGen != null)
			customObjGen.objectsPerSecond = Random.Range(0.5f, 0.75f);
		
		ParticleSystem particles = (ParticleSystem)GetComponentInChildren(typeof(ParticleSystem));
		if(particles != null) {
			// Jitters the emission rate by ±10%, so a rate of 10 becomes 9 to 11, and delays the
			// start by up to 2 s so creatures don't pulse in step.
			particles.emissionRate = Random.Range(particles.emissionRate * 0.9f, particles.emissionRate * 1.1f);
			particles.startDelay = Random.Range(0f, 2f);
		}
		
		if(Application.isPlaying && !evilizing)
			myTransform.up = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), 0);
	}
	
	public void FixedUpdate () {
		if(enteringTunnel && GlobalUpdater.enteringTunnel_transform!=null)
		{
			// Each step keeps 98% of the remaining scale, so a scale of 1 falls below 0.3 after
			// about 60 steps (0.98^60 ≈ 0.30). It then snaps to zero, and this branch returns on
			// every later step.
			if(myTransform.localScale.x < 0.3f) 
			{
				myTransform.localScale = Vector3.zero;
				return;
			}
			followerMovement.SetTargetPos(GlobalUpdater.enteringTunnel_transform.position);
			followerMovement.SetSpeedKoef(0.5f);
			myTransform.localScale = Vector3.Lerp(myTransform.localScale, Vector3.zero, 0.02f);
			return;
		}
		else
		{
			// When not entering a tunnel, or when the tunnel transform is gone, the flag is
			// cleared and the scale is restored every step.
			enteringTunnel = false;
			myTransform.localScale = Vector3.one;
		}

		// In followingHero state FollowerMovement uses the full defaultAcceleration with no speed
		// factor.
		if(GlobalUpdater.PlayerControlsEnabled()) {
			followerMovement.SetState(FollowerState.followingHero);
			
			Vector3 viewpoint =  new Vector3();
			Vector3 pos =  new Vector3();
			
			if(Input.GetMouseButton(0)) {

				// Converts pixels to viewport 0..1, so (960, 540) on a 1920x1080 screen gives
				// (0.5, 0.5). The depth is the camera's distance along z.
				float x = Input.mousePosition.x / Screen.width;
				float y = Input.mousePosition.y / Screen.height;
				viewpoint = new Vector3(x, y, Mathf.Abs(Camera.main.transform.position.z));
				pos = Camera.main.ViewportToWorldPoint (viewpoint);
				
				followerMovement.SetTargetPos(pos);
				// Z is cleared so the facing only turns within the plane.
				pos.z = 0;
				myTransform.up = Vector3.Lerp(myTransform.up, pos - myTransform.position, 0.05f);
			}
		
			// Touch is handled after the mouse, so in the same step it overrides the mouse target,
			// and it turns the body ten times faster (0.5 versus 0.05).
			if(Input.touchCount > 0) {			
				
				float x = Input.GetTouch(0).position.x / Screen.width;
				float y = Input.GetTouch(0).position.y / Screen.height;
				viewpoint = new Vector3(x, y, Mathf.Abs(Camera.main.transform.position.z));
				
				pos = Camera.main.ViewportToWorldPoint (viewpoint);
				
				followerMovement.SetTargetPos(pos);
				pos.z = 0;
				myTransform.up = Vector3.Lerp(myTransform.up, pos - myTransform.position, 0.5f);
				
			}
		} else {
			ScriptedBehavior();
		}
		
	}
	
	public void ScriptedBehavior () {
		
		// If no waypoint is available, no target is set, so FollowerMovement applies no force this
		// step and the state stays as it was.
		if(!(scriptedMovement.IsAvailable())) return;
	
		Vector3 targPos = scriptedMovement.GetTargetPos();
		if(targPos != null) {
			followerMovement.SetTargetPos(targPos);
			followerMovement.SetSpeedKoef(scriptedMovement.GetWaypointSpeedKoef());
		}	
			
		followerMovement.SetState(FollowerState.scriptedMovement);
	}
	
	/// <summary>
	/// targObj is only used to find the FollowerModelUpdater; the renderer and other components
	/// come from this object. A type matching neither case leaves the materials null and the color
	/// at its default.
	/// </summary>
	public void UpdateMaterial (GameObject targObj) {
		
		Material headMat = null;
		Material finMat = null;
		Material glowMat = null;
		Color clr = new Color();
		
		switch (followerType)
		{
		case FollowerType.follower:
			headMat = materials[0];
			finMat = finMaterials[0];
			glowMat = glowMaterials[0];
			clr = particleColors[0];
			break;
		case FollowerType.antifollower:
			headMat = materials[1];
			finMat = finMaterials[1];
			glowMat = glowMaterials[1];
			clr = particleColors[1];
			break;
		}
		
		FollowerModelUpdater fmdlUpdater = (FollowerModelUpdater)targObj.GetComponentInChildren(typeof(FollowerModelUpdater));
		fmdlUpdater.UpdateMaterial( headMat, finMat);
		renderer.sharedMaterial = headMat;
		if(glowRenderer_ForMaterialUpdate != null && glowMat != null)
			glowRenderer_ForMaterialUpdate.sharedMaterial = glowMat;
		
		CustomObjectGenerator obgen = (CustomObjectGenerator)GetComponentInChildren(typeof(CustomObjectGenerator));
		if(obgen != null)
			obgen.particlesColor = clr;
		
		ParticleSystem particles = (ParticleSystem)GetComponentInChildren(typeof(ParticleSystem));
		if(particles != null)
			particles.startColor = clr;
		
		HealthController healthCtr = (HealthController)GetComponent(typeof(HealthController));
		healthCtr.SetParticlesColor(clr);

		LevelController levelCtr = (LevelController)GetComponent(typeof(LevelController));
		levelCtr.SetParticlesColor(clr);
	}
	
	/// <summary>
	/// Returns true only when the type's own global switch is on: followers check
	/// FollowersAttackingEnabled and antifollowers check AntifollowersAttackingEnabled.
	/// </summary>
	public  bool AttackingEnabled () {
		bool canAttack = (followerType == FollowerType.follower) ;
		if(canAttack) canAttack = GlobalUpdater.FollowersAttackingEnabled();
		if(!canAttack) {
			canAttack = (followerType == FollowerType.antifollower);
			if(canAttack) canAttack = GlobalUpdater.AntifollowersAttackingEnabled();
		}
		
		return canAttack;
	
	}
	
	public  void SetAppropriateTag () {
		switch (followerType)
		{
		case FollowerType.follower:
			tag = "Follower";
			enemyTags = new string[]{"Antifollower", "Cocon", "Antihero", "Egg", "Food", "Web"};	
			break;
		case FollowerType.antifollower:
			tag = "Antifollower";
			enemyTags = new string[]{"Follower", "Hero", "Egg", "Food", "Web"};	
			break;
		}
	}
	
	public void OnCollisionEnter (Collision collision) {
		if(enabled) {
			// The cooldown applies only to creature targets; other enemy tags are bitten on every
			// Enter and Stay callback. For example, after a bite at 10.0 s another follower can
			// next be bitten after 10.75 s.
			if((collision.transform.tag != "Follower" && collision.transform.tag != "Antifollower") || (lastAttackTime + minTimeBetweenAttacks < Time.time)) {
				Bite(collision);
			}
		}
	}
	
	public void OnCollisionStay(Collision collision) {
		if(enabled) {
			if((collision.transform.tag != "Follower" && collision.transform.tag != "Antifollower") || (lastAttackTime + minTimeBetweenAttacks < Time.time)){
				Bite(collision);
			}
		}
	}
	
	public  void Bite (Collision collision) {
		
		// Checks run in order: attacking is enabled, the target's tag is in enemyTags, and the
		// target lies within 90° of the facing.
		if(!AttackingEnabled()) return;
		bool found = false;
		if(enemyTags == null) return;
		foreach(string tag in enemyTags)
			if(collision.transform.tag == tag) {
				found = true;
				break;
			}
		// Only targets in the front half-plane are bitten. With up = (0, 1) and the target offset
		// at (1, -0.1), the angle is about 95.7°, so no bite happens. The cooldown timestamp is
		// set even when the target has no HealthController.
		if(found && Vector3.Angle(myTransform.up, collision.transform.position - myTransform.position) <= 90) {
			lastAttackTime = Time.time;
			
			HealthController healthController  = (HealthController)collision.transform.GetComponent(typeof(HealthController));
			if(healthController != null) {
			
				AudioClip clip = biteSounds[Random.Range(0, biteSounds.Length)];
				if(renderer.isVisible && clip != null)
					AudioSource.PlayClipAtPoint(clip,  myTransform.position);
			
				healthController.ApplyDamage(damage, myTransform, 0.42f);
			}			
		}		
		return;
	}
	
	public void SetDamage (int dmg) {
		damage = dmg;
	}
	
	
	/// <summary>
	/// Unregisters the creature under its old type, with an extra global unregistration when it was
	/// a follower. Init(true) then reapplies the tag and materials before the creature is
	/// registered with the new antifollower flag.
	/// </summary>
	public void SetType (FollowerType fType, bool isEvilizing) {
		GlobalUpdater.UnregisterFollower(myTransform);
		if(followerType == FollowerType.follower)
			FollowersGeneratorManager.UnregisterFollower_Global(myTransform);
		followerType = fType;
		Init(true);
		GlobalUpdater.RegisterFollower(myTransform, followerType == FollowerType.antifollower);
	}
	
}
