using System;
using UnityEngine;
using Xunit;

// The engine's state is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hero.Tests
{
	// Each test starts from an empty scene, with the game's switches on.
	public abstract class Scene : IDisposable
	{
		protected Scene()
		{
			Engine.Reset();
			GlobalUpdater.cameraFixed = GlobalUpdater.playerControlsEnabled = true;
			GlobalUpdater.followersAttackingEnabled = GlobalUpdater.antifollowersAttackingEnabled = true;
			GlobalUpdater.heroes.Clear();
			GlobalUpdater.followers.Clear();
			GlobalUpdater.antifollowers.Clear();
			GlobalUpdater.cocons.Clear();
			GlobalUpdater.enteringTunnel_transform = null;
			CameraMovement.vibrationsIntensity = CameraMovement.vibrationsDuration = CameraMovement.vibrationsIntensityDecreasePerSecond = 0;
			CameraMovement.SetBonusCamHeight(0, 0);
		}

		public void Dispose() => Engine.Reset();

		// An inactive object with the components, in order; set their fields, then Activate it (Awake runs then).
		protected static GameObject Build(string name, Vector3 position, params Type[] components)
		{
			var go = new GameObject(name);
			go.active = false;
			go.transform.position = position;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		protected static GameObject Activate(GameObject go) { go.active = true; return go; }

		protected static T Get<T>(GameObject go) where T : Component => (T)go.GetComponent(typeof(T));

		protected static void Seconds(float s) => Engine.Step((int)Math.Round(s / Time.fixedDeltaTime));

		// A main camera looking at the plane z = 0 around the point.
		protected static Camera MainCamera(Vector3 at, float size = 10)
		{
			var go = new GameObject("Main Camera") { tag = "MainCamera" };
			go.transform.position = new Vector3(at.x, at.y, -10);
			var cam = (Camera)go.AddComponent(typeof(Camera));
			cam.orthographicSize = size;
			return cam;
		}

		protected static int Playing(AudioClip clip) =>
			Array.FindAll(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)), s => ((AudioSource)s).clip == clip && ((AudioSource)s).isPlaying).Length;

		protected static AudioClip Clip(string name, float seconds = 1) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false, false);
	}
}
