// Stand-in for the Unity engine's Mathf: the float/int helpers src uses (rounding is to even, as in Unity), plus Clamp01/Lerp for the tween stand-ins.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Abs(float f) => Math.Abs(f);
		public static float Ceil(float f) => (float)Math.Ceiling(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

		public static int Max(params int[] values)
		{
			int max = 0;
			for (int i = 0; i < values.Length; i++)
				if (i == 0 || values[i] > max) max = values[i];
			return max;
		}
	}
}
