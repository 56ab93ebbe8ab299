/*
 * Tests the line-strip mesh, the captain's tails and bite, rope building, water currents with
 * their particles and sounds, the following camera with its zoom, shake and fade, the camera
 * target and the callback ring. Small factories build the objects, most of them setting components
 * before activation. Each test then advances time with Engine.Step or Seconds and compares meshes,
 * velocities, intensities or sizes with values worked out by hand. Static state is read or set
 * directly, so the order of calls inside each test matters: CameraMovement's vibration fields,
 * CameraFade.mInstance, GlobalUpdater flags and LevelSerializer.IsDeserializing.
 */
using System;
using UnityEngine;
using Xunit;
using static Xunit.Assert;
using CM = CameraMovement;

namespace Hero.Tests;

public class LinesCurrentsCameraAndCaptainTests : Scene
{
	static Vector3 V(float x, float y, float z = 0) => new Vector3(x, y, z);
	/// <summary>
	/// Passes when the distance is under tol; the failure message prints both vectors.
	/// </summary>
	static void Near(Vector3 e, Vector3 a, float tol = 0.01f) => True((e - a).magnitude < tol, $"{e.x} {e.y} {e.z} vs {a.x} {a.y} {a.z}");
	/// <summary>
	/// Each line point i owns vertices 2i and 2i + 1, one on each side of its width, so their
	/// midpoint is the point itself.
	/// </summary>
	static Vector3 Mid(Mesh m, int i) => (m.vertices[2 * i] + m.vertices[2 * i + 1]) / 2;
	static Mesh MeshOf(Component c) => ((MeshFilter)c.GetComponent(typeof(MeshFilter))).sharedMesh;
	static Rigidbody Rb(GameObject g) => Get<Rigidbody>(g);
	static Rigidbody Joined(Component c) => ((CharacterJoint)c.GetComponent(typeof(CharacterJoint))).connectedBody;
	/// <summary>
	/// The fade that is running now; tests expect null when there is none.
	/// </summary>
	static CameraFade Fade => CameraFade.mInstance;
	static float Size(CM cm) => cm.camera.orthographicSize;

	// One component, set before its Awake.
	static T Make<T>(Vector3 p, Action<T> set = null) where T : Component
	{
		var go = Build(typeof(T).Name, p, typeof(T));
		set?.Invoke(Get<T>(go));
		return Get<T>(Activate(go));
	}

	static GameObject Wall(Vector3 p, Vector3 scale)
	{
		var w = Build("Wall", p, typeof(BoxCollider));
		w.layer = LayerMask.NameToLayer("Terrain"); w.transform.localScale = scale;
		return Activate(w);
	}

	static GameObject Hero(Vector3 p, Vector3 v, bool player = true)
	{
		var h = Build("Hero", p, typeof(MeshRenderer), typeof(HeroMovement), typeof(HeroController));
		h.tag = "Hero";
		// A hero with player set to false is one the camera target ignores.
		Get<HeroController>(h).player = player;
		Rb(h).useGravity = false; Rb(h).velocity = v;
		return Activate(h);
	}

	// A player hero, its camera target and the main camera (size 9) following it.
	static CM Rig(Vector3 p, Vector3 v)
	{
		Hero(p, v);
		var cam = MainCamera(p, 9).gameObject;
		// Deactivated so that the CameraMovement added next gets its target before it starts.
		cam.active = false;
		var cm = (CM)cam.AddComponent(typeof(CM));
		cm.target = Activate(Build("Target", p, typeof(CameraTargetMovement))).transform;
		Activate(cam);
		return cm;
	}

	// An inactive creature with a head and a tail, not falling.
	static GameObject Follower(Vector3 p, UpdateMode mode = UpdateMode.onlyOnScreen, bool deactivator = false)
	{
		var f = Build("Follower", p, typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(FollowerModelUpdater),
			typeof(FollowerController), typeof(FollowerTail2));
		if (deactivator) f.AddComponent(typeof(FollowerDeactivator));
		var head = new GameObject("Head");
		head.AddComponent(typeof(MeshRenderer));
		head.transform.parent = f.transform;
		// Only updateMode is set here; callers activate the follower themselves after any further
		// changes.
		Rb(f).useGravity = false; Fc(f).updateMode = mode;
		return f;
	}
	static FollowerController Fc(GameObject f) => Get<FollowerController>(f);
	static float Adr(GameObject f) => Get<FollowerMovement>(f).adrenaline;

	static Current Cur(Vector3 p, float a, Action<Current> set = null, float size = 10)
	{
		var go = Build("Current", p, typeof(BoxCollider), typeof(Current));
		Get<BoxCollider>(go).isTrigger = true;
		// The scale makes the trigger box size by size, centred on p.
		go.transform.localScale = V(size, size, 1);
		var c = Get<Current>(go);
		c.intensityA = a;
		set?.Invoke(c);
		Activate(go);
		return c;
	}
	// A 1 s, ramp 1 s, B (half of A) 1 s, ramp 1 s
	static void Cycle(Current c) { c.durationA = c.transitionDuration = c.durationB = 1; c.intensityB = c.intensityA / 2; }

