using UnityEngine;

[System.Serializable]
[AddComponentMenu("Hero/Hero controller")]
public class HeroController : MonoBehaviour {
	
	[DoNotSerialize]
	public bool player;
	
	// Registered so powerups can find the hero.
	public void Start () {
		if(!GlobalUpdater.heroes.Contains(transform))
			GlobalUpdater.heroes.Add(transform);
	}
	
}
