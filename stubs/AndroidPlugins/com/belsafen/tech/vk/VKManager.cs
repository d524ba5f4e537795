// Stand-in for the Java class com.belsafen.tech.vk.VKManager of the maker's Android plugins (the VK SDK;
// not rebuilt). A sign-in service: signing in takes the user of the user/friends JSON file that the
// environment variable OBVALIN_VK_USER_FILE names (tests set UserFile instead); without that file the
// user denies access. The session is kept in the persistent data folder, as the SDK keeps its token.
// Requests are answered from the file for the API methods the game calls. The file holds VK user
// objects: {"user": {"id": "1", "first_name": ..., "last_name": ..., "photo_100": ...},
// "friends": [{"id": ..., "first_name": ..., "first_name_gen": ..., "sex": 1, "app_user": true}, ...]};
// friends with "app_user" play the game, the others can be invited. It answers Unity by
// UnitySendMessage to "PPVKManager" with a notification id whose data requestResult or the C# side's
// UnityPluginManager.Android.RecoverData hands out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.unity3d.player;
using UnityEngine;

namespace com.belsafen.tech.vk {
	public static class VKManager {
		const string UnityObject = "PPVKManager";
		const string SessionFile = "vk_session.json";

		// Error codes of the VK API, and the SDK's code for a login the user cancelled.
		const int ErrorUnknownMethod = 3;
		const int ErrorUserAuthorizationFailed = 5;
		const int ErrorInvalidParameter = 100;
		const int ErrorCanceled = -102;

		static string _userFile;
		static int _lastAppRequest;

		public class Token {
			public string userId;
			public string accessToken;
		}

		public class Error {
			public int errorCode;
			public string errorMessage;
			public string errorReason;
		}

		public class RequestResult {
			public Error error;
			public string data;
		}

		/// <summary>
		/// Path of the user/friends file; the environment variable OBVALIN_VK_USER_FILE unless set here.
		/// </summary>
		public static string UserFile {
			get { return _userFile ?? Environment.GetEnvironmentVariable("OBVALIN_VK_USER_FILE"); }
			set { _userFile = value; }
		}

		/// <summary>
		/// The service answers every application, so there is nothing to set up.
		/// </summary>
		public static void initialize(int appId, string version) {
		}

		public static void authorize(bool revoke, string[] scope) {
			if (revoke)
				deauthorize();
			var user = LoadUser();
			if (user == null) {
				Send("_PPVK_OnSdkUserDeniedAccess_A", new Error { errorCode = ErrorCanceled, errorMessage = "User denied access", errorReason = "user_denied" });
				return;
			}
			SaveSession(Text(user["id"]), scope);
			Send("_PPVK_OnSdkReceivedNewToken_A", getCurrentToken());
		}

		static void SaveSession(string userId, string[] scope) {
			var session = new JsonObject {
				["user_id"] = userId,
				["access_token"] = Guid.NewGuid().ToString("N"),
				["scope"] = new JsonArray((scope ?? new string[0]).Select(s => (JsonNode)s).ToArray())
			};
			File.WriteAllText(SessionPath, session.ToJsonString());
		}

		public static void deauthorize() {
			File.Delete(SessionPath);
		}

		/// <summary>
		/// Keeps the saved session only while the file still names its user; with no session, the user the
		/// file names is the account signed in on this device, and a session is opened for it.
		/// </summary>
		public static bool wakeUpSession() {
			if (isLoggedIn() && CurrentUser() == null)
				deauthorize();
			var user = LoadUser();
			if (!isLoggedIn() && user != null)
				SaveSession(Text(user["id"]), new string[0]);
			return isLoggedIn();
		}

		public static bool isLoggedIn() {
			return File.Exists(SessionPath);
		}

		public static Token getCurrentToken() {
			var session = LoadSession();
			if (session == null)
				return null;
			return new Token { userId = Text(session["user_id"]), accessToken = Text(session["access_token"]) };
		}

		public static bool hasPermissions(string[] permissions) {
			var session = LoadSession();
			if (session == null)
				return false;
			var scope = session["scope"].AsArray().Select(Text).ToList();
			return permissions.All(scope.Contains);
		}

		public static string request(string method, object parameters) {
			var args = parameters != null ? new Dictionary<string, string>((IDictionary<string, string>)parameters) : new Dictionary<string, string>();
			return Send("_PPVKSdk_Request_Callback_A", Answer(method, args));
		}

		public static object requestResult(string notificationId) {
			return UnityPluginManager.recoverData(notificationId);
		}

