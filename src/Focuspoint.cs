using UnityEngine;

// Point that draws the camera; radii and strengths are in percent.
[System.Serializable]
[AddComponentMenu("Hero/Focuspoint")]
public class Focuspoint : MonoBehaviour {
	
	[DoNotSerialize]
	public float dragRadius = 50;
	[DoNotSerialize]
	public float dragStrength = 50;
	[DoNotSerialize]
	public float zoomRadius = 50;
	[DoNotSerialize]
	public float zoomStrength = 50;
	[DoNotSerialize]
	public float bonusCamHeight = 0;
	
	public void OnEnable () {
		GlobalUpdater.allFocuspoints.Add(this);
	}
	
	public void OnDisable () {
		GlobalUpdater.allFocuspoints.Remove(this);
	}
	
}
