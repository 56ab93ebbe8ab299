using UnityEngine;

[System.Serializable]
public class CaptainBiting : MonoBehaviour {
	[DoNotSerialize] public int damage = 2;
	
	private float minTimeBetweenAttacks = .75f;
	private float lastAttackTime;	//time in seconds when the last attack was made
	
	private Transform myTransform;

    public virtual void Start () {	
		myTransform = transform;
	}
	
	//this is being called automatically when my mouth hits somethings (that's why the bites have to be made "facing" the collided object
	public virtual void OnCollisionEnter (Collision collision) {
		//return if not enabled or not Time.time > lastAttackTime+minTimeBetweenAttacks or if the antifollowers can't attack
		if(!enabled || !GlobalUpdater.AntifollowersAttackingEnabled() || lastAttackTime+minTimeBetweenAttacks > Time.time)
			return;
		
		Transform tr = collision.transform;
		if(tr.tag == "Follower" || tr.tag == "Hero" || tr.tag == "Egg" || tr.tag == "Allyhero") { //if we've hit a follower or a hero or newHero or ally egg
			HealthController hrc = tr.GetComponent(typeof(HealthController)) as HealthController; //follower's health script
			if(hrc != null) { //if the object I've bitten has a health script
				// Front half-space only: within 90° of the facing (up) axis.
				if(Vector3.Angle(myTransform.up, tr.position-myTransform.position) <= 90) { //if the object I'm biting is in the 'frontcone' of the captain
					lastAttackTime = Time.time;
					hrc.ApplyDamage(damage, myTransform,.75f, false);
				}
				else //no damage, just for showing the animation
					hrc.ApplyDamage(0, myTransform,.5f, false);
			}
		}
	}
}
