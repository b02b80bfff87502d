// Stand-in for the Unity engine's Random: Range (int: max exclusive, float: max inclusive) and value, drawn from one System.Random that a test may replace to seed it.
namespace UnityEngine
{
	public static class Random
	{
		public static System.Random Generator = new System.Random();

		public static int Range(int min, int max) => max <= min ? min : Generator.Next(min, max);

		public static float Range(float min, float max) => min + (max - min) * value;

		public static float value => (float)(Generator.Next(0, 16777217) / 16777216.0);
	}
}
