/*
 * Moves a pickup toward the nearest hero within reach each frame, or eases it back to its resting
 * point when it has no rigidbody. When a hero with a HealthController touches its trigger, it
 * heals that hero, plays a random sound, detaches its particle system so the existing particles
 * can fade out, and destroys itself. Only the heroHeal type is handled; any other type does
 * nothing on contact.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Hero/Powerup")]
public class Powerup : MonoBehaviour {
	[DoNotSerialize]
	public PowerupType type = PowerupType.heroHeal;
	[DoNotSerialize]
	public float powerupValue = 1f;
	[DoNotSerialize]
	public AudioClip[] sounds;
	
	Vector3 defaultPos;
	float collectRadius = 2;
	float collectRadiusSq;
	string[] collectorsTags = new string[]{"Hero", "AllyHero"};
	
	Transform myTransform;
	Rigidbody myRigidbody;
	
	public void Awake () {
		myTransform = transform;
		myRigidbody = rigidbody;
	}
	
	public void Start () {
		defaultPos = transform.position;
		// Squared radius is cached so distance checks can compare squared magnitudes without a
		// square root.
		collectRadiusSq = collectRadius * collectRadius;
	}
	
	public void Update() {
		Transform closestCollector = GetNearestCollector();
		if (closestCollector != null)
			myTransform.position = Vector3.Lerp(myTransform.position, closestCollector.position, 0.05f);
		else if (myRigidbody == null)
			myTransform.position = Vector3.Lerp(myTransform.position, defaultPos, 0.0125f);
	}

	public Transform GetNearestCollector() {
		float minSqValue = Mathf.Infinity;
		Transform closestCollector = null;

		foreach(Transform heroT in GlobalUpdater.heroes) {
			if (heroT == null)
				continue;
			
			// With a rigidbody the reference point follows the physics-driven position; without
			// one, distances are measured from the spawn point, so a drifting pickup stays
			// anchored to where it started.
			if (myRigidbody != null)
				defaultPos = myTransform.position;
			
			float sqDist = Vector3.SqrMagnitude(defaultPos-heroT.position);
			
			// A hero beyond the radius is still accepted when the squared distance is at most
			// collectRadius*4 and the pickup is not exactly on the hero; with radius 2, a squared
			// distance of 6 exceeds 4 but passes because 6 <= 8.
			if (sqDist > collectRadiusSq && ! (sqDist <= collectRadius * 4 && Vector3.SqrMagnitude(myTransform.position-heroT.position) != 0) )
				continue;
				
			if (sqDist < minSqValue) {
				minSqValue = sqDist;
				closestCollector = heroT;
				continue;
			}
		}
		return closestCollector;
	}
	
	public void OnTriggerEnter(Collider other) {
		switch(type) {
			case PowerupType.heroHeal:
				if (other.tag != "Hero" && other.tag != "AllyHero")
					return;
				HealthController collectedHC = (HealthController) other.transform.GetComponent(typeof(HealthController));
				if (collectedHC != null) {
					
					if (sounds != null && sounds.Length > 0)
						AudioSource.PlayClipAtPoint(sounds[Random.Range(0, sounds.Length)], myTransform.position);
					
					collectedHC.IncreaseHp(powerupValue);
					// The particle system is unparented with emission stopped and a DelayedDestroy
					// set to the particle lifetime, so particles already emitted finish instead of
					// vanishing with the pickup.
					ParticleSystem psys = (ParticleSystem) GetComponentInChildren(typeof(ParticleSystem));
					if (psys != null) {
						DelayedDestroy dd = (DelayedDestroy) psys.gameObject.AddComponent(typeof(DelayedDestroy));
						dd.delay = psys.startLifetime;
						psys.enableEmission = false;
						psys.transform.parent = null;
					}
						
					Destroy(this.gameObject);
				}
				break;
		}
	}
}
