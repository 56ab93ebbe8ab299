using UnityEngine;

[System.Serializable]
[AddComponentMenu("Hero/Level controller")]
public class LevelController : MonoBehaviour {
	
	private Color particlesColor;
	
	public void SetParticlesColor (Color c) {
		particlesColor = c;
	}
	
}
