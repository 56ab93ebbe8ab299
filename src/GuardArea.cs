using UnityEngine;

// Area that idle creatures wander in.
[System.Serializable]
[AddComponentMenu("Hero/Guard area")]
public class GuardArea : MonoBehaviour {
	
	[DoNotSerialize]
	public float radius = 3;
	// Idle speed factor range: x is min, y is max.
	[DoNotSerialize]
	public Vector2 idleMovementSpeedMultiplier = new Vector2(0.025f, 0.2f);
	
}
