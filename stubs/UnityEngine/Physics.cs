// A plain stand-in for Unity's engine, written for this project's scripts: physics on axis-aligned world
// boxes (a turned box takes the world box around it), with the members that src/ calls. No real physics engine: bodies fall and rest, nothing spins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal,
		Ignore,
		Collide
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
		public static int NameToLayer(string layerName) => Array.IndexOf(Host.layers, layerName);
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
		public Collider collider;
		public Transform transform => collider.transform;
	}

	public class Collision
	{
		public Collider collider;
		public Transform transform => collider.transform;
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = new Vector3(1, 1, 1);
		/// <summary>
		/// The corners of the world box around this box.
		/// </summary>
		internal (Vector3 min, Vector3 max) Bounds
		{
			get
			{
				Quaternion rotation = transform.rotation;
				Vector3 middle = transform.position + rotation * center, extent = Physics.Extent(rotation, size / 2);
				return (middle - extent, middle + extent);
			}
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public float mass = 1;
		internal Vector3 velocity, force;
		internal Vector3? target;

		/// <summary>
		/// Applied at the physics step; the last call wins.
		/// </summary>
		public void MovePosition(Vector3 position) => target = position;

		public void AddForce(Vector3 force) => this.force += force;
	}

	public static class Physics
	{
		internal static HashSet<(BoxCollider, BoxCollider)> contacts = new HashSet<(BoxCollider, BoxCollider)>();
		static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

		/// <summary>
		/// The project's layer collision matrix: boxes on these layers send each other nothing.
		/// </summary>
		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			ignored.Add((layer1, layer2));
			ignored.Add((layer2, layer1));
		}

		static bool Collide(Collider a, Collider b) => !ignored.Contains((a.gameObject.layer, b.gameObject.layer));

		static bool Overlap(Vector3 min1, Vector3 max1, Vector3 min2, Vector3 max2) =>
			min1.x <= max2.x && min2.x <= max1.x && min1.y <= max2.y && min2.y <= max1.y && min1.z <= max2.z && min2.z <= max1.z;

		/// <summary>
		/// The half size of the world box around a turned box.
		/// </summary>
		internal static Vector3 Extent(Quaternion rotation, Vector3 half)
		{
			Vector3 a = rotation * new Vector3(half.x, 0, 0), b = rotation * new Vector3(0, half.y, 0), c = rotation * new Vector3(0, 0, half.z);
			return new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
		}

		static IEnumerable<BoxCollider> OnLayers(int layerMask) => Host.All<BoxCollider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
			Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

		/// <summary>
		/// The nearest box that the ray enters within maxDistance; a ray that starts inside a box misses it.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default;
			var d = direction.normalized;
			foreach (var c in OnLayers(layerMask).Where(c => !c.isTrigger || queryTriggerInteraction != QueryTriggerInteraction.Ignore))
			{
				var (min, max) = c.Bounds;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					if (d[i] == 0)
					{
						near = origin[i] < min[i] || origin[i] > max[i] ? float.PositiveInfinity : near;
						continue;
					}
					float t1 = (min[i] - origin[i]) / d[i], t2 = (max[i] - origin[i]) / d[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near >= 0 && near <= far && near <= maxDistance)
				{
					maxDistance = near;
					hitInfo = new RaycastHit { point = origin + d * near, collider = c };
				}
			}
			return hitInfo.collider != null;
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
		{
			var extent = Extent(orientation, halfExtents);
			return OnLayers(layerMask).Where(c => c.Bounds is var (min, max) && Overlap(min, max, center - extent, center + extent)).ToArray<Collider>();
		}

		/// <summary>
		/// Moves the bodies, then sends the enter messages of pairs that newly overlap.
		/// </summary>
		internal static void Step()
		{
			foreach (var body in Host.All<Rigidbody>())
			{
				if (body.target is Vector3 target)
				{
					body.transform.position = target;
				}
				body.target = null;
			}
			var placed = Place();
			foreach (var body in Host.All<Rigidbody>().Where(b => !b.isKinematic))
			{
				Fall(body, placed);
			}

			placed = Place();
			var now = new HashSet<(BoxCollider, BoxCollider)>();
			var entered = new List<(BoxCollider, BoxCollider)>();
			for (int i = 0; i < placed.Count; i++)
			{
				for (int j = i + 1; j < placed.Count; j++)
				{
					var (a, b) = (placed[i], placed[j]);
					if (Overlap(a.min, a.max, b.min, b.max) && a.body != b.body && Collide(a.c, b.c))
					{
						now.Add((a.c, b.c));
						if (!contacts.Contains((a.c, b.c)) && !contacts.Contains((b.c, a.c)))
						{
							entered.Add((a.c, b.c));
						}
					}
				}
			}
			contacts = now;
			foreach (var (a, b) in entered)
			{
				if (!Host.Doomed(a.gameObject) && !Host.Doomed(b.gameObject) && a.attachedRigidbody != b.attachedRigidbody)
				{
					Tell(a, b, a.isTrigger || b.isTrigger);
					Tell(b, a, a.isTrigger || b.isTrigger);
				}
			}
		}

		static List<(BoxCollider c, Rigidbody body, Vector3 min, Vector3 max)> Place() =>
			Host.All<BoxCollider>().Select(c =>
			{
				var (min, max) = c.Bounds;
				return (c, c.attachedRigidbody, min, max);
			}).ToList();

		/// <summary>
		/// Gravity and force move the body; it comes to rest on top of the solid box it lands on.
		/// </summary>
		static void Fall(Rigidbody body, List<(BoxCollider c, Rigidbody body, Vector3 min, Vector3 max)> placed)
		{
			body.velocity += (body.force / body.mass + Vector3.down * 9.81f) * Time.deltaTime;
			body.force = Vector3.zero;
			var move = body.velocity * Time.deltaTime;
			body.transform.position += move;
			float lift = -1;
			var solid = placed.Where(p => !p.c.isTrigger).ToLookup(p => p.body == body);
			foreach (var own in solid[true])
			{
				foreach (var other in solid[false].Where(p => Collide(own.c, p.c)))
				{
					if (move.y <= 0 && Overlap(own.min + move, own.max + move, other.min, other.max) && own.min.y >= other.max.y - 0.001f)
					{
						lift = Math.Max(lift, other.max.y - own.min.y - move.y);
					}
				}
			}
			if (lift >= 0)
			{
				body.transform.position += Vector3.up * lift;
				body.velocity = Vector3.zero;
			}
		}

		static void Tell(Collider self, Collider other, bool trigger)
		{
			string message = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
			object argument = trigger ? other : new Collision { collider = other };
			Host.Send(self.gameObject, message, argument);
			var body = self.attachedRigidbody;
			if (body != null && body.gameObject != self.gameObject)
			{
				Host.Send(body.gameObject, message, argument);
			}
		}
	}
}
