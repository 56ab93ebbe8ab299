using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(Rigidbody))]
[AddComponentMenu("Hero/Hero movement")]
public class HeroMovement : MonoBehaviour {
	
	[DoNotSerialize]
	public float maxSpeed = 10;
	[HideInInspector]
	[DoNotSerialize]
	public float maxSpeedSq;
	
	// Set in Awake so it is ready before any Start reads it.
	public void Awake () {
		maxSpeedSq = maxSpeed * maxSpeed;
	}
	
	public float GetMaxSpeed () {
		return maxSpeed;
	}
	
	public float GetActualSpeedSq () {
		return Vector3.SqrMagnitude(rigidbody.velocity);
	}
	
}
