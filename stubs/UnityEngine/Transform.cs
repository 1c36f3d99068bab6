// Stands in for Unity's vectors and transforms: a child's world position follows its parent's position, rotation
// (Euler angles in degrees, turned z, then x, then y) and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
		internal float magnitude => (float) Math.Sqrt(x * x + y * y + z * z);
		/// <summary>
		/// A zero vector gives NaN components here, while Unity returns the zero vector when the
		/// magnitude is tiny.
		/// </summary>
		internal Vector3 normalized => this * (1 / magnitude);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	}

	// A rotation as a 3x3 matrix, row by row.
	internal struct Rotation
	{
		double[] m;

		internal static Rotation Euler(Vector3 angles)
		{
			double d = Math.PI / 180, cx = Math.Cos(angles.x * d), sx = Math.Sin(angles.x * d), cy = Math.Cos(angles.y * d),
				sy = Math.Sin(angles.y * d), cz = Math.Cos(angles.z * d), sz = Math.Sin(angles.z * d);
			return new Rotation { m = new[] {
				cy * cz + sy * sx * sz, sy * sx * cz - cy * sz, sy * cx,
				cx * sz, cx * cz, -sx,
				cy * sx * sz - sy * cz, sy * sz + cy * sx * cz, cy * cx } };
		}

		internal Vector3 euler
		{
			get
			{
				double d = 180 / Math.PI;
				return new Vector3(Wrap(Math.Asin(Math.Clamp(-m[5], -1, 1)) * d), Wrap(Math.Atan2(m[2], m[8]) * d), Wrap(Math.Atan2(m[3], m[4]) * d));
			}
		}

		static float Wrap(double degrees) => (float) ((degrees % 360 + 360) % 360);

		internal Rotation inverse => new Rotation { m = new[] { m[0], m[3], m[6], m[1], m[4], m[7], m[2], m[5], m[8] } };

		public static Vector3 operator *(Rotation r, Vector3 v) => new Vector3(
			(float) (r.m[0] * v.x + r.m[1] * v.y + r.m[2] * v.z),
			(float) (r.m[3] * v.x + r.m[4] * v.y + r.m[5] * v.z),
			(float) (r.m[6] * v.x + r.m[7] * v.y + r.m[8] * v.z));

		public static Rotation operator *(Rotation a, Rotation b)
		{
			var m = new double[9];
			for (int row = 0; row < 3; row++)
				for (int column = 0; column < 3; column++)
					for (int k = 0; k < 3; k++) m[row * 3 + column] += a.m[row * 3 + k] * b.m[k * 3 + column];
			return new Rotation { m = m };
		}
	}

	public class Transform : Component, IEnumerable
	{
		public Vector3 localPosition;
		public Vector3 localEulerAngles;
		public Vector3 localScale = new Vector3(1, 1, 1);
		readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }

		Rotation local => Rotation.Euler(localEulerAngles);
		internal Rotation rotation => parent is null ? local : parent.rotation * local;

		internal Vector3 TransformPoint(Vector3 point)
		{
			var inParent = localPosition + local * new Vector3(localScale.x * point.x, localScale.y * point.y, localScale.z * point.z);
			return parent is null ? inParent : parent.TransformPoint(inParent);
		}

		Vector3 InverseTransformPoint(Vector3 point)
		{
			var inLocal = local.inverse * ((parent is null ? point : parent.InverseTransformPoint(point)) - localPosition);
			return new Vector3(inLocal.x / localScale.x, inLocal.y / localScale.y, inLocal.z / localScale.z);
		}

		public Vector3 position
		{
			get => parent is null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
		}

		public Vector3 eulerAngles
		{
			get => rotation.euler;
			set => localEulerAngles = (parent is null ? Rotation.Euler(value) : parent.rotation.inverse * Rotation.Euler(value)).euler;
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		/// <summary>
		/// With worldPositionStays, only the world position is kept, while Unity also keeps the
		/// world rotation and scale.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var world = position;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) position = world;
		}
	}
}
