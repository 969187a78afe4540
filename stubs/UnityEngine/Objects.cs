// A plain stand-in for Unity's engine, written for this project's scripts: objects, components and the
// transform hierarchy, with the members that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpaceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored, so AddComponent in this stub never adds the required component,
		/// which Unity adds.
		/// </summary>
		public RequireComponent(Type type)
		{
		}
	}

	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		static bool Alive(Object o) => (object)o != null && !o.destroyed;

		/// <summary>
		/// A destroyed object equals null, as in Unity.
		/// </summary>
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		internal static GameObject Owner(Object o) => o as GameObject ?? ((Component)o).gameObject;

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var copy = Copy(original, null);
			var root = Owner(copy).transform;
			root.localPosition = position;
			root.localRotation = rotation;
			Host.Wake();
			return copy;
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			var copy = Copy(original, parent);
			Host.Wake();
			return copy;
		}

		/// <summary>
		/// Copies the whole hierarchy with its fields; references inside it point at the copy, arrays and
		/// lists are copied, and everything outside it is shared.
		/// </summary>
		static T Copy<T>(T original, Transform parent) where T : Object
		{
			var source = Owner(original);
			var map = new Dictionary<object, object>();
			foreach (var t in source.transform.Tree())
			{
				// MemberwiseClone carries every field, private and unserialized ones too; Unity's
				// Instantiate copies only serialized fields and leaves the rest at their defaults.
				map[t.gameObject] = t.gameObject.MemberwiseClone();
				foreach (var c in t.gameObject.components)
				{
					map[c] = c.MemberwiseClone();
				}
			}
			foreach (var copy in map.Values)
			{
				for (var type = copy.GetType(); type != typeof(object); type = type.BaseType)
				{
					foreach (var f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					{
						if (!f.FieldType.IsValueType)
						{
							f.SetValue(copy, Remap(f.GetValue(copy), map));
						}
					}
				}
				if (copy is MonoBehaviour b)
				{
					b.awoken = b.started = false;
				}
			}
			var root = (GameObject)map[source];
			root.name = source.name + "(Clone)";
			root.transform.Attach(parent);
			return (T)map[original];
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value is Object o && map.TryGetValue(o, out var mapped))
			{
				return mapped;
			}
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
				{
					copy.Add(Remap(item, map));
				}
				return copy;
			}
			return value;
		}

		/// <summary>
		/// Takes effect at the end of the frame, on the hierarchy as it is then.
		/// </summary>
		public static void Destroy(Object obj) => Host.doomed.Add((GameObject)obj);

		public static T FindObjectOfType<T>() where T : Object => Host.All<T>().FirstOrDefault();

		public static void DontDestroyOnLoad(Object target) => Owner(target).kept = true;
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public int layer;
		internal bool active = true, kept;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			transform.Attach(null);
		}

		public Transform transform => (Transform)components[0];
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			// Only Awake follows here. This stub sends no OnEnable or OnDisable, which Unity sends
			// as an object turns on or off.
			active = value;
			Host.changes++;
			Host.Wake();
		}

		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType);
			c.gameObject = this;
			components.Add(c);
			Host.changes++;
			Host.Wake();
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInParent<T>()
		{
			// No activity check: this stub finds a component on an inactive ancestor, where
			// Unity's default skips inactive objects.
			for (var t = transform; t != null; t = t.parent)
			{
				if (t.gameObject.TryGetComponent(out T c))
				{
					return c;
				}
			}
			return default;
		}

		/// <summary>
		/// This stub includes inactive objects; Unity's form without arguments leaves out
		/// components on inactive objects.
		/// </summary>
		public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		/// <summary>
		/// Setting the parent keeps the world pose.
		/// </summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				Detach();
				Attach(value);
				position = p;
				rotation = r;
			}
		}

		internal void Detach()
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			Host.roots.Remove(gameObject);
			Host.changes++;
		}

		internal void Attach(Transform value)
		{
			parentTransform = value;
			Host.changes++;
			if (value != null)
			{
				value.children.Add(this);
			}
			else
			{
				Host.roots.Add(gameObject);
			}
		}

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = (parent == null ? value : Quaternion.Inverse(parent.rotation) * value).normalized;
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.GetEnumerator();

		/// <summary>
		/// Degrees about the local axes.
		/// </summary>
		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = (localRotation * Quaternion.Euler(xAngle, yAngle, zAngle)).normalized;

		internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
	}
}
