// Stand-in for the Unity engine's Handheld full-screen movie player (a device): a movie "plays" for a set time on the
// stand-in clock, during which the game waits, as the call blocks on a device; it records which one was asked for.
namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		CancelOnInput = 2,
		Hidden = 3
	}

	public enum FullScreenMovieScalingMode
	{
		AspectFit = 1
	}

	public static class Handheld
	{
		public static string LastMoviePlayed { get; set; }
		public static float MovieSeconds { get; set; } = 3f;

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			LastMoviePlayed = path;
			EngineHost.s_Time += MovieSeconds;
			return true;
		}
	}
}
