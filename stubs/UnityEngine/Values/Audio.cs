// Stand-in for the Unity engine's AudioSource: no sound, only the playing state on the stand-in clock (a clip stops playing once its length has run, unless looping).
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		[field: SerializeField] public AudioClip clip { get; set; }
		[field: SerializeField] public bool loop { get; set; }
		[field: SerializeField] public bool mute { get; set; }

		bool playing, paused;
		float startedAt, playedBefore;

		public bool isPlaying => playing && !paused && clip != null && (loop || playedBefore + Time.time - startedAt < clip.length);

		public void Play()
		{
			playing = true;
			paused = false;
			playedBefore = 0f;
			startedAt = Time.time;
		}

		public void Pause()
		{
			if (!playing || paused) return;
			playedBefore += Time.time - startedAt;
			paused = true;
		}

		public void UnPause()
		{
			if (!paused) return;
			paused = false;
			startedAt = Time.time;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			playedBefore = 0f;
		}
	}
}