	static Rigidbody Body(Vector3 p, float mass = 1)
	{
		var go = Build("Body", p, typeof(Rigidbody), typeof(SphereCollider), typeof(CurrentHandler));
		// Mass matters only while the current does not ignore it.
		Rb(go).useGravity = false; Rb(go).mass = mass;
		return Rb(Activate(go));
	}

	// 1. Line strip

	static CustomLineRenderer Line(Vector3 p, Action<CustomLineRenderer> set = null)
	{
		// A camera at the origin keeps the line on screen.
		MainCamera(V(0, 0));
		var line = (CustomLineRenderer)Build("Line", p, typeof(CustomLineRenderer)).GetComponent(typeof(CustomLineRenderer));
		set?.Invoke(line);
		Activate(line.gameObject);
		return line;
	}

	[Fact]
	public void LineStrip_BuildsVerticesWithWidthsAndPixelUVs()
	{
		var line = Line(V(0, 0), l => {
			l.renderer.sharedMaterial = new Material("m") { mainTexture = new Texture2D(128, 64) };
			C_UVCoords uv = l.uvCoords;
			uv.inPixels = true;
			// A 128 x 64 texture with coordinates in pixels: the expected UVs show RU (0, 64) as
			// (0, 1) and LD (128, 0) as (1, 0).
			uv.RU = V(0, 64); uv.LD = V(128, 0); uv.RD = V(128, 64);
		});
		line.SetVertexCount(3);
		// A width of 2 at the start tapers to 1 at the end, giving half-widths of 1, 0.75 and 0.5
		// at x 0, 2 and 4.
		line.SetWidth(2, 1);
		for (int i = 0; i < 3; i++) line.SetPosition(i, V(2 * i, 0));
		Engine.Step(1);
		Mesh m = MeshOf(line);
		Equal(new[] { V(0, -1), V(0, 1), V(2, -0.75f), V(2, 0.75f), V(4, -0.5f), V(4, 0.5f) }, m.vertices);
		// u runs from 1 at the first point to 0 at the last, and v from 0 on the lower edge to 1
		// on the upper; the middle pair sits at u 0.5.
		Near(V(1, 0), m.uv[0]);
		Near(V(1, 1), m.uv[1]);
		Near(V(0.5f, 0), m.uv[2]);
		Near(V(0, 1), m.uv[5]);
		// Default UVs: LD (0,1) to RU (1,0). A set z reaches the last pair too.
		line.uvCoords = new C_UVCoords();
		line.SetZPos(0.5f);
		line.SetVertexCount(3);
		for (int i = 0; i < 3; i++) line.SetPosition(i, V(2 * i, 0));
		Engine.Step(1);
		m = MeshOf(line);
		Near(V(0, 1), m.uv[0]);
		Near(V(1, 0), m.uv[5]);
		Equal(0.5f, m.vertices[5].z);
	}

	static void Widths(CustomLineRenderer line, params float[] expected)
	{
		// The points lie along x, so the y difference within a pair is the full width at that
		// point.
		for (int i = 0; i < expected.Length; i++) line.SetPosition(i, V(i, 0));
		Engine.Step(1);
		Vector3[] v = MeshOf(line).vertices;
		for (int i = 0; i < expected.Length; i++) Equal(expected[i], Math.Abs(v[2 * i + 1].y - v[2 * i].y), 3);
	}

	[Fact]
	public void LineStrip_ResamplesWidthProfileOntoVertexCount()
	{
		var line = Line(V(0, 0));
		line.SetVertexCount(4);
		line.SetWidth(new float[] { 0, 4, 0, 4, 0 });
		// These widths equal linear interpolation. The four points fall at profile positions 0,
		// 4/3, 8/3 and 4, so they read 0, then 4 - 4/3 = 8/3, then 8/3, then 0.
		Widths(line, 0, 8 / 3f, 8 / 3f, 0);
		line.SetVertexCount(3);
		// Three points at positions 0, 1.5 and 3 of the four widths just computed give 0, 8/3 and
		// 0. The original profile would give 0, 0 and 0, so the count change resamples the current
		// widths.
		Widths(line, 0, 8 / 3f, 0);
		line.SetWidth(new float[] { 1, 3 });
		// Two widths, 1 and 3, spread over three points give 1, 2 and 3.
		Widths(line, 1, 2, 3);
	}

