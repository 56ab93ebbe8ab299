using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(HealthController))]
[RequireComponent(typeof(FollowerMovement))]
[AddComponentMenu("Hero/Follower controller")]
public class FollowerController : MonoBehaviour {
	
	public FollowerType followerType = FollowerType.follower;
	
	[DoNotSerialize]
	public Material[] materials = new Material[2];
	[DoNotSerialize]
	public Material[] finMaterials = new Material[2];
	
	[DoNotSerialize]
	public Color[] particleColors = new Color[2];
	
	[DoNotSerialize]
	public bool buddy;
	[DoNotSerialize]
	public UpdateMode updateMode = UpdateMode.onlyOnScreen;
	[DoNotSerialize]
	public HeroController hero;
	
	// Seconds away from the hero (farther than 7 units) before the creature lets it go.
	[System.NonSerialized]
	public static float maxTimeWithoutHero = 5;
	
	private float lastTimeWithHero;
	
	private FollowerMovement followerMovement;
	
	[HideInInspector]
	[DoNotSerialize]
	public Transform myTransform;
	
	public void Awake () {
		myTransform = transform;
		// Also here, since Callback may come while the creature is disabled and not started yet.
		followerMovement = (FollowerMovement)GetComponent(typeof(FollowerMovement));
	}
	
	public void Start () {
		Init(false);
		GlobalUpdater.RegisterFollower(myTransform, followerType == FollowerType.antifollower);
		lastTimeWithHero = Time.time;
	}
	
	// evilizing is true when called from SetType, which keeps the current heading.
	public void Init (bool evilizing) {
		SetAppropriateTag();
		
		followerMovement = (FollowerMovement)GetComponent(typeof(FollowerMovement));
		
		UpdateMaterial( gameObject);
		
		// Random heading in the XY plane.
		if(!evilizing)
			myTransform.up = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), 0);
	}
	
	public void FixedUpdate () {
		if(hero == null) {
			followerMovement.SetState(FollowerState.idle);
			return;
		}
		
		Vector3 heroPos = hero.transform.position;
		// Within 7 units counts as being with the hero.
		if(Vector3.SqrMagnitude(heroPos - myTransform.position) <= 49)
			lastTimeWithHero = Time.time;
		else if(lastTimeWithHero + maxTimeWithoutHero < Time.time) {
			hero = null;
			followerMovement.SetState(FollowerState.idle);
			return;
		}
		
		followerMovement.SetState(FollowerState.followingHero);
		followerMovement.SetTargetPos(heroPos);
	}
	
	// Index 0 of each array is the friendly look, index 1 the hostile one.
	public void UpdateMaterial (GameObject targObj) {
		
		Material headMat = null;
		Material finMat = null;
		Color clr = new Color();
		
		switch (followerType)
		{
		case FollowerType.follower:
			headMat = materials[0];
			finMat = finMaterials[0];
			clr = particleColors[0];
			break;
		case FollowerType.antifollower:
			headMat = materials[1];
			finMat = finMaterials[1];
			clr = particleColors[1];
			break;
		}
		
		FollowerModelUpdater fmdlUpdater = (FollowerModelUpdater)targObj.GetComponentInChildren(typeof(FollowerModelUpdater));
		fmdlUpdater.UpdateMaterial( headMat, finMat);
		renderer.sharedMaterial = headMat;
		
		HealthController healthCtr = (HealthController)GetComponent(typeof(HealthController));
		healthCtr.SetParticlesColor(clr);
	}
	
	public void SetAppropriateTag () {
		switch (followerType)
		{
		case FollowerType.follower:
			tag = "Follower";
			break;
		case FollowerType.antifollower:
			tag = "Antifollower";
			break;
		}
	}
	
	// Unregister before changing type so the creature is registered again under its new side.
	public void SetType (FollowerType fType, bool isEvilizing) {
		GlobalUpdater.UnregisterFollower(myTransform);
		if(followerType == FollowerType.follower)
			FollowersGeneratorManager.UnregisterFollower_Global(myTransform);
		followerType = fType;
		// An antifollower has no hero.
		if(followerType == FollowerType.antifollower)
			hero = null;
		Init(true);
		GlobalUpdater.RegisterFollower(myTransform, followerType == FollowerType.antifollower);
	}
	
	public HeroController GetMyHero () {
		return hero;
	}
	
	// The hero calls the creature back; strength 100 gives one second of adrenaline.
	public void Callback (HeroController h, float strength) {
		hero = h;
		lastTimeWithHero = Time.time;
		followerMovement.SetState(FollowerState.followingHero);
		followerMovement.SetTargetPos(hero.transform.position);
		followerMovement.SetAdrenaline(strength / 100f);
	}
	
}
