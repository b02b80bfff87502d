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
		builds++;
		panels.Clear();
		buttons.Clear();
		shown.Clear();
		left.Clear();
		EngineHost.BeginScene();
		switch (scene)
		{
			case "Licence": Scenes.Licence(); break;
			case "Intro": Scenes.Intro(); break;
			case "Menus": Scenes.Menus(); break;
			case "Game": Scenes.Game(); break;
			case "MoreGames": Scenes.MoreGames(); break;
			default: throw new ArgumentException("no scene " + scene);
		}
		Wire();
		EngineHost.EndScene();
	}

	// Runs frames until the game waits again (at least one, so that Start runs, also in a scene loaded meanwhile); a
	// movie plays to its end.
	public static void Settle(float maxSeconds = 10f)
	{
		int built;
		do
		{
			built = builds;
			EngineHost.Frame();
			EngineHost.RunUntilIdle(maxSeconds);
		}
		while (built != builds || UnityEngine.Object.FindObjectsOfType<DesktopVideoPlayer>().Any(p => p.isPlaying));
	}

	static int builds;

	// The scene's panels whose showing the screen prints (a panel is shown while active).
	static readonly List<GameObject> panels = new List<GameObject>();

	public static GameObject Panel(GameObject panel)
	{
		panels.Add(panel);
		return panel;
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

	// A prefab: an object kept out of the scene (no callbacks, not found), that the game instantiates.
	public static GameObject Prefab(string name)
	{
		GameObject go = Make(name);
		EngineHost.MakePrefab(go);
		return go;
	}

	public static T Make<T>(string name, GameObject parent = null, bool active = true) where T : Component
	{
		return Make(name, parent, active).AddComponent<T>();
	}

	// A button of the scene (a UIButton) and the handler it is wired to; a tap reaches it while it is shown and enabled.
	static readonly List<KeyValuePair<GameObject, Action>> buttons = new List<KeyValuePair<GameObject, Action>>();

	public static GameObject Button(string name, GameObject parent, Action handler)
	{
		return Button(Make(name, parent), handler);
	}

	// An object of the scene that is a button (a toggle, a sprite, the game's own button object).
	public static GameObject Button(GameObject button, Action handler)
	{
		if (button.GetComponent<UIButton>() == null)
		{
			button.AddComponent<UIButton>();
		}
		buttons.Add(new KeyValuePair<GameObject, Action>(button, handler));
		return button;
	}

	public static void On(string name, Action<string> handler)
	{
		acts[name] = handler;
	}

	public static void On(string name, Action handler)
	{
		acts[name] = s => handler();
	}

	// Generic wiring, as a scene file's inspector values would hold them: each empty field of a scene component takes the
	// scene's component of its type when the game declares that type, else the scene's object (or widget) of the field's
	// name, else a new child of that name under the component's object (a widget, sprite or panel of its own).
	static void Wire()
	{
		for (int i = 0; i < sceneObjects.Count; i++)
		{
			foreach (MonoBehaviour component in sceneObjects[i].GetComponents<MonoBehaviour>())
			{
				if (component.GetType().Assembly == typeof(Authentication).Assembly)
				{
					Wire(component);
				}
			}
		}
	}

	public static void Wire(MonoBehaviour component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			Type type = field.FieldType;
			if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsDefined(typeof(NonSerializedAttribute))
				|| !typeof(UnityEngine.Object).IsAssignableFrom(type) || (field.GetValue(component) as UnityEngine.Object) != null
				|| left.Contains(new KeyValuePair<Component, string>(component, field.Name)))
			{
				continue;
			}
			UnityEngine.Object value;
			if (type.Assembly == typeof(Authentication).Assembly)
			{
				value = sceneObjects.Select(o => o.GetComponent(type)).FirstOrDefault(c => c != null);
			}
			else
			{
				GameObject named = sceneObjects.FirstOrDefault(o => string.Equals(o.name, field.Name, StringComparison.OrdinalIgnoreCase));
				if (named == null && !type.IsAbstract && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
				{
					named = Make(field.Name, component.gameObject);
				}
				value = named == null || type == typeof(GameObject) ? named : named.GetComponent(type) ?? named.AddComponent(type);
			}
			if (value != null)
			{
				field.SetValue(component, value);
			}
		}
	}

	// Inspector fields that the scene leaves empty (state the game fills, a missing neighbour): Wire passes them by.
	static readonly HashSet<KeyValuePair<Component, string>> left = new HashSet<KeyValuePair<Component, string>>();

	public static void Leave(Component component, string field)
	{
		left.Add(new KeyValuePair<Component, string>(component, field));
	}

	// A drag of one object onto another ("drag CARD to AREA"), as NGUI delivers it: press, drag start, the frames while
	// the card is carried, hover over the surface shown then, release.
	static void Drag(string rest)
	{
		int to = rest.LastIndexOf(" to ", StringComparison.Ordinal);
		GameObject item = to < 0 ? null : GameObject.Find(rest.Substring(0, to));
		if (item == null)
		{
			Console.WriteLine("(nothing to drag: " + rest + ")");
			return;
		}
		UICamera.currentTouch = new UICamera.MouseOrTouch { current = item };
		item.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
		Settle();
		GameObject surface = GameObject.Find(rest.Substring(to + 4));
		if (surface == null)
		{
			Console.WriteLine("(nothing to drop on: " + rest.Substring(to + 4) + ")");
		}
		else
		{
			UICamera.hoveredObject = surface;
			surface.SendMessage("OnDragOver", item, SendMessageOptions.DontRequireReceiver);
		}
		item.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		UICamera.hoveredObject = null;
	}

	// One act of the user: "tap NAME" on a button, "press NAME" / "release NAME" held on an object, "type TEXT" into the
	// screen's field; a line without a verb is typed.
	public static void Act(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2);
		string verb = parts[0].ToLowerInvariant();
		string rest = parts.Length > 1 ? parts[1] : "";
		Action<string> act;
		KeyValuePair<GameObject, Action> button = buttons.FirstOrDefault(b => b.Key != null && b.Key.activeInHierarchy && b.Key.GetComponent<UIButton>().isEnabled
			&& string.Equals(b.Key.name, rest, StringComparison.OrdinalIgnoreCase));
		if (verb == "tap" && button.Key != null)
		{
			button.Value();
		}
		else if (verb == "tap" && acts.TryGetValue(rest, out act))
		{
			act(rest);
		}
		else if ((verb == "press" || verb == "release") && GameObject.Find(rest) != null)
		{
			GameObject.Find(rest).SendMessage("OnPress", verb == "press", SendMessageOptions.DontRequireReceiver);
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
		else if (verb == "drag")
		{
			Drag(rest);
		}
		else if (acts.TryGetValue("type", out act))
		{
			act(verb == "type" ? rest : line);
		}
	}

	// Prints the scene, its shown panels and the texts on the screen that changed since the last print.
	public static void PrintScreen(TextWriter output)
	{
		Show(output, "scene", Levels[Application.loadedLevel]);
		if (panels.Count > 0)
		{
			Show(output, "panels", string.Join(", ", panels.Where(p => p != null && p.activeInHierarchy).Select(p => p.name)));
		}
		foreach (UniWebView view in UnityEngine.Object.FindObjectsOfType<UniWebView>())
		{
			Show(output, "web view", view.url + (view.isVisible ? " (shown)" : " (hidden)"));
		}
		foreach (UIToggle toggle in UnityEngine.Object.FindObjectsOfType<UIToggle>())
		{
			Show(output, toggle.name, toggle.value ? "on" : "off");
		}
		foreach (UISprite sprite in UnityEngine.Object.FindObjectsOfType<UISprite>().Where(s => s.GetComponent<UIButton>() != null && !string.IsNullOrEmpty(s.spriteName)))
		{
			Show(output, sprite.name, sprite.spriteName);
		}
		foreach (UI2DSprite sprite in UnityEngine.Object.FindObjectsOfType<UI2DSprite>().Where(s => s.sprite2D != null && s.sprite2D.name != ""))
		{
			Show(output, sprite.name, sprite.sprite2D.name);
		}
		foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
		{
			Show(output, text.name, text.text);
		}
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.enabled && l.text != ""))
		{
			Show(output, label.transform.parent == null ? label.name : label.transform.parent.name + "/" + label.name, label.text);
		}
	}

	static void Show(TextWriter output, string name, string text)
	{
		string before;
		if (!shown.TryGetValue(name, out before) || before != text)
		{
			shown[name] = text;
			text = text.Replace("\n", " | ");
			output.WriteLine(name + ": " + (text.Length > 150 ? text.Substring(0, 150) + "..." : text));
		}
	}
}