	[Fact]
	public void LineStrip_WorldPointsTurnIntoRotatedLocalSpace()
	{
		var line = Line(V(1, 1), l => {
			l.transform.rotation = Quaternion.Euler(0, 0, 90);
			l.useWorldSpace = true;
		});
		line.SetVertexCount(2);
		line.SetWidth(0, 0);
		// World (1, 3) minus the position (1, 1) is (0, 2); undoing the 90-degree turn gives local
		// (2, 0).
		line.SetPosition(0, V(1, 3));
		// Index 2 lies past the two-point count; the checks expect points 0 and 1 to be unaffected
		// by it.
		line.SetPosition(2, V(9, 9));
		line.SetPosition_Prepare();
		// After Prepare, world (-1, 1) lies at (-2, 0) from the position and turns into local (0,
		// 2).
		line.SetPosition_WithoutGoniometry(1, V(-1, 1));
		Engine.Step(1);
		Near(V(2, 0), Mid(MeshOf(line), 0));
		Near(V(0, 2), Mid(MeshOf(line), 1));
	}

	// 2. Captain's tails

	static GameObject Captain(float x, Vector3 v, bool kinematic)
	{
		var h = Build("Hero", V(x, 0), typeof(CaptainTails));
		Rb(h).useGravity = false; Rb(h).isKinematic = kinematic; Rb(h).velocity = v;
		return Activate(h);
	}

	[Fact]
	public void CaptainTails_FollowHeroWithTaperedTails()
	{
		MainCamera(V(0, 0));
		var hero = Captain(0, V(5, 0), false);
		Seconds(1);
		// Three tails are children. The first one's mesh has 8 pairs, 0.22 wide at the root and
		// closing to zero at the tip, which trails behind the hero moving along +x.
		Equal(3, hero.transform.childCount);
		Mesh m = MeshOf(hero.transform.GetChild(0));
		Near(V(-0.085f, -0.1f), Mid(m, 0));
		Equal(0.22f, (m.vertices[1] - m.vertices[0]).magnitude, 3);
		Equal(0, (m.vertices[15] - m.vertices[14]).magnitude, 3);
		InRange(Mid(m, 7).x, -2, -0.5f);
	}

	// Sideways travel of the first tail's middle over 0.5 s.
	static float Wobble(GameObject hero)
	{
		Mesh m = MeshOf(hero.transform.GetChild(0));
		float sum = 0, last = Mid(m, 4).x;
		for (int i = 0; i < 25; i++) {
			Engine.Step(1);
			// The absolute x change is summed each step, so back-and-forth motion adds up instead
			// of cancelling out.
			sum += Math.Abs(Mid(m, 4).x - last);
			last = Mid(m, 4).x;
		}
		return sum;
	}

	[Fact]
	public void CaptainTails_WaveFasterWithHeroSpeed()
	{
		MainCamera(V(0, 0));
		// Both are kinematic and 6 apart; only their set velocity, 0 or 10, differs.
		GameObject still = Captain(-3, V(0, 0), true), fast = Captain(3, V(10, 0), true);
		Engine.Step(2);
		float slow = Wobble(still), quick = Wobble(fast);
		True(quick > 3 * slow);
	}

	// 3. Rope

	static GameObject RopeObj(params Type[] extra)
	{
		var go = Build("Rope", V(0, 0), typeof(Rope));
		foreach (Type t in extra) go.AddComponent(t);
		// The end point sits 4 units along +x from the rope's start.
		Get<Rope>(go).endPoint = Activate(Build("End", V(4, 0))).transform;
		return go;
	}

	[Fact]
	public void Rope_BuildsJointedChainDrawsAndFreezesIt()
	{
		Camera cam = MainCamera(V(0, 0));
		var rope = Activate(RopeObj(typeof(RopeDeactivator)));
		Engine.Step(1);
		Transform segs = rope.transform.Find("Segments");
		Equal(5, segs.childCount);
		int handlers = 0;
		for (int i = 0; i < 5; i++) {
			Transform s = segs.GetChild(i);
			Equal(i == 0, s.rigidbody.isKinematic);
			Null(s.collider);
			if (i > 0) Same(segs.GetChild(i - 1).rigidbody, Joined(s));
			if (s.GetComponent(typeof(CurrentHandler)) != null) handlers++;
		}
		// Five segments: only the first is kinematic, none has a collider, each later one is
		// jointed to the one before it, and four of them carry a CurrentHandler.
		Equal(4, handlers);
		Seconds(0.5f);
		Mesh m = MeshOf(rope.transform);
		// Each segment's local position equals the midpoint of its mesh pair with z dropped, since
		// the mesh lies at z 0.05.
		for (int i = 0; i < 5; i++) Near(segs.GetChild(i).localPosition, Mid(m, i) - V(0, 0, Mid(m, i).z), 1e-4f);
		Equal(0.05f, m.vertices[0].z);
		// Hanging from the fixed first segment, the free end has sagged more than 1 below the
		// start.
		True(segs.GetChild(4).position.y < -1);
		cam.transform.position = V(100, 0, -10);
		Engine.Step(1);
		// With the camera moved away, every segment is expected to turn kinematic, so the rope
		// freezes.
		for (int i = 0; i < 5; i++) True(segs.GetChild(i).rigidbody.isKinematic);
	}

