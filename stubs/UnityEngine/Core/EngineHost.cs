// Stand-in only, not a Unity API: the host side of the engine stand-in (scenes, frames, clock) that the program's start and the tests drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public const float DeltaTime = 1f / 30f;
		const double Epsilon = 1e-5;

		public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static List<string> SceneNames { get; set; } = new List<string>();
		public static Action<string> SceneBuilder { get; set; }
		public static bool QuitRequested { get; internal set; }
		public static List<string> OpenedUrls { get; } = new List<string>();
		public static List<Exception> Exceptions { get; } = new List<Exception>();

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_NeedStart = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_Pending = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
		internal static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
		internal static readonly List<WWW> s_Web = new List<WWW>();
		internal static readonly List<AsyncOperation> s_LoadOps = new List<AsyncOperation>();
		internal static double s_Time;
		internal static int s_Frame, s_SceneDepth;
		internal static bool s_InFrame, s_InEndOfFrame;
		internal static string s_PendingLoad, s_LoadedLevelName;

		internal sealed class PendingInvoke
		{
			public readonly MonoBehaviour Owner;
			public readonly string Method;
			public readonly double Due;
			public readonly int Frame;

			public PendingInvoke(MonoBehaviour owner, string method, float delay) { Owner = owner; Method = method; Due = s_Time + delay; Frame = s_Frame; }
		}

		public static void LoadScene(string name)
		{
			s_PendingLoad = null;
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroy) DestroyNow(go);
			Compact();
			s_LoadedLevelName = name;
			BeginScene();
			try { SceneBuilder?.Invoke(name); }
			finally { EndScene(); }
			foreach (AsyncOperation op in s_LoadOps) op.isDone = true;
			s_LoadOps.Clear();
		}

		public static void BeginScene() { s_SceneDepth++; }

		public static void EndScene()
		{
			if (s_SceneDepth == 0 || --s_SceneDepth > 0) return;
			MonoBehaviour[] pending = s_Pending.ToArray();
			s_Pending.Clear();
			foreach (MonoBehaviour mb in pending) NormaliseFields(mb);
			foreach (MonoBehaviour mb in pending)
			{
				mb.m_PendingAwake = false;
				if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
				if (!mb.m_Awoken) CallAwake(mb);
				if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) CallOnEnable(mb);
			}
		}

		public static GameObject MakePrefab(GameObject go)
		{
			go.m_Transform.SetParent(null);
			bool was = go.activeInHierarchy;
			go.m_IsAsset = true;
			ActivationChanged(go, was);
			return go;
		}

		public static void Frame()
		{
			s_Frame++;
			// The clock moves a fixed 1/30 s per frame whatever the wall time, while Unity's time
			// follows real elapsed time.
			s_Time += DeltaTime;
			s_InFrame = true;
			try
			{
				RunStarts();
				// Only Start, Update and LateUpdate are sent each frame, and Unity's FixedUpdate
				// and physics and rendering messages never are.
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
					if (!mb.m_Destroyed && mb.m_Started && mb.m_EnableCalled) CallMessage(mb, "Update");
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
					if (!mb.m_Destroyed && mb.m_Started && mb.m_EnableCalled) CallMessage(mb, "LateUpdate");
				// Coroutines resume after LateUpdate here, while Unity resumes yield null,
				// WaitForSeconds and nested coroutines after Update and before LateUpdate.
				foreach (Coroutine c in s_Coroutines.ToArray())
					if (IsReady(c)) Step(c);
				foreach (PendingInvoke inv in s_Invokes.ToArray())
				{
					if (inv.Frame >= s_Frame || s_Time + Epsilon < inv.Due || !s_Invokes.Remove(inv) || inv.Owner.m_Destroyed) continue;
					CallMethod(inv.Owner, inv.Method, null, false);
				}
				s_InEndOfFrame = true;
				foreach (Coroutine c in s_Coroutines.ToArray())
					if (!c.m_Done && !c.m_Stopped && c.m_Wait == Coroutine.Wait.EndOfFrame && c.m_ResumeFrame <= s_Frame) Step(c);
				s_InEndOfFrame = false;
				foreach (KeyValuePair<Object, double> d in s_Destroys.ToArray())
					if (s_Time + Epsilon >= d.Value && s_Destroys.Remove(d)) DestroyNow(d.Key);
				if (s_PendingLoad != null) LoadScene(s_PendingLoad);
			}
			finally
			{
				s_InFrame = s_InEndOfFrame = false;
				Compact();
			}
		}

		public static bool Busy
		{
			get
			{
				return s_PendingLoad != null || s_Invokes.Count > 0 || s_Web.Exists(w => !w.isDone)
					|| s_Coroutines.Exists(c => !c.m_Done && !c.m_Stopped);
			}
		}

		public static void RunUntilIdle(float maxSeconds = 120)
		{
			double end = s_Time + maxSeconds;
			while (Busy && s_Time < end)
			{
				Task[] web = s_Web.FindAll(w => !w.isDone).ConvertAll(w => w.m_Task).ToArray();
				if (web.Length > 0) Task.WaitAll(web, TimeSpan.FromSeconds(60));
				Frame();
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
			s_Objects.Clear(); s_Behaviours.Clear(); s_NeedStart.Clear(); s_Pending.Clear(); s_Coroutines.Clear();
			s_Invokes.Clear(); s_Destroys.Clear(); s_Web.Clear(); s_LoadOps.Clear();
			s_Time = 0; s_Frame = 0; s_SceneDepth = 0;
			s_PendingLoad = s_LoadedLevelName = null;
			QuitRequested = false;
			OpenedUrls.Clear();
			Exceptions.Clear();
		}

		static void RunStarts()
		{
			bool again = true;
			while (again)
			{
				again = false;
				foreach (MonoBehaviour mb in s_NeedStart.ToArray())
				{
					if (mb.m_Destroyed || mb.m_Started || !mb.m_EnableCalled) continue;
					mb.m_Started = true;
					again = true;
					if (CallMessage(mb, "Start") is System.Collections.IEnumerator e) StartCoroutine(mb, e);
				}
				s_NeedStart.RemoveAll(mb => mb.m_Destroyed || mb.m_Started);
			}
		}

		static void Compact()
		{
			s_Objects.RemoveAll(go => go.m_Destroyed);
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			s_NeedStart.RemoveAll(mb => mb.m_Destroyed || mb.m_Started);
			s_Coroutines.RemoveAll(c => c.m_Done || c.m_Stopped);
			s_Web.RemoveAll(w => w.isDone);
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in s_Objects)
			{
				if (go.m_Destroyed) continue;
				if (type == typeof(GameObject)) { if (go.activeInHierarchy) yield return go; continue; }
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c) && go.activeInHierarchy) yield return c;
			}
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Console.Error.WriteLine(e);
		}
	}
}
