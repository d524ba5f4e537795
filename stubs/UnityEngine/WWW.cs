// Stand-in for the Unity engine (a host program, not rebuilt): WWW and WWWForm, requests over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	/// <summary>
	/// GET, or POST of a form (url-encoded). isDone turns true when the answer arrived; error is null on success,
	/// else the status line or the failure's text.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient _client = new HttpClient();
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		volatile bool _isDone;
		byte[] _bytes = new byte[0];
		string _error;

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			Fetch(url, form);
		}

		async void Fetch(string url, WWWForm form)
		{
			try
			{
				var request = form == null
					? new HttpRequestMessage(HttpMethod.Get, url)
					: new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form._fields) };
				using (var response = await _client.SendAsync(request, _cancel.Token))
				{
					_bytes = await response.Content.ReadAsByteArrayAsync(_cancel.Token);
					if (!response.IsSuccessStatusCode)
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				_error = e.Message;
			}
			_isDone = true;
		}

		public bool isDone { get { return _isDone; } }
		public string error { get { return _error; } }
		public string text { get { return Encoding.UTF8.GetString(_bytes); } }

		/// <summary>A blank texture: images are not decoded here.</summary>
		public Texture2D textureNonReadable { get { return new Texture2D(); } }

		public void Dispose() { _cancel.Cancel(); }
	}
}