	[Fact]
	public void Rope_BuiltOffScreenStaysFrozenUntilSeen()
	{
		Camera cam = MainCamera(V(100, 0));
		Transform segs = Activate(RopeObj(typeof(RopeDeactivator))).transform;
		Seconds(0.5f);
		segs = segs.Find("Segments");
		// Built off screen, the end is still at its straight position (4, 0) after half a second.
		Near(V(4, 0), segs.GetChild(4).position);
		cam.transform.position = V(0, 0, -10);
		Engine.Step(1);
		// Once seen, only the first segment stays kinematic and the rest hang free.
		for (int i = 0; i < 5; i++) Equal(i == 0, segs.GetChild(i).rigidbody.isKinematic);
	}

	[Fact]
	public void Rope_HungBodiesJoinEndsRubWhileFastAndComeToRest()
	{
		MainCamera(V(0, 0));
		// A still hook at the start and a 3 kg weight one joint below the end, in water.
		Rigidbody start = Make<Rigidbody>(V(0, 0), r => r.isKinematic = true), weight = Make<Rigidbody>(V(4, -1), r => { r.mass = 3; r.drag = 1; });
		var go = RopeObj(typeof(RopeDeactivator), typeof(Rope_rubSoundController));
		// The RopeBuilder on the same object gets its drag and joint limit before activation.
		Get<RopeBuilder>(go).segmentDrag = 1;
		Get<RopeBuilder>(go).degreeOfFreedom = 30;
		Get<Rope>(go).attachedRigidbody_start = start;
		Get<Rope>(go).attachedRigidbody = weight;
		AudioSource rub = Get<AudioSource>(go);
		rub.clip = Clip("rub", 60);
		Activate(go);
		Engine.Step(1);
		Transform segs = go.transform.Find("Segments"), last = segs.GetChild(4);
		// With a start body attached, even the first segment is free and jointed to the hook; the
		// weight is jointed to the last segment and parented under it.
		False(segs.GetChild(0).rigidbody.isKinematic);
		Same(start, Joined(segs.GetChild(0)));
		Same(last.rigidbody, Joined(weight));
		Same(last, weight.transform.parent);
		// The end joints swing by the degree of freedom.
		foreach (Component b in new Component[] { segs.GetChild(0), weight })
			Equal(30, ((CharacterJoint)b.GetComponent(typeof(CharacterJoint))).swing1Limit.limit);
		// Once bodies hang on the rope, the deactivator is expected to have been removed.
		Null(Get<RopeDeactivator>(go));
		False(rub.isPlaying);
		// The weight can fall 5 units, to 6 below the hook; the sound plays on from its start while it is fast.
		float played = 0;
		for (int i = 0; i < 100; i++) {
			Engine.Step(1);
			// sqrt(2 x 9.81 x 5), about 9.9, is the speed after a free 5-unit fall; the weight
			// must never reach it.
			True(weight.velocity.magnitude < Mathf.Sqrt(2 * 9.81f * 5));
			// After the first few steps the playback position must keep rising, so the rub sound
			// plays on instead of restarting.
			if (i > 10) True(rub.time > played);
			played = rub.time;
		}
		Seconds(8);
		// 8 s later the weight rests one unit below the last segment, almost still, and the rub
		// sound has stopped.
		Near(last.position - V(0, 1), weight.transform.position, 0.05f);
		True(weight.velocity.magnitude < 0.05f);
		False(rub.isPlaying);
	}

	// 4. Currents

	[Fact]
	public void Current_PushesBodyAlongItsUpOnlyWhileInside()
	{
		// Turned 90 degrees about z, the current's up points along -x.
		Cur(V(0, 0), 20, c => c.transform.rotation = Quaternion.Euler(0, 0, 90));
		Rigidbody b = Body(V(4, 0));
		Seconds(0.5f);
		True(b.velocity.x < -5);
		Equal(0, b.velocity.y, 3);
		Seconds(1);
		Vector3 v = b.velocity;
		Seconds(0.5f);
		// Past x -5.5 the body is outside the 10-wide box. Its velocity is the same as 0.5 s
		// earlier, so nothing pushes it outside.
		True(b.transform.position.x < -5.5f);
		Near(v, b.velocity, 1e-4f);
	}

	[Fact]
	public void Current_CyclesARampBRampOrStaysConstant()
	{
		Current c = Cur(V(0, 0), 20, Cycle), k = Cur(V(50, 0), 20, x => x.intensityB = 10);
		// at 0.5, 1.3, 2.5, 3.3 and 4.5 s
		float[] steps = { 0.5f, 0.8f, 1.2f, 0.8f, 1.2f }, expected = { 20, 17, 10, 13, 20 };
		for (int i = 0; i < 5; i++) {
			Seconds(steps[i]);
			Equal(expected[i], c.intensity, 1);
			// k leaves the durations unset and stays at 20 although its intensityB is 10.
			Equal(20, k.intensity);
		}
	}

