// Stand-in for UniWebView's demo script UniWebDemo (shows an alert in its web view): keeps the last alert text only.
using UnityEngine;

public class UniWebDemo : MonoBehaviour
{
	public string lastAlert;

	public void ShowAlertInWebview(float time, bool first)
	{
		lastAlert = (first ? "First hit after " : "Hit after ") + time + " s";
		Debug.Log(lastAlert);
	}
}
