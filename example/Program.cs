// The host's part, as the Unity player would do it: lays out what the game's scenes, prefabs and settings
// hold (blank placeholders for the art), runs the frame loop of the stand-in engine (stubs/UnityEngine)
// and takes typed commands, one a line, as a player's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class Program
{
	public static void Main()
	{
		Start();
		string line;
		// Host.quit is tested before each read, so once a command makes the game call
		// Application.Quit the loop ends without waiting for more input; the end of input ends it
		// too.
		while (!Host.quit && (line = Console.ReadLine()) != null)
		{
			Do(line);
		}
	}

	/// <summary>
	/// Registers the scenes and project settings, then loads the boot scene.
	/// </summary>
	public static void Start()
	{
		// Reset empties the scene roots, pending loads, coroutines and input, and reseeds Random
		// with 0, so every Start replays the same way.
		Host.Reset();
		Host.layers[0] = "Default";
		Host.layers[5] = "UI";
		Host.layers[8] = "Hitbox";
		Host.layers[9] = "Ground";
		Host.layers[10] = "Wall";
		Host.layers[11] = "Attack";
		// Pairs Hitbox (8) and Attack (11) with all 32 layers as ignored in the layer collision
		// matrix, themselves and each other included.
		for (int layer = 0; layer < 32; layer++)
		{
			Physics.IgnoreLayerCollision(8, layer);
			Physics.IgnoreLayerCollision(11, layer);
		}
		// Build indices follow the Scenes enum: Boot 0, Menu 1, Level 2. The boot layout only
		// makes the object that carries Main.
		Host.Scene((int)Scenes.Boot, () => new GameObject("Main").AddComponent<Main>());
		Host.Scene((int)Scenes.Menu, Menu);
		Host.Scene((int)Scenes.Level, Level);
		// LoadScene only queues the load. The Frame below builds the boot scene at its end and
		// then calls Awake, so Main's Start waits for the first frame of a later command.
		SceneManager.LoadScene(0);
		Host.Frame();
	}

	public static void Do(string line)
	{
		// Runs of spaces are dropped. An empty line therefore leaves w empty, FirstOrDefault gives
		// null, and the help text is printed.
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (w.FirstOrDefault())
		{
			case "run":
				// Stops early once a frame sets Host.quit; "run 50" advances 50 frames, one
				// simulated second at 0.02 s each.
				for (int i = int.Parse(w[1]); i > 0 && !Host.quit; i--)
				{
					Host.Frame();
				}
				break;
			case "key":
				// The key is down for this one Frame only, since Frame clears keys at its end.
				// Enum.Parse needs a KeyCode member name as spelled, such as Return or
				// Joystick1Button0.
				Host.keys.Add(Enum.Parse<KeyCode>(w[1]));
				Host.Frame();
				break;
			// axis and mouse run no frame. Their values stay in Host until set again or reset, and
			// the next frame run reads them.
			case "axis":
				Host.axes[w[1]] = float.Parse(w[2], CultureInfo.InvariantCulture);
				break;
			case "mouse":
				// Screen pixels from the bottom left of the camera's 800 x 600 view; "mouse 400
				// 300" aims straight ahead.
				Host.mouse = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), 0);
				break;
			case "click":
				// The click also lasts one Frame, where Input.GetMouseButtonUp(0) reads it.
				Host.click = true;
				Host.Frame();
				break;
			case "show":
				// Roots is a copy of the root list, so the walk is not disturbed by changes to the
				// hierarchy.
				foreach (var g in Host.Roots)
				{
					Show(g.transform, "");
				}
				break;
			default:
				Console.WriteLine("Commands: run N, key NAME, axis NAME VALUE, mouse X Y, click, show");
				break;
		}
	}

	static void Show(Transform t, string indent)
	{
		// An inactive object is skipped together with all its children, whatever their own active
		// flag.
		if (!t.gameObject.activeSelf)
		{
			return;
		}
		var renderer = t.GetComponent<Renderer>();
		var animator = t.GetComponent<Animator>();
		// Reads sharedMaterials rather than materials, so printing never makes the renderer copy
		// its materials. Each material shows as its name and RGBA colour, e.g. "[Selected
		// RGBA(1.000, 0.920, 0.016, 1.000)]".
		string materials = renderer == null ? "" : " [" + string.Join(", ", renderer.sharedMaterials.Select(m => $"{m.name} {m.color}")) + "]";
		// SetTrigger only stores the name and nothing clears it, so once any trigger has been set
		// it is shown instead of the playing state.
		string animation = animator?.trigger ?? animator?.state;
		Console.WriteLine($"{indent}{t.name} {t.position}{materials}{(animation == null ? "" : " " + animation)}");
		foreach (Transform child in t)
		{
			Show(child, indent + "  ");
		}
	}

	/// <summary>
	/// Sets a serialized field, as the scene file would.
	/// </summary>
	static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	static GameObject Child(string name, Transform parent, Vector3 localPosition)
	{
		var g = new GameObject(name);
		// The parent setter keeps the world pose, here the new object's origin, so localPosition
		// must be set after it to place the child relative to its parent. With a null parent the
		// object stays a root, and localPosition is its world position.
		g.transform.parent = parent;
		g.transform.localPosition = localPosition;
		return g;
	}

	static BoxCollider Box(GameObject g, Vector3 center, Vector3 size, bool isTrigger)
	{
		var box = g.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		box.isTrigger = isTrigger;
		return box;
	}

	/// <summary>
	/// Away from the arena, the camera looks from (0, 1, -110) along z at the two buttons, Play above Quit.
	/// </summary>
	static void Menu()
	{
		// The buttons stand 5 units ahead at z -105, with Play spanning y 1.1 to 1.9 and Quit 0.1
		// to 0.9. "mouse 400 352" gives a ray rising 0.1 per unit of z, which reaches y 1.5 at the
		// buttons.
		var camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 1, -110);
		camera.AddComponent<Camera>();
		var intro = camera.AddComponent<Animator>();
		// These events fire only while the state is IntroCam_Start, at 1 s and 2 s after it was
		// played. That is about the 50th and 100th frame at 0.02 s a frame, and each is sent by
		// name to every script on the camera.
		intro.AddEvent("IntroCam_Start", 1, "OnStartNecromancer");
		intro.AddEvent("IntroCam_Start", 2, "StartGame");
		var introController = camera.AddComponent<IntroController>();
		Child("Winner", camera.transform, Vector3.zero).SetActive(false);

		var necromancer = new GameObject("Necromancer");
		necromancer.transform.position = new Vector3(0, 0, -90);
		Set(introController, "necromancer", necromancer.AddComponent<Animator>());
		// Inactive, so Host.All leaves out its Animator, and the Animator does not tick until the
		// object is activated.
		necromancer.SetActive(false);

		// Wake does nothing while a scene is laid out, so Awake runs on these scripts only after
		// Menu returns, with every field set below already in place.
		var menu = new GameObject("Menu").AddComponent<MainMenuController>();
		menu.UiLayer = "UI";
		var baseMaterial = new Material("Base");
		Set(menu, "baseMaterial", baseMaterial);
		Set(menu, "selectedMaterial", new Material("Selected") { color = Color.yellow });
		Set(menu, "buttonHirachy", new[] { Button("Play", 1.5f, baseMaterial, menu.PlayIntro), Button("Quit", 0.5f, baseMaterial, menu.QuitGame) });
		Set(menu, "introController", introController);
		Set(introController, "introCamera", intro);
		Set(introController, "mainMenuController", menu);
	}

	static Button3D Button(string name, float height, Material material, UnityAction onClick)
	{
		// Layer 5 is the one named UI in Start, which is the name menu.UiLayer holds.
		var g = new GameObject(name) { layer = 5 };
		g.transform.position = new Vector3(0, height, -105);
		var button = g.AddComponent<Button3D>();
		button.textmesh = g.AddComponent<MeshRenderer>();
		button.textmesh.sharedMaterial = material;
		Box(g, Vector3.zero, new Vector3(2, 0.8f, 0.2f), false);
		button.OnClicked = new BaseEvent();
		button.OnClicked.AddListener(onClick);
		return button;
	}

	/// <summary>
	/// A 20 x 20 ground with its top at y 0, walled 2 high along its edges, a kill plane at y -10, and four
	/// players at (+-3, 1, +-3).
	/// </summary>
	static void Level()
	{
		// Prefab takes the object out of the roots, so Host.All never finds it or the components
		// added next. They get no Awake, Start or Update; only their copies run.
		var collectable = Host.Prefab(new GameObject("Collectable") { tag = "Collectable" });
		collectable.AddComponent<Rigidbody>();
		Box(collectable, Vector3.zero, new Vector3(1, 1, 1), false);
		var holder = collectable.AddComponent<Collectable>();
		collectable.AddComponent<CollectDestroy>();

		var stats = ScriptableObject.CreateInstance<TowerPieceStats>();
		stats.pieceStats = new[] { Stats(1, 0.5f, 2), Stats(0.5f, 0, -1), Stats(2, 1, 1) };

		var game = new GameObject("GameController");
		var gameController = game.AddComponent<GameController>();
		game.AddComponent<PlayerColors>();

		var spawner = new GameObject("CollectSpawner").AddComponent<CollectSpawner>();
		spawner.transform.position = new Vector3(0, 10, 0);
		spawner.collectablePrefab = holder;
		Set(spawner, "pieces", new[] { Piece(Tower.ETowerPieces.Sword, 10), Piece(Tower.ETowerPieces.Shield, 5), Piece(Tower.ETowerPieces.Magic, 8) });

		// A box 1 thick centred at y -0.5 gives the top at y 0. Layer 9 (Ground) is the bit set in
		// each motor's groundMask.
		Box(Child("Ground", null, new Vector3(0, -0.5f, 0)), Vector3.zero, new Vector3(20, 1, 20), false).gameObject.layer = 9;
		// x == 0 picks the two walls along x, 20 long on x and 1 on z; the other two swap these.
		// Centred at ±9.5, each spans 9 to 10, inside the ground's edge. All four are on layer 10
		// (Wall), the bit in colMask.
		foreach (var (x, z) in new[] { (0f, 9.5f), (0f, -9.5f), (9.5f, 0f), (-9.5f, 0f) })
		{
			Box(Child("Wall", null, new Vector3(x, 1, z)), Vector3.zero, new Vector3(x == 0 ? 20 : 1, 2, z == 0 ? 20 : 1), false).gameObject.layer = 10;
		}
		Box(Child("KillPlane", null, new Vector3(0, -10, 0)), Vector3.zero, new Vector3(200, 1, 200), false).gameObject.tag = "KillPlane";

		Set(gameController, "collectSpawner", spawner);
		// ToArray builds all four players in order, Player1 to Player4, before the array is
		// stored.
		Set(gameController, "players", Enumerable.Range(0, 4).Select(i => Player(i, holder, stats)).ToArray());
	}

	static TowerPieceStats.PieceTypeData Stats(float sword, float shield, float magic) =>
		new TowerPieceStats.PieceTypeData { AttackSword = sword, AttackShield = shield, AttackMagic = magic };

	/// <summary>
	/// A piece prefab: its hitbox on the Hitbox layer, and one attack box reaching 1.75 ahead of it; the
	/// layer collision matrix keeps both out of the trigger and collision messages.
	/// </summary>
	static TowerPiece Piece(Tower.ETowerPieces type, float attack)
	{
		var g = Host.Prefab(new GameObject(type.ToString()) { layer = 8 });
		var piece = g.AddComponent<TowerPiece>();
		piece.type = type;
		piece.Attack = attack;
		piece.anim = g.AddComponent<Animator>();
		g.AddComponent<UprightSpring>();
		Box(g, Vector3.zero, new Vector3(1, 0.8f, 1), true);
		var model = Child("Model", g.transform, Vector3.zero);
		model.AddComponent<MeshRenderer>().sharedMaterial = new Material(type.ToString());
		model.AddComponent<MaterialPieceColor>().materialName = type.ToString();
		piece.model = model.transform;
		// Centred 1 ahead with a depth of 1.5, the attack box runs from 0.25 to 1.75 in front of
		// the piece, on layer 11 (Attack).
		var attackBox = Child("AttackBox", g.transform, Vector3.forward);
		attackBox.layer = 11;
		piece.AttackBoxes = new[] { Box(attackBox, Vector3.zero, new Vector3(1, 0.8f, 1.5f), true) };
		return piece;
	}

	/// <summary>
	/// A player: the trigger box covers its lower half, the pieces stack from the top of its body.
	/// </summary>
	static Tower Player(int number, Collectable collectable, TowerPieceStats stats)
	{
		var g = new GameObject("Player" + (number + 1));
		// Even numbers go to x -3 and odd ones to 3; numbers 0 and 1 go to z -3, and 2 and 3 to z
		// 3. That gives Player1 (-3, 1, -3), Player2 (3, 1, -3), Player3 (-3, 1, 3) and Player4
		// (3, 1, 3).
		g.transform.position = new Vector3(number % 2 == 0 ? -3 : 3, 1, number < 2 ? -3 : 3);
		var tower = g.AddComponent<Tower>();
		var controller = g.AddComponent<PlayerController>();
		controller.playerNumber = number;
		var motor = g.AddComponent<PlayerMotor>();
		g.AddComponent<Rigidbody>().isKinematic = true;
		g.AddComponent<PlayerCollect>();
		// Centred 0.4 below the origin and 1 high, the trigger spans local y -0.9 to 0.1, which at
		// y 1 is world y 0.1 to 1.1.
		Box(g, new Vector3(0, -0.4f, 0), new Vector3(0.6f, 1, 0.6f), true);

		var body = Child("Body", g.transform, Vector3.zero);
		body.AddComponent<MeshRenderer>().sharedMaterial = new Material("Body");
		body.AddComponent<MaterialApplyColor>();
		// The container sits 1 above the player and copies the body's rotation, so stacked pieces
		// turn with the body; the head starts 0.8 above it.
		var container = Child("Pieces", g.transform, Vector3.up);
		container.AddComponent<CopyRotate>().copyFrom = body.transform;

		tower.collectablePrefab = collectable;
		tower.pieceContainer = container.transform;
		tower.pieces = new List<TowerPiece>();
		tower.head = Child("Head", container.transform, Vector3.up * 0.8f).transform;
		Set(tower, "stats", stats);
		Set(controller, "tower", tower);
		// 1 << 10 is 1024, the bit of the Wall layer; 1 << 9 is 512, the bit of Ground.
		motor.colMask = 1 << 10;
		motor.groundMask = 1 << 9;
		motor.rotationObject = body.transform;
		motor.anim = new[] { body.AddComponent<Animator>() };
		return tower;
	}
}
