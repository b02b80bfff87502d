/*
 * Shows a "more games" web page in a UniWebView overlay, filtered by a product SKU, or a
 * connection-problem panel when no connection is found. Awake builds the URL and configures the
 * view without showing it. Start and OnClick toggle it through ShowView and HideView, with isShown
 * tracking the state. Navigations outside the more-games path are stopped in the view and opened
 * externally instead. The insets callback reserves a band along one screen edge, sized from
 * heightFactor.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// More games controller.
/// </summary>
public class MoreGamesController : MonoBehaviour
{
	/// <summary>
	/// unity webview object instance
	/// </summary>
    private UniWebView _webView;

    [Header("More Games Settings")]
    [SerializeField]
	[Tooltip("Connection Problem Panel")]
	public GameObject connectionProb;

	/// <summary>
	/// Instance that stores error message, if any
	/// </summary>
	private string _errorMessage;
    private bool isShown;
    public string SKU;
    private System.Net.WebClient client = new System.Net.WebClient();
    public float heightFactor = 0.84f;
    private string url = "http://www.vendor.example/more-games/";

    private void Awake()
    {
        // This only logs; Awake continues and builds the URL with an empty sku.
        if (SKU == string.Empty)
            Debug.LogError("Product SKU is required");

        // An SKU of "ABC" gives ".../more-games/?sku=ABC".
        url = url + "?sku=" + SKU;

        GameObject webObject = new GameObject();
        _webView = webObject.AddComponent<UniWebView>();
        _webView.url = url;
        _webView.InsetsForScreenOreitation += InsetsForScreenOreitation;
        // OnReceivedMessage is hooked to load-begin, so it sees every URL the view starts loading.
        _webView.OnLoadBegin += OnReceivedMessage;

        _webView.SetTransparentBackground(true);
        _webView.SetShowSpinnerWhenLoading(true);
        // A finished load will not show the view until ShowView sets this to true.
        _webView.autoShowWhenLoadComplete = false;
    }

    public void Start()
    {
        ShowView();
    }

    public void OnEnable()
    {
    }
    
    public void OnDisable()
    {
    }
    
    public void HideView()
    {
        if (_webView != null)
        {
            _webView.Stop();
            // Hiding also detaches the insets handler.
            _webView.InsetsForScreenOreitation -= InsetsForScreenOreitation;
            _webView.Hide();
            isShown = false;
        }
    }
    
    public void ShowView()
    {
		// Checked on every show, so a blocking request runs each time.
		if (!LorreDorUtility.CheckForInternetConnection())
		{
			connectionProb.SetActive(true);
			return;
		}

        connectionProb.SetActive(false);

        _webView.Load();
        _webView.Show();
        isShown = true;
        _webView.autoShowWhenLoadComplete = true;
    }

    private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
            webView.Show();
        }
        else
        {
            Debug.Log("Something wrong in webview loading: " + errorMessage);
            _errorMessage = errorMessage;
        }
    }
    
    public void OnReceivedMessage(UniWebView _webView, string _message)
    {
        // Any URL without "more-games" in it is treated as an outbound link: loading stops and the
        // system opens it.
        if (!_message.Contains("more-games"))
        {
            _webView.Stop();
            Application.OpenURL(_message);
        }
        Debug.Log(_message);
    }
    
    private bool OnWebViewShouldClose(UniWebView webView)
    {
        if (webView == _webView)
        {
            _webView = null;
            return true;
        }
        return false;
    }
    
    // All available oreientation including down, left, right, up
    private UniWebViewEdgeInsets InsetsForScreenOreitation(UniWebView webView, UniWebViewOrientation orientation)
    {
        // Which height we need to remove when the Toolbar is displaying
        int toolbarHeight = UniWebViewHelper.screenHeight - (int)(UniWebViewHelper.screenHeight * heightFactor);

        // With heightFactor 0.84 and a 1080-pixel height, the band is 1080 − 907 = 173 pixels on
        // the first inset argument. In portrait the width is used instead, and the band goes on
        // the second argument.
        if (UniWebViewHelper.screenHeight > UniWebViewHelper.screenWidth)
        {
            toolbarHeight = UniWebViewHelper.screenWidth - (int)(UniWebViewHelper.screenWidth * heightFactor);
            return new UniWebViewEdgeInsets(5, toolbarHeight, 5, 5);
        }

        return new UniWebViewEdgeInsets(toolbarHeight, 5, 5, 5);
    }

    public void OnClick()
    {
        if (isShown)
        {
            HideView();
        }
        else
        {
            ShowView();
        }
    }

    public void OnBack()
    {
        Resources.UnloadUnusedAssets();
        // Returns to the scene named Menus.
        Application.LoadLevel("Menus");
    }


}
