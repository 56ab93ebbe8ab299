/*
 * Creates a rope as a chain of segment GameObjects laid out from a start point toward an end
 * transform, each with a rigidbody locked to the XY plane and, from the second on, a
 * CharacterJoint to the previous segment. The first segment, and the last when lastSegmentStatic
 * is set, are kinematic anchors. After the loop the end transform's object is destroyed and the
 * chain is passed to Rope_rubSoundController if one is present; the caller receives the segment
 * transforms in order.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(CustomLineRenderer))]
[AddComponentMenu("Hero/Rope buider")]
public class RopeBuilder : MonoBehaviour {
	[DoNotSerialize]
	public float segmentSize = 1.0f;
	[DoNotSerialize]
	public float segmentMass = 1.0f;
	[DoNotSerialize]
	public float segmentDrag;
	[DoNotSerialize]
	public float degreeOfFreedom;

	public Transform[] BuildRope(Vector3 startPoint, Transform endPointT, bool lastSegmentStatic,
			Transform parentTransform) {
		
		var endPoint = endPointT.position;
		// Adding 1.5 segments before truncating rounds the count up with extra slack, e.g.
		// distance 4 with size 1 gives (4+1.5)/1 = 5.5, so 5 segments.
		int numSegments = (int) ( (Vector3.Magnitude(endPoint-startPoint) + segmentSize*1.5f) / segmentSize);
		if (numSegments == 0)
			return null;
		
		Transform[] positions = new Transform[numSegments];
		
		GameObject newSegment = null;
		Rigidbody newRigid = null;
		CharacterJoint joint = null;
		
		// Each segment sits one segmentSize further along the start-to-end direction.
		Vector3 nextBit = Vector3.Normalize(endPoint-startPoint)*segmentSize;
		
		for(int i=0;i<numSegments;i++) {
			
			newSegment = new GameObject("Segment_"+i);
			newRigid = (Rigidbody) newSegment.AddComponent(typeof(Rigidbody));

			// CurrentHandler goes on roughly the quarter, half and three-quarter points and on a
			// free last segment; with 8 segments these are indices 2, 4, 6 and 7.
			if (i == numSegments >> 1 || i == numSegments >> 2 ||
				i == numSegments*3/4 || (! lastSegmentStatic && i == numSegments-1))
				newSegment.AddComponent(typeof(CurrentHandler));
			
			newSegment.transform.position = startPoint + nextBit*i;
			newSegment.transform.parent = parentTransform;
			newSegment.transform.localScale = Vector3.one*segmentSize;
			// Kinematic segments without gravity act as fixed anchors that the jointed segments
			// hang from.
			if (i == 0 || (lastSegmentStatic && i == numSegments-1) ) {
				newRigid.isKinematic = true;
				newRigid.useGravity = false;
			}
			else {
				newRigid.isKinematic = false;
				newRigid.useGravity = true;
			}
			
			newRigid.mass = segmentMass;
			newRigid.drag = segmentDrag;
			newRigid.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			if (i > 0) {
				// A static last segment gets no collider.
				if (! lastSegmentStatic || i < numSegments-1)
					newSegment.AddComponent(typeof(SphereCollider));
				newSegment.AddComponent(typeof(CharacterJoint));
				joint = (CharacterJoint) newSegment.GetComponent(typeof(CharacterJoint));
				joint.anchor = new Vector3(0,1,0);
				joint.axis = new Vector3(1,0,0);
				joint.swingAxis = new Vector3(0,0,1);
				var limit = joint.lowTwistLimit;
				limit.limit = 0;
				joint.lowTwistLimit = limit;
				limit = joint.highTwistLimit;
				limit.limit = 0;
				joint.highTwistLimit = limit;
				var swingLimit = degreeOfFreedom;
				limit = joint.swing1Limit;
				limit.limit = swingLimit;
				joint.swing1Limit = limit;
				// positions[i-1] was stored at the end of the previous iteration, so each joint
				// links to the segment just before it.
				joint.connectedBody = positions[i-1].rigidbody;
			}
			positions[i] = newSegment.transform;
		}
		
		Object.Destroy(endPointT.gameObject);

		var sc = (Rope_rubSoundController) GetComponent(typeof(Rope_rubSoundController));
		if (sc != null)
			sc.Prepare(positions);
		
		return positions;
	}
}
