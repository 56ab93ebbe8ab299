using UnityEngine;

// Plays the rope's rubbing sound while a hanging body moves fast enough.
[System.Serializable]
[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("Hero/Rope rub sound controller")]
public class Rope_rubSoundController : MonoBehaviour {
	
	// Speed above which a hanging body rubs the rope.
	[DoNotSerialize]
	public float sensitivityTreshold = 1;
	
	private Transform[] ropeSegments;
	
	private AudioSource myAudio;
	
	public void Awake () {
		myAudio = audio;
	}
	
	public void Prepare (Transform[] segments) {
		ropeSegments = segments;
		myAudio.loop = true;
	}
	
	public void SetRubbing (bool rubbing) {
		if(rubbing) {
			if(!myAudio.isPlaying)
				myAudio.Play();
		} else
			myAudio.Stop();
	}
	
}
