// Stand-in for the Unity engine's MonoBehaviour: coroutines and Invoke by name; the engine stand-in drives its messages.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_EnableCalled, m_Started, m_PendingAwake;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName)
		{
			object r = EngineHost.CallMethod(this, methodName, null, false);
			return r is IEnumerator e ? StartCoroutine(e) : null;
		}

		public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }

		public void Invoke(string methodName, float time) { EngineHost.s_Invokes.Add(new EngineHost.PendingInvoke(this, methodName, time)); }

		public void CancelInvoke(string methodName) { EngineHost.s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this) && i.Method == methodName); }
	}
}
