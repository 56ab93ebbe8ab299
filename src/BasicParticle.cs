using UnityEngine;

// A spawned particle that destroys its object after lifetime seconds.
[System.Serializable]
[AddComponentMenu("Hero/Basic particle")]
public class BasicParticle : MonoBehaviour {
	
	[DoNotSerialize]
	public float lifetime = 1;
	
	private float age;
	private bool updateAtAnyCost;
	
	private Transform myTransform;
	
	public void Awake () {
		myTransform = transform;
	}
	
	public void Update () {
		// Off screen (more than 20% beyond the viewport) it does not age, unless updateAtAnyCost.
		if(!updateAtAnyCost && Camera.main != null) {
			Vector3 viewCoord = Camera.main.WorldToViewportPoint(myTransform.position);
			if(viewCoord.x < -0.2f || viewCoord.x > 1.2f || viewCoord.y < -0.2f || viewCoord.y > 1.2f)
				return;
		}
		age += Time.deltaTime;
		if(age >= lifetime)
			Destroy(gameObject);
	}
	
	public void SetUpdateAtAnyCost (bool b) {
		updateAtAnyCost = b;
	}
	
}
