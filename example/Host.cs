// The host's part that Unity plays: the build's scene list, a generic wiring step (what a scene file's inspector values
// hold), the buttons and fields that the user acts on, and the screen that is printed after each act.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Host
{
	public static readonly string[] Levels = { "Licence", "Intro", "Menus", "Game", "MoreGames" };

	// What the scene's buttons and input fields are wired to: a name the user taps or types into, and its handler.
	static readonly Dictionary<string, Action<string>> acts = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
	static readonly List<GameObject> sceneObjects = new List<GameObject>();
	static readonly Dictionary<string, string> shown = new Dictionary<string, string>();

	public static void Setup(string persistentPath)
	{
		Directory.CreateDirectory(persistentPath);
		EngineHost.PersistentDataPath = persistentPath;
		EngineHost.SceneNames.Clear();
		EngineHost.SceneNames.AddRange(Levels);
		EngineHost.SceneBuilder = Build;
	}

	public static void LoadLevel(int index)
	{
		EngineHost.LoadScene(Levels[index]);
	}

	public static void Load(string scene)
	{
		EngineHost.LoadScene(scene);
	}

	static void Build(string scene)
	{
		acts.Clear();
		sceneObjects.Clear();
		EngineHost.BeginScene();
		switch (scene)
		{
			case "Licence": Scenes.Licence(); break;
			default: throw new ArgumentException("no scene " + scene);
		}
		Wire();
		EngineHost.EndScene();
	}

	// Runs frames until the game waits again (at least one, so that Start runs).
	public static void Settle(float maxSeconds = 10f)
	{
		EngineHost.Frame();
		EngineHost.RunUntilIdle(maxSeconds);
	}

	public static GameObject Make(string name, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform);
		}
		go.SetActive(active);
		sceneObjects.Add(go);
		return go;
	}

	public static T Make<T>(string name, GameObject parent = null, bool active = true) where T : Component
	{
		return Make(name, parent, active).AddComponent<T>();
	}

	public static void On(string name, Action<string> handler)
	{
		acts[name] = handler;
	}

	public static void On(string name, Action handler)
	{
		acts[name] = s => handler();
	}

	// Generic wiring: each empty inspector field of a scene component takes the scene's component of its type, or, for a
	// GameObject, the scene's object of the field's name.
	static void Wire()
	{
		List<MonoBehaviour> components = sceneObjects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
		foreach (MonoBehaviour component in components)
		{
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)
					|| (field.GetValue(component) as UnityEngine.Object) != null)
				{
					continue;
				}
				UnityEngine.Object value = field.FieldType == typeof(GameObject)
					? sceneObjects.FirstOrDefault(o => string.Equals(o.name, field.Name, StringComparison.OrdinalIgnoreCase))
					: sceneObjects.Select(o => o.GetComponent(field.FieldType)).FirstOrDefault(c => c != null);
				if (value != null)
				{
					field.SetValue(component, value);
				}
			}
		}
	}

	// One act of the user: "tap NAME" on a button, "type TEXT" into the screen's field; a line without a verb is typed.
	public static void Act(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2);
		string verb = parts[0].ToLowerInvariant();
		string rest = parts.Length > 1 ? parts[1] : "";
		Action<string> act;
		if (verb == "tap" && acts.TryGetValue(rest, out act))
		{
			act(rest);
		}
		else if (verb == "tap")
		{
			GameObject target = GameObject.Find(rest);
			if (target == null)
			{
				Console.WriteLine("(nothing named " + rest + " on the screen)");
				return;
			}
			target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		else if (acts.TryGetValue("type", out act))
		{
			act(verb == "type" ? rest : line);
		}
	}

	// Prints the texts on the screen that changed since the last print.
	public static void PrintScreen(TextWriter output)
	{
		foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
		{
			Show(output, text.name, text.text);
		}
	}

	static void Show(TextWriter output, string name, string text)
	{
		string before;
		if (!shown.TryGetValue(name, out before) || before != text)
		{
			shown[name] = text;
			output.WriteLine(name + ": " + text);
		}
	}
}
