// Stand-in for the desktop video player component (plays a movie on desktop builds): "plays" for `duration` seconds
// of engine time (Time.time), then stops and calls onFinished. Nothing is decoded or shown.
using System;
using UnityEngine;

public class DesktopVideoPlayer : MonoBehaviour
{
	public float duration = 3f;
	public Action onFinished;

	private float endTime;

	public bool isPlaying { get; private set; }

	public void Play()
	{
		endTime = Time.time + duration;
		isPlaying = true;
	}

	// Ends playback early; onFinished is not called.
	public void Stop()
	{
		isPlaying = false;
	}

	void Update()
	{
		if (isPlaying && Time.time >= endTime)
		{
			isPlaying = false;
			onFinished?.Invoke();
		}
	}
}
