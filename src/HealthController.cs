using UnityEngine;

[System.Serializable]
[AddComponentMenu("Hero/Health controller")]
public class HealthController : MonoBehaviour {
	
	[DoNotSerialize]
	public float maxHp = 10;
	[HideInInspector]
	[DoNotSerialize]
	public float hp;
	
	// Colour of the hit particles.
	private Color particlesColor;
	
	public void Awake () {
		hp = maxHp;
	}
	
	// push knocks the body away from the attacker; an infinite amount kills.
	public void ApplyDamage (float amount, Transform attacker, float push, bool showEffect = true) {
		if(!enabled) return;
		hp -= amount;
		Rigidbody body = rigidbody;
		if(push > 0 && body != null && attacker != null)
			body.velocity = body.velocity + Vector3.Normalize(transform.position - attacker.position) * push;
		if(hp <= 0)
			Destroy(gameObject);
	}
	
	public void IncreaseHp (float v) {
		hp = Mathf.Min(maxHp, hp + v);
	}
	
	public void SetParticlesColor (Color c) {
		particlesColor = c;
	}
	
}
