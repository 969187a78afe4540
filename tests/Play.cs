/*
 * Base class for the test classes. xunit builds a new instance for each test, so each test
 * captures console output, starts the program and runs three frames, and Dispose restores the
 * console. Parallel runs are turned off because Console.Out and the host state are shared across
 * the whole process.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, through boot, menu and level, keeping what it logs.
/// </summary>
public abstract class Play : IDisposable
{
	protected readonly StringWriter log = new StringWriter();
	/// <summary>
	/// The console writer is kept so that Dispose can restore it.
	/// </summary>
	readonly TextWriter console = Console.Out;

	protected Play()
	{
		Console.SetOut(log);
		Program.Start();
		Do("run 3");
	}

	public void Dispose() => Console.SetOut(console);

	protected static void Do(params string[] commands) => Array.ForEach(commands, Program.Do);

	protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

	protected static GameObject Named(string name) => Host.Roots.Select(g => Search(g.transform, name)).FirstOrDefault(g => g != null);

	/// <summary>
	/// Searches depth first, parent before children, and returns the first match in root order.
	/// </summary>
	static GameObject Search(Transform t, string name)
	{
		if (t.name == name)
		{
			return t.gameObject;
		}
		foreach (Transform child in t)
		{
			var found = Search(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The menu tests read a material's name to tell whether a button is selected.
	/// </summary>
	protected static string Material(string name) => Named(name).GetComponent<Renderer>().sharedMaterial.name;
}
