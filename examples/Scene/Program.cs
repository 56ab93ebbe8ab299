// The host's part for one small level: it builds in code what a Unity scene would hold, moves the mouse
// pointer as a player would, steps the stand-in engine through 8 s of game time and prints what the scripts do.
using System;
using System.Collections.Generic;
using UnityEngine;

static class Program
{
	// An inactive object with the components in order; set their fields, then On() it (Awake runs then).
	static GameObject Make(string name, float x, float y, params Type[] types)
	{
		var go = new GameObject(name);
		go.active = false;
		go.transform.position = new Vector3(x, y, 0);
		foreach (Type type in types) go.AddComponent(type);
		return go;
	}

	static GameObject On(GameObject go) { go.active = true; return go; }
	static T C<T>(GameObject go) where T : Component => (T)go.GetComponent(typeof(T));
	static Material M(string name) => new Material(name);
	static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false, false);

	// A creature body with a "Head" child, then its script (and what that requires).
	static GameObject Creature(string name, float x, float y, Type script)
	{
		var go = Make(name, x, y, typeof(Rigidbody), typeof(MeshRenderer), typeof(SphereCollider));
		C<Rigidbody>(go).useGravity = false; C<Rigidbody>(go).drag = 2;
		var head = Make("Head", x, y, typeof(MeshRenderer), typeof(FollowerModelUpdater));
		head.transform.parent = go.transform; On(head);
		go.AddComponent(script);
		return go;
	}

	static GameObject Follower(string name, float x, float y, HeroController hero, FollowerType type)
	{
		var go = Creature(name, x, y, typeof(FollowerController));
		go.AddComponent(typeof(FollowerDeactivator)); go.AddComponent(typeof(FollowerTail2));
		var fc = C<FollowerController>(go);
		fc.followerType = type; fc.hero = hero;
		fc.materials = new[] { M("follower"), M("antifollower") };
		fc.finMaterials = new[] { M("fin"), M("evil fin") };
		return go;
	}

	static string P(GameObject go) => go == null ? "gone" : ((Vector2)go.transform.position).ToString();
	static string Hp(GameObject go) => go == null ? "dead" : C<HealthController>(go).hp.ToString("0.#");

	static void Main()
	{
		// The hero starts in the current; a trigger, so its followers crowd it without pushing it on.
		var hero = Make("Hero", -3, 0, typeof(Rigidbody), typeof(MeshRenderer), typeof(SphereCollider), typeof(HeroMovement),
			typeof(HeroController), typeof(CaptainTails), typeof(HealthController), typeof(CurrentHandler));
		hero.tag = "Hero";
		C<Rigidbody>(hero).useGravity = false; C<Rigidbody>(hero).drag = 1;
		C<Collider>(hero).isTrigger = true;
		var hc = C<HeroController>(hero);
		hc.player = true;
		C<CaptainTails>(hero).materials = new[] { M("tail 1"), M("tail 2"), M("tail 3") };
		On(hero);

		var cg = Make("Main Camera", -3, 0, typeof(Camera), typeof(CameraMovement));
		cg.tag = "MainCamera";
		cg.transform.position = new Vector3(-3, 0, -10);
		var cam = C<Camera>(cg);
		cam.orthographicSize = 9;
		C<CameraMovement>(cg).target = On(Make("Camera target", -3, 0, typeof(CameraTargetMovement))).transform;
		On(cg);

		// The player's creature, steered by the pointer; on layer "Player" for the damage area.
		var player = Creature("Player", -7, -1, typeof(FollowerController_Player));
		player.layer = LayerMask.NameToLayer("Player");
		var pc = C<FollowerController_Player>(player);
		pc.materials = new[] { M("player"), M("evil player") }; pc.finMaterials = new[] { M("fin"), M("evil fin") };
		pc.glowMaterials = new[] { M("glow"), M("evil glow") }; pc.biteSounds = new[] { Clip("bite") };
		On(player);
		var f1 = On(Follower("Follower 1", -5, 2, hc, FollowerType.follower));
		var f2 = On(Follower("Follower 2", -12, 6, hc, FollowerType.follower));
		var anti = Follower("Antifollower", -8, 3, null, FollowerType.antifollower);
		C<HealthController>(anti).maxHp = 3; On(anti);

		// A current flowing right (its up axis), with particles and sound on a child.
		var current = Make("Current", -3, 0, typeof(BoxCollider), typeof(Current));
		current.transform.localScale = new Vector3(4, 10, 1);
		current.transform.rotation = Quaternion.Euler(0, 0, -90);
		C<Collider>(current).isTrigger = true;
		var cur = C<Current>(current);
		cur.intensityA = 8; cur.intensityB = 2; cur.durationA = 2; cur.durationB = 2; cur.transitionDuration = 1;
		var fx = Make("Current FX", -3, 0, typeof(CurrentParticles), typeof(CurrentSound));
		fx.transform.parent = current.transform;
		var cs = C<CurrentSound>(fx);
		cs.weakCurrentSound = Clip("weak"); cs.mediumCurrentSound = Clip("medium"); cs.strongCurrentSound = Clip("strong");
		On(fx); On(current);

		// A floor on layer "Terrain" and a rock falling onto it; its dust is the generator's particle.
		var floor = Make("Floor", 0, -9, typeof(BoxCollider));
		floor.layer = LayerMask.NameToLayer("Terrain");
		floor.transform.localScale = new Vector3(40, 1, 1);
		On(floor);
		var particle = Make("Particle", 0, 0, typeof(MeshRenderer), typeof(BasicParticle));
		particle.renderer.sharedMaterial = M("particle");
		var rock = Make("Rock", 8, -4, typeof(Rigidbody), typeof(BoxCollider), typeof(Rock));
		C<Rigidbody>(rock).mass = 100;
		var rk = C<Rock>(rock);
		rk.impactSoundsLight = new[] { Clip("rock impact") }; rk.slideSounds = new[] { Clip("rock slide") }; rk.dust = particle;
		On(rock);

		// A free rope hanging into the current, from its object down to the end marker.
		var rope = Make("Rope", -3, 8, typeof(Rope), typeof(RopeDeactivator));
		rope.renderer.sharedMaterial = M("rope");
		C<Rope>(rope).endPoint = On(Make("Rope end", -3, 2)).transform;
		C<Rope>(rope).collisionsEnabled = true;
		On(rope);

		var powerup = Make("Powerup", 1, 0, typeof(SphereCollider), typeof(Powerup));
		C<Collider>(powerup).isTrigger = true;
		C<Powerup>(powerup).sounds = new[] { Clip("powerup") };
		On(powerup);

		// Its right axis points down: leaving it below its centre kills.
		var area = Make("Damage area", -6, -6.5f, typeof(BoxCollider), typeof(DamageArea));
		area.transform.localScale = new Vector3(4, 2, 1);
		area.transform.rotation = Quaternion.Euler(0, 0, -90);
		C<Collider>(area).isTrigger = true;
		On(area);

		var cocoon = Make("Cocoon segment", -9, -3, typeof(MeshRenderer), typeof(BoxCollider), typeof(HealthController), typeof(CoconSegment));
		C<HealthController>(cocoon).maxHp = 5; On(cocoon);

		var gen = Make("Generator", 4, 5, typeof(CustomObjectGenerator));
		var og = C<CustomObjectGenerator>(gen);
		og.objects = new[] { particle }; og.objectsPerSecond = 3; og.generatorSize = 2; og.numObjectsToGenerate = 12;
		On(gen);

		var fp = Make("Focuspoint", 6, 3, typeof(Focuspoint));
		C<Focuspoint>(fp).bonusCamHeight = 20; On(fp);

		// The hero's callback ring, wide enough to reach the far follower.
		var ring = Make("Callback ring", -3, 0, typeof(SphereCollider), typeof(MeshRenderer), typeof(Callback));
		C<Collider>(ring).isTrigger = true;
		ring.renderer.sharedMaterial = M("ring");
		C<Callback>(ring).SetHero(hc); C<Callback>(ring).SetRadius(30);
		On(ring);

		// 8 s; the pointer goes to the antifollower, the cocoon, the damage area, then near the hero.
		var watched = new[] { anti, cocoon, powerup, ring, gen, player };
		var seen = new HashSet<UnityEngine.Object>();
		int played = 0, spawned = 0; bool shaking = false;
		Input.mouseButtons[0] = true;
		for (int frame = 1; frame <= 400; frame++) {
			Vector3 aim = anti != null ? anti.transform.position : cocoon != null ? cocoon.transform.position
				: Time.time < 5 ? new Vector3(-6, -6.2f, 0) : hero.transform.position + new Vector3(-2, -2, 0);
			Vector3 v = cam.WorldToViewportPoint(aim);
			Input.mousePosition = new Vector3(v.x * Screen.width, v.y * Screen.height, 0);
			Engine.Step(1);
			float t = Time.time;

			int playing = 0;
			foreach (AudioSource s in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource))) {
				if (s.isPlaying) playing++;
				if (s.gameObject.name == "One shot audio" && seen.Add(s)) { played++; Console.WriteLine($"t={t:F2} sound: {s.clip.name}"); }
			}
			foreach (BasicParticle b in UnityEngine.Object.FindObjectsOfType(typeof(BasicParticle)))
				if (seen.Add(b)) spawned++;
			foreach (GameObject go in watched)
				if (go == null && seen.Add(go)) Console.WriteLine($"t={t:F2} {go.name} destroyed");
			foreach (GameObject f in new[] { f1, f2 })
				if (C<FollowerMovement>(f).adrenaline > 0 && seen.Add(f))
					Console.WriteLine($"t={t:F2} {f.name} called back by the ring");
			bool shake = CameraMovement.vibrationsDuration > 0;
			if (shake && !shaking)
				Console.WriteLine($"t={t:F2} camera shakes: intensity {CameraMovement.vibrationsIntensity:F0} for {CameraMovement.vibrationsDuration:F2} s");
			shaking = shake;

			if (frame % 50 != 0) continue;
			Console.WriteLine($"[{t:F0} s] hero {P(hero)} hp {Hp(hero)} | player {P(player)} hp {Hp(player)} | followers {P(f1)} {P(f2)}"
				+ $" | antifollower hp {Hp(anti)} | cocoon hp {Hp(cocoon)}");
			Console.WriteLine($"      camera {cg.transform.position} size {cam.orthographicSize:F1} | current {cur.intensity:F1} (particles"
				+ $" {C<ParticleSystem>(fx).startSpeed:F1}, volume {C<AudioSource>(fx).volume:F2}) | rope end {P(rope.transform.GetChild(0).GetChild(6).gameObject)}"
				+ $" | spawned {spawned} | sounds {played} played, {playing} playing | fade {(CameraFade.mInstance == null ? 0 : CameraFade.mInstance.color.a):F2}");
		}
	}
}
