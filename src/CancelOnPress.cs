using UnityEngine;

/// <summary>
/// Reused script off the Cancel Button. Holds the video players that
/// are related to the button being pressed (or triggered).
/// </summary>
public class CancelOnPress : MonoBehaviour {

    /// <summary>
    /// These are set in the Inspector; nothing in this class assigns them.
    /// </summary>
    public HandheldVideoPlayer handheldVideoPlayer;
    public DesktopVideoPlayer desktopVideoPlayer;

    /// <summary>
    /// Called when the button is pressed or released.
    /// </summary>
    /// <param name="isDown"></param>
    public void OnPress(bool isDown) {

        // Using press feels better for A-Button press because players feel
        // tempted to quickly mash the same key a lot, but a mouse-up after
        // a mouse down feels less natural (and is easy to accidentally do)


        if ( !isDown && desktopVideoPlayer.isPlaying ) {
            desktopVideoPlayer.Stop();
            desktopVideoPlayer.onFinished();
        }
    }
}
