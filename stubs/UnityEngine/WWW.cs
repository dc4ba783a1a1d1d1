// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm as real HTTP requests, run in the background.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, int i) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, i.ToString())); }
	}

	public class WWW
	{
		static readonly HttpClient s_Client = new HttpClient();
		volatile bool m_Done;
		string m_Error;
		byte[] m_Bytes = new byte[0];

		public WWW(string url) : this(url, (HttpContent)null, null) { }

		public WWW(string url, WWWForm form) : this(url, new FormUrlEncodedContent(form.m_Fields), null) { }

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData != null ? new ByteArrayContent(postData) : null, headers) { }

		WWW(string url, HttpContent content, Hashtable headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(content != null ? HttpMethod.Post : HttpMethod.Get, url) { Content = content };
			if (headers != null)
				foreach (DictionaryEntry header in headers)
					if (!request.Headers.TryAddWithoutValidation(header.Key.ToString(), header.Value.ToString()) && content != null)
						content.Headers.TryAddWithoutValidation(header.Key.ToString(), header.Value.ToString());
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await s_Client.SendAsync(request))
					{
						m_Bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
				m_Done = true;
			});
		}

		public bool isDone { get { return m_Done; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
		public string data { get { return text; } }
	}
}
