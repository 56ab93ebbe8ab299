// Stand-in for the CameraFade plug-in: a single full-screen overlay (nothing is drawn here) whose alpha runs
// from 1 to 0 (fade in) or from 0 to 1 over the given seconds; a finished fade in removes itself.
using UnityEngine;

public class CameraFade : MonoBehaviour
{
	public static CameraFade mInstance;
	// The overlay's colour; its alpha is the fade's.
	public Color color;
	float startTime, duration;
	bool fadeIn;

	public static void StartAlphaFade(Color newColor, bool isFadeIn, float seconds)
	{
		if (mInstance == null)
			mInstance = (CameraFade)new GameObject("CameraFade").AddComponent(typeof(CameraFade));
		mInstance.color = newColor;
		mInstance.color.a = isFadeIn ? 1 : 0;
		mInstance.fadeIn = isFadeIn;
		mInstance.duration = seconds;
		mInstance.startTime = Time.time;
	}

	void Update()
	{
		float t = duration > 0 ? (Time.time - startTime) / duration : 1;
		color.a = fadeIn ? 1 - Mathf.Clamp01(t) : Mathf.Clamp01(t);
		if (fadeIn && t >= 1)
			Destroy(gameObject);
	}
}