	[Fact]
	public void Current_ReactivatedRestartsItsCycle()
	{
		Current c = Cur(V(0, 0), 20, Cycle);
		Seconds(2.5f);
		Equal(10, c.intensity, 1);
		c.gameObject.active = false;
		Engine.Step(1);
		c.gameObject.active = true;
		Engine.Step(1);
		// One step inactive and then one step active bring the current back to A at 20, starting a
		// new cycle.
		Equal(20, c.intensity, 1);
		Seconds(1.5f);
		// 1.52 s into the cycle: 52% down the first ramp
		Equal(14.8f, c.intensity, 1);
	}

	[Fact]
	public void CurrentHandler_OnlyStrongestByMagnitudePushes()
	{
		Cur(V(0, 0), 10);
		Cur(V(0, 0), -30);
		Rigidbody b = Body(V(0, 0));
		Seconds(0.5f);
		// 24 pushes of -30 * 0.02; both added would give -9.6
		Equal(-14.4f, b.velocity.y, 2);
	}

	[Fact]
	public void CurrentHandler_TerrainHidesCurrentExceptFromRocks()
	{
		Cur(V(0, 0), 20, c => c.testVisibility = true, 20);
		Wall(V(0, 3), V(6, 1, 1));
		// The 20-unit current spans -10 to 10. The wall, from x -3 to 3 and y 2.5 to 3.5, lies
		// between the current's centre and both bodies at y 6, but not between it and the body at
		// (6, 0).
		Rigidbody hidden = Body(V(-1, 6)), rock = Body(V(1, 6)), seen = Body(V(6, 0));
		rock.gameObject.tag = "Rock";
		Seconds(0.3f);
		Equal(V(0, 0), hidden.velocity);
		True(rock.velocity.y > 1);
		True(seen.velocity.y > 1);
	}

	[Fact]
	public void CurrentHandler_IgnoreMassPushesHeavyLikeLight()
	{
		Cur(V(0, 0), 20);
		Cur(V(30, 0), 20, c => c.ignoreMass = true);
		Rigidbody light = Body(V(-2, 0)), heavy = Body(V(2, 0), 4), light2 = Body(V(28, 0)), heavy2 = Body(V(32, 0), 4);
		Seconds(0.5f);
		// Without ignoreMass, the 4 kg body gains a quarter of the 1 kg body's velocity.
		Equal(light.velocity.y, 4 * heavy.velocity.y, 3);
		// 24 steps of 20 / 100
		Equal(4.8f, light2.velocity.y, 3);
		Equal(4.8f, heavy2.velocity.y, 3);
	}

	[Fact]
	public void CurrentHandler_DropsInactiveCurrent()
	{
		var strong = Cur(V(0, 0), 20).gameObject;
		Cur(V(0, 0), 10);
		Rigidbody b = Body(V(0, -4));
		Seconds(0.2f);
		strong.active = false;
		Engine.Step(2);
		float v = b.velocity.y;
		Seconds(0.5f);
		// 25 pushes of the weaker current: 10 * 0.02 each
		Equal(v + 5, b.velocity.y, 2);
	}

	// 5. Current particles

	static GameObject Particles(Transform parent)
	{
		var p = Build("Particles", V(0, 0), typeof(CurrentParticles));
		p.transform.parent = parent;
		return Activate(p);
	}

	[Fact]
	public void CurrentParticles_FollowParentCurrentOrRemoveThemselves()
	{
		ParticleSystem ps = Get<ParticleSystem>(Particles(Cur(V(0, 0), 30, Cycle).transform));
		var orphan = Particles(new GameObject("Plain").transform);
		Seconds(0.5f);
		// 18 at intensity 30 and later 9 at intensity 15: the start speed is 0.6 times the
		// current's intensity.
		Equal(18, ps.startSpeed, 3);
		Equal(1, ps.startColor.a, 3);
		// Under a parent without a Current, the component removes itself.
		Null(Get<CurrentParticles>(orphan));
		Seconds(2);
		Equal(9, ps.startSpeed, 3);
		// Alpha is 1 during A and 0.75 during B, which is half of A.
		Equal(0.75f, ps.startColor.a, 3);
	}

	// 6. Current sound

	// A current with a sound, volume 0.5.
	static AudioSource Sound(float a, Action<Current> set = null) => Cur(V(0, 0), a, c => {
		set?.Invoke(c);
		var s = (CurrentSound)c.gameObject.AddComponent(typeof(CurrentSound));
		s.weakCurrentSound = Clip("weak"); s.mediumCurrentSound = Clip("medium"); s.strongCurrentSound = Clip("strong");
		// 0.5 is the volume the tests expect while the current is at its full intensity A.
		c.audio.volume = 0.5f;
	}).audio;

	[Fact]
	public void CurrentSound_VolumeFollowsVaryingCurrent()
	{
		AudioSource a = Sound(25, Cycle);
		Seconds(0.5f);
		// An intensity of 25 selects the medium clip.
		Equal("medium", a.clip.name);
		True(a.isPlaying && a.loop);
		Equal(0.5f, a.volume, 3);
		Seconds(2);
		// At 2.5 s the intensity is B, half of A, and the volume halves to 0.25.
		Equal(0.25f, a.volume, 3);
	}

