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
	
	// Whether a hanging body moved fast since the last decision.
	private bool rubbing;
	
	public void Awake () {
		myAudio = audio;
	}
	
	public void Prepare (Transform[] segments) {
		ropeSegments = segments;
		myAudio.loop = true;
	}
	
	// Each hanging body reports every physics step.
	public void SetRubbing (bool fast) {
		rubbing |= fast;
	}
	
	// Decides once a step from all reports: plays while any body is fast, without restarting.
	public void FixedUpdate () {
		if(rubbing) {
			if(!myAudio.isPlaying)
				myAudio.Play();
		} else
			myAudio.Stop();
		rubbing = false;
	}
	
}
