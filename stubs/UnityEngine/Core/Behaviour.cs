// Stand-in for the Unity engine's Behaviour: the enabled switch (OnEnable/OnDisable through the engine stand-in).
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) EngineHost.EnabledChanged(mb);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }
	}
}
