// Stand-in only, not a Unity API: the engine stand-in's message delivery (Awake, OnEnable, Start, Update, OnDisable, OnDestroy,
// SendMessage, Invoke), Destroy and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		/// <summary>
		/// Every MonoBehaviour passes through one set of static lists: s_Behaviours holds each one
		/// added; s_Pending holds those added while s_SceneDepth is above zero, with Awake held
		/// back; s_NeedStart holds those awoken and not yet started; s_Coroutines and s_Invokes
		/// hold timed work. The per-behaviour flags m_Awoken, m_EnableCalled, m_PendingAwake and
		/// m_Destroyed keep Awake to one call, pair each OnEnable with one OnDisable, and let
		/// OnDestroy run only after Awake. This dictionary caches each method lookup by type, name
		/// and parameter count, including lookups that find nothing.
		/// </summary>
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException("AddComponent: not a component type: " + type);
			var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			try { type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			if (c is MonoBehaviour mb)
			{
				s_Behaviours.Add(mb);
				if (s_SceneDepth > 0) { mb.m_PendingAwake = true; s_Pending.Add(mb); }
				else if (go.activeInHierarchy)
				{
					CallAwake(mb);
					if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && go.activeInHierarchy) CallOnEnable(mb);
				}
			}
			return c;
		}

		static void CallAwake(MonoBehaviour mb)
		{
			mb.m_Awoken = true;
			s_NeedStart.Add(mb);
			CallMessage(mb, "Awake");
		}

		static void CallOnEnable(MonoBehaviour mb)
		{
			mb.m_EnableCalled = true;
			CallMessage(mb, "OnEnable");
		}

		static void CallOnDisable(MonoBehaviour mb)
		{
			mb.m_EnableCalled = false;
			CallMessage(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || !mb.m_Awoken || mb.m_PendingAwake) return;
			if (mb.m_Enabled) { if (!mb.m_EnableCalled && mb.m_GameObject.activeInHierarchy) CallOnEnable(mb); }
			else if (mb.m_EnableCalled) CallOnDisable(mb);
		}

		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if (go.activeInHierarchy != wasActive) Propagate(go, !wasActive);
		}

		static void Propagate(GameObject go, bool activate)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed || mb.m_PendingAwake) continue;
				if (activate)
				{
					if (!go.activeInHierarchy) return;
					if (!mb.m_Awoken) CallAwake(mb);
					if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && go.activeInHierarchy) CallOnEnable(mb);
				}
				else
				{
					if (mb.m_EnableCalled) CallOnDisable(mb);
					StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf && !child.m_Destroyed) Propagate(child.m_GameObject, activate);
		}

		internal static void ScheduleDestroy(Object obj, float t) { s_Destroys.Add(new KeyValuePair<Object, double>(obj, s_Time + t)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is Transform) { Console.Error.WriteLine("Can't destroy Transform component of '" + obj.name + "'."); return; }
			if (obj is GameObject go)
			{
				var objects = new List<GameObject>();
				CollectTree(go, objects);
				foreach (GameObject o in objects)
					foreach (Component c in o.m_Components.ToArray())
						if (c is MonoBehaviour mb && mb.m_EnableCalled) CallOnDisable(mb);
				foreach (GameObject o in objects)
					foreach (Component c in o.m_Components.ToArray())
						if (c is MonoBehaviour mb) DestroyBehaviour(mb);
				foreach (GameObject o in objects)
				{
					foreach (Component c in o.m_Components) c.m_Destroyed = true;
					o.m_Destroyed = true;
				}
				go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
				go.m_Transform.m_Parent = null;
			}
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					if (mb.m_EnableCalled) CallOnDisable(mb);
					DestroyBehaviour(mb);
				}
				comp.m_Destroyed = true;
				comp.m_GameObject.m_Components.Remove(comp);
			}
			else obj.m_Destroyed = true;
		}

		static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) CollectTree(child.m_GameObject, list);
		}

		static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			StopCoroutines(mb);
			s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, mb));
			if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
			mb.m_Destroyed = true;
		}

		static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			if (s_Methods.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) { found = m; break; }
				if (found != null) break;
			}
			s_Methods[(type, name, parameters)] = found;
			return found;
		}

		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); }
			return null;
		}

		internal static object CallMessage(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			return m == null ? null : Invoke(m, mb, null);
		}

		internal static object CallMethod(MonoBehaviour mb, string name, object value, bool hasValue)
		{
			MethodInfo m1 = hasValue ? FindMethod(mb.GetType(), name, 1) : null;
			if (m1 != null)
			{
				Type p = m1.GetParameters()[0].ParameterType;
				if (value == null ? !p.IsValueType : p.IsInstanceOfType(value)) return Invoke(m1, mb, new[] { value });
			}
			MethodInfo m0 = FindMethod(mb.GetType(), name, 0);
			if (m0 != null) return Invoke(m0, mb, null);
			if (m1 != null || FindMethod(mb.GetType(), name, 1) != null)
				Console.Error.WriteLine("Failed to call function " + name + " of class " + mb.GetType().Name + ": the argument does not fit its parameter.");
			else
				Console.Error.WriteLine("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
			return null;
		}

		internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (go.m_Destroyed || !go.activeInHierarchy) return;
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
				Type t = mb.GetType();
				if (FindMethod(t, name, 0) == null && FindMethod(t, name, 1) == null) continue;
				received = true;
				CallMethod(mb, name, value, hasValue);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Console.Error.WriteLine("SendMessage " + name + " has no receiver!");
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Console.Error.WriteLine("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine c in s_Coroutines)
				if (ReferenceEquals(c.m_Owner, mb)) c.m_Stopped = true;
		}

		static bool IsReady(Coroutine c)
		{
			if (c.m_Done || c.m_Stopped) return false;
			switch (c.m_Wait)
			{
				case Coroutine.Wait.Frame: return s_Frame >= c.m_ResumeFrame && s_Time + Epsilon >= c.m_ResumeTime;
				case Coroutine.Wait.Until: return s_Frame >= c.m_ResumeFrame && (c.m_Until is WWW w ? w.isDone : ((AsyncOperation)c.m_Until).isDone);
				default: return false;
			}
		}

		static void Step(Coroutine c)
		{
			while (!c.m_Done && !c.m_Stopped)
			{
				bool more;
				try { more = c.m_Routine.MoveNext(); }
				catch (Exception e) { LogException(e); more = false; }
				if (c.m_Stopped) return;
				if (!more)
				{
					c.m_Done = true;
					Coroutine[] waiters = c.m_Waiters.ToArray();
					c.m_Waiters.Clear();
					foreach (Coroutine w in waiters) if (w.m_Wait == Coroutine.Wait.Nested) Step(w);
					return;
				}
				object y = c.m_Routine.Current;
				Coroutine nested = y as Coroutine;
				if (y is IEnumerator e2) nested = StartCoroutine(c.m_Owner, e2);
				if (nested != null)
				{
					if (nested.m_Done) continue;
					c.m_Wait = Coroutine.Wait.Nested;
					nested.m_Waiters.Add(c);
					return;
				}
				c.m_ResumeFrame = s_Frame + 1;
				c.m_ResumeTime = 0;
				if (y is WaitForSeconds ws) { c.m_Wait = Coroutine.Wait.Frame; c.m_ResumeTime = s_Time + ws.m_Seconds; }
				else if (y is WaitForEndOfFrame) { c.m_Wait = Coroutine.Wait.EndOfFrame; if (s_InFrame && !s_InEndOfFrame) c.m_ResumeFrame = s_Frame; }
				else if (y is WWW || y is AsyncOperation) { c.m_Wait = Coroutine.Wait.Until; c.m_Until = y; }
				else c.m_Wait = Coroutine.Wait.Frame;
				return;
			}
		}
	}
}
