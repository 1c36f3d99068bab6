// Stands in for Unity's physics, plainly: no gravity, forces move non-kinematic bodies, colliders are boxes (some of
// them triggers) whose overlaps send OnTriggerEnter/Exit and OnCollisionEnter, and two physical bodies that begin to
// touch trade momentum. Also the camera's rays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool isKinematic;
		public float mass = 1;
		internal Vector3 velocity, spin;

		public void AddForce(Vector3 force)
		{
			if (!isKinematic) velocity = velocity + force * (Time.deltaTime / mass);
		}

		public void AddTorque(Vector3 torque)
		{
			if (!isKinematic) spin = spin + torque * (Time.deltaTime / mass);
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public Vector3 size = new Vector3(1, 1, 1);

		// The world box that holds this collider's turned and scaled box.
		internal (Vector3 min, Vector3 max) Bounds()
		{
			Vector3 center = transform.TransformPoint(new Vector3(0, 0, 0)), extent = new Vector3(0, 0, 0);
			for (int axis = 0; axis < 3; axis++)
			{
				var half = transform.TransformPoint(new Vector3(axis == 0 ? size.x / 2 : 0, axis == 1 ? size.y / 2 : 0, axis == 2 ? size.z / 2 : 0)) - center;
				extent = extent + new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
			}
			return (center - extent, center + extent);
		}
	}

	public class Collision
	{
		public GameObject gameObject { get; internal set; }
	}

	public class Collider2D
	{
	}

	public class Collision2D
	{
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public class Camera : Component
	{
		public float fieldOfView = 60;

		public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

		// A perspective ray from the camera through a screen pixel; fieldOfView is vertical.
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = (float) Math.Tan(fieldOfView * Math.PI / 360), aspect = (float) Screen.width / Screen.height;
			var local = new Vector3((2 * position.x / Screen.width - 1) * tan * aspect, (2 * position.y / Screen.height - 1) * tan, 1);
			return new Ray(transform.position, transform.rotation * local);
		}
	}

	public static class Physics
	{
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

		internal static void Step()
		{
			foreach (var body in Engine.Live<Rigidbody>().Where(b => !b.isKinematic))
			{
				body.transform.position = body.transform.position + body.velocity * Time.deltaTime;
				body.transform.localEulerAngles = body.transform.localEulerAngles + body.spin * (Time.deltaTime * 180 / (float) Math.PI);
			}
			var live = Engine.Live<Collider>();
			var boxes = live.Select(c => c.Bounds()).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < live.Length; i++)
				for (int j = i + 1; j < live.Length; j++)
					if (Overlap(boxes[i], boxes[j]) && now.Add((live[i], live[j])) && !contacts.Contains((live[i], live[j])))
						Begin(live[i], live[j]);
			// OnTriggerStay, OnCollisionStay and OnCollisionExit are never sent here, though Unity
			// sends all three.
			foreach (var (a, b) in contacts)
				if (!now.Contains((a, b)) && live.Contains(a) && live.Contains(b) && (a.isTrigger || b.isTrigger) && HasBody(a, b))
				{
					a.gameObject.SendMessage("OnTriggerExit", b);
					b.gameObject.SendMessage("OnTriggerExit", a);
				}
			contacts = now;
		}

		static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b)
		{
			for (int axis = 0; axis < 3; axis++)
				if (a.min[axis] >= b.max[axis] - 0.0001f || b.min[axis] >= a.max[axis] - 0.0001f) return false;
			return true;
		}

		static bool HasBody(Collider a, Collider b) => a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null;
		static bool Physical(Collider c) => c.GetComponent<Rigidbody>()?.isKinematic == false;

		static void Begin(Collider a, Collider b)
		{
			if (a.isTrigger || b.isTrigger)
			{
				if (!HasBody(a, b)) return;
				a.gameObject.SendMessage("OnTriggerEnter", b);
				b.gameObject.SendMessage("OnTriggerEnter", a);
			}
			else if (Physical(a) || Physical(b))
			{
				// Solid bodies that touch are never pushed apart and keep overlapping, whereas
				// Unity separates overlapping solid colliders.
				if (Physical(a) && Physical(b)) Trade(a.GetComponent<Rigidbody>(), b.GetComponent<Rigidbody>());
				a.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = b.gameObject });
				b.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = a.gameObject });
			}
		}

		// An elastic knock along the line between the two centres.
		static void Trade(Rigidbody a, Rigidbody b)
		{
			var normal = (b.transform.position - a.transform.position).normalized;
			float closing = Vector3.Dot(a.velocity - b.velocity, normal);
			if (!(closing > 0)) return;
			float impulse = 2 * closing / (a.mass + b.mass);
			a.velocity = a.velocity - normal * (impulse * b.mass);
			b.velocity = b.velocity + normal * (impulse * a.mass);
		}

		// The nearest solid collider on the ray.
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float nearest = float.MaxValue;
			foreach (var collider in Engine.Live<Collider>().Where(c => !c.isTrigger))
			{
				var (min, max) = collider.Bounds();
				float enter = 0, leave = float.MaxValue;
				for (int axis = 0; axis < 3 && enter <= leave; axis++)
				{
					float origin = ray.origin[axis], direction = ray.direction[axis];
					if (Math.Abs(direction) < 1e-9f)
					{
						if (origin < min[axis] || origin > max[axis]) enter = float.MaxValue;
						continue;
					}
					float t1 = (min[axis] - origin) / direction, t2 = (max[axis] - origin) / direction;
					enter = Math.Max(enter, Math.Min(t1, t2));
					leave = Math.Min(leave, Math.Max(t1, t2));
				}
				if (enter <= leave && enter < nearest)
				{
					nearest = enter;
					hit.point = ray.origin + ray.direction * enter;
				}
			}
			return nearest < float.MaxValue;
		}

		/// <summary>
		/// Tests against the axis-aligned box that holds a turned collider, so it can match more
		/// than Unity, which tests the collider's own shape.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius) => Engine.Live<Collider>().Where(c =>
		{
			var (min, max) = c.Bounds();
			var closest = new Vector3(Math.Clamp(position.x, min.x, max.x), Math.Clamp(position.y, min.y, max.y), Math.Clamp(position.z, min.z, max.z));
			return Vector3.Distance(closest, position) <= radius;
		}).ToArray();
	}
}
