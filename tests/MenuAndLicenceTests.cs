/*
 * Loads LicenceServer by reflection, sends all HTTP traffic to it as a proxy and plays the Licence
 * scene. It then enters a short key and a well-formed key and checks the message shown after each
 * entry and what ends up in the saved store file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

public class MenuAndLicenceTests
{
	[Fact]
	public void LicenceRefusesAShortKeyAndTheServerRefusesAWellFormedOne()
	{
		// Next(20000) gives 0 to 19999, so the port lies between 20000 and 39999.
		int port = 20000 + new System.Random().Next(20000);
		MethodInfo server = Assembly.Load("LicenceServer").GetType("Program").GetMethod("Main", BindingFlags.Public | BindingFlags.Static);
		server.Invoke(null, new object[] { new[] { port.ToString() } });
		// The scene's HTTP calls go to this local server through HttpClient and WebRequest alike.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
		WebRequest.DefaultWebProxy = HttpClient.DefaultProxy;

		Play.Scene("Licence");
		// The scene writes the store file, and both fields must start empty before any key is
		// entered.
		string store = Path.Combine(Application.persistentDataPath, "Store", "StoreCheck.JSON");
		JSONObject stored = new JSONObject(File.ReadAllText(store));
		Assert.Equal("", stored.GetField("key").str);
		Assert.Equal("", stored.GetField("activate").str);

		Host.Act("ABCDE-FGHIJ");
		// Host.Settle after each Host.Act lets the scene finish before its message is read.
		Host.Settle();
		Assert.Equal("Key is too short, please re-enter", Message());

		Host.Act("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY");
		Host.Settle();
		// The five-group key gets past the length check. The message must end in "error code" and
		// a digit from 1 to 6, and the level still at 0 and an empty activate field show that the
		// scene did not move on or save an activation.
		Assert.Matches("^.+ error code [1-6]$", Message());
		Assert.Equal(0, Application.loadedLevel);
		Assert.Equal("", new JSONObject(File.ReadAllText(store)).GetField("activate").str);
	}

	/// <summary>
	/// This gets the UI Text of the scene's errorMessage object.
	/// </summary>
	static string Message()
	{
		return GameObject.Find("errorMessage").GetComponent<UnityEngine.UI.Text>().text;
	}
}
