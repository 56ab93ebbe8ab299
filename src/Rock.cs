/*
 * Plays impact sounds when a rock hits terrain-layer objects or other objects tagged Rock, scaling
 * volume with relative speed, notifying the camera and spawning dust. While resting on terrain it
 * plays a slide sound on its own AudioSource, which FixedUpdate fades out. The impact clip set is
 * picked by rigidbody mass, and collisions stay off during deserialization until OnDeserialized
 * turns them back on.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("Hero/Rock")]
public class Rock : MonoBehaviour {
	[DoNotSerialize]
	public AudioClip[] impactSoundsLight;
	[DoNotSerialize]
	public AudioClip[] impactSoundsMedium;
	[DoNotSerialize]
	public AudioClip[] impactSoundsHeavy;

	[DoNotSerialize]
	public AudioClip[] slideSounds;
	[DoNotSerialize]
	public GameObject dust;
	[DoNotSerialize]
	public float impactSoundVolume = 1f;
	[DoNotSerialize]
	public float slideSoundVolume = 1f;
	
	[System.NonSerialized]
	public static int terrainLayerId;
	[System.NonSerialized]
	public static float minImpactSqRelativeVelocity = 3;
	[System.NonSerialized]
	public static float maxImpactSqRelativeVelocity = 20;
	[System.NonSerialized]
	public static float minSlideSqRelativeVelocity = 12;
	[System.NonSerialized]
	public static float maxSlideSqRelativeVelocity = 20;
	
	AudioClip[] impactSounds;
	AudioSource myAudio;
	
	/// <summary>
	/// Frames of terrain contact to skip before slide sounds may start; 20 at spawn, reset to 5 on
	/// every impact.
	/// </summary>
	int impactOccuredNow = 20;

	public void Start () {
		terrainLayerId = LayerMask.NameToLayer("Terrain");
		myAudio = audio;
		if (rigidbody != null) {
			// Mass 150 picks light clips, 300 medium, 400 heavy.
			if (rigidbody.mass<=200)
				impactSounds = impactSoundsLight;
			else if (rigidbody.mass<=350)
				impactSounds = impactSoundsMedium;
			else impactSounds = impactSoundsHeavy;

			if (LevelSerializer.IsDeserializing)
				rigidbody.detectCollisions = false;
		}
		// An empty array is turned into null so the single null check in OnCollisionEnter covers
		// both cases.
		if (impactSounds == null || impactSounds.Length == 0)
			impactSounds = null;
	}
	
	public void OnDeserialized () {
		if (rigidbody != null)
			rigidbody.detectCollisions = true;
	}
	
	public void OnCollisionEnter(Collision collis) {
		if(collis.gameObject.layer == terrainLayerId
				|| (collis.gameObject.tag == "Rock")) {
			
			impactOccuredNow = 5;
			
			float sqRelativeVelocity = collis.relativeVelocity.sqrMagnitude;
			if (sqRelativeVelocity >= minImpactSqRelativeVelocity && impactSounds != null && impactSounds.Length > 0 ) {
				AudioClip impactSound = impactSounds[Random.Range(0, impactSounds.Length)];
				if (impactSound != null)
					AudioSource.PlayClipAtPoint(impactSound, transform.position, 
						impactSoundVolume*Mathf.Min(1, Mathf.Sqrt(sqRelativeVelocity/maxImpactSqRelativeVelocity)));
				// The camera receives a third of the impact's normalized strength, e.g. 5/60 ≈
				// 0.083.
				CameraMovement.RockImpactNearby(transform, sqRelativeVelocity/(maxImpactSqRelativeVelocity*3));
				if (dust != null)
					Instantiate(dust, collis.contacts[0].point, transform.rotation);
			}
		}
	}
	
	public void FixedUpdate() {
		if (myAudio.isPlaying) {
			if (myAudio.volume > 0) {
				// Removing 0.05 per physics step takes a full-volume slide sound to silence in 20
				// steps.
				myAudio.volume -= 0.05f;
				if (myAudio.volume <= 0)
					myAudio.Stop();
			}
		}
	}
	 
	public void OnCollisionStay(Collision collis) {
		if(collis.gameObject.layer == terrainLayerId) {
			if (impactOccuredNow > 0) {
				impactOccuredNow--;
				// While the post-impact counter runs, the slide sound is halved each contact frame
				// so it does not overlap the impact sound.
				myAudio.volume /= 2f;
			} else {
				float sqRelativeVelocity = collis.relativeVelocity.sqrMagnitude;
				if (sqRelativeVelocity >= minSlideSqRelativeVelocity) {
					// E.g. squared velocity 16 gives slideSoundVolume*sqrt(0.8) ≈ 0.89; slides
					// below 12 are ignored.
					float volume = slideSoundVolume*Mathf.Min(1, Mathf.Sqrt(sqRelativeVelocity/maxSlideSqRelativeVelocity));
					// Mathf.Max keeps a louder ongoing slide from being lowered by a slower
					// contact in the same slide.
					myAudio.volume = Mathf.Max(myAudio.volume, volume);
					// A new clip starts only when nothing is playing and the slide is audible
					// above 0.1.
					if (! myAudio.isPlaying && volume > 0.1f && slideSounds.Length > 0) {
						AudioClip slideSound = slideSounds[Random.Range(0, slideSounds.Length)];
						if (slideSound != null) {
							myAudio.clip = slideSound;
							myAudio.Play();
						}
					}
				}
			}
		}
	}
	
}
