// Stand-in for the Unity engine's GameObject: components, active state, hierarchy look-ups, Find and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true, m_DontDestroy, m_IsAsset;
		internal Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			EngineHost.s_Objects.Add(this);
			m_Transform = (Transform)EngineHost.AddComponent(this, typeof(Transform));
		}

		public Transform transform { get { return m_Transform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf) return false;
				Transform p = m_Transform?.m_Parent;
				return p == null ? !m_IsAsset : p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			EngineHost.ActivationChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)EngineHost.AddComponent(this, typeof(T)); }

		public Component AddComponent(Type componentType) { return EngineHost.AddComponent(this, componentType); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T t) return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(list, includeInactive, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(list, includeInactive, false);
			return list.ToArray();
		}

		internal bool Collect<T>(List<T> list, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return false;
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T t) { list.Add(t); if (firstOnly) return true; }
			foreach (Transform child in m_Transform.m_Children)
				if (child.m_GameObject.Collect(list, includeInactive, firstOnly) && firstOnly) return true;
			return false;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				// The leading slash is dropped and the first part must always name a root object,
				// while Unity lets a path without a leading slash start below the root.
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in EngineHost.s_Objects)
				{
					if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.name != parts[0] || !go.activeInHierarchy) continue;
					Transform t = parts.Length > 1 ? go.m_Transform.Find(parts[1]) : go.m_Transform;
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
				return null;
			}
			foreach (GameObject go in EngineHost.s_Objects)
				if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public void SendMessage(string methodName) { EngineHost.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { EngineHost.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { EngineHost.SendMessage(this, methodName, value, true, options); }

		public void SendMessage(string methodName, SendMessageOptions options) { EngineHost.SendMessage(this, methodName, null, false, options); }
	}
}
