// Stand-in for the Unity engine's Keyframe and AnimationCurve: a curve through its keys, evaluated by straight lines between them (Unity smooths with tangents).
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
