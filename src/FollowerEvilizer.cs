/*
 * Turns creatures that touch this object, by trigger or collision, into antifollowers after delay
 * seconds. Only objects tagged Follower or Untagged qualify. A non-buddy FollowerController is
 * tried first, then FollowerController_Player. Each contact starts its own coroutine, so several
 * contacts within the delay call SetType several times.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[AddComponentMenu("Hero/Follower evilizer")]
public class FollowerEvilizer : MonoBehaviour{
	
	[DoNotSerialize]
	public float delay;
	
	public void  OnTriggerEnter ( Collider other  ){
		if(gameObject.active)
			StartCoroutine(TryEvilize(other.gameObject));
	}
	
	public void OnCollisionEnter ( Collision collis  ){
		if(gameObject.active)
			StartCoroutine(TryEvilize(collis.gameObject));
	}
	
	public IEnumerator TryEvilize ( GameObject go  ){
		if (go.tag != "Follower" && go.tag != "Untagged") yield break;
		
		FollowerController fCtr= (FollowerController) go.GetComponent(typeof(FollowerController));
		if(fCtr != null && !fCtr.buddy) {
			yield return new WaitForSeconds(delay);	
			// Unity's null check becomes true if the object was destroyed during the wait.
			if(fCtr != null)
				fCtr.SetType(FollowerType.antifollower, true);
			yield break;
		}
		
		FollowerController_Player fCtrP = (FollowerController_Player)go.GetComponent(typeof(FollowerController_Player));
		if(fCtrP != null) {
			yield return new WaitForSeconds(delay);	
			if(fCtrP != null)
				fCtrP.SetType(FollowerType.antifollower, true);
			yield break;
		}
		
		
		
	}	
	
	
}