	[Theory]
	[InlineData(19, "weak")]
	[InlineData(29, "medium")]
	[InlineData(30, "strong")]
	public void CurrentSound_ConstantPicksClipAndLoops(float a, string clip)
	{
		AudioSource src = Sound(a);
		Seconds(1);
		// The rows put the thresholds at 19 weak, 29 medium and 30 strong. A constant current
		// keeps its looping clip, and the CurrentSound component removes itself.
		Equal(clip, src.clip.name);
		True(src.isPlaying && src.loop);
		Null(src.GetComponent(typeof(CurrentSound)));
	}

	// 7. Camera

	[Fact]
	public void Camera_FollowsTargetAheadAndZoomsOutWithSpeed()
	{
		var cm = Rig(V(0, 0), V(5, 0));
		Seconds(5);
		Vector3 cam = cm.transform.position;
		// After 5 s at 5 units per second the hero is near x 25; the camera should be 1 to 4.5
		// ahead of it, level with it and 9 back on z.
		InRange(cam.x - 25, 1, 4.5f);
		Near(V(cam.x, 0, -9), cam);
		// 9 + (15 - 9) * half speed
		Equal(12, Size(cm), 1);
	}

	[Fact]
	public void Camera_DrawnToFocuspointAndZoomedByItsBonus()
	{
		var cm = Rig(V(0, 0), V(0, 0));
		Make<Focuspoint>(V(5, 0), f => f.bonusCamHeight = 50);
		Seconds(6);
		// drag and zoom both reach 7.5 units, full within 3.75: at 5 units 2/3 of the way
		Equal(10 / 3f, cm.transform.position.x, 2);
		Equal(12, Size(cm), 2);
	}

	[Fact]
	public void Camera_LinearFocuspointPullsAlongStrip()
	{
		var cm = Rig(V(2, 1), V(0, 0));
		Make<Focuspoint_Linear>(V(0, 0), f => f.transform.localScale = V(10, 4, 1));
		Seconds(6);
		// 3 units to the strip's end, at half strength 1 unit off its centre line
		Near(V(3.5f, 1, -9), cm.transform.position);
		GameObject.FindGameObjectsWithTag("Hero")[0].transform.position = V(7, 0);
		Seconds(6);
		Near(V(7, 0, -9), cm.transform.position);
	}

	[Fact]
	public void Camera_RezoomsOnBonusHeightOnlyWhileNotFixed()
	{
		var cm = Rig(V(0, 0), V(0, 0));
		// While the camera is fixed, a bonus height changes nothing.
		CM.SetBonusCamHeight(1, 1);
		Seconds(3);
		Equal(9, Size(cm), 2);
		GlobalUpdater.cameraFixed = false;
		// Unfixed, a factor of 2 doubles the base size of 9 to 18, reached gradually: between 9.1
		// and 13.5 after 1 s.
		CM.SetBonusCamHeight(1, 2);
		Seconds(1);
		InRange(Size(cm), 9.1f, 13.5f);
		Seconds(6);
		Equal(18, Size(cm), 1);
	}

	[Fact]
	public void Camera_DoubleScreenWakesAndSleepsFollowers()
	{
		Rig(V(0, 0), V(0, 0));
		var ds = Activate(Follower(V(30, 0), UpdateMode.doubleScreen, true));
		var only = Activate(Follower(V(30, 5), UpdateMode.onlyOnScreen, true));
		Engine.Step(2);
		// Both followers are 30 away: doubleScreen wakes its follower there and onlyOnScreen does
		// not.
		True(Fc(ds).enabled);
		Equal("Follower", ds.tag);
		False(Fc(only).enabled);
		ds.transform.position = V(100, 0);
		// Moved far away, the follower keeps its tag until half a second before twice
		// maxTimeWithoutHero and has lost it half a second after that.
		Seconds(FollowerController.maxTimeWithoutHero * 2 - 0.5f);
		Equal("Follower", ds.tag);
		Seconds(1);
		Equal("Untagged", ds.tag);
		False(Get<FollowerTail2>(ds).enabled);
		// Its tail turns off but its movement stays on.
		True(Get<FollowerMovement>(ds).enabled);
	}

	// 8. Camera shake

	[Fact]
	public void Camera_ShakesOnRockImpactAndFades()
	{
		var cm = Rig(V(0, 0), V(0, 0));
		Seconds(1);
		CM.RockImpactNearby(Make<Rigidbody>(V(0, 2), r => { r.mass = 300; r.isKinematic = true; }).transform, 1);
		Seconds(0.2f);
		// 0.2 s after the impact the camera is off its rest position (0, 0, -9).
		True((cm.transform.position - V(0, 0, -9)).magnitude > 0.05f);
		Seconds(0.8f);
		// 100 * (1 - 2² / 18²), fading to 0 over 1.975 s
		Equal(48.77f, CM.vibrationsIntensity, 1);
		Seconds(3);
		// Once the shake has faded, the camera is back within 0.05 of rest.
		Near(V(0, 0, -9), cm.transform.position, 0.05f);
	}

