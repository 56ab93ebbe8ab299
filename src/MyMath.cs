using UnityEngine;

public class MyMath {
	
	public static float Sin (float x) {
		return Mathf.Sin(x);
	}
	
}
