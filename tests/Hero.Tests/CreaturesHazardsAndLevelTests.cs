/*
 * Tests creatures, hazards, spawners, pickups, rocks and saved progress by building small scenes
 * from components, advancing time and checking the results. Most factory helpers set fields before
 * calling Activate, so each component starts with the test's values in place. Engine.Step advances
 * a number of steps and Seconds a span of time. Assertions read hp, velocities, tags, renderer
 * materials, clones found by name, one-shot sounds, and the lists and flags that GlobalUpdater
 * shares between objects. The progress tests instead call PersistenceManager and read PlayerPrefs,
 * with Application.levelCount and loadedLevel set first.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using PM = PersistenceManager;

namespace Hero.Tests
{
	public class CreaturesHazardsAndLevelTests : Scene
	{
		/// <summary>
		/// Index 0 of each pair is what a friendly creature shows and index 1 what it shows after
		/// turning hostile; the evilizer tests check this for body, head and fin.
		/// </summary>
		readonly Material[] mats = { new Material("friend"), new Material("foe") }, fins = { new Material("fin"), new Material("foeFin") };
		/// <summary>
		/// Only the player creature gets bite, so a test can count how many times bite plays.
		/// </summary>
		readonly AudioClip bite = Clip("bite"), heal = Clip("heal");

		// Inactive, with a "Head" child holding a fin; the controller's materials are set.
		GameObject Creature(Type controller, Vector3 pos)
		{
			var go = Build("Creature", pos, typeof(Rigidbody), typeof(MeshRenderer), typeof(SphereCollider), controller);
			// With gravity off, a creature stays in place unless it swims.
			Get<Rigidbody>(go).useGravity = false;
			var head = Build("Head", pos, typeof(MeshRenderer), typeof(FollowerModelUpdater));
			head.transform.parent = go.transform;
			head.active = true;
			// The fin is the head's first child, which Fin reads with GetChild(0).
			new GameObject("Fin").AddComponent(typeof(MeshRenderer)).transform.parent = head.transform;
			// dynamic lets one assignment reach the materials and finMaterials of whichever
			// controller type was passed; at run time both types must have these members.
			dynamic c = go.GetComponent(controller);
			(c.materials, c.finMaterials) = (mats, fins);
			// The pattern match works on the dynamic value's run-time type, so only the player
			// controller gets bite sounds.
			if (c is FollowerController_Player p) p.biteSounds = new[] { bite };
			return go;
		}

		// Kinematic, with health.
		static GameObject Body(string tag, Vector3 pos)
		{
			var go = Build(tag, pos, typeof(Rigidbody), typeof(SphereCollider), typeof(HealthController));
			go.tag = tag;
			// Kinematic, so the body stays wherever a test puts it.
			Get<Rigidbody>(go).isKinematic = true;
			return Activate(go);
		}

		static void Cam() => MainCamera(P(0, 0));
		static Vector3 P(float x, float y) => new Vector3(x, y, 0);
		static Vector3 V(GameObject go) => Get<Rigidbody>(go).velocity;
		static float Hp(GameObject go) => Get<HealthController>(go).hp;
		static Renderer Head(GameObject go) => go.transform.Find("Head").gameObject.renderer;
		static Renderer Fin(GameObject go) => go.transform.Find("Head").GetChild(0).gameObject.renderer;
		/// <summary>
		/// Every GameObject carries a Transform, so listing Transforms finds every object; the name
		/// must match exactly.
		/// </summary>
		static GameObject[] Named(string name) => UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Select(t => ((Transform)t).gameObject).Where(g => g.name == name).ToArray();
		/// <summary>
		/// Instantiated copies take the template's name with "(Clone)" appended, which keeps the
		/// template itself out of the count.
		/// </summary>
		static GameObject[] Clones(string name) => Named(name + "(Clone)");

		static GameObject Cocoon(Vector3 pos) => Activate(Build("Cocon", pos, typeof(BoxCollider), typeof(HealthController), typeof(CoconSegment)));

		/// <summary>
		/// A cocoon counts as on only when all four hold: the "Cocon" tag, an enabled collider,
		/// enabled health, and membership in GlobalUpdater.cocons.
		/// </summary>
		static bool CocoonOn(GameObject c) => c.tag == "Cocon" && Get<BoxCollider>(c).enabled && Get<HealthController>(c).enabled && GlobalUpdater.cocons.Contains(c.transform);

		[Fact]
		public void Cocoon_SwitchesOffAndOnWithTheScreen()
		{
			Cam();
			var c = Cocoon(P(0, 0));
			var away = Cocoon(P(100, 0));
			// It is registered by hand, so the next step has to unregister and disable it because
			// it starts off screen.
			GlobalUpdater.RegisterCocon(away.transform);
			Engine.Step(1);
			// One that starts off screen is switched off at once.
			Assert.True(CocoonOn(c) && away.tag == "Untagged" && !Get<BoxCollider>(away).enabled && GlobalUpdater.cocons.Count == 1);
			c.transform.position = P(100, 0);
			Engine.Step(1);
			// Damage of 3 while it is switched off is expected to leave hp at 10.
			Get<HealthController>(c).ApplyDamage(3, null, 0);
			Assert.True(c.tag == "Untagged" && !Get<BoxCollider>(c).enabled && Hp(c) == 10 && GlobalUpdater.cocons.Count == 0);
			c.transform.position = P(0, 0);
			// Back on screen, one step is expected to restore its tag, collider, health and
			// registration.
			Engine.Step(1);
			Assert.True(CocoonOn(c));
		}

		static GameObject Template(float lifetime = 10)
		{
			// The template is returned without Activate; only its clones, named Bubble(Clone), are
			// counted.
			var t = Build("Bubble", P(0, 50), typeof(MeshRenderer), typeof(BasicParticle));
			Get<BasicParticle>(t).lifetime = lifetime;
			return t;
		}

		static CustomObjectGenerator Generator(Vector3 pos, GameObject template, Action<CustomObjectGenerator> set)
		{
			var gen = Get<CustomObjectGenerator>(Build("Gen", pos, typeof(CustomObjectGenerator)));
			gen.objects = new[] { template };
			set(gen);
			Activate(gen.gameObject);
			return gen;
		}

		[Fact]
		public void Generator_SpawnsColouredClonesAtItsRate()
		{
			Cam();
			// The checks below expect clones within radius 2, half the generatorSize of 4, and a
			// green channel of 0 from the red particlesColor.
			Generator(P(0, 0), Template(), g => { g.objectsPerSecond = 10; g.generatorSize = 4; g.particlesColor = new Color(1, 0, 0); });
			Seconds(1);
			var clones = Clones("Bubble");
			// The range lets the tenth spawn fall on either side of the one-second mark.
			Assert.InRange(clones.Length, 9, 10);
			Assert.All(clones, c => Assert.True(c.transform.position.magnitude <= 2 && c.renderer.material.color.g == 0));
		}

		[Fact]
		public void Generator_RectangleSpawnsInItsSquarePerSurfaceUnit()
		{
			var at = P(5, 3);
			MainCamera(at);
			// 5 per second per unit on a 4 x 4 square: 80 in a second.
			Generator(at, Template(), g => { g.objectsPerSecond = 5; g.generatorSize = 4; g.shape = GeneratorShape.rectangle; g.perSurfaceUnit = true; });
			Seconds(1);
			// Offsets from the generator's centre at (5, 3), where the camera also sits, so the
			// generator is on screen.
			var d = Clones("Bubble").Select(c => c.transform.position - at).ToArray();
			Assert.InRange(d.Length, 79, 80);
			Assert.All(d, v => Assert.True(Math.Abs(v.x) <= 2 && Math.Abs(v.y) <= 2));
			// Centred: it reaches all four sides, and corners beyond the inscribed circle.
			Assert.True(d.Max(v => v.x) > 1.5f && d.Min(v => v.x) < -1.5f && d.Max(v => v.y) > 1.5f && d.Min(v => v.y) < -1.5f && d.Count(v => v.magnitude > 2) > 8);
		}

		[Fact]
		public void Generator_RemovesItselfAfterCountOrDuration()
		{
			Cam();
			var byCount = Generator(P(0, 0), Template(), g => { g.objectsPerSecond = 10; g.numObjectsToGenerate = 3; });
			var byTime = Generator(P(0, 0), Template(), g => { g.objectsPerSecond = 0; g.duration = 0.5f; });
			Seconds(0.45f);
			// At 10 per second the count of 3 is reached by 0.3 s, so by 0.45 s that generator is
			// gone. The 0.5 s one, which spawns nothing, still exists, and 0.1 s later it is gone
			// too.
			Assert.True(byCount == null && byTime != null && Clones("Bubble").Length == 3);
			Seconds(0.1f);
			Assert.True(byTime == null);
		}

		[Fact]
		public void Generator_PausesOffScreenUnlessUpdatedAtAnyCost()
		{
			Cam();
			// At x 100 it is off screen; its clones live 0.3 s.
			var gen = Generator(P(100, 0), Template(0.3f), g => { g.objectsPerSecond = 10; g.numObjectsToGenerate = 2; });
			Seconds(1);
			// Off screen and not forced, it spawned nothing in a whole second and is still
			// waiting.
			Assert.True(gen != null && Clones("Bubble").Length == 0);
			gen.updateAtAnyCost = true;
			Seconds(0.25f);
			// Once forced, it spawns both clones within 0.25 s and removes itself on reaching the
			// count.
			Assert.True(gen == null && Clones("Bubble").Length == 2);
			// Off screen too, the clones age only because the generator passed its policy on.
			Seconds(0.4f);
			Assert.Empty(Clones("Bubble"));
		}

		// A 4 x 4 trigger at the origin.
		static void Trigger<T>(Action<T> set) where T : Component
		{
			var a = Build("Trigger", P(0, 0), typeof(BoxCollider), typeof(T));
			// Scale 4 on the box collider makes the trigger a 4 x 4 area from -2 to 2 on each
			// axis.
			a.transform.localScale = new Vector3(4, 4, 4);
			Get<BoxCollider>(a).isTrigger = true;
			set(Get<T>(a));
			Activate(a);
		}

		static GameObject Player(Vector3 pos)
		{
			var p = Body("Untagged", pos);
			// Only the Player layer marks this body as the player; its tag stays Untagged.
			p.layer = LayerMask.NameToLayer("Player");
			return p;
		}

		[Fact]
		public void DamageArea_HurtsPlayerOncePerIntervalAndFollowersPerSecond()
		{
			// Followers inside take damage only because damageFollowers is set.
			Trigger<DamageArea>(a => a.damageFollowers = true);
			var player = Player(P(0, 0));
			var follower = Body("Follower", P(0, 1));
			Seconds(2.5f);
			Assert.Equal(6, Hp(player));
			// 124 stays at 2 per second.
			Assert.Equal(5.04f, Hp(follower), 3);
		}

		[Theory]
		[InlineData("Player", 3, true, true)]
		[InlineData("Player", -3, true, false)]
		[InlineData("Player", 3, false, false)]
		[InlineData("Follower", 3, true, false)]
		public void DamageArea_LeavingOnTheRightSideKills(string who, float exitX, bool killOnExit, bool killed)
		{
			Trigger<DamageArea>(a => a.killOnExitOnWrongSide = killOnExit);
			var go = who == "Player" ? Player(P(0, 0)) : Body(who, P(0, 0));
			Seconds(0.5f);
			// Going to x 3 crosses the trigger's right edge at 2; going to -3 leaves by the left
			// edge.
			go.transform.position = P(exitX, 0);
			Seconds(0.1f);
			// A killed body has been destroyed, so go compares equal to null.
			Assert.Equal(killed, go == null);
			// A body that survives must still have hp 10, so the 0.6 s it spent in the area did it
			// no damage.
			Assert.True(killed || Hp(go) == 10);
		}

		static DamageOnContact Biter(Vector3 pos, Action<DamageOnContact> set)
		{
			var go = Build("Biter", pos, typeof(Rigidbody), typeof(SphereCollider), typeof(DamageOnContact));
			// Kinematic, so the test moves it only by setting its transform.
			Get<Rigidbody>(go).isKinematic = true;
			set(Get<DamageOnContact>(go));
			return Get<DamageOnContact>(Activate(go));
		}

		static GameObject Target(Vector3 pos) => Activate(Build("Target", pos, typeof(SphereCollider), typeof(HealthController)));

		[Fact]
		public void DamageOnContact_HurtsWhatItHitsAndGoes()
		{
			var sound = Clip("hit");
			var fx = Build("Fx", P(0, 0));
			var target = Target(P(0, 0));
			// Two default spheres whose centres are 0.5 apart overlap, so contact comes within the
			// first steps.
			var b = Biter(P(0.5f, 0), d => { d.damageSound = sound; d.effectPrefab = fx; d.destroyAfter = true; });
			Engine.Step(2);
			// One hit with the default damage takes hp from 10 to 5. One hit sound plays and one
			// effect clone appears, and destroyAfter removes the biter.
			Assert.True(Hp(target) == 5 && Playing(sound) == 1 && Clones("Fx").Length == 1 && b == null);
		}

		[Fact]
		public void DamageOnContact_OnlyItsTargetAndOncePerCooldown()
		{
			var other = Target(P(10, 0));
			var target = Target(P(0, 0));
			// The biter starts overlapping the other target, which must take nothing because only
			// particularObjectToDamage counts.
			var b = Biter(P(10.5f, 0), d => { d.particularObjectToDamage = Get<HealthController>(target); d.cooldown = 1; d.damage = 2; });
			Engine.Step(2);
			// Each round holds the target in contact for two steps, then keeps the biter away for
			// 0.5 s. The 1 s cooldown lets the first and third touches through, giving hp 8, 8 and
			// then 6.
			for (int i = 0; i < 3; i++) {
				b.transform.position = P(0.5f, 0);
				Engine.Step(2);
				Assert.Equal(i == 2 ? 6 : 8, Hp(target));
				b.transform.position = P(5, 0);
				Seconds(0.5f);
			}
			// The other did not spend the cooldown; returns come 0.54 s and 1.08 s after the hit.
			Assert.Equal(10, Hp(other));
		}

		[Fact]
		public void DelayedDestroy_RemovesItsObjectAfterTheDelay()
		{
			var go = Build("Smoke", P(0, 0), typeof(DelayedDestroy));
			Get<DelayedDestroy>(go).delay = 0.5f;
			Activate(go);
			// At exactly 0.5 s the delay is not yet over; by 0.6 s the object has been destroyed.
			Seconds(0.5f);
			Assert.True(go != null);
			Seconds(0.1f);
			Assert.True(go == null);
		}

		GameObject PlayerCreature(bool kinematic = false)
		{
			var p = Creature(typeof(FollowerController_Player), P(0, 0));
			// Kinematic is optional: the bite tests use it to keep the creature where it is
			// placed.
			Get<Rigidbody>(p).isKinematic = kinematic;
			Activate(p);
			// No creature is bitten in the game's first 0.75 s.
			Seconds(1);
			// Facing +x, so targets at positive x are in front of it.
			p.transform.up = Vector3.right;
			return p;
		}

		[Fact]
		public void Player_SwimsToThePointer()
		{
			Cam();
			var p = PlayerCreature();
			p.transform.up = Vector3.up;
			Get<Rigidbody>(p).drag = 3;
			// The left mouse button is held while the pointer position is set below.
			Input.mouseButtons[0] = true;
			// 3/4 of the screen's width: x = 8.9 on the plane.
			Input.mousePosition = P(960, 360);
			Seconds(1);
			Assert.True(V(p).x > 3 && Math.Abs(p.transform.position.y) < 0.01f && Vector3.Angle(p.transform.up, Vector3.right) < 20);
			// A touch wins over the mouse.
			Input.touches = new[] { new Touch { position = new Vector2(320, 360) } };
			Seconds(2);
			// Steered by the touch at a quarter of the screen's width, the creature ends up left
			// of x -3.
			Assert.True(p.transform.position.x < -3);
		}

		[Fact]
		public void Player_FollowsWaypointsWhileControlsAreOff()
		{
			// With player controls off, the creature is expected to follow the
			// ScriptedMovementController waypoints rather than the pointer.
			GlobalUpdater.playerControlsEnabled = false;
			var p = Creature(typeof(FollowerController_Player), P(0, 0));
			// Two bare transforms at (4, 0) and then (4, 4); the second is reached only after the
			// first.
			var w = new[] { P(4, 0), P(4, 4) }.Select(v => { var t = new GameObject("W").transform; t.position = v; return t; }).ToArray();
			Get<ScriptedMovementController>(p).waypoints = w;
			Get<Rigidbody>(p).drag = 3;
			Activate(p);
			Seconds(1);
			Assert.True(Vector3.Distance(p.transform.position, w[0].position) < 1);
			Seconds(2);
			Assert.True(Vector3.Distance(p.transform.position, w[1].position) < 1);
		}

		[Fact]
		public void Player_ShrinksIntoTunnelAndRegrowsAfter()
		{
			var p = PlayerCreature();
			GlobalUpdater.enteringTunnel_transform = new GameObject("Tunnel").transform;
			GlobalUpdater.enteringTunnel_transform.position = P(5, 0);
			// Set after a second of normal life, with the tunnel 5 units ahead on +x.
			Get<FollowerController_Player>(p).enteringTunnel = true;
			Seconds(0.5f);
			Assert.True(p.transform.localScale.x < 0.8f && p.transform.localScale.x > 0.3f && V(p).x > 0);
			Seconds(1);
			// By 1.5 s the scale is expected to have shrunk all the way to zero.
			Assert.Equal(P(0, 0), p.transform.localScale);
			// A creature sent into the tunnel before any control swims as fast.
			var q = Creature(typeof(FollowerController_Player), P(0, 3));
			Get<FollowerController_Player>(q).enteringTunnel = true;
			Activate(q);
			Seconds(0.5f);
			Assert.True(V(q).x > 2);
			// Clearing the tunnel transform ends tunnel mode at the next step: p's scale goes back
			// to one and its flag is cleared.
			GlobalUpdater.enteringTunnel_transform = null;
			Engine.Step(1);
			Assert.True(p.transform.localScale == Vector3.one && !Get<FollowerController_Player>(p).enteringTunnel);
		}

		[Fact]
		public void Player_BitesAntifollowerInContactOncePerCooldown()
		{
			Cam();
			PlayerCreature(true);
			// Placed 0.8 ahead on +x, within reach of the player creature, which faces that way.
			var enemy = Body("Antifollower", P(0.8f, 0));
			Engine.Step(1);
			Assert.True(Hp(enemy) == 9 && Playing(bite) == 1);
			Seconds(1);
			// Only one more bite lands in that second, because of the bite cooldown.
			Assert.Equal(8, Hp(enemy));
		}

		[Theory]
		[InlineData("Antifollower", 0.8f, true, 9)]
		[InlineData("Antifollower", -0.8f, true, 10)]
		[InlineData("Hero", 0.8f, true, 10)]
		[InlineData("Antifollower", 0.8f, false, 10)]
		[InlineData("Food", 0.8f, true, 5)]
		public void Player_BitesOnlyEnemiesInFront(string tag, float x, bool attacking, float hp)
		{
			// The rows put the target in front, behind, as a Hero, with attacking disabled, and as
			// Food, which is expected to lose 5 hp within the same 5 steps.
			GlobalUpdater.followersAttackingEnabled = attacking;
			PlayerCreature(true);
			var target = Body(tag, P(x, 0));
			Engine.Step(5);
			Assert.Equal(hp, Hp(target));
		}

		GameObject Follower(Vector3 pos, Action<FollowerController> set = null)
		{
			var f = Creature(typeof(FollowerController), pos);
			// The callback runs before Activate, so changes such as the hero are in place from the
			// start.
			set?.Invoke(Get<FollowerController>(f));
			return Activate(f);
		}

		static HeroController Hero(Vector3 pos) => (HeroController)Activate(Build("Hero", pos, typeof(HeroController))).GetComponent(typeof(HeroController));

		/// <summary>
		/// Reads which hero the follower currently holds; null once it has none.
		/// </summary>
		static HeroController HeroOf(GameObject f) => Get<FollowerController>(f).GetMyHero();

		[Fact]
		public void Follower_FollowsHeroAndLetsItGoWhenAway()
		{
			// The hero is 200 units to the left, far out of reach, so the follower is expected to
			// swim left at first and drop the hero later.
			var hero = Hero(P(-200, 0));
			var f = Follower(P(0, 0), c => c.hero = hero);
			Seconds(1);
			Assert.True(V(f).x < -3 && Head(f).transform.localRotation.eulerAngles.y > 150);
			// Body, head and fin all keep the friendly index-0 materials.
			Assert.True(f.renderer.sharedMaterial == mats[0] && Head(f).sharedMaterial == mats[0] && Fin(f).sharedMaterial == fins[0]);
			Seconds(3.9f);
			// The follower still holds the hero at 4.9 s and has let go of it by 5.1 s.
			Assert.True(HeroOf(f) == hero);
			Seconds(0.2f);
			Assert.Null(HeroOf(f));
		}

		[Fact]
		public void Follower_CallbackBringsItToTheHeroWithAdrenaline()
		{
			var hero = Hero(P(20, 0));
			var a = Follower(P(0, 3));
			var b = Follower(P(0, -3));
			Seconds(0.5f);
			// Both are called after 0.5 s, a with adrenaline 100 and b with 0. Both must take the
			// hero, and a must move more than 2 faster along +x.
			Get<FollowerController>(a).Callback(hero, 100);
			Get<FollowerController>(b).Callback(hero, 0);
			Seconds(0.5f);
			Assert.True(HeroOf(a) == hero && HeroOf(b) == hero && V(b).x > 2 && V(a).x > V(b).x + 2);
		}

		[Fact]
		public void Follower_IdleWandersOnScreenOrInItsGuardArea()
		{
			MainCamera(P(0, 50));
			var seen = Follower(P(0, 50));
			var still = Follower(P(0, 0));
			var guard = Follower(P(0, -10));
			var area = Activate(Build("Area", P(10, -10), typeof(GuardArea)));
			Engine.Step(1);
			// The guard area is assigned after one step, once all three creatures have started.
			Get<FollowerMovement>(guard).SetGuardArea(Get<GuardArea>(area));
			Seconds(1);
			// Only the follower on screen and the one with a guard area move. The one at the
			// origin, off the camera at y 50, stays still.
			Assert.True(V(seen) != P(0, 0) && V(still) == P(0, 0) && V(guard).x > 1);
		}

		GameObject Deactivatable(UpdateMode mode = UpdateMode.onlyOnScreen, bool buddy = false)
		{
			Cam();
			var f = Creature(typeof(FollowerController), P(0, 0));
			// Held: without drag, an idle one would wander off screen.
			Get<Rigidbody>(f).isKinematic = true;
			// The deactivator switches the follower off and the tail below uses the fin's
			// renderer, so the tests can check both.
			f.AddComponent(typeof(FollowerDeactivator));
			((FollowerTail2)f.AddComponent(typeof(FollowerTail2))).tailRenderer = Fin(f);
			(Get<FollowerController>(f).updateMode, Get<FollowerController>(f).buddy) = (mode, buddy);
			Activate(f);
			Engine.Step(1);
			return f;
		}

		static bool On(GameObject f) => Get<FollowerController>(f).enabled && Get<FollowerMovement>(f).enabled;
		/// <summary>
		/// Away puts the object at x 100, off screen; Back returns it to the camera's centre.
		/// </summary>
		static void Away(GameObject f, float s) { f.transform.position = P(100, 0); Seconds(s); }
		static void Back(GameObject f, float s) { f.transform.position = P(0, 0); Seconds(s); }

		[Fact]
		public void Deactivator_SwitchesOffAfterLeavingAndOnWhenSeen()
		{
			var f = Deactivatable();
			Away(f, 9.9f);
			// After 9.9 s away it still runs and keeps its tag, though it is no longer in
			// GlobalUpdater.followers.
			Assert.True(On(f) && f.tag == "Follower" && GlobalUpdater.followers.Count == 0);
			Seconds(0.2f);
			// After 10.1 s away it is off and untagged, and its tail component and fin renderer
			// are disabled.
			Assert.True(!On(f) && f.tag == "Untagged" && !Get<FollowerTail2>(f).enabled && !Fin(f).enabled);
			Back(f, 0.02f);
			// 0.02 s back in view switches everything on and registers it again.
			Assert.True(On(f) && f.tag == "Follower" && Get<FollowerTail2>(f).enabled && Fin(f).enabled && GlobalUpdater.followers.Contains(f.transform));
		}

		[Fact]
		public void Deactivator_NewerRequestOrActivateCancelsOlder()
		{
			var f = Deactivatable();
			Away(f, 4);
			Back(f, 6.5f);
			// The first request's 10 s ran out while it was seen again.
			Assert.True(On(f) && f.tag == "Follower");
			Away(f, 4);
			Back(f, 0.02f);
			// The last time it leaves restarts the countdown: after 8 s away it still runs, and by
			// 10.2 s it has stopped.
			Away(f, 8);
			Assert.True(On(f));
			Seconds(2.2f);
			Assert.False(On(f));
		}

		[Theory]
		[InlineData(UpdateMode.onlyOnScreen, false, false)]
		[InlineData(UpdateMode.always, false, true)]
		[InlineData(UpdateMode.doubleScreen, false, true)]
		[InlineData(UpdateMode.onlyOnScreen, true, true)]
		public void Deactivator_KeepsRunningByModeAndNeverStopsABuddy(UpdateMode mode, bool buddy, bool on)
		{
			var f = Deactivatable(mode, buddy);
			Away(f, 10.5f);
			// The always and doubleScreen modes keep both components on, yet the tag still becomes
			// Untagged. A buddy keeps running and keeps its Follower tag.
			Assert.Equal(on, On(f));
			Assert.Equal(buddy ? "Follower" : "Untagged", f.tag);
		}

		/// <summary>
		/// The evilizer is the 4 x 4 trigger at the origin, with the delay set before activation.
		/// </summary>
		static void Evilizer(float delay) => Trigger<FollowerEvilizer>(e => e.delay = delay);

		[Fact]
		public void Evilizer_TurnsFollowerHostileAfterItsDelay()
		{
			var hero = Hero(P(5, 0));
			var f = Follower(P(0, 0), c => c.hero = hero);
			Evilizer(0.5f);
			Seconds(0.5f);
			Assert.Equal("Follower", f.tag);
			Seconds(0.1f);
			// The follower at the origin turns between 0.5 and 0.6 s: its tag, list membership,
			// hero and materials all change.
			Assert.True(f.tag == "Antifollower" && GlobalUpdater.antifollowers.Contains(f.transform) && GlobalUpdater.followers.Count == 0);
			Assert.True(HeroOf(f) == null && f.renderer.sharedMaterial == mats[1] && Fin(f).sharedMaterial == fins[1]);
		}

		[Fact]
		public void Evilizer_SparesBuddiesAndTurnsThePlayerCreature()
		{
			// The buddy sits at the origin, inside the trigger, yet must stay a follower.
			var buddy = Follower(P(0, 0), c => c.buddy = true);
			var glow = (Renderer)new GameObject("Glow").AddComponent(typeof(MeshRenderer));
			// The player creature at (1, 0) also lies inside the 4 x 4 trigger.
			var p = Creature(typeof(FollowerController_Player), P(1, 0));
			var c = Get<FollowerController_Player>(p);
			(c.glowMaterials, c.glowRenderer_ForMaterialUpdate) = (new[] { new Material("glow"), new Material("foeGlow") }, glow);
			Activate(p);
			Engine.Step(1);
			Vector3 up = p.transform.up;
			// Before it turns, it counts as a follower and shows glow material 0.
			Assert.True(p.tag == "Follower" && GlobalUpdater.followers.Contains(p.transform) && glow.sharedMaterial == c.glowMaterials[0]);
			Evilizer(0.5f);
			Seconds(1);
			Assert.True(buddy.tag == "Follower" && p.tag == "Antifollower" && GlobalUpdater.antifollowers.Count == 1 && !GlobalUpdater.followers.Contains(p.transform));
			Assert.True(p.renderer.sharedMaterial == mats[1] && Head(p).sharedMaterial == mats[1] && Fin(p).sharedMaterial == fins[1] && glow.sharedMaterial == c.glowMaterials[1]);
			// It keeps its heading, and now bites followers.
			Assert.Equal(up, p.transform.up);
			p.transform.up = Vector3.right;
			// Facing +x again, it is expected to bite the follower placed ahead of it and take 1
			// hp.
			var follower = Body("Follower", P(1.8f, 0));
			Engine.Step(1);
			Assert.Equal(9, Hp(follower));
		}

		[Fact]
		public void Progress_RecordsAFinishedLevel()
		{
			Application.levelCount = 10;
			Application.loadedLevel = 5;
			PM.SetLastStartedLevel_buildId(5);
			PM.UnlockNextLevel();
			PM.UnlockNextLoadingScreen(5);
			// GetInt's default of -9 means any key left unwritten would show up as -9 in the
			// compared values.
			Assert.Equal(new[] { 3, 3, 2, 2, 3 }, new[] { "numLevelsFinished", "maxUnlockedLoadingScreen", "lastStartedLevel", "lastPlayedLevel", "lastSaveBuildVersion" }.Select(k => PlayerPrefs.GetInt(k, -9)));
			PM.UnlockNextLevel(4);
			PM.UnlockNextLoadingScreen(3);
			// The lower arguments given afterwards leave both counts at 3, and started and played
			// both read back as build id 5.
			Assert.Equal(new[] { 3, 3, 5, 5 }, new[] { PM.GetNumLevelsFinished(), PM.GetMaxLoadingScreenIdFromOne(), PM.GetLastStartedLevel_buildId(), PM.GetLastPlayedLevel_buildId() });
		}

		[Fact]
		public void Progress_MarkerOrOtherBuildKeepsLastPlayed()
		{
			Application.levelCount = 10;
			// With nothing stored, the last started level reads 0.
			Assert.Equal(0, PM.GetLastStartedLevel());
			PM.SetLastStartedLevel_buildId(6);
			PM.SetLastStartedLevel_buildId(-2);
			// A negative build id is stored as given, while the earlier 6 stays as the last played
			// level and reads as 3.
			Assert.Equal(new[] { -2, -2, 3 }, new[] { PlayerPrefs.GetInt("lastStartedLevel"), PM.GetLastStartedLevel_buildId(), PM.GetLastPlayedLevel() });
			PM.SetLastStartedLevel_buildId(6);
			PM.SetLastPlayedLevel_buildId(4);
			// Setting the last played build id to 4 leaves the last started level at 3.
			Assert.Equal(3, PM.GetLastStartedLevel());
			PlayerPrefs.SetInt("lastSaveBuildVersion", 2);
			// A different stored lastSaveBuildVersion changes that result to 1.
			Assert.Equal(1, PM.GetLastStartedLevel());
		}

		[Fact]
		public void Progress_IsCappedByTheLevelsOfThisBuild()
		{
			// With nothing stored, the loading-screen maximum starts at 1.
			Assert.Equal(1, PM.GetMaxLoadingScreenIdFromOne());
			Application.levelCount = 20;
			PM.SetLastStartedLevel_buildId(12);
			PM.UnlockNextLevel(12);
			PM.UnlockNextLoadingScreen(40);
			// The progress was recorded with 20 levels; reading it back with 8 gives the values
			// below.
			Application.levelCount = 8;
			Assert.Equal(new[] { 5, -1, 27 }, new[] { PM.GetNumLevelsFinished(), PM.GetLastStartedLevel(), PM.GetMaxLoadingScreenIdFromOne() });
		}

		GameObject Powerup()
		{
			var p = Build("Powerup", P(0, 0), typeof(SphereCollider), typeof(Powerup));
			Get<SphereCollider>(p).isTrigger = true;
			(Get<Powerup>(p).powerupValue, Get<Powerup>(p).sounds) = (3, new[] { heal });
			var fx = Build("Sparks", P(0, 0), typeof(ParticleSystem));
			fx.transform.parent = p.transform;
			Get<ParticleSystem>(fx).startLifetime = 0.5f;
			fx.active = true;
			return Activate(p);
		}

		static GameObject HeroBody(Vector3 pos, bool collider = true)
		{
			// Without a collider, the hero can draw the powerup toward it but cannot pick it up,
			// which the drift test relies on.
			var h = Build("Hero", pos, typeof(HealthController), typeof(HeroController));
			if (collider) h.AddComponent(typeof(SphereCollider));
			h.tag = "Hero";
			return Activate(h);
		}

		[Fact]
		public void Powerup_HealsHeroAndLeavesItsParticles()
		{
			var p = Powerup();
			var hero = HeroBody(P(1.8f, 0));
			Get<HealthController>(hero).hp = 4;
			Seconds(0.5f);
			var sparks = Named("Sparks")[0];
			// Hp 4 plus powerupValue 3 gives 7. The sparks are detached and stop emitting instead
			// of vanishing with the powerup.
			Assert.True(p == null && Hp(hero) == 7 && Playing(heal) == 1 && sparks.transform.parent == null && !Get<ParticleSystem>(sparks).enableEmission);
			Seconds(0.6f);
			// Their start lifetime of 0.5 s has passed 0.6 s later, and the detached object is
			// gone.
			Assert.True(sparks == null);
		}

		[Fact]
		public void Powerup_DriftsOnlyToAHeroInReachAndBackToRest()
		{
			var p = Powerup();
			var hero = HeroBody(P(4, 0), false);
			// Only heroes collect it.
			Body("Follower", P(0, 0));
			Seconds(0.5f);
			// The hero at 4 is out of reach and the follower touching the powerup is not a hero,
			// so the powerup stays at the origin.
			Assert.Equal(P(0, 0), p.transform.position);
			hero.transform.position = P(1.8f, 0);
			Seconds(0.5f);
			// With the hero at 1.8 it drifts more than 1.2 toward it; once the hero is far away it
			// returns close to its starting point.
			Assert.True(p.transform.position.x > 1.2f);
			hero.transform.position = P(10, 0);
			Seconds(2);
			Assert.True(p.transform.position.x < 0.5f);
		}

		static GameObject Rock(float mass, Vector3 pos, Vector3 velocity, Action<Rock> set = null)
		{
			var r = Build("Rock", pos, typeof(Rigidbody), typeof(SphereCollider), typeof(Rock));
			var rb = Get<Rigidbody>(r);
			(rb.mass, rb.velocity, rb.useGravity) = (mass, velocity, false);
			var k = Get<Rock>(r);
			(k.impactSoundsLight, k.impactSoundsMedium, k.impactSoundsHeavy, k.slideSounds) = (new[] { Clip("light") }, new[] { Clip("medium") }, new[] { Clip("heavy") }, new[] { Clip("slide", 5) });
			set?.Invoke(k);
			return Activate(r);
		}

		// Terrain whose top is the line y = 0.
		static void Terrain()
		{
			var t = new GameObject("Terrain") { layer = LayerMask.NameToLayer("Terrain") };
			t.transform.position = P(0, -5);
			// A centre at y -5 with height 10 puts the top at 0; a width of 100 spans x -50 to 50.
			t.transform.localScale = new Vector3(100, 10, 1);
			t.AddComponent(typeof(BoxCollider));
		}

		/// <summary>
		/// PlayClipAtPoint leaves one object named "One shot audio" per sound, carrying that
		/// sound's volume.
		/// </summary>
		static float[] Sounds() => Named("One shot audio").Select(g => Get<AudioSource>(g).volume).ToArray();

		[Fact]
		public void Rock_ImpactSoundsShakesAndLeavesDust()
		{
			Cam();
			Terrain();
			var dust = Build("Dust", P(0, 0));
			// A squared impact speed of 5: volume sqrt(5 / 20).
			var r = Rock(250, P(0, 0.55f), P(0, -2.236f), k => k.dust = dust);
			// Silent: a soft impact, and one on other than terrain or rock.
			Rock(300, P(-5, 0.55f), P(0, -1.5f));
			Body("Follower", P(5, 0));
			// This rock lands on the follower body rather than on terrain, so it is one of the
			// silent ones.
			Rock(300, P(5, 1.05f), P(0, -5));
			Seconds(0.1f);
			Assert.True(Playing(Get<Rock>(r).impactSoundsMedium[0]) == 1 && Clones("Dust").Length == 1 && CameraMovement.vibrationsDuration > 0);
			// Exactly one one-shot sound at volume 0.5. It comes from the medium set because 250
			// lies between 201 and 350, and it comes with one dust clone and a camera shake.
			Assert.Equal(0.5f, Sounds().Single(), 2);
		}

		[Theory]
		[InlineData(200, 0)]
		[InlineData(201, 1)]
		[InlineData(350, 1)]
		[InlineData(351, 2)]
		public void Rock_SoundSetByMass(float mass, int set)
		{
			Cam();
			Terrain();
			var rock = Get<Rock>(Rock(mass, P(0, 0.55f), P(0, -5)));
			Seconds(0.1f);
			// Mass 200 is the heaviest light rock, 201 to 350 are medium and 351 is heavy; exactly
			// one set plays.
			Assert.Equal(new[] { set == 0, set == 1, set == 2 }, new[] { rock.impactSoundsLight, rock.impactSoundsMedium, rock.impactSoundsHeavy }.Select(c => Playing(c[0]) == 1));
		}

		[Fact]
		public void Rock_SlideSoundPlaysWhileSlidingAndFades()
		{
			Terrain();
			// The empty light list keeps the landing silent, so only the slide sound uses the
			// AudioSource.
			var r = Rock(100, P(0, 0.5f), P(4, 0), k => k.impactSoundsLight = new AudioClip[0]);
			Get<Rigidbody>(r).useGravity = true;
			Seconds(0.5f);
			var audio = Get<AudioSource>(r);
			Assert.True(audio.isPlaying && audio.clip == Get<Rock>(r).slideSounds[0] && audio.volume > 0.8f);
			Get<Rigidbody>(r).velocity = P(0, 0);
			Seconds(0.2f);
			// Once stopped, the slide sound fades below half volume within 0.2 s and stops within
			// a further 0.3 s.
			Assert.True(audio.isPlaying && audio.volume < 0.5f);
			Seconds(0.3f);
			Assert.False(audio.isPlaying);
		}

		[Fact]
		public void Rock_CollisionsOffWhileRestored()
		{
			Cam();
			Terrain();
			LevelSerializer.IsDeserializing = true;
			var r = Rock(100, P(0, 0.3f), P(0, -3));
			Seconds(0.1f);
			// While IsDeserializing is set, the rock keeps collisions off and plays nothing.
			Assert.True(!Get<Rigidbody>(r).detectCollisions && Sounds().Length == 0);
			LevelSerializer.EndRestore();
			Engine.Step(1);
			// EndRestore sends OnDeserialized. One step later collisions are back on and the light
			// impact plays, since mass 100 counts as light.
			Assert.True(Get<Rigidbody>(r).detectCollisions && Playing(Get<Rock>(r).impactSoundsLight[0]) == 1);
		}
	}
}
