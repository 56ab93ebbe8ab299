using UnityEngine;
using System.Collections.Generic;

// Game-wide switches and lists of registered objects; static members only.
public class GlobalUpdater {
	
	public static bool cameraFixed = true;
	public static bool playerControlsEnabled = true;
	public static bool followersAttackingEnabled = true;
	public static bool antifollowersAttackingEnabled = true;
	
	public static List<Focuspoint> allFocuspoints = new List<Focuspoint>();
	public static List<Focuspoint_Linear> allLinearFocuspoints = new List<Focuspoint_Linear>();
	public static List<Transform> heroes = new List<Transform>();
	public static List<Transform> followers = new List<Transform>();
	public static List<Transform> antifollowers = new List<Transform>();
	public static List<Transform> cocons = new List<Transform>();
	
	// The tunnel being entered; null otherwise.
	public static Transform enteringTunnel_transform;
	
	public static bool CameraFixed () {
		return cameraFixed;
	}
	
	public static bool PlayerControlsEnabled () {
		return playerControlsEnabled;
	}
	
	public static bool FollowersAttackingEnabled () {
		return followersAttackingEnabled;
	}
	
	public static bool AntifollowersAttackingEnabled () {
		return antifollowersAttackingEnabled;
	}
	
	// A creature is on at most one of the two lists.
	public static void RegisterFollower (Transform t, bool isAntifollower) {
		UnregisterFollower(t);
		if(isAntifollower)
			antifollowers.Add(t);
		else
			followers.Add(t);
	}
	
	public static void UnregisterFollower (Transform t) {
		followers.Remove(t);
		antifollowers.Remove(t);
	}
	
	public static void RegisterCocon (Transform t) {
		if(!cocons.Contains(t))
			cocons.Add(t);
	}
	
	public static void UnregisterCocon (Transform t) {
		cocons.Remove(t);
	}
	
}
