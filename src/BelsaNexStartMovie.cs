/*
 * Plays a desktop intro movie when the scene starts. Once the player's onFinished callback fires,
 * it hides the player and loads the next scene in build order. Start exits without playing
 * anything if the handheld player object is not assigned.
 */
using UnityEngine;

public class BelsaNexStartMovie : MonoBehaviour
{
	public GameObject DesktopVideoPlayerObject;
	public GameObject HandheldVideoPlayerObject;

	void Start ()
	{
		if ( HandheldVideoPlayerObject == null )
		{
			Debug.LogWarning("BelsaNexStartMovie: HandlehdlVideoPlayerObject not set");
			return;
		}

		HandheldVideoPlayerObject.SetActive(true);

		DesktopVideoPlayer desktopVideoPlayer = DesktopVideoPlayerObject.GetComponent<DesktopVideoPlayer>();
		// The callback is assigned before Play so it is in place when playback ends.
		desktopVideoPlayer.onFinished = PlayDesktop;
		desktopVideoPlayer.Play();
	}
	
	private void PlayDesktop ()
	{
		DesktopVideoPlayerObject.SetActive(false);

		new WaitForEndOfFrame();
		Application.LoadLevel(Application.loadedLevel + 1);
	}
	
	private void PlayHandheld ()
	{
		HandheldVideoPlayerObject.SetActive(false);

		new WaitForEndOfFrame();
		Application.LoadLevel(Application.loadedLevel + 1);
	}
}
