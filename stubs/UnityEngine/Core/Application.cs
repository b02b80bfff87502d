// Stand-in for the Unity engine's Application: level loading through EngineHost's scene builder, URLs, data path, quit.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get { return false; } }

		// This stand-in runs as a desktop build.
		public static bool isMobilePlatform { get { return false; } }

		public static int loadedLevel { get { return EngineHost.SceneNames.IndexOf(EngineHost.s_LoadedLevelName); } }

		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }

		public static void LoadLevel(int index) { LoadLevel(EngineHost.SceneNames[index]); }

		public static void LoadLevel(string name) { EngineHost.s_PendingLoad = name; }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			LoadLevel(name);
			var op = new AsyncOperation();
			EngineHost.s_LoadOps.Add(op);
			return op;
		}

		public static void OpenURL(string url)
		{
			EngineHost.OpenedUrls.Add(url);
			Console.Error.WriteLine("Application.OpenURL: " + url);
		}

		public static void Quit() { EngineHost.QuitRequested = true; }
	}
}
