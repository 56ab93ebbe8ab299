/*
 * Moves a creature by applying rigidbody forces toward a target position. SetTargetPos sets a
 * one-shot flag that the next FixedUpdate consumes, so force is applied only in steps where a
 * target was set. Idle state sets its own target from Update. The state chooses the force size and
 * how fast the facing turns. Update also turns the body along its velocity and flips the head by
 * horizontal direction.
 */
using UnityEngine;
[System.Serializable]
[AddComponentMenu("Hero/Follower movement")]
public class FollowerMovement : MonoBehaviour{
	
	[DoNotSerialize]
	public float defaultAcceleration = 25;
	[DoNotSerialize]
	public float maxSpeed = 13;
	/// <summary>
	/// Computed once in the constructor from the initial maxSpeed, giving 13 × 13 = 169.
	/// </summary>
	private float maxSpeedSq;
	[SerializeThis]
	private FollowerState state = FollowerState.unknown;
	[SerializeThis]
	private Vector3 idlePos;
	private float idleSpeedKoef = 0.5f;
	private float lastTimeIdleTargetPosChanged;
	private Vector3 targetPos = Vector3.zero;
	/// <summary>
	/// One-shot: set by SetTargetPos and cleared after the force is applied.
	/// </summary>
	private bool accelerate;
	private float actualSpeedSq;
	private float maxSpeedRadius = 3;
	private float speedKoef = 1;
	
	[HideInInspector]
	[SerializeThis]
	public GuardArea guardArea;
	
	private Transform head;
	
	[HideInInspector]
	[DoNotSerialize]
	public float adrenaline;
	
	private Transform myTransform;
	private Rigidbody myRigidbody;
	private Renderer myRenderer;
	
	public FollowerMovement() {
		maxSpeedSq = maxSpeed * maxSpeed;
	}
	
	public void Awake() {
		myTransform = transform;
		myRigidbody = rigidbody;
		myRenderer = renderer;
	}
	
	public void Start () {
		if(GetComponent(typeof(FollowerController_Player)) != null)
			((FollowerController_Player)GetComponent(typeof(FollowerController_Player))).UpdateMaterial( gameObject);
		else
			((FollowerController)GetComponent(typeof(FollowerController))).UpdateMaterial( gameObject);
		
		head = myTransform.Find("Head");
	}
	
	public  void Update () {
		
		if(state == FollowerState.idle) {
			// Invisible creatures without a guard area skip wandering but still update rotation.
			if (!myRenderer.isVisible && guardArea == null) return;
			IdleMovement();
		}		
		
		// Squared speed relative to the squared maximum: 6.5 units/s gives 42.25 / 169 = 0.25, a
		// lerp factor of 0.05, so faster creatures align with their velocity sooner.
		actualSpeedSq = Vector3.SqrMagnitude(myRigidbody.velocity) / maxSpeedSq;
		
		if( myRigidbody.velocity != Vector3.zero)
			myTransform.up = Vector3.Lerp(myTransform.up, myRigidbody.velocity, actualSpeedSq / 5);
		
		UpdateBodyRotation();
	}
	
	public void FixedUpdate () {
		if(accelerate) {
			float targetSpeed = defaultAcceleration;
			switch(state) {
			case FollowerState.unknown:
				// In the unknown state the speed factor scales defaultAcceleration, as in scripted
				// movement.
				targetSpeed = defaultAcceleration * speedKoef;
				break;	
			case FollowerState.idle:
				targetSpeed = defaultAcceleration * idleSpeedKoef;
				myTransform.up = Vector3.Lerp(myTransform.up, targetPos - myTransform.position, 0.025f);
				break;	
			case FollowerState.scriptedMovement:
				targetSpeed = defaultAcceleration * speedKoef;
				myTransform.up = Vector3.Lerp(myTransform.up, targetPos - myTransform.position, 0.00625f);
				break;	
			case FollowerState.followingHero:
				// followingHero keeps the unscaled defaultAcceleration.
				break;	
			}
			Vector3 dif = Vector3.Normalize(targetPos - myTransform.position) * targetSpeed;
			
			// shrinkKoef is 1 at rest and 0 at maxSpeed. The dot product, clamped to 0..1 by Lerp,
			// blends toward the shrunk force only while the creature already moves toward the
			// target. For example, at 6.5 units/s toward a target with targetSpeed 25 the dot is
			// 162.5, so the force becomes 25 × 0.5 = 12.5.
			float shrinkKoef = 1 - (myRigidbody.velocity.magnitude/ maxSpeed);
			float isMoving = Vector3.Dot(myRigidbody.velocity, dif);
			Vector3 dif2 = dif * shrinkKoef;
			Vector3 newDif = Vector3.Lerp(dif, dif2, isMoving);
			
			if(adrenaline > 0) {
				// Adrenaline adds a second full-strength push and counts down by the frame delta.
				myRigidbody.AddForce(Vector3.Normalize(targetPos - myTransform.position) * defaultAcceleration);	
				adrenaline -= Time.deltaTime;
			}
			
			myRigidbody.AddForce(newDif);
			accelerate = false;
		}
	}
	
