/*
 * Gates the game behind a one-time online activation. On start it reads a JSON record from
 * persistent storage, and if the stored "activate" value matches a SHA-1 hash of the product key,
 * device identifier and stored key, it loads the next scene at once. Otherwise the player types a
 * key: SubmitCheck builds a query URL, StartRequest sends it as a coroutine, and CheckResponse
 * verifies the server's activation string against the same hash before saving the record and
 * calling StartGame. The pending flag keeps a single request in flight. The window stays shrunk to
 * a windowed resolution until StartGame restores the saved one.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

/// <summary>
/// Authentication.
/// </summary>
public class Authentication : MonoBehaviour
{
	/// <summary>
	/// Appended to the query path in Awake, so it must be set in the Inspector before Awake runs.
	/// </summary>
	[Header("Product SKU")]
	[Tooltip("The product used for authentication stored in a web database")]
	[SerializeField]
	public string productID;

	[Tooltip("Stores authentication in solid state device")]
	private DirectoryInfo dirInf;

	[Header("User Input")]
	[Tooltip("For user input of authentication key")]
	public UnityEngine.UI.InputField UnityInput;
	[Tooltip("Storing error messages")]
	public UnityEngine.UI.Text errorMessage;

	/// <summary>
	/// Prefix hashed together with the device identifier and key, both when checking the stored
	/// record and when checking a server reply.
	/// </summary>
	private string PRODUCT_KEY = "YOUR_PRODUCT_KEY";
	private bool fullscreen = false;
	private string url = "http://license.vendor.example/";
	/// <summary>
	/// Becomes this text plus productID after Awake; it is later placed after url and before the
	/// code and uid parameters.
	/// </summary>
	private string product = "activate.php?product=";
	private string key;
	private string uid;
	private string submit;
	private bool internetConnection;
	/// <summary>
	/// Time.time after which Update may probe connectivity again.
	/// </summary>
	private float connectionTimer = 0f;
	private Resolution defaultRes;

	private WWW request;
	/// <summary>
	/// True while a request is being sent; it blocks new submissions and Update's periodic probe.
	/// </summary>
	private bool pending = false;

	/// <summary>
	/// In-memory copy of the StoreCheck.JSON record, loaded or created in Start and updated by
	/// CheckResponse on success.
	/// </summary>
	private JSONObject obj;

	// Use this for initialization
	void Awake()
	{
		// Awake runs once per instance, so the product ID is appended only once.
		product += productID;

		// Remembers the starting fullscreen flag and size so StartGame can restore them after the
		// activation screen.
		fullscreen = Screen.fullScreen;
		defaultRes.width = Screen.width;
		defaultRes.height = Screen.height;

		Resolution[] possibleResolutions = Screen.resolutions;
		// Picks the fourth entry from the end of Screen.resolutions. With 10 resolutions that is
		// index 6; with fewer than four it falls back to index 0.
		int tempVal = possibleResolutions.Length - 4;
		if (tempVal < 0)
		{
			tempVal = 0;
		}
		Resolution newResolution = possibleResolutions[tempVal];
		// Forces windowed mode for the activation screen.
		Screen.SetResolution(newResolution.width, newResolution.height, false);
		
	}

	void Start()
	{
		// The record lives in a Store subfolder of the persistent data path.
		dirInf = new DirectoryInfo(Application.persistentDataPath + "/Store");
		
		string folderPath  = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		
		string activation;
		
		bool fileExists = false;
		
		if(!dirInf.Exists)
		{
			Debug.Log("Creating subdirectory");
			dirInf.Create();
		}
		
		// The DirectoryInfo turns into its path string here, so the file path is that folder plus
		// the file name.
		if (File.Exists(dirInf + "/StoreCheck.JSON"))
		{
			obj = LoadCheckObj("/StoreCheck.JSON");
			// A record missing either field is treated like no record and is rewritten blank
			// below.
			fileExists = obj.HasFields(new string[] { "activate", "key" });
			
			if(fileExists)
			{
				// Recomputes the expected hash from the saved key, so a record copied from another
				// device fails here because the device identifier differs.
				activation = CalculateSHA1(PRODUCT_KEY + SystemInfo.deviceUniqueIdentifier + obj.GetField("key").str);
				
				string key = obj.GetField("activate").str;
			
				// The comparison ignores case because CalculateSHA1 returns uppercase hex while
				// CheckResponse stores it lowercase.
				if (activation.Equals(obj.GetField("activate").str, System.StringComparison.InvariantCultureIgnoreCase))
				{
					StartGame();
					return;
				}
				else
				{
					// Both fields empty means the blank record written on an earlier first run;
					// anything else is a mismatch.
					if(obj.GetField("activate").str.Length == 0 && obj.GetField("key").str.Length == 0)
					{
						errorMessage.text = "Product is not yet activated.";
					}
					else
					{
						errorMessage.text = "Please contact support invalid key. support@vendor.example";
					}
				}
			}
		}
		
		// A blank record is written only when no complete record existed, so a mismatched record
		// is kept as it is.
		if (!fileExists)
		{
			obj = new JSONObject();
		
			// Set and Protect
			obj.AddField("key", string.Empty);
			obj.AddField("activate", string.Empty);
			obj.AddField("UID", string.Empty);
			obj.AddField("valid", false);
			
			SaveCheckObj("/StoreCheck.JSON", obj);
		}
		
		// The first connectivity warning check is delayed four seconds; CheckInternet then
		// reschedules itself.
		Invoke("CheckInternet", 4.0f);
	}

	void Update()
	{
		// Probes at most every 30 seconds, and never while a request is in flight.
		if (connectionTimer < Time.time && !pending)
		{
			connectionTimer = Time.time + 30.0f;

			// The probe is a blocking web request, so this frame waits until it answers or fails.
			internetConnection = LorreDorUtility.CheckForInternetConnection();
		}

	}
	
	public void CheckInternet()
	{
		if (!LorreDorUtility.CheckForInternetConnection())
		{
			errorMessage.text = "Please check your internet connection. Validation requires an active internet connection";
		}

		// Reschedules itself every 128 seconds until SubmitCheck cancels it.
		Invoke("CheckInternet", 128.0f);
	}
	
	private void StartGame()
	{
		// Restores the size and fullscreen mode captured in Awake.
		Screen.SetResolution(defaultRes.width, defaultRes.height, fullscreen);

		new WaitForEndOfFrame();
		Resources.UnloadUnusedAssets();
		// Loads the scene after this one in build order.
		Application.LoadLevel(Application.loadedLevel + 1);
	}
	
	/// <summary>
	/// Authenticates the User's Code received from our website
	/// </summary>
	/// <returns>The authentication.</returns>
	private bool CheckResponse(string returnString)
	{
		JSONObject x = new JSONObject(returnString);
		// Stays int.MaxValue when any of the three fields is missing, which falls through to the
		// host-failure message.
		int code = int.MaxValue;
		
		if (x.HasFields(new string[] { "error_code", "error", "activation_str" }))
		{
			// error_code is read as a JSON number and truncated to int, so 3.0 gives 3.
			code = (int)x.GetField("error_code").n;
		}
		
		bool result = false;

		if (code == 0)
		{
			// Uses the key typed at submit time, because the record is only updated on success.
			string activation = CalculateSHA1(PRODUCT_KEY + SystemInfo.deviceUniqueIdentifier + key);
			
			if (activation.Equals(x.GetField("activation_str").str, System.StringComparison.InvariantCultureIgnoreCase))
			{
				// Stored lowercase; Start compares ignoring case, so this still matches.
				obj.SetField("activate",  activation.ToLower());
				obj.SetField("key", key);
				obj.SetField("UID",  SystemInfo.deviceUniqueIdentifier);
				obj.SetField("valid", true);

				SaveCheckObj("/StoreCheck.JSON", obj);

				// Yep we are good
				result = true;
				errorMessage.text = "Authentication complete, please wait.";
			}
			else
			{
				errorMessage.text = "Authentication failed. Invalid key. Please contact support. support@vendor.example";
			}
		}
		else if (code > 0 && code <= 6)
		{
			errorMessage.text = x.GetField("error").str + " error code " + code;
		}
		else
		{
			errorMessage.text = "Host authentication failed. Please contact support. support@vendor.example";
		}
		return result;
	}

	public void ClickSupport()
	{
		Application.OpenURL("mailto:support@vendor.example?Subject=AuthenticationHelp&body=Product:" + product);
		new WaitForEndOfFrame();
	}
	
	public void ClickExit()
	{
		Application.Quit();
	}
	
	public void OnSubmit()
	{
		SubmitCheck();
	}
	
	public bool SubmitCheck()
	{
		key = UnityInput.text;
		uid = SystemInfo.deviceUniqueIdentifier;
		
		// Stops the periodic warning so it cannot overwrite messages from this submission.
		CancelInvoke("CheckInternet");

		if (pending == true)
		{
			return false;
		}
		pending = true;

		// With no connection it clears pending and restarts the warning cycle after 28 seconds.
		if (!LorreDorUtility.CheckForInternetConnection())
		{
			errorMessage.text = "Please check your internet connection. Validation requires an active internet connection";

			pending = false;
			Invoke("CheckInternet", 28.0f);
			return false;
		}

		// Keys shorter than 29 characters are rejected locally, without a request.
		if (key.Length < 29)
		{
			errorMessage.text = "Key is too short, please re-enter";
			pending = false;
			return false;
		}
		
		errorMessage.text = string.Empty;
		
		// The result has the form url + "activate.php?product=<productID>&code=<key>&uid=<device
		// id>".
		submit = url;
		submit += product;
		submit += "&code=" +  key;
		submit += "&uid=" + uid;
		
		StartCoroutine(StartRequest(submit));
		
		return true;
	}
	
	private IEnumerator StartRequest(string _submit)
	{
		try
		{
			request = new WWW(submit);
			errorMessage.text = "Request pending";
			
			Debug.Log("The key has been submitted");
		}
		catch (WebException we)
		{
			errorMessage.text = we.Message + ". Please try again later.";
		}

		// Yielding the WWW suspends the coroutine until the download finishes or fails.
		yield return request;
		// Cleared before the result is handled, so a failed attempt can be retried.
		pending = false;
		
		// Transport errors skip CheckResponse entirely.
		if( request.error != null)
		{
			errorMessage.text = request.error + ". Please contact support. support@vendor.example";
		}
		else
		{
			if(CheckResponse(request.text))
			{
				StartGame();
			}
		}
		
		// Disposes the request and drops the field reference whether activation succeeded or not.
		request.Dispose();
		request = null;

	}
	
	private static string CalculateSHA1(string text)
	{	
		byte[] buffer = Encoding.UTF8.GetBytes(text);
		SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();

		// BitConverter gives dash-separated byte pairs; removing the dashes leaves 40 uppercase
		// hex characters for SHA-1's 20 bytes.
		string hash = BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", string.Empty);
		return hash;
	}
	
	private bool SaveCheckObj(string fname, JSONObject obj)
	{
		// Overwrites any existing file at that path.
		using(StreamWriter sw = new StreamWriter(dirInf + fname))
		{
			if (sw == null)
			{
				Debug.LogError("Cannot write to this directory : " + dirInf);
				return false;
			}
			sw.Write(obj.ToString());
		}
		
		// Reports success only if the file exists after writing.
		if(!File.Exists(dirInf + fname))
		{
			Debug.LogError("Write file failed : " + fname);
			return false;
		}
		
		return true;
	}
	
	private JSONObject LoadCheckObj(string fname)
	{
		JSONObject obj = null;
		
		// Start checks File.Exists before calling, since the reader is opened unconditionally.
		using(StreamReader sr = new StreamReader(dirInf + fname))
		{	
			if (sr == null)
			{
				Debug.LogError("Check file does not exist : " + fname);
				return null;
			}
			
			string product = sr.ReadToEnd();
			
			// Parses the whole file as one JSON object.
			obj = new JSONObject(product);
		}
		
		if (obj == null)
		{
			Debug.LogError("This json array has not been found : " + fname);
			return null;
		}
		
		return obj;
	}
}