	[Fact]
	public void Vibrate_LongerReplacesAndStacksWhileFading()
	{
		MainCamera(V(0, 0), 9);
		CM.Vibrate(V(0, 18.5f), 100);
		// 18.5 below the camera is beyond the reach of 18, so no vibration starts.
		Equal(0, CM.vibrationsDuration);
		CM.Vibrate(V(0, 9), 100);
		// At a distance of 9: 100 x (1 - 81/324) = 75.
		Equal(75, CM.vibrationsIntensity, 3);
		CM.Vibrate(80, 1, true);
		Equal(75, CM.vibrationsIntensity, 3);
		CM.Vibrate(40, 2, false);
		Equal(70, CM.vibrationsIntensity, 3);
		Equal(0, CM.vibrationsIntensityDecreasePerSecond);
		CM.Vibrate(20, 4, true);
		Equal(20, CM.vibrationsIntensity, 3);
		// Fading 20 away over 4 s loses 5 per second.
		Equal(5, CM.vibrationsIntensityDecreasePerSecond, 3);
	}

	[Theory]
	[InlineData(300, 0, 2, 100)]
	[InlineData(150, 9, 0.8f, 30)]
	[InlineData(300, 18.5f, 1, 0)]
	public void RockImpact_ScalesByStrengthDistanceMass(float mass, float dist, float strength, float expected)
	{
		MainCamera(V(0, 0), 9);
		CM.RockImpactNearby(Make<Rigidbody>(V(0, dist), r => r.mass = mass).transform, strength);
		// The middle row works out as 100 x (1 - 9²/18²) x 150/300 x 0.8 = 30; its duration, 30 /
		// 50, is 0.6.
		Equal(expected, CM.vibrationsIntensity, 2);
		Equal(expected / 50, CM.vibrationsDuration, 3);
	}

	// 9. Fade

	[Fact]
	public void Fade_FadesInFromBlackAtLevelStart()
	{
		Rig(V(0, 0), V(0, 0));
		Engine.Step(1);
		True(Fade != null);
		Equal(0, Fade.color.r);
		// One step after the level starts, the fade is black and opaque.
		Equal(1, Fade.color.a, 2);
		Seconds(3);
		// Alpha is 0.5 at 3 s, and the fade is gone by 6.1 s.
		Equal(0.5f, Fade.color.a, 2);
		Seconds(3.1f);
		True(Fade == null);
	}

	[Fact]
	public void Fade_AfterRestoreStartsOnceFromEnabledCamera()
	{
		LevelSerializer.IsDeserializing = true;
		var cm = Rig(V(0, 0), V(0, 0));
		Engine.Step(1);
		// During a restore no fade starts, and EndRestore with the camera component disabled
		// starts none either.
		True(Fade == null);
		cm.enabled = false;
		LevelSerializer.EndRestore();
		True(Fade == null);
		cm.enabled = true;
		LevelSerializer.EndRestore();
		True(Fade != null);
		Seconds(3);
		LevelSerializer.EndRestore();
		Engine.Step(1);
		// A later EndRestore leaves the running fade at its 3 s alpha of 0.5 instead of starting
		// over.
		Equal(0.5f, Fade.color.a, 1);
	}

	// 10. Camera target

	[Fact]
	public void CameraTarget_RunsAheadOfThePlayerHero()
	{
		var hero = Hero(V(0, 0), V(0, 5));
		// This hero is not the player, so the target ignores it.
		Hero(V(10, 0), V(5, 0), false);
		var t = Make<CameraTargetMovement>(V(50, 50));
		Engine.Step(1);
		// half the max speed of 10: half of 9 units ahead
		Near(hero.transform.position + V(0, 4.5f), t.transform.position);
		Equal(0.5f, t.playerSpeedPerc, 3);
	}

	[Fact]
	public void CameraTarget_CreaturePlayerThenNewHero()
	{
		var p = Build("Creature", V(0, 0), typeof(Rigidbody), typeof(FollowerMovement));
		// FollowerMovement is disabled so the creature does not steer itself; the test only sets
		// its velocity.
		Get<FollowerMovement>(p).enabled = false;
		Rb(p).isKinematic = true; Rb(p).velocity = V(6.5f, 0);
		Activate(p);
		var hero = Hero(V(20, 0), V(0, -5));
		var t = Make<CameraTargetMovement>(V(0, 0), c => c.player = p.transform);
		Engine.Step(1);
		// 4.5 ahead on +x, the direction of its velocity of 6.5.
		Near(V(4.5f, 0), t.transform.position);
		UnityEngine.Object.Destroy(p);
		Engine.Step(3);
		// With the creature destroyed, the target moves to the hero, 4.5 ahead along the hero's -y
		// velocity.
		Near(hero.transform.position + V(0, -4.5f), t.transform.position);
		// With no player left, the target waits, with no error.
		var err = Console.Error;
		var log = new System.IO.StringWriter();
		Console.SetError(log);
		UnityEngine.Object.Destroy(hero);
		Engine.Step(3);
		Console.SetError(err);
		Equal("", log.ToString());
	}

