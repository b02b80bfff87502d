// Stand-in only, not a Unity API: Instantiate as Unity's serialisation copies (public and [SerializeField] fields; references inside
// the copied hierarchy remapped; lists, arrays and [Serializable] classes copied element-wise; nulls filled as Unity's deserialiser does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		/// <summary>
		/// Class-typed fields nested deeper than seven levels come back null here, while Unity's
		/// serialiser goes down ten levels.
		/// </summary>
		const int MaxDepth = 7;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<object, object> s_NoMap = new Dictionary<object, object>();

		internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).m_GameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var copied = new List<Component>();
			GameObject root = CloneTree(src, null, map, copied);
			root.name = src.name + "(Clone)";
			root.m_Transform.localPosition = position ?? src.m_Transform.position;
			root.m_Transform.rotation = position.HasValue ? rotation : src.m_Transform.rotation;
			foreach (Component c in copied) CopyFields(c, map[c], map, 0);
			root.m_ActiveSelf = src.m_ActiveSelf;
			ActivationChanged(root, false);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> copied)
		{
			var go = new GameObject(src.name);
			go.m_ActiveSelf = parent != null && src.m_ActiveSelf;
			if (parent != null) { go.m_Transform.m_Parent = parent; parent.m_Children.Add(go.m_Transform); }
			go.m_Transform.localPosition = src.m_Transform.localPosition;
			go.m_Transform.localRotation = src.m_Transform.localRotation;
			go.m_Transform.localScale = src.m_Transform.localScale;
			map[src] = go;
			map[src.m_Transform] = go.m_Transform;
			foreach (Component c in src.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component d = AddComponent(go, c.GetType());
				if (c is Behaviour b) ((Behaviour)d).m_Enabled = b.m_Enabled;
				map[c] = d;
				copied.Add(c);
			}
			foreach (Transform child in src.m_Transform.m_Children.ToArray())
				if (!child.m_Destroyed) CloneTree(child.m_GameObject, go.m_Transform, map, copied);
			return go;
		}

		static FieldInfo[] SerializedFields(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
						list.Add(f);
			return s_Fields[type] = list.ToArray();
		}

		static bool IsSerializable(Type t)
		{
			if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			Type element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
				: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (element != null) return !element.IsArray && !typeof(IList).IsAssignableFrom(element) && IsSerializable(element);
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
			if (t.Namespace == "UnityEngine") return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(dst.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
		}

		static object CopyValue(object v, Type t, Dictionary<object, object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(t)) return v != null && map.TryGetValue(v, out object m) ? m : v;
			if (t == typeof(string)) return v ?? "";
			// A reference-type value whose type is in the UnityEngine namespace is passed on as
			// the same instance, so the original and the clone share it, while Unity's Instantiate
			// deserialises a separate copy for the clone.
			if (t.IsValueType || t.Namespace == "UnityEngine") return v;
			if (t.IsArray)
			{
				Type e = t.GetElementType();
				var src = (Array)v;
				Array a = Array.CreateInstance(e, src?.Length ?? 0);
				for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(src.GetValue(i), e, map, depth), i);
				return a;
			}
			if (t.IsGenericType)
			{
				Type e = t.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(t);
				if (v != null) foreach (object item in (IList)v) list.Add(CopyValue(item, e, map, depth));
				return list;
			}
			if (depth >= MaxDepth) return null;
			object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v ?? n, n, map, depth + 1);
			return n;
		}

		static void NormaliseFields(MonoBehaviour mb)
		{
			foreach (FieldInfo f in SerializedFields(mb.GetType()))
				if (f.GetValue(mb) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
					f.SetValue(mb, CopyValue(null, f.FieldType, s_NoMap, 0));
		}
	}
}