		static RequestResult Answer(string method, Dictionary<string, string> args) {
			var user = CurrentUser();
			if (user == null)
				return Fail(ErrorUserAuthorizationFailed, "User authorization failed: no access_token passed.");
			var friends = user.Root["friends"] as JsonArray ?? new JsonArray();
			string value;
			JsonNode response;
			switch (method) {
			case "users.get":
				response = new JsonArray(Pick(user, args.TryGetValue("fields", out value) ? value : string.Empty));
				break;
			case "groups.join":
				if (!args.TryGetValue("group_id", out value) || value.Length == 0)
					return Fail(ErrorInvalidParameter, "One of the parameters specified was missing or invalid: group_id is undefined");
				response = 1;
				break;
			case "apps.sendRequest":
				if (!args.TryGetValue("user_id", out value) || !friends.Any(f => Text(f["id"]) == value))
					return Fail(ErrorInvalidParameter, "One of the parameters specified was missing or invalid: user_id is not a friend");
				Debug.Log("VK: " + args.GetValueOrDefault("type") + " request sent to " + value + ": " + args.GetValueOrDefault("text"));
				response = ++_lastAppRequest;
				break;
			case "execute.getFriends":
				response = new JsonArray(Friends(friends, true).ToArray());
				break;
			case "execute.getInvitees":
				response = new JsonObject { ["items"] = new JsonArray(Invitees(Friends(friends, false).ToList(), args).ToArray()) };
				break;
			default:
				return Fail(ErrorUnknownMethod, "Unknown method passed");
			}
			return new RequestResult { data = new JsonObject { ["response"] = response }.ToJsonString() };
		}

		/// <summary>
		/// The user's id and name with the comma-separated fields the file has, as users.get returns them.
		/// </summary>
		static JsonObject Pick(JsonNode user, string fields) {
			var result = new JsonObject();
			foreach (var field in new[] { "id", "first_name", "last_name" }.Concat(fields.Split(',').Select(f => f.Trim()))) {
				if (user[field] != null && !result.ContainsKey(field))
					result[field] = user[field].DeepClone();
			}
			return result;
		}

		/// <summary>
		/// Copies of the friends who play the game, or of those who don't, without the "app_user" mark.
		/// </summary>
		static IEnumerable<JsonNode> Friends(JsonArray friends, bool appUsers) {
			foreach (var friend in friends) {
				var playing = friend["app_user"] != null && friend["app_user"].GetValue<bool>();
				if (playing != appUsers)
					continue;
				var copy = friend.DeepClone().AsObject();
				copy.Remove("app_user");
				yield return copy;
			}
		}

		/// <summary>
		/// Up to "count" friends, starting at the place in the list that "random" (0 to 1) points at.
		/// </summary>
		static IEnumerable<JsonNode> Invitees(List<JsonNode> candidates, Dictionary<string, string> args) {
			string value;
			int count;
			double random;
			if (!args.TryGetValue("count", out value) || !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
				count = candidates.Count;
			if (!args.TryGetValue("random", out value) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out random))
				random = 0;
			var start = candidates.Count > 0 ? Math.Min((int)(random * candidates.Count), candidates.Count - 1) : 0;
			for (var i = 0; i < Math.Min(count, candidates.Count); i++)
				yield return candidates[(start + i) % candidates.Count];
		}

		static RequestResult Fail(int code, string message) {
			return new RequestResult { error = new Error { errorCode = code, errorMessage = message } };
		}

		/// <summary>
		/// The signed-in user from the file, or null when nobody is signed in or the file names someone else.
		/// </summary>
		static JsonNode CurrentUser() {
			var session = LoadSession();
			var user = LoadUser();
			if (session == null || user == null || Text(user["id"]) != Text(session["user_id"]))
				return null;
			return user;
		}

		static JsonNode LoadUser() {
			var path = UserFile;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return null;
			return JsonNode.Parse(File.ReadAllText(path))["user"];
		}

		static JsonNode LoadSession() {
			return File.Exists(SessionPath) ? JsonNode.Parse(File.ReadAllText(SessionPath)) : null;
		}

		static string SessionPath {
			get { return Path.Combine(Application.persistentDataPath, SessionFile); }
		}

		/// <summary>
		/// A string value as it is; a number as its digits.
		/// </summary>
		static string Text(JsonNode node) {
			string text;
			if (node == null)
				return null;
			return node is JsonValue && node.AsValue().TryGetValue(out text) ? text : node.ToJsonString();
		}

		static string Send(string method, object data) {
			var notificationId = UnityPluginManager.storeData(data);
			UnityPlayer.UnitySendMessage(UnityObject, method, notificationId);
			return notificationId;
		}
	}
}
