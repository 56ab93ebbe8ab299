using UnityEngine;
using System.Collections.Generic;

// Keeps the followers made by generators.
public class FollowersGeneratorManager {
	
	public static List<Transform> followers = new List<Transform>();
	
	public static void UnregisterFollower_Global (Transform t) {
		followers.Remove(t);
	}
	
}
