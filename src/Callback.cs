using UnityEngine;

/// <summary>
/// Expanding ring that shrinks each frame, fades in then out, and calls followers back to its hero
/// as they leave the trigger.
/// </summary>
[System.Serializable]
[AddComponentMenu("Hero/Callback")]
public class Callback : MonoBehaviour {
	public Callback() {
		actScale = maxRadius;
	}

    //this is being called automatically once, before the first Update
	public virtual void Start () {					
	    terrainLayerMask =  (1<<LayerMask.NameToLayer("Terrain")) | (1<<LayerMask.NameToLayer("Rocks")) | (1<<LayerMask.NameToLayer("WithFollowersAndPlayer"));
	}
	
	//this is being called automatically each frame
	public virtual void Update () {
		// Exponential shrink of 4% of the remaining scale per frame, so the speed depends on frame
		// rate.
		actScale = Mathf.Lerp(actScale, 0, 0.04f);
		transform.localScale = Vector3.one*actScale;
		
		// Alpha peaks at half size: scale 15 of 15 gives 0, 7.5 gives 1, near 0 gives 0 again.
		float visibilityKoef = 1-(Mathf.Abs(actScale/maxRadius - .5f)*2);
		// sharedMaterial changes the material asset, so every ring sharing it fades together.
		Color newColor = renderer.sharedMaterial.color;
		newColor.a = visibilityKoef;
		renderer.sharedMaterial.color = newColor;
					
		if(actScale <= 0.1f)
			Destroy(gameObject);
	}
	
	//this is being called automatically when a collider leaves the trigger
	public virtual void OnTriggerExit (Collider other) {						
		// Followers behind terrain, rocks or other characters as seen from the ring centre are not
		// called back.
		if(!Physics.Raycast(transform.position, other.transform.position-transform.position,
		Vector3.Distance(other.transform.position, transform.position),
		terrainLayerMask)) {
			FollowerController newFollower = other.GetComponent(typeof(FollowerController)) as FollowerController; //follower script
			
			if(newFollower && newFollower.followerType == FollowerType.follower) {
				float distSq = Vector3.SqrMagnitude(newFollower.transform.position-hero.transform.position);
				if(newFollower.GetMyHero() != hero || distSq > 49) //if the hero is different or the distance is greater than 7*7, do the callback
					newFollower.Callback(hero, strength*Mathf.Min(1, distSq/(maxRadius-7)));
			}
		}
	}
	
    /// <summary>
    /// Resets the ring to full size; on this call alpha starts at 0.
    /// </summary>
    public virtual void SetRadius (float r) {	
		maxRadius = r;
		
		actScale = r;
		transform.localScale = Vector3.one*actScale;
					
		float visibilityKoef = 1-(Mathf.Abs(actScale/maxRadius - .5f)*2);
		Color newColor = renderer.sharedMaterial.color;
		newColor.a = visibilityKoef;
		renderer.sharedMaterial.color = newColor;
	}
	
	public virtual void SetStrength (float s) {  	
		strength = s;
	}
	
    public virtual void SetHero (HeroController h_) {  
		hero = h_;
	}
	
	float maxRadius = 15;
	float strength = 25;
	float actScale;
	HeroController hero;
	
	//avoids walls
	[System.NonSerialized]
	static int terrainLayerMask;
}
