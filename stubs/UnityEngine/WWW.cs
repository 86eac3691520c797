// Stands in for Unity's WWW and WWWForm: real HTTP in the background, with hosts rewritten through EngineHost.HostMap.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Fields are form-urlencoded, as Unity sends a form without binary data.
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
		}

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in m_fields)
				{
					if (sb.Length > 0)
						sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	// A coroutine that yields a WWW waits until it is done: it enumerates as "not yet" until then.
	public class WWW : IEnumerator
	{
		static readonly HttpClient ms_client = new HttpClient();

		volatile bool m_done;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url)
		{
			Start(new HttpRequestMessage(HttpMethod.Get, MapUrl(url)));
		}

		public WWW(string url, WWWForm form)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, MapUrl(url));
			request.Content = new ByteArrayContent(form.data);
			request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			Start(request);
		}

		// a host named in EngineHost.HostMap is sent to the address given there (plain HTTP)
		internal static string MapUrl(string url)
		{
			Uri uri;
			string target;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || EngineHost.HostMap == null || !EngineHost.HostMap.TryGetValue(uri.Host, out target))
				return url;
			return "http://" + target + uri.PathAndQuery + uri.Fragment;
		}

		void Start(HttpRequestMessage request)
		{
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await ms_client.SendAsync(request))
					{
						m_bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
							m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
				finally
				{
					request.Dispose();
					m_done = true;
				}
			});
		}

		// lets go of the downloaded bytes
		public void Dispose()
		{
			m_bytes = new byte[0];
		}

		public bool isDone
		{
			get { return m_done; }
		}

		// null on success
		public string error
		{
			get { return m_done ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return m_done ? m_bytes : new byte[0]; }
		}

		public string text
		{
			get { return m_done ? Encoding.UTF8.GetString(m_bytes) : string.Empty; }
		}

		// a new texture from the downloaded image
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				if (m_done)
					tex.LoadImage(m_bytes);
				return tex;
			}
		}

		object IEnumerator.Current
		{
			get { return null; }
		}

		bool IEnumerator.MoveNext()
		{
			return !m_done;
		}

		void IEnumerator.Reset()
		{
		}
	}
}
