// Stand-in for the Unity engine's Component: the GameObject it sits on and the look-ups forwarded to it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		/// <summary>
		/// This still returns the stored object after the component is destroyed, whereas Unity
		/// throws for a destroyed component.
		/// </summary>
		public GameObject gameObject { get { return m_GameObject; } }

		public Transform transform { get { return m_GameObject.m_Transform; } }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }

		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }

		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
	}
}
