using UnityEngine;

// Leads the body through its waypoints in order.
[System.Serializable]
[AddComponentMenu("Hero/Scripted movement controller")]
public class ScriptedMovementController : MonoBehaviour {
	
	[DoNotSerialize]
	public Transform[] waypoints;
	// Speed factor per waypoint; 1 where missing.
	[DoNotSerialize]
	public float[] waypointSpeedKoefs;
	[DoNotSerialize]
	public float reachRadius = 1;
	
	private int actWaypoint;
	
	private Transform myTransform;
	
	public void Awake () {
		myTransform = transform;
	}
	
	public bool IsAvailable () {
		return waypoints != null && actWaypoint < waypoints.Length;
	}
	
	// Moves on once the body is within reachRadius of the current waypoint.
	public Vector3 GetTargetPos () {
		if(actWaypoint < waypoints.Length && Vector3.SqrMagnitude(myTransform.position - waypoints[actWaypoint].position) <= reachRadius * reachRadius)
			actWaypoint++;
		return waypoints[Mathf.Min(actWaypoint, waypoints.Length - 1)].position;
	}
	
	public float GetWaypointSpeedKoef () {
		int i = Mathf.Min(actWaypoint, waypoints.Length - 1);
		if(waypointSpeedKoefs == null || i >= waypointSpeedKoefs.Length)
			return 1;
		return waypointSpeedKoefs[i];
	}
	
}
