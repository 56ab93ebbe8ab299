using UnityEngine;

// Strip centred on the transform along its right axis: length is scale x, width is scale y.
[System.Serializable]
[AddComponentMenu("Hero/Focuspoint linear")]
public class Focuspoint_Linear : MonoBehaviour {
	
	[DoNotSerialize]
	public float dragStrength = 50;
	
	private Transform myTransform;
	
	public void Awake () {
		myTransform = transform;
	}
	
	public void OnEnable () {
		GlobalUpdater.allLinearFocuspoints.Add(this);
	}
	
	public void OnDisable () {
		GlobalUpdater.allLinearFocuspoints.Remove(this);
	}
	
	public float GetSizeX () {
		return myTransform.localScale.x;
	}
	
	// Distance along the strip to its right end; infinite outside the strip.
	public float DistFromTarget (Transform t) {
		Vector3 dif = t.position - myTransform.position;
		float along = Vector3.Dot(dif, myTransform.right);
		float across = Vector3.Dot(dif, myTransform.up);
		float halfLength = myTransform.localScale.x / 2;
		if(Mathf.Abs(along) > halfLength || Mathf.Abs(across) > myTransform.localScale.y / 2)
			return Mathf.Infinity;
		return halfLength - along;
	}
	
	// 1 on the centre line, 0 at the edges.
	public float GetStrengthVertical (Transform t) {
		float across = Vector3.Dot(t.position - myTransform.position, myTransform.up);
		return Mathf.Clamp(1 - Mathf.Abs(across) / (myTransform.localScale.y / 2), 0, 1);
	}
	
}
