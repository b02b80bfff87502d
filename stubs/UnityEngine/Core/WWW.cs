// Stand-in for the Unity engine's WWW: an HTTP GET run in the background through HttpClient (which honours the proxy environment).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		internal readonly Task m_Task;
		string m_Text = "", m_Error;

		public WWW(string url)
		{
			m_Task = Fetch(url);
			EngineHost.s_Web.Add(this);
		}

		async Task Fetch(string url)
		{
			try
			{
				using (HttpResponseMessage response = await s_Client.GetAsync(url).ConfigureAwait(false))
				{
					m_Text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
		}

		public bool isDone { get { return m_Task.IsCompleted; } }

		public string text { get { return isDone ? m_Text : ""; } }

		public string error { get { return isDone ? m_Error : null; } }

		public void Dispose() { }

		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}
}
