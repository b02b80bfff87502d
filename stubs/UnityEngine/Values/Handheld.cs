// Stand-in for the Unity engine's Handheld full-screen movie player: playing a movie only records which one was asked for.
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

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			LastMoviePlayed = path;
			return true;
		}
	}
}
