// Stand-in for the Unity engine's Resources and TextAsset: text files read from EngineHost.ResourcesPath; other asset types come back as blank placeholders.
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".xml", ".txt", ".json", ".bytes" };

		public static Object Load(string path)
		{
			foreach (string ext in s_TextExtensions)
			{
				string file = Path.Combine(EngineHost.ResourcesPath, path + ext);
				if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T).IsAssignableFrom(typeof(TextAsset))) return Load(path) as T;
			var asset = (T)Activator.CreateInstance(typeof(T), true);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}
