// Stand-in for UniWebView's UniWebView component (a native web view drawn over the game): keeps its url, insets and
// visibility and raises its load events when asked to load. No page is fetched or drawn.
// Its delegates use the game's UniWebViewEdgeInsets and UniWebViewOrientation (src/), so, as Unity compiles plugin
// scripts, it belongs to the game's assembly: src/Assembly-CSharp.csproj compiles it, and stubs/Stubs.csproj leaves it out.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
	public delegate UniWebViewEdgeInsets InsetsForScreenOreitationDelegate(UniWebView webView, UniWebViewOrientation orientation);

	public event LoadBeginDelegate OnLoadBegin;
	public event InsetsForScreenOreitationDelegate InsetsForScreenOreitation;

	public string url { get; set; }
	public bool autoShowWhenLoadComplete { get; set; }
	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
	public bool isVisible { get; private set; }
	public bool transparentBackground;
	public bool showSpinnerWhenLoading;

	public void Load()
	{
		OnLoadBegin?.Invoke(this, url);
		if (autoShowWhenLoadComplete)
			Show();
	}

	public void Stop()
	{
	}

	public void Show()
	{
		if (InsetsForScreenOreitation != null)
			insets = InsetsForScreenOreitation(this, Screen.width >= Screen.height ? UniWebViewOrientation.LandScape : UniWebViewOrientation.Portrait);
		isVisible = true;
	}

	public void Hide()
	{
		isVisible = false;
	}

	public void SetTransparentBackground(bool transparent) { transparentBackground = transparent; }
	public void SetShowSpinnerWhenLoading(bool show) { showSpinnerWhenLoading = show; }
}
