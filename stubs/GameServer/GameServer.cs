// Stand-in for the game's server (not rebuilt): a small local HTTP server. It keeps each player's last
// `reportIdeas` post (form: userId, accessToken, ideas, medals, hats[, car]) and answers `getIdeas`
// (form: userId, accessToken, friends = ids joined by commas) with an object keyed by friend id whose values
// hold that friend's ideas, medals and hats, as SocialIdeasReport reads them. Friends that never reported
// are left out. Tokens are not checked with VK.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace GameServer
{
	public static class Server
	{
		static readonly ConcurrentDictionary<string, Dictionary<string, int>> _reports = new ConcurrentDictionary<string, Dictionary<string, int>>();

		/// <summary>Usage: GameServer PORT. Serves http://127.0.0.1:PORT/ until stopped.</summary>
		public static void Main(string[] args)
		{
			var listener = Start(int.Parse(args[0]));
			Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}

		public static HttpListener Start(int port)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			listener.BeginGetContext(OnRequest, listener);
			return listener;
		}

		static void OnRequest(IAsyncResult result)
		{
			var listener = (HttpListener)result.AsyncState;
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				listener.BeginGetContext(OnRequest, listener);
			}
			catch (Exception)
			{
				return; // stopped
			}
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			var form = ParseForm(body);
			string answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), form);
			Console.WriteLine(context.Request.Url.AbsolutePath + " " + body + " -> " + (answer ?? "404"));
			context.Response.StatusCode = answer == null ? 404 : 200;
			byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static string Answer(string path, Dictionary<string, string> form)
		{
			string userId;
			form.TryGetValue("userId", out userId);
			switch (path)
			{
			case "reportIdeas":
				var report = new Dictionary<string, int>();
				foreach (var key in new[] { "ideas", "medals", "hats", "car" })
				{
					int value;
					if (form.ContainsKey(key) && int.TryParse(form[key], out value))
						report[key] = value;
				}
				_reports[userId ?? ""] = report;
				return "{}";
			case "getIdeas":
				var reports = new Dictionary<string, Dictionary<string, int>>();
				string friends;
				if (form.TryGetValue("friends", out friends))
					foreach (var id in friends.Split(','))
					{
						Dictionary<string, int> kept;
						if (_reports.TryGetValue(id, out kept))
							reports[id] = kept;
					}
				return JsonSerializer.Serialize(reports);
			}
			return null;
		}

		static Dictionary<string, string> ParseForm(string body)
		{
			var form = new Dictionary<string, string>();
			foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}
	}
}
