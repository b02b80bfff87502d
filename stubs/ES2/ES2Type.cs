// Stand-in for Easy Save 2's ES2Type, ES2TypeManager, ES2Writer and ES2Reader: each value is written and read by
// the ES2Type registered for its type (enums by the one under System.Enum, as int); lists and dictionaries as a
// count followed by their elements.
using System;
using System.Collections.Generic;
using System.IO;

public abstract class ES2Type
{
	public readonly Type type;

	public ES2Type(Type type) { this.type = type; }

	public abstract void Write(object data, ES2Writer writer);
	public abstract object Read(ES2Reader reader);
}

public static class ES2TypeManager
{
	public static Dictionary<Type, ES2Type> types = new Dictionary<Type, ES2Type>();

	internal static ES2Type Get(Type t) => types.TryGetValue(t.IsEnum ? typeof(Enum) : t, out ES2Type es2Type)
		? es2Type
		: throw new NotSupportedException("ES2: no ES2Type registered for " + t + " (ES2Init.Init registers them)");
}

public class ES2Writer
{
	public readonly BinaryWriter writer;

	internal ES2Writer(BinaryWriter writer) { this.writer = writer; }

	public void Write<T>(T param) => ES2TypeManager.Get(typeof(T)).Write(param, this);

	public void Write<T>(List<T> param)
	{
		writer.Write(param.Count);
		foreach (T item in param) Write(item);
	}

	internal void Write<TKey, TValue>(Dictionary<TKey, TValue> param)
	{
		writer.Write(param.Count);
		foreach (var pair in param) { Write(pair.Key); Write(pair.Value); }
	}
}

public class ES2Reader
{
	public readonly BinaryReader reader;

	internal ES2Reader(BinaryReader reader) { this.reader = reader; }

	public T Read<T>()
	{
		object data = ES2TypeManager.Get(typeof(T)).Read(this);
		return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), data) : (T)data;
	}

	public List<T> ReadList<T>()
	{
		var list = new List<T>();
		for (int n = reader.ReadInt32(); n > 0; n--) list.Add(Read<T>());
		return list;
	}

	internal Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
	{
		var dict = new Dictionary<TKey, TValue>();
		for (int n = reader.ReadInt32(); n > 0; n--) { TKey key = Read<TKey>(); dict[key] = Read<TValue>(); }
		return dict;
	}
}
