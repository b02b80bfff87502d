/*
 * Tests connectivity by opening a request to a public site and, if that throws WebException, to a
 * vendor site; it returns true if either opens. It blocks the caller until they answer or fail.
 */
using System.IO;
using System.Net;

public static class LorreDorUtility
{
	/// <summary>
	/// Checks whether a remote host can be reached.
	/// </summary>
	public static bool CheckForInternetConnection()
	{
		Stream stream;
		WebClient client = new WebClient();

		try
		{
			stream = client.OpenRead("http://www.google.com");
			client.Dispose();
			stream.Dispose();
			return true;
		}
		catch (WebException)
		{
			// Only a WebException from the first site leads to this fallback; any failure here is
			// swallowed and counts as no connection.
			try
			{
				stream = client.OpenRead("http://www.vendor.example");
				client.Dispose();
				stream.Dispose();
				return true;
			}
			catch
			{
			}
		}

		client.Dispose();
		return false;
	}
}
