// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, the script attributes and the coroutine yields. The lifecycle itself runs in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		// dying: destroyed at the end of this frame; its scripts get no more calls.
		internal bool destroyed, dying;

		// A destroyed object reads as null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		// Takes effect at the end of the frame, or t seconds later.
		public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);
		/// <summary>
		/// Only a GameObject can be cloned here, since any other Object fails the cast, while Unity
		/// also clones a component together with its object and returns the copy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate((GameObject)original, position, rotation);
		// Live components of the type on active objects.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.objects)
				if (go.activeInHierarchy)
					found.AddRange(go.components.FindAll(c => type.IsInstanceOfType(c)));
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		/// <summary>
		/// Any string is accepted here; Unity throws when the tag is not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { go = this };
			components.Add(transform);
			Engine.objects.Add(this);
		}
		public GameObject() : this("New Game Object") { }

		internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => Engine.SetActive(this, value); }
		public Renderer renderer => (Renderer)GetComponent(typeof(Renderer));

		public Component AddComponent(Type type) => Engine.AddComponent(this, type);
		public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c));
		// Depth first over this object and its children; only active objects count.
		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			Component c = GetComponent(type);
			foreach (Transform child in transform.children)
				if (c == null) c = child.gameObject.GetComponentInChildren(type);
			return c;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.FindAll(go => go.activeInHierarchy && go.tag == tag).ToArray();
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public string tag { get => go.tag; set => go.tag = value; }
		public Renderer renderer => (Renderer)GetComponent(typeof(Renderer));
		public Rigidbody rigidbody => (Rigidbody)GetComponent(typeof(Rigidbody));
		public Collider collider => (Collider)GetComponent(typeof(Collider));
		public Camera camera => (Camera)GetComponent(typeof(Camera));
		public AudioSource audio => (AudioSource)GetComponent(typeof(AudioSource));
		public ParticleSystem particleSystem => (ParticleSystem)GetComponent(typeof(ParticleSystem));
		public Component GetComponent(Type type) => go.GetComponent(type);
		public Component GetComponentInChildren(Type type) => go.GetComponentInChildren(type);
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true, awoken, started;
		// Gets its calls this frame: enabled, on an active object, and neither is destroyed or dying.
		internal bool running => !destroyed && !dying && !go.dying && isEnabled && go.activeInHierarchy;
		// Switching sends OnEnable / OnDisable to an awake script on an active object.
		public bool enabled {
			get => isEnabled;
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (awoken && go.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
	}

	public class Transform : Component
	{
		internal Vector3 localPos, localScl = Vector3.one;
		internal Quaternion localRot = Quaternion.identity;
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
		public Vector3 position {
			get => parentT == null ? localPos : parentT.TransformPoint(localPos);
			set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => parentT == null ? localRot : parentT.rotation * localRot;
			set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles => rotation.eulerAngles;
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
		public Vector3 right => rotation * Vector3.right;

		// Reparenting keeps the world position, rotation and scale.
		public Transform parent {
			get => parentT;
			set {
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				parentT?.children.Remove(this);
				parentT = value;
				value?.children.Add(this);
				position = p;
				rotation = r;
				localScl = value == null ? s : Divide(s, value.lossyScale);
			}
		}
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		/// <summary>
		/// Only a direct child's name matches here; Unity's Find also takes a path through the
		/// hierarchy separated by slashes.
		/// </summary>
		public Transform Find(string childName) => children.Find(c => c.go.name == childName);

		/// <summary>
		/// Internal here, while Unity's TransformPoint and InverseTransformPoint are public.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		internal Vector3 InverseTransformPoint(Vector3 p) => Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);
		static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
	}

	public class Coroutine { }

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal Type[] types;
		public RequireComponent(params Type[] types) { this.types = types; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}
