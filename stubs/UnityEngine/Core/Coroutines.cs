// Stand-in for the Unity engine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Only isDone is kept, while Unity's AsyncOperation also reports progress and a completed
		/// event.
		/// </summary>
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, EndOfFrame, Nested, Until }
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal bool m_Done, m_Stopped;
		internal Wait m_Wait;
		internal int m_ResumeFrame;
		internal double m_ResumeTime;
		internal object m_Until;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }
	}
}
