/*
 * Switches a creature's controller, movement and tail on and off as its renderer enters or leaves
 * view, or when double-screen calls arrive, and keeps the GlobalUpdater registration in step.
 * Leaving view starts a delayed Deactivate coroutine. A newer request, or Activate setting the
 * request time to -1, makes older coroutines exit. Deactivation by trigger is sticky and only
 * Activate(true) clears it. Buddy creatures are never deactivated by the coroutine.
 */
using UnityEngine;
using System.Collections;
[System.Serializable]
[RequireComponent(typeof(FollowerMovement))]
[AddComponentMenu("Hero/Follower deactivator")]
[RequireComponent(typeof(FollowerController))]
public class FollowerDeactivator : MonoBehaviour{
	
	private FollowerController followerController;
	private FollowerMovement followerMovement;
	private FollowerTail2 followerTail;
	
	/// <summary>
	/// Set by a trigger deactivation. It keeps a non-trigger Activate from re-enabling movement and
	/// control.
	/// </summary>
	private bool deactivatedByTrigger;
	/// <summary>
	/// True only during OnBecameVisible, so Activate treats the creature as visible before the
	/// renderer reports it.
	/// </summary>
	private bool becameVisible;
	
	/// <summary>
	/// Each Deactivate coroutine compares its own request time with this value and quits if they
	/// differ.
	/// </summary>
	private float lastDelayedDeactivationRequestTime;
	
	private bool buddy;
	
	private Renderer myRenderer;
	
	private bool doubleScreenActivationAlreadyCalled;
	
	public void  Start (){
		GetNeededComponents();
		// At start, off-screen creatures not in always mode are disabled, unless
		// DoubleScreenActivate already ran.
		if (!myRenderer.isVisible && followerController.updateMode != UpdateMode.always && !doubleScreenActivationAlreadyCalled) {
			followerTail.enabled = false;
			followerMovement.enabled = false;
			followerController.enabled = false;
		}
	}
	
	
	public void  GetNeededComponents (){
		
		myRenderer = renderer;
		followerController = (FollowerController)GetComponent(typeof(FollowerController));
		buddy = followerController.buddy;	
		followerMovement = (FollowerMovement)GetComponent(typeof(FollowerMovement));
		followerTail = (FollowerTail2)GetComponent(typeof(FollowerTail2));
	}
	
	/// <summary>
	/// Lets Activate and Deactivate fetch the references themselves if they run before Start.
	/// </summary>
	public bool AllComponentsReady (){
		bool allReady = false;
		if(followerController != null)
			allReady = followerMovement != null;
		if(allReady)
			allReady = followerTail != null;
		return allReady;
	}
	
	/// <summary>
	/// Runs the visible path and then, if the creature is off-screen, the invisible path, so the
	/// state ends up matching current visibility.
	/// </summary>
	public void ForcedUpdate () {
		OnBecameVisible();
		if(!myRenderer.isVisible) OnBecameInvisible ();
	}
	
	public void OnBecameVisible (){
		becameVisible = true;
		Activate(false);
		// Activate may have just restored the tag through SetAppropriateTag; Untagged creatures
		// are not registered.
		if(tag == "Follower") GlobalUpdater.RegisterFollower(followerController.myTransform, false);
		else if(tag == "Antifollower") GlobalUpdater.RegisterFollower(followerController.myTransform, true);
		becameVisible = false;
	}
	
	public void OnBecameInvisible (){
		GlobalUpdater.UnregisterFollower(followerController.myTransform);
		lastDelayedDeactivationRequestTime = Time.time;
		if(gameObject.active)
			StartCoroutine(Deactivate(false, lastDelayedDeactivationRequestTime));
		
	}
	
	public void DoubleScreenActivate () {
		doubleScreenActivationAlreadyCalled = true;
		// The flag is set even when the mode differs, which still stops Start from disabling the
		// creature.
		if(followerController.updateMode != UpdateMode.doubleScreen) return;
		Activate(false);
	}
	
	public void DoubleScreenDeactivate () {
		if(followerController.updateMode != UpdateMode.doubleScreen) return;
		lastDelayedDeactivationRequestTime = Time.time;
		if(gameObject.active)
			StartCoroutine(Deactivate(false, lastDelayedDeactivationRequestTime));
	}
	
	public IEnumerator Deactivate (bool trigger, float thisRequestTime){
		if (buddy) yield break;
		
		if(!trigger) {
			yield return new WaitForSeconds(FollowerController.maxTimeWithoutHero * 2);
			// A newer request or an Activate during the wait changed the stored time, so this
			// request is stale.
			if(thisRequestTime != lastDelayedDeactivationRequestTime) yield break;
		}  else if(followerController != null)
			GlobalUpdater.UnregisterFollower(followerController.myTransform);
		
		
		if(!AllComponentsReady())
			GetNeededComponents();
		
		deactivatedByTrigger = trigger? true : deactivatedByTrigger;
		// Only onlyOnScreen or trigger-deactivated creatures lose movement and control. Others
		// keep moving but are untagged and lose their tail.
		if (followerController.updateMode == UpdateMode.onlyOnScreen || deactivatedByTrigger) {
			followerMovement.enabled = false;
			followerController.enabled = false;
			rigidbody.velocity = Vector3.zero;
		}
		
		// Untagged creatures are still accepted by FollowerEvilizer.
		tag = "Untagged";
		followerTail.SetEnabled(false);
		
	}
	
	public void Activate (bool trigger){
		if(!AllComponentsReady())
			GetNeededComponents();
		
		// Movement is restored only for visible, doubleScreen or always creatures, while the tail
		// is restored only when the creature is actually visible.
		if ( becameVisible || myRenderer.isVisible || followerController.updateMode == UpdateMode.doubleScreen || followerController.updateMode == UpdateMode.always) {
			if( !deactivatedByTrigger || trigger) {
				lastDelayedDeactivationRequestTime = -1;
				followerMovement.enabled = true;
				followerController.enabled = true;
				followerController.SetAppropriateTag();
			}
			if ( becameVisible || myRenderer.isVisible)
				followerTail.SetEnabled( true);
		} 
		// The flag survives only when the creature was deactivated by trigger and this call is not
		// a trigger.
		if( !deactivatedByTrigger || trigger) deactivatedByTrigger = false;
	}
}
