/*
 * Builds a physical rope at Start: creates a "Segments" child, asks RopeBuilder for a chain of
 * jointed segments from this object to endPoint, then adjusts their gravity, mass, colliders and
 * first-segment constraints from the public flags. Optional joints tie the first segment to
 * attachedRigidbody_start and the last segment to attachedRigidbody, registering each with
 * Rope_rubSoundInformer when a Rope_rubSoundController exists. Every Update copies the segments'
 * local positions into the CustomLineRenderer and rebuilds its mesh. Ropes without
 * attachedRigidbody are handed to RopeDeactivator; ropes with one have RopeDeactivator and
 * LineRenderer removed.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Hero/Tentacle")]
[RequireComponent(typeof(CustomLineRenderer))]
[RequireComponent(typeof(RopeBuilder))]
public class Rope : MonoBehaviour {
	[DoNotSerialize]
	public float startWidth = 1f;
	[DoNotSerialize]
	public float endWidth;
	[DoNotSerialize]
	public Transform endPoint;
	[DoNotSerialize]
	public bool rotaryOrigin, collisionsEnabled, gravityEnabled = true;
	[DoNotSerialize]
	public Rigidbody attachedRigidbody_start, attachedRigidbody;
	
	Transform[] positions;
	CustomLineRenderer customLineRenderer;
	int numPoints;

	// Use this for initialization
	public void Start () {
		// The container copies this object's position, rotation and scale before being parented,
		// so segment local positions line up with the local-space line renderer set up below.
		var segmentsParent = new GameObject("Segments");
		segmentsParent.transform.position = transform.position;
		segmentsParent.transform.rotation = transform.rotation;
		segmentsParent.transform.localScale = transform.localScale;
		segmentsParent.transform.parent = transform;
		
		positions = BuildRope(segmentsParent.transform);
		numPoints = positions.Length;
		customLineRenderer = (CustomLineRenderer) GetComponent(typeof(CustomLineRenderer));
		customLineRenderer.SetVertexCount(numPoints);
		customLineRenderer.useWorldSpace = false;
		customLineRenderer.SetWidth(startWidth, endWidth);
		customLineRenderer.SetZPos(0.05f);
		// RopeBuilder has already called Destroy on this object, but Unity defers destruction to
		// the end of the frame, so it can still be hidden here and its position read further down.
		endPoint.gameObject.active = false;
		// Update runs once here so the vertices are filled before the first frame is drawn.
		Update();
		customLineRenderer.UpdateMesh();
				
		if (attachedRigidbody != null) {
			if(GetComponent(typeof(RopeDeactivator)) != null)
				Destroy(GetComponent(typeof(RopeDeactivator)));
			if(GetComponent(typeof(LineRenderer)) != null)
				Destroy(GetComponent(typeof(LineRenderer)));
		} else
			((RopeDeactivator)GetComponent(typeof(RopeDeactivator))).Init(segmentsParent, positions, 
					((RopeBuilder)GetComponent(typeof(RopeBuilder))).segmentSize, 
					endPoint.position - transform.position, false);
	}
	
	public Transform[] BuildRope(Transform segmentsParent) {
		var startPoint = transform.position;
		
		Transform[] positions;
		positions = ((RopeBuilder)GetComponent(typeof(RopeBuilder))).BuildRope(startPoint, endPoint, false,
			       segmentsParent);
				   
		// Segments inherit this object's layer so they collide like the rope itself.
		for(int i=0;i<positions.Length; i++) {
			positions[i].gameObject.layer = gameObject.layer;
			if (positions[i].rigidbody != null) {
			positions[i].rigidbody.useGravity = gravityEnabled;
				// Free-hanging ropes, attached to nothing at either end, get a fixed segment mass
				// of 1.5 instead of RopeBuilder's segmentMass.
				if (attachedRigidbody_start == null && attachedRigidbody == null)
					positions[i].rigidbody.mass = 1.5f;
			}
		}

		if (! collisionsEnabled) {
			for(int i=0; i<positions.Length; i++) {
				Transform segment = positions[i];
				if (segment.collider != null)
					Destroy(segment.collider);
			}
		}
		
		if(rotaryOrigin && attachedRigidbody_start == null) {
			positions[0].rigidbody.isKinematic = false;
			// FreezeAll XOR FreezeRotationZ freezes everything except rotation about Z, so the
			// first segment pivots in place instead of staying kinematic.
			positions[0].rigidbody.constraints = RigidbodyConstraints.FreezeAll ^ RigidbodyConstraints.FreezeRotationZ;
		}
		
		CharacterJoint joint = null;
		Rope_rubSoundController sc = (Rope_rubSoundController) GetComponent(typeof(Rope_rubSoundController));
		if (attachedRigidbody_start != null) {
			positions[0].rigidbody.isKinematic = false;
			// When attached at the start, the first segment becomes a physics body free to move in
			// the XY plane and rotate about Z, held to the body only by the joint.
			positions[0].rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			joint = (CharacterJoint) positions[0].gameObject.AddComponent(typeof(CharacterJoint));
			joint.anchor = new Vector3(0,1,0);
			joint.axis = new Vector3(1,0,0);
			joint.swingAxis = new Vector3(0,0,1);
			// Twist and swing2 are locked at 0, leaving only swing1, set to RopeBuilder's
			// degreeOfFreedom, so the joint bends in one plane like the joints between segments.
			var limit = joint.lowTwistLimit;
			limit.limit = 0;
			joint.lowTwistLimit = limit;
			limit = joint.highTwistLimit;
			limit.limit = 0;
			joint.highTwistLimit = limit;
			var swingLimit = ((RopeBuilder)GetComponent(typeof(RopeBuilder))).degreeOfFreedom;
			limit = joint.swing1Limit;
			limit.limit = swingLimit;
			joint.swing1Limit = limit;
			limit = joint.swing2Limit;
			limit.limit = 0;
			joint.swing2Limit = limit;
			joint.connectedBody = attachedRigidbody_start;
			if (sc != null)
				((Rope_rubSoundInformer) attachedRigidbody_start.gameObject.AddComponent(typeof(Rope_rubSoundInformer)))
				.Set(sc, sc.sensitivityTreshold*sc.sensitivityTreshold);
		}
		
		if (attachedRigidbody != null) {
			// Here the joint sits on the attached body and connects to the last segment, the
			// reverse of the start attachment.
			joint = (CharacterJoint) attachedRigidbody.gameObject.AddComponent(typeof(CharacterJoint));
			joint.anchor = new Vector3(0,1,0);
			joint.axis = new Vector3(1,0,0);
			joint.swingAxis = new Vector3(0,0,1);
			var limit = joint.lowTwistLimit;
			limit.limit = 0;
			joint.lowTwistLimit = limit;
			limit = joint.highTwistLimit;
			limit.limit = 0;
			joint.highTwistLimit = limit;
			var swingLimit = ((RopeBuilder)GetComponent(typeof(RopeBuilder))).degreeOfFreedom;
			limit = joint.swing1Limit;
			limit.limit = swingLimit;
			joint.swing1Limit = limit;
			limit = joint.swing2Limit;
			limit.limit = 0;
			joint.swing2Limit = limit;
			joint.connectedBody = positions[positions.Length-1].rigidbody;
			// Parenting the body to the last segment makes it follow the rope end in the hierarchy
			// as well as through the joint.
			attachedRigidbody.transform.parent = positions[positions.Length-1];
			if (sc != null)
				((Rope_rubSoundInformer) attachedRigidbody.gameObject.AddComponent(typeof(Rope_rubSoundInformer)))
				.Set(sc, sc.sensitivityTreshold*sc.sensitivityTreshold);
		}
		
		return positions;
	}
	
	// Update is called once per frame
	public void Update () {
		// Only local positions are copied, matching useWorldSpace = false set in Start.
		for (int i=0; i<numPoints; i++) {
			customLineRenderer.SetPosition(i, positions[i].localPosition);
		}
		customLineRenderer.UpdateMesh();
	}
}
