// Stands in for the Unity engine, which is not part of this project: a plain frame loop with objects, components,
// messages, coroutines, input, saved prefs and scene loading, so that the game's scripts run outside Unity.
// Engine, AddComponent, SetParent and PlayerPrefs.path are the host's calls that build a scene, run frames and tap.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;
		internal virtual bool dead => destroyed;

		// A destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.dead, bNull = b is null || b.dead;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => base.Equals(other);
		public override int GetHashCode() => base.GetHashCode();

		// Copies the hierarchy with its components' fields, points references inside the copy at the copy, then wakes it.
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			var map = new Dictionary<Object, Object>();
			var source = original as GameObject ?? ((Component) original).gameObject;
			var copy = Copy(source, parent, map);
			foreach (var clone in map.Values.OfType<Component>())
				for (var type = clone.GetType(); type != typeof(Component); type = type.BaseType)
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						field.SetValue(clone, Remap(field.GetValue(clone), map));
			if (worldPositionStays) copy.transform.position = source.transform.position;
			GameObject.Wake(copy);
			return map[original];
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, self = source.self };
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localEulerAngles = source.transform.localEulerAngles;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.components.Where(c => !(c is Transform)))
			{
				var clone = (Component) component.MemberwiseClone();
				clone.gameObject = copy;
				if (clone is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
				copy.components.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in source.transform) Copy(child.gameObject, copy.transform, map);
			return copy;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object[] array)
			{
				array = (Object[]) array.Clone();
				for (int i = 0; i < array.Length; i++) array[i] = (Object) Remap(array[i], map);
				return array;
			}
			return value is Object reference && map.TryGetValue(reference, out var copy) ? copy : value;
		}

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj)
		{
			Engine.doomed.Add(obj);
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal bool self = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => self && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
		public bool active { get => self; set => SetActive(value); }

		/// <summary>
		/// Only Awake is called here. Unity also sends OnEnable and OnDisable when an object's
		/// active state changes, and this stub never sends either.
		/// </summary>
		public void SetActive(bool value)
		{
			self = value;
			Wake(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			Wake(this);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
		public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.tag == tag).ToArray();

		// Calls a message on every behaviour of this object.
		internal void SendMessage(string message, params object[] args)
		{
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) behaviour.Call(message, args);
		}

		// Awake runs once, when the object is first active in the hierarchy; a scene being built wakes when it is done.
		internal static void Wake(GameObject root)
		{
			if (Engine.building || !root.activeInHierarchy) return;
			foreach (var behaviour in root.components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToArray())
			{
				behaviour.awoken = true;
				behaviour.Call("Awake");
			}
			foreach (Transform child in root.transform) Wake(child.gameObject);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		internal override bool dead => destroyed || gameObject.destroyed;
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = this, routine = routine };
			if (coroutine.Step()) Engine.coroutines.Add(coroutine);
			return coroutine;
		}

		public static void print(object message)
		{
			Console.WriteLine(message);
		}

		// Calls a message by name, public or not; one that returns IEnumerator starts as a coroutine.
		internal void Call(string message, params object[] args)
		{
			var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null || method.GetParameters().Length != args.Length) return;
			if (method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine) StartCoroutine(routine);
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resume;

		// Runs to the next yield: null resumes next frame, WaitForSeconds after that much game time.
		internal bool Step()
		{
			if (!routine.MoveNext()) return false;
			// Any other yielded value, such as a Coroutine, resumes after one frame here, while
			// Unity waits for a yielded coroutine to finish.
			resume = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime);
			return true;
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		/// <summary>
		/// Every frame is a fixed 0.02 seconds here, while in Unity deltaTime varies from frame to
		/// frame.
		/// </summary>
		public static float deltaTime => 0.02f;
		internal static float time => Engine.frame * deltaTime;
	}

	public static class Input
	{
		internal static bool pressed;
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
	}

	public static class Screen
	{
		public static int width = 1080, height = 1920;
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		// The top is exclusive; an empty range gives min.
		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
	}

	public static class Application
	{
		internal static int pending = -1;
		public static int loadedLevel { get; internal set; }

		// Rebuilds the registered scene at the end of the frame; statics are kept.
		public static void LoadLevel(int index)
		{
			pending = index;
		}
	}

	public static class PlayerPrefs
	{
		static string file = "playerprefs.txt";
		static Dictionary<string, object> prefs;

		public static string path { get => file; set { file = value; prefs = null; } }

		static Dictionary<string, object> Prefs => prefs ??= File.Exists(file)
			? File.ReadAllLines(file).Select(line => line.Split('\t', 3)).ToDictionary(p => p[1], p => p[0] == "int" ? int.Parse(p[2]) : (object) p[2])
			: new Dictionary<string, object>();

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key) => Prefs.TryGetValue(key, out var value) && value is int number ? number : 0;

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Prefs[key] = value;
		}

		public static void Save()
		{
			File.WriteAllLines(file, Prefs.Select(p => (p.Value is int ? "int" : "string") + "\t" + p.Key + "\t" + p.Value));
		}
	}

	// The host's side: the registered scenes, the frame loop and taps.
	public static class Engine
	{
		public static readonly List<Action> scenes = new List<Action>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static bool building;
		internal static int frame;

		internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed && g.activeInHierarchy);
		internal static T[] Live<T>() => Live().SelectMany(g => g.components).OfType<T>().ToArray();

		// A mouse press at a screen point for one frame.
		public static void Tap(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			Input.pressed = true;
			Frame();
			Input.pressed = false;
		}

		public static void Run(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Frame();
		}

		/// <summary>
		/// Physics steps once before each frame's Updates, and FixedUpdate and LateUpdate are never
		/// called. Unity runs physics on its own fixed timestep, zero or more times per frame, and
		/// calls both.
		/// </summary>
		public static void Frame()
		{
			frame++;
			Physics.Step();
			foreach (var behaviour in Live<MonoBehaviour>().Where(b => b.awoken))
			{
				if (behaviour.dead || !behaviour.gameObject.activeInHierarchy) continue;
				if (!behaviour.started)
				{
					behaviour.started = true;
					behaviour.Call("Start");
				}
				behaviour.Call("Update");
			}
			foreach (var animator in Live<Animator>()) animator.Advance();
			foreach (var coroutine in coroutines.ToArray())
				if (coroutine.owner.dead || !coroutine.owner.gameObject.activeInHierarchy || coroutine.resume <= Time.time + 0.0001f && !coroutine.Step())
					coroutines.Remove(coroutine);
			foreach (var obj in doomed.ToArray()) Kill(obj);
			doomed.Clear();
			objects.RemoveAll(g => g.destroyed);
			if (Application.pending >= 0) Load();
		}

		static void Kill(Object obj)
		{
			obj.destroyed = true;
			if (obj is Component component) component.gameObject.components.Remove(component);
			else if (obj is GameObject gameObject)
			{
				gameObject.transform.SetParent(null, false);
				foreach (Transform child in gameObject.transform) Kill(child.gameObject);
			}
		}

		static void Load()
		{
			objects.ForEach(g => g.destroyed = true);
			objects.Clear();
			coroutines.Clear();
			Application.loadedLevel = Application.pending;
			Application.pending = -1;
			building = true;
			scenes[Application.loadedLevel]();
			building = false;
			foreach (var root in objects.Where(g => g.transform.parent is null).ToArray()) GameObject.Wake(root);
		}
	}
}