	// 11. Callback ring

	static Callback Ring(GameObject hero)
	{
		var go = Build("Ring", V(0, 0), typeof(MeshRenderer), typeof(SphereCollider), typeof(Callback));
		go.renderer.sharedMaterial = new Material("ring");
		Get<SphereCollider>(go).isTrigger = true;
		Callback c = Get<Callback>(Activate(go));
		// The hero, radius 10 and strength 40 are set after activation.
		c.SetHero(Get<HeroController>(hero)); c.SetRadius(10); c.SetStrength(40);
		return c;
	}

	[Fact]
	public void Callback_RingShrinksAndCallsLeavingFollower()
	{
		var hero = Hero(V(-10, 0), V(0, 0));
		var f = Activate(Follower(V(4, 0)));
		Callback ring = Ring(hero);
		Engine.Step(1);
		// After one step the scale has shrunk from 10 to 9.6.
		Equal(9.6f, ring.transform.localScale.x, 3);
		// alpha peaks at half size: 1 - |0.96 - 0.5| * 2
		Equal(0.08f, ring.renderer.sharedMaterial.color.a, 3);
		Seconds(0.3f);
		Same(Get<HeroController>(hero), Fc(f).GetMyHero());
		// Within 0.3 s the follower inside the ring takes the ring's hero and some adrenaline.
		InRange(Adr(f), 0.01f, 0.4f);
		Seconds(3);
		// The ring is gone after 3.3 s.
		True(ring == null);
	}

	[Fact]
	public void Callback_SkipsHiddenNearOrHostile()
	{
		var hero = Hero(V(6, 0), V(0, 0));
		HeroController hc = Get<HeroController>(hero);
		// The wall spans y 2.25 to 2.75 and x -3 to 3, between the ring's centre and the hidden
		// follower at (0, 4).
		Wall(V(0, 2.5f), V(6, 0.5f, 1));
		var hidden = Activate(Follower(V(0, 4)));
		GameObject near = Follower(V(4, 0)), far = Follower(V(-4, 0)), hostile = Follower(V(0, -4));
		Fc(near).hero = Fc(far).hero = hc;
		// a sleeping creature stays put until called
		Fc(far).enabled = false;
		Fc(hostile).followerType = FollowerType.antifollower;
		Activate(near); Activate(far); Activate(hostile);
		Ring(hero);
		Seconds(3);
		Null(Fc(hidden).GetMyHero());
		// near already has its hero 2 away and gets no adrenaline. far, 10 from its hero, is
		// called. hidden and hostile take no hero.
		Equal(0, Adr(near));
		True(Adr(far) > 0);
		Null(Fc(hostile).GetMyHero());
	}

	// 12. Captain's bite

	static void Biter()
	{
		var c = Build("Captain", V(0, 0), typeof(Rigidbody), typeof(SphereCollider), typeof(CaptainBiting));
		Rb(Activate(c)).isKinematic = true;
		// the cooldown also runs from the level start
		Seconds(1);
	}

	static HealthController Prey(string tag)
	{
		var p = Build("Prey", V(0, 5), typeof(Rigidbody), typeof(SphereCollider), typeof(HealthController));
		p.tag = tag; Rb(p).useGravity = false;
		return Get<HealthController>(Activate(p));
	}

	// Puts the prey against the captain for one frame, then away.
	static void Touch(HealthController prey, float y = 0.9f)
	{
		foreach (float at in new[] { y, 5 }) {
			prey.transform.position = V(0, at);
			// The velocity is zeroed at each placement so the prey does not drift between them.
			prey.rigidbody.velocity = V(0, 0);
			Engine.Step(1);
		}
	}

	[Fact]
	public void CaptainBite_DamagesWhatIsInFrontOnly()
	{
		Biter();
		HealthController behind = Prey("Hero"), front = Prey("Follower");
		Touch(behind, -0.9f);
		Touch(front);
		// y -0.9 is behind the captain and y 0.9 in front of it; only the one in front loses 2.
		Equal(10, behind.hp);
		Equal(8, front.hp);
	}

	[Fact]
	public void CaptainBite_CooldownAlliesOnlyWhileAllowed()
	{
		Biter();
		HealthController egg = Prey("Egg"), enemy = Prey("Antifollower");
		Touch(egg);
		Seconds(0.3f);
		Touch(egg);
		// A second touch 0.3 s after the first falls inside the cooldown; 0.8 s after the first,
		// another bite lands.
		Equal(8, egg.hp);
		Seconds(0.5f);
		Touch(egg);
		Equal(6, egg.hp);
		Seconds(1);
		Touch(enemy);
		// The antifollower is expected to be left untouched.
		Equal(10, enemy.hp);
		GlobalUpdater.antifollowersAttackingEnabled = false;
		Touch(egg);
		// With antifollowersAttackingEnabled off, the egg is not bitten again.
		Equal(6, egg.hp);
	}
}
