// Stand-in for Easy Save 2's ES2 and ES2Data: values stored under "file?tag=name" identifiers in files under
// Application.persistentDataPath. File format: int count, then count x (string tag, int length, bytes), each value
// written by its ES2Type. A plain "file" (no tag) means the whole file; its value is kept under the empty tag.
using System;
using System.Collections.Generic;
using System.IO;

public static class ES2
{
	public static void Save<T>(T data, string identifier) => Put(identifier, w => w.Write(data));
	public static void Save<T>(List<T> data, string identifier) => Put(identifier, w => w.Write(data));
	public static void Save<TKey, TValue>(Dictionary<TKey, TValue> data, string identifier) => Put(identifier, w => w.Write(data));

	public static T Load<T>(string identifier)
	{
		string path = Split(identifier, out string tag);
		return new ES2Data(ReadFile(path)).Load<T>(tag ?? "");
	}

	public static ES2Data LoadAll(string identifier) => new ES2Data(ReadFile(Split(identifier, out _)));

	public static bool Exists(string identifier)
	{
		string path = Split(identifier, out string tag);
		return File.Exists(path) && (tag == null || ReadFile(path).ContainsKey(tag));
	}

	public static void Delete(string identifier)
	{
		string path = Split(identifier, out string tag);
		if (tag == null) { File.Delete(path); return; }
		var entries = ReadFile(path);
		entries.Remove(tag);
		WriteFile(path, entries);
	}

	// Full file path of the identifier; tag is null for a plain "file".
	static string Split(string identifier, out string tag)
	{
		int i = identifier.IndexOf("?tag=", StringComparison.Ordinal);
		tag = i < 0 ? null : identifier.Substring(i + 5);
		return Path.Combine(UnityEngine.Application.persistentDataPath, i < 0 ? identifier : identifier.Substring(0, i));
	}

	static void Put(string identifier, Action<ES2Writer> write)
	{
		string path = Split(identifier, out string tag);
		var ms = new MemoryStream();
		write(new ES2Writer(new BinaryWriter(ms)));
		var entries = tag != null && File.Exists(path) ? ReadFile(path) : new Dictionary<string, byte[]>();
		entries[tag ?? ""] = ms.ToArray();
		WriteFile(path, entries);
	}

	static Dictionary<string, byte[]> ReadFile(string path)
	{
		using var r = new BinaryReader(File.OpenRead(path));
		var entries = new Dictionary<string, byte[]>();
		for (int n = r.ReadInt32(); n > 0; n--)
			entries[r.ReadString()] = r.ReadBytes(r.ReadInt32());
		return entries;
	}

	static void WriteFile(string path, Dictionary<string, byte[]> entries)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using var w = new BinaryWriter(File.Create(path));
		w.Write(entries.Count);
		foreach (var e in entries) { w.Write(e.Key); w.Write(e.Value.Length); w.Write(e.Value); }
	}
}

public class ES2Data
{
	readonly Dictionary<string, byte[]> tags;

	internal ES2Data(Dictionary<string, byte[]> tags) { this.tags = tags; }

	public bool TagExists(string tag) => tags.ContainsKey(tag);
	public T Load<T>(string tag) => Reader(tag).Read<T>();
	public List<T> LoadList<T>(string tag) => Reader(tag).ReadList<T>();
	public Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string tag) => Reader(tag).ReadDictionary<TKey, TValue>();

	ES2Reader Reader(string tag) => tags.TryGetValue(tag, out byte[] bytes)
		? new ES2Reader(new BinaryReader(new MemoryStream(bytes)))
		: throw new KeyNotFoundException("ES2: no tag '" + tag + "' in the file");
}
