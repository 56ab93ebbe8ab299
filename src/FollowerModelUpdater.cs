/*
 * Puts the head material on this object's renderer and the fin material on its first child's
 * renderer, if there is a child.
 */
using UnityEngine;
[System.Serializable]
[AddComponentMenu("Hero/Follower model updater")]
public class FollowerModelUpdater : MonoBehaviour{
	
	public void  UpdateMaterial ( Material headMat  ,   Material finMat  ){
		renderer.sharedMaterial = headMat;
		if(transform.childCount > 0)
			transform.GetChild(0).renderer.sharedMaterial = finMat;
	}
	
}
