using UnityEngine;

/// <summary>
/// Plays the background music through the AudioSource on its object. It is set up in the Menus
/// scene and kept across scene loads; a copy in a reloaded Menus scene removes itself.
/// </summary>
public class MusicManager : MonoBehaviour
{
	private static MusicManager instance;

	private AudioSource music;
	private AudioClip backgroundMusic;
	private bool paused = false;

	void Awake()
	{
		if (instance != null)
		{
			enabled = false;
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		music = GetComponent<AudioSource>();
		backgroundMusic = music.clip;
		music.loop = true;
		music.Play();
	}

	/// <summary>
	/// The music setting is followed every frame, so switching it in the settings panel takes
	/// effect at once. Once an interrupting clip has ended, the background music starts again.
	/// </summary>
	void Update()
	{
		music.mute = !GameSetupData.musicOn;

		if (!paused && !music.isPlaying && music.clip != backgroundMusic)
		{
			music.clip = backgroundMusic;
			music.loop = true;
			music.Play();
		}
	}

	public void PauseMusic()
	{
		paused = true;
		music.Pause();
	}

	public void UnpauseMusic()
	{
		paused = false;
		music.UnPause();
	}

	/// <summary>
	/// Plays clip once in place of the background music.
	/// </summary>
	public void PlayInterrupt(AudioClip clip)
	{
		music.clip = clip;
		music.loop = false;
		music.Play();
	}
}
