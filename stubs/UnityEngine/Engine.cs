// A plain stand-in for Unity's engine, written for this project's scripts: input, time, logging,
// animators, renderers, the camera, events, scene loading and the frame loop. No renderer: what would be
// drawn is only kept, for the host to print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum KeyCode
	{
		None,
		Return,
		Escape,
		Space,
		UpArrow,
		DownArrow,
		Joystick1Button0,
		Joystick2Button0,
		Joystick3Button0,
		Joystick4Button0,
		Joystick1Button6,
		Joystick2Button6,
		Joystick3Button6,
		Joystick4Button6
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) => Host.keys.Contains(key);
		public static float GetAxisRaw(string axisName) => Host.axes.TryGetValue(axisName, out var value) ? value : 0;
		public static Vector3 mousePosition => Host.mouse;
		public static bool GetMouseButtonUp(int button) => button == 0 && Host.click;
	}

	public static class Application
	{
		public static void Quit() => Host.quit = true;
	}

	public static class Time
	{
		public static float deltaTime => 0.02f;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}

	public class Animator : Behaviour
	{
		/// <summary>
		/// For the host: the state that plays and the last trigger set.
		/// </summary>
		public string state, trigger;
		float time;
		Dictionary<string, float> floats;
		List<(string state, float time, string function)> events = new List<(string, float, string)>();

		/// <summary>
		/// For the host: an event of a state's clip, sent to this object by name when its time passes.
		/// </summary>
		public void AddEvent(string stateName, float eventTime, string function) => events.Add((stateName, eventTime, function));

		public void SetTrigger(string name) => trigger = name;
		public void SetFloat(string name, float value) => (floats ??= new Dictionary<string, float>())[name] = value;
		public float GetFloat(string name) => floats != null && floats.TryGetValue(name, out var value) ? value : 0;

		public void Play(string stateName)
		{
			state = stateName;
			time = 0;
		}

		internal void Tick()
		{
			float was = time;
			time += Time.deltaTime;
			foreach (var e in events.Where(e => e.state == state && e.time > was && e.time <= time).ToList())
			{
				Host.Send(gameObject, e.function, null);
			}
		}
	}

	public class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[1];
		bool instanced;

		public Material sharedMaterial
		{
			get => sharedMaterials[0];
			set => sharedMaterials[0] = value;
		}

		/// <summary>
		/// Copies the shared materials for this renderer alone on first use.
		/// </summary>
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					sharedMaterials = Array.ConvertAll(sharedMaterials, m => new Material(m));
					instanced = true;
				}
				return sharedMaterials;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public Material(string name)
		{
			this.name = name;
		}

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			color = source.color;
		}
	}

	public class Camera : Behaviour
	{
		public static Camera main => Host.All<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

		/// <summary>
		/// An 800 x 600 screen, 60 degrees of view from top to bottom; pixels count from the bottom left.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float t = MathF.Tan(30 * Mathf.Deg2Rad);
			return new Ray(transform.position, transform.rotation * new Vector3((pos.x / 400 - 1) * t * 4 / 3, (pos.y / 300 - 1) * t, 1));
		}
	}

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
	}

	/// <summary>
	/// The host's side of the engine: what the player's machine and the project's scenes and settings give
	/// it, and the frame loop.
	/// </summary>
	public static class Host
	{
		public static readonly string[] layers = new string[32];
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static Vector3 mouse;
		public static bool click, quit;
		internal static readonly List<GameObject> roots = new List<GameObject>(), doomed = new List<GameObject>();
		internal static readonly List<(int index, LoadSceneMode mode, AsyncOperation operation)> loads = new List<(int, LoadSceneMode, AsyncOperation)>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static bool building;
		internal static int changes;
		static readonly Dictionary<Type, (int changes, IList found)> found = new Dictionary<Type, (int, IList)>();

		/// <summary>
		/// Gives a build index the layout of its scene.
		/// </summary>
		public static void Scene(int buildIndex, Action layout) => scenes[buildIndex] = layout;

		/// <summary>
		/// Takes an object out of the scene, as an asset that is copied but never itself updated.
		/// </summary>
		public static GameObject Prefab(GameObject asset)
		{
			asset.transform.Detach();
			return asset;
		}

		public static IEnumerable<GameObject> Roots => roots.ToList();

		/// <summary>
		/// Starts again with nothing loaded, no input and the random numbers from the start.
		/// </summary>
		public static void Reset()
		{
			roots.Clear();
			changes++;
			doomed.Clear();
			loads.Clear();
			routines.Clear();
			keys.Clear();
			axes.Clear();
			Physics.contacts.Clear();
			mouse = Vector3.zero;
			click = quit = false;
			Random.generator = new System.Random(0);
		}

		/// <summary>
		/// One frame of 0.02 s: Start, FixedUpdate, the physics step, Update, coroutines, animators,
		/// LateUpdate; then destruction and scene loads. Keys and the click last this frame only.
		/// </summary>
		public static void Frame()
		{
			foreach (var b in All<MonoBehaviour>().Where(b => b.awoken && !b.started && b.enabled))
			{
				b.started = true;
				if (Call(b, "Start") is IEnumerator routine && Advance(b, routine))
				{
					routines.Add((b, routine));
				}
			}
			Each("FixedUpdate");
			Physics.Step();
			Each("Update");
			foreach (var r in routines.ToList())
			{
				if (!Advance(r.owner, r.routine))
				{
					routines.Remove(r);
				}
			}
			foreach (var a in All<Animator>().Where(a => a.enabled))
			{
				a.Tick();
			}
			Each("LateUpdate");

			foreach (var g in doomed.ToList())
			{
				Kill(g);
			}
			doomed.Clear();
			foreach (var (index, mode, operation) in loads.ToList())
			{
				loads.RemoveAt(0);
				foreach (var g in roots.Where(g => mode == LoadSceneMode.Single && !g.kept).ToList())
				{
					Kill(g);
				}
				building = true;
				scenes[index]();
				building = false;
				Wake();
				operation.isDone = true;
			}
			keys.Clear();
			click = false;
		}

		static void Kill(GameObject g)
		{
			foreach (var t in g.transform.Tree())
			{
				t.gameObject.destroyed = true;
				t.gameObject.components.ForEach(c => c.destroyed = true);
			}
			g.transform.Detach();
		}

		static bool Advance(MonoBehaviour owner, IEnumerator routine)
		{
			if (owner.destroyed)
			{
				return false;
			}
			if (routine.Current is AsyncOperation { isDone: false })
			{
				return true;
			}
			try
			{
				return routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError($"{e.GetType().Name} in a coroutine of {owner.GetType().Name}: {e.Message}");
				return false;
			}
		}

		static void Each(string message)
		{
			foreach (var b in All<MonoBehaviour>())
			{
				if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
				{
					Call(b, message);
				}
			}
		}

		/// <summary>
		/// The components of type T on the active objects of the loaded scenes, found again after each
		/// change to the hierarchy; the list is not to be changed.
		/// </summary>
		internal static List<T> All<T>()
		{
			if (found.TryGetValue(typeof(T), out var last) && last.changes == changes)
			{
				return (List<T>)last.found;
			}
			var list = new List<T>();
			void Walk(GameObject g)
			{
				if (g.active)
				{
					list.AddRange(g.components.OfType<T>());
					g.transform.children.ForEach(c => Walk(c.gameObject));
				}
			}
			roots.ForEach(Walk);
			found[typeof(T)] = (changes, list);
			return list;
		}

		/// <summary>
		/// Calls Awake once on each component that has become active, except while a scene is laid out.
		/// </summary>
		internal static void Wake()
		{
			foreach (var b in building ? new List<MonoBehaviour>() : All<MonoBehaviour>())
			{
				if (!b.awoken && b.gameObject.activeInHierarchy)
				{
					b.awoken = true;
					Call(b, "Awake");
				}
			}
		}

		internal static bool Doomed(GameObject g)
		{
			for (var t = g.transform; t != null; t = t.parent)
			{
				if (doomed.Contains(t.gameObject))
				{
					return true;
				}
			}
			return false;
		}

		internal static void Send(GameObject g, string message, object argument)
		{
			foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
			{
				Call(b, message, argument);
			}
		}

		/// <summary>
		/// Calls a message by name, private or not; an exception in it is logged and the frame goes on.
		/// </summary>
		static object Call(MonoBehaviour b, string message, object argument = null)
		{
			var key = (b.GetType(), message);
			if (!messages.TryGetValue(key, out var method))
			{
				messages[key] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			try
			{
				return method?.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError($"{e.InnerException.GetType().Name} in {b.GetType().Name}.{message}: {e.InnerException.Message}");
				return null;
			}
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		UnityAction calls;
		public void AddListener(UnityAction call) => calls += call;
		public void Invoke() => calls?.Invoke();
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	/// <summary>
	/// Loads happen at the end of the frame, from the layouts that the host gave each build index.
	/// </summary>
	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var operation = new AsyncOperation();
			Host.loads.Add((sceneBuildIndex, mode, operation));
			return operation;
		}
	}
}