	public  void SetTargetPos (  Vector3 targetPos_  )  {
		targetPos = targetPos_;
		accelerate = true;
	}
	
	
	public  void SetSpeedKoef (  float spdK  )  {
		speedKoef = spdK;
	}
	
	public  float GetMaxSpeedSq ()   {
		return maxSpeedSq;
	}
	
	public  float GetActualSpeedSq ()   {
		return actualSpeedSq;
	}
	
	public  void SetState ( FollowerState st   ) {
		if(st != state) {
			switch (st)
			{
			case FollowerState.idle:
				// idlePos is re-anchored only when entering idle, so repeated SetState(idle) calls
				// don't move the wander centre.
				idlePos = myTransform.position;
				targetPos = idlePos;
				break;
			case FollowerState.scriptedMovement:
				break;
			case FollowerState.followingHero:
				break;
			case FollowerState.attacking:
				break;	
			}
		}
		state = st;
	}
	
	public  void IdleMovement ()   {
		
		Vector2 v = new Vector2();
		// Picks a new wander point once the creature is within 0.8 units (0.64 squared) of the
		// target, or after 5 s.
		if(Vector3.SqrMagnitude(myTransform.position - targetPos) < 0.64f || (lastTimeIdleTargetPosChanged + 5 < Time.time)) {
			if(guardArea == null) {
				// Gives a point up to 2.5 units from idlePos and a slow speed factor.
				v = Random.insideUnitCircle * Random.Range(0.5f, 2.5f);
				targetPos = new Vector3(idlePos.x + v.x, idlePos.y + v.y, 0);	
				idleSpeedKoef = Random.Range(0.025f, 0.2f);
			} else {
				v = Random.insideUnitCircle * Random.Range(0.3f, 1f) * guardArea.radius;
				targetPos = new Vector3(guardArea.transform.position.x + v.x, guardArea.transform.position.y + v.y, 0);	
				idleSpeedKoef = Random.Range(guardArea.idleMovementSpeedMultiplier.x, guardArea.idleMovementSpeedMultiplier.y);
			}
			lastTimeIdleTargetPosChanged = Time.time;
		}
		SetTargetPos(targetPos);
	}
	
	public void UpdateBodyRotation () {

		if(myRigidbody == null) return;
		
		// The head faces its default way only while moving right; at rest or moving left it is
		// turned 180° about y.
		if (myRigidbody.velocity.x > 0)
			head.localRotation = Quaternion.Slerp(head.localRotation, Quaternion.Euler(0, 0, 0), 0.075f);
		else
			head.localRotation = Quaternion.Slerp(head.localRotation, Quaternion.Euler(0, 180, 0), 0.075f);
		
	}
	
	public void SetGuardArea (  GuardArea ga  )  {
		guardArea = ga;
		// Picks a first target inside the area at once; ga must not be null.
		Vector2 v = Random.insideUnitCircle * Random.Range(0.3f, 1f) * guardArea.radius;
		targetPos = new Vector3(guardArea.transform.position.x + v.x, guardArea.transform.position.y + v.y, 0);	
		idleSpeedKoef = Random.Range(guardArea.idleMovementSpeedMultiplier.x, guardArea.idleMovementSpeedMultiplier.y);
	}
	
	public void SetAdrenaline (  float t  )  {
		// Keeps the longer of the current and the new duration.
		adrenaline = Mathf.Max(adrenaline, t);
	}
	
}
