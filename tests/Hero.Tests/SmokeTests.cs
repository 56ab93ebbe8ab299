using UnityEngine;
using Xunit;

namespace Hero.Tests
{
	public class SmokeTests : Scene
	{
		[Fact]
		public void CurrentPushesBody()
		{
			var cur = Build("Current", Vector3.zero, typeof(BoxCollider), typeof(Current));
			Get<BoxCollider>(cur).isTrigger = true;
			cur.transform.localScale = new Vector3(10, 10, 1);
			Get<Current>(cur).intensityA = 20;
			Activate(cur);
			var body = Activate(Build("Body", Vector3.zero, typeof(Rigidbody), typeof(SphereCollider), typeof(CurrentHandler)));
			Get<Rigidbody>(body).useGravity = false;
			Seconds(0.5f);
			System.Console.WriteLine(Get<Rigidbody>(body).velocity + " " + body.transform.position);
			Assert.True(Get<Rigidbody>(body).velocity.y > 1);
		}

		[Fact]
		public void FadeAndCamera()
		{
			var hero = Build("Hero", Vector3.zero, typeof(MeshRenderer), typeof(SphereCollider), typeof(HeroMovement), typeof(HeroController), typeof(CaptainTails));
			hero.tag = "Hero";
			Get<HeroController>(hero).player = true;
			Activate(hero);
			var cam = MainCamera(Vector3.zero);
			var target = Activate(Build("Target", Vector3.zero, typeof(CameraTargetMovement)));
			var cm = (CameraMovement)cam.gameObject.AddComponent(typeof(CameraMovement));
			cm.target = target.transform;
			Get<Rigidbody>(hero).useGravity = false;
			Get<Rigidbody>(hero).velocity = new Vector3(5, 0, 0);
			Seconds(1);
			System.Console.WriteLine(cam.transform.position + " " + cam.orthographicSize + " " + CameraFade.mInstance.color + " " + hero.transform.position);
			Seconds(6);
			Assert.True(CameraFade.mInstance == null);
		}
	}
}
