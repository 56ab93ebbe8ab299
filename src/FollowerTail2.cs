using UnityEngine;

// The creature's tail.
[System.Serializable]
[AddComponentMenu("Hero/Follower tail")]
public class FollowerTail2 : MonoBehaviour {
	
	[DoNotSerialize]
	public Renderer tailRenderer;
	
	// The tail renderer is shown or hidden with the tail.
	public void SetEnabled (bool on) {
		enabled = on;
		if(tailRenderer != null)
			tailRenderer.enabled = on;
	}
	
}
