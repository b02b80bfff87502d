// Stand-in for the licence server (http://license.vendor.example/) and the sites LorreDorUtility probes for a connection
// (http://www.google.com, http://www.vendor.example). Run it on loopback and start the game with
// http_proxy=http://127.0.0.1:<port>: requests then arrive here in proxy form ("GET http://host/path HTTP/1.1").
// The probed sites answer 200 with a small page. Every activation request is refused with the JSON error reply
// Authentication.CheckResponse reads ({"error_code": 1..6, "error": text, "activation_str": ""}); no activation ever passes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class Program
{
	static readonly HashSet<string> ProbedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "www.google.com", "www.vendor.example" };
	const string LicenceHost = "license.vendor.example";

	public static async Task Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8899;
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.Error.WriteLine("licence server stand-in listening on http://127.0.0.1:" + port + "/");
		while (true)
		{
			TcpClient client = await listener.AcceptTcpClientAsync();
			_ = Task.Run(() => Serve(client));
		}
	}

	static async Task Serve(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			string head = await ReadHead(stream);
			if (head == null)
				return;
			string[] lines = head.Split("\r\n");
			string[] request = lines[0].Split(' ');
			string host = null;
			for (int i = 1; i < lines.Length; i++)
				if (lines[i].StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
					host = lines[i].Substring(5).Trim();
			string target = request.Length > 1 ? request[1] : "/";
			if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
				target = "http://" + (host ?? "localhost") + target;
			Uri uri;
			byte[] reply;
			if (request.Length < 3 || !Uri.TryCreate(target, UriKind.Absolute, out uri))
				reply = Reply(400, "Bad Request", "text/plain", "bad request\n");
			else if (request[0] != "GET")
				reply = Reply(405, "Method Not Allowed", "text/plain", "only GET\n");
			else if (uri.Host.Equals(LicenceHost, StringComparison.OrdinalIgnoreCase))
				reply = Reply(200, "OK", "application/json", Refusal(uri));
			else if (ProbedHosts.Contains(uri.Host))
				reply = Reply(200, "OK", "text/html", "<html><body>" + uri.Host + " (stand-in)</body></html>\n");
			else
				reply = Reply(502, "Bad Gateway", "text/plain", "unknown host " + uri.Host + "\n");
			await stream.WriteAsync(reply);
		}
	}

	// The licence host's reply: always an error. 1 = request lacks product, code or uid; 2 = key not valid.
	static string Refusal(Uri uri)
	{
		Dictionary<string, string> query = new Dictionary<string, string>();
		foreach (string pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0)
				query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
		}
		bool complete = uri.AbsolutePath.EndsWith("/activate.php") && new[] { "product", "code", "uid" }.All(k => query.TryGetValue(k, out string v) && v.Length > 0);
		int code = complete ? 2 : 1;
		string error = complete ? "Invalid activation key." : "Incomplete activation request.";
		return "{\"error_code\": " + code + ", \"error\": \"" + error + "\", \"activation_str\": \"\"}";
	}

	static async Task<string> ReadHead(NetworkStream stream)
	{
		StringBuilder head = new StringBuilder();
		byte[] one = new byte[1];
		while (head.Length < 16384)
		{
			if (await stream.ReadAsync(one) == 0)
				return null;
			head.Append((char)one[0]);
			if (head.Length >= 4 && head[head.Length - 1] == '\n' && head.ToString(head.Length - 4, 4) == "\r\n\r\n")
				return head.ToString(0, head.Length - 4);
		}
		return null;
	}

	static byte[] Reply(int status, string reason, string type, string body)
	{
		byte[] content = Encoding.UTF8.GetBytes(body);
		string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + type + "; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
		byte[] bytes = Encoding.ASCII.GetBytes(head);
		Array.Resize(ref bytes, bytes.Length + content.Length);
		content.CopyTo(bytes, bytes.Length - content.Length);
		return bytes;
	}
}
