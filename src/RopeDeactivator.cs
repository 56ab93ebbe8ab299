using UnityEngine;

// Freezes a free rope's segments while the rope is off screen.
[System.Serializable]
[AddComponentMenu("Hero/Rope deactivator")]
public class RopeDeactivator : MonoBehaviour {
	
	private Transform[] ropeSegments;
	// Which segments were kinematic before freezing.
	private bool[] wasKinematic;
	private bool frozen;
	
	public void Init (GameObject segmentsParent, Transform[] segments, float segmentSize, Vector3 toEnd, bool b) {
		ropeSegments = segments;
		wasKinematic = new bool[segments.Length];
		// A rope that is not seen now gets no OnBecameInvisible, so it is frozen at once.
		if(!renderer.isVisible)
			OnBecameInvisible();
	}
	
	public void OnBecameInvisible () {
		if(frozen) return;
		for(int i = 0; i < ropeSegments.Length; i++) {
			wasKinematic[i] = ropeSegments[i].rigidbody.isKinematic;
			ropeSegments[i].rigidbody.isKinematic = true;
		}
		frozen = true;
	}
	
	public void OnBecameVisible () {
		if(!frozen) return;
		for(int i = 0; i < ropeSegments.Length; i++)
			ropeSegments[i].rigidbody.isKinematic = wasKinematic[i];
		frozen = false;
	}
	
}
