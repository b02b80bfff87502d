// Stand-in for the Unity engine's Time: the stand-in clock that EngineHost.Frame advances by a fixed step.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)EngineHost.s_Time; } }

		public static float deltaTime { get { return EngineHost.DeltaTime; } }
	}
}
