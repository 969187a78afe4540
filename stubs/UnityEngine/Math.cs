// A plain stand-in for Unity's engine, written for this project's scripts: vectors, rotations, colours
// and random numbers, with the members that src/ calls.
using System;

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

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		/// <summary>
		/// Any index other than 0 or 1 gives z in this stub, and the indexer has no setter; Unity
		/// throws for an index outside 0 to 2.
		/// </summary>
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float magnitude => MathF.Sqrt(Dot(this, this));
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		static Quaternion Axis(float degrees, float x, float y, float z)
		{
			float half = degrees * Mathf.Deg2Rad / 2, s = MathF.Sin(half);
			return new Quaternion(x * s, y * s, z * s, MathF.Cos(half));
		}

		/// <summary>
		/// Degrees, applied in Unity's order: z first, then x, then y.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);

		public Vector3 eulerAngles => new Vector3(
			Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
			Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
			Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

		static float Degrees(float radians) => (radians * Mathf.Rad2Deg + 360) % 360;

		/// <summary>
		/// Looks along forward with the world's up kept vertical.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward)
		{
			var f = forward.normalized;
			return Euler(-MathF.Asin(f.y) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float d = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w, sign = d < 0 ? -1 : 1, wa = 1 - t, wb = t;
			d = Math.Min(d * sign, 1);
			if (d < 0.9995f)
			{
				float angle = MathF.Acos(d), s = MathF.Sin(angle);
				wa = MathF.Sin((1 - t) * angle) / s;
				wb = MathF.Sin(t * angle) / s;
			}
			wb *= sign;
			return new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w).normalized;
		}

		internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		internal Quaternion normalized
		{
			get
			{
				float m = MathF.Sqrt(x * x + y * y + z * z + w * w);
				// A zero quaternion gives NaN parts in this stub, where Unity's normalizing
				// returns identity.
				return new Quaternion(x / m, y / m, z / m, w / m);
			}
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
		public static float Abs(float f) => MathF.Abs(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Max(float a, float b) => MathF.Max(a, b);
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Sqrt(float f) => MathF.Sqrt(f);
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 0, and reseeded with 0 by Host.Reset, so every run draws the same numbers;
		/// Unity seeds its own generator differently at each start.
		/// </summary>
		internal static System.Random generator = new System.Random(0);

		/// <summary>
		/// Excludes max.
		/// </summary>
		public static int Range(int min, int max) => min < max ? generator.Next(min, max) : min;

		/// <summary>
		/// NextDouble stays below 1, so this stub never returns max, while Unity's float Range can
		/// return either bound.
		/// </summary>
		public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 p;
				do
				{
					p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
				}
				while (p.x * p.x + p.y * p.y > 1);
				return p;
			}
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color red => new Color(1, 0, 0);
		public static Color blue => new Color(0, 0, 1);
		public static Color yellow => new Color(1, 0.92f, 0.016f);
		public static Color magenta => new Color(1, 0, 1);
		public static Color white => new Color(1, 1, 1);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}
}
