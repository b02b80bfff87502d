/*
 * Plays a list of full-screen movies from a Videos path on handheld devices, one after another,
 * with background music paused for the whole run. StartVideo resets the index and starts the
 * PlayVideo coroutine. Each PlayVideo call plays the current entry, then LoadNextScene advances
 * the index and either starts the next movie or finishes. Finishing clears the list, hides this
 * object, resumes music and saves a tutorialPlayed flag through ES2.
 */
using System.Collections;
using System.IO;

using UnityEngine;

public class HandheldVideoPlayer : MonoBehaviour
{
	/// <summary>
	/// Whether the video has the skip button going or not
	/// </summary>
	public bool isSkippable = true;// (android & unity pro)

	/// <summary>
	/// The video playback background (Android only)
	/// </summary>
	public Color backgroundColor = Color.black;// (android & unity pro)
	
	/// <summary>
	/// Android scale mode.
	/// </summary>
	public FullScreenMovieScalingMode handheldScaleMode = FullScreenMovieScalingMode.AspectFit;// (android & unity pro)

	/// <summary>
	/// Strings to hold our video locations in Resources folder
	/// </summary>
	public string[] handheldVideoString;// (ios, android & unity pro)
	
	/// <summary>
	/// Chosen from isSkippable each time a movie starts.
	/// </summary>
	private FullScreenMovieControlMode handheldControlMode;
	
	/// <summary>
	/// Index into handheldVideoString; reset to 0 both on start and after the last movie.
	/// </summary>
	private int currentVideo = 0;
	
	public void StartVideo ()
	{
		MusicManager musicManager = FindObjectOfType<MusicManager>();

		if (musicManager != null)
		{
			musicManager.PauseMusic();
		}

		currentVideo = 0;
		// The array must hold at least one entry, since index 0 is read here.
		Debug.Log("Play video " + handheldVideoString[currentVideo]);

		// Start playing our movie(s)
		StartCoroutine(PlayVideo());
	}

	/// <summary>
	/// Plays the video.
	/// </summary>
	private IEnumerator PlayVideo ()
	{
		// Make the video skippable by tapping on iPhone / Android 
		if ( isSkippable )
		{
			// Any tap or key press cancels the movie.
			handheldControlMode = FullScreenMovieControlMode.CancelOnInput;
		}
		else
		{
			handheldControlMode = FullScreenMovieControlMode.Hidden;
		}

		// Check if the string is filled out
		if ( !string.IsNullOrEmpty(handheldVideoString[currentVideo]) )
		{
			// Play back the Movie depending on parameters
			Handheld.PlayFullScreenMovie (Path.Combine ("Videos", handheldVideoString[currentVideo]), backgroundColor, handheldControlMode, handheldScaleMode);
		}
		else
		{
			// An empty entry only logs a warning; the sequence still moves on to the next one.
			Debug.LogWarning("HandheldVideoPlayer: handheldVideoString not set");
		}

		// Waits one frame before advancing; on handheld platforms PlayFullScreenMovie pauses the
		// app until the movie ends.
		yield return 0;
			
		LoadNextScene ();
	}

	/// <summary>
	/// Load the next scene on our list
	/// </summary>
	private void LoadNextScene ()
	{
		// With three entries, indices 0, 1 and 2 play, and the fourth increment ends the run;
		// after that the array is null, so StartVideo needs a new list before it can run again.
		currentVideo++;
		if (currentVideo < handheldVideoString.Length)
		{
			StartCoroutine(PlayVideo());
		}
		else
		{
			// Unset Video array
			handheldVideoString = null;

			// Reset currentVideo value to beginning
			currentVideo = 0;

			// Hide HandheldVideoComponent
			gameObject.SetActive(false);

			MusicManager musicManager = FindObjectOfType<MusicManager>();
			if (musicManager != null)
			{
				musicManager.UnpauseMusic();
			}

            // Records that the tutorial has been watched; this is reached only after the last
            // movie.
            ES2.Save(true, "tutorialPlayed");
		}
	}


}
