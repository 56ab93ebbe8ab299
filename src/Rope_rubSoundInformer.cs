using UnityEngine;

// On a body hanging from a rope: tells the rope's sound controller when it moves fast.
[System.Serializable]
[AddComponentMenu("Hero/Rope rub sound informer")]
public class Rope_rubSoundInformer : MonoBehaviour {
	
	private Rope_rubSoundController soundController;
	private float speedSqThreshold;
	
	private Rigidbody myRigidbody;
	
	public void Awake () {
		myRigidbody = rigidbody;
	}
	
	public void Set (Rope_rubSoundController controller, float squaredThreshold) {
		soundController = controller;
		speedSqThreshold = squaredThreshold;
	}
	
	public void FixedUpdate () {
		soundController.SetRubbing(Vector3.SqrMagnitude(myRigidbody.velocity) > speedSqThreshold);
	}
	
}
