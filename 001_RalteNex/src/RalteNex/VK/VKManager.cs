/*
 * Wraps a static Java VK SDK class. Public methods forward to it, and replies come back through
 * the nested Helper component as notification ids. Request flattens alternating key and value
 * strings into a native dictionary and stores the callback under the id the call returns. Helper
 * later fetches the result by that id, turns the error and JSON data into a VKRequestResult and
 * calls the callback. SDK events for denied access, new tokens and expired tokens map to
 * UnityEvents created on first access.
 */
using System;
using UnityEngine;
using System.IO;
using UnityEngine.Events;

using RalteNex;
using LitJson;

namespace RalteNex.VK {
	public class VKRequestResult {
		public VKErrorCode ErrorCode;
		public string Error;
		public JValue Response;
	}
	
	public struct VKToken {
		
		public string UserId, AccessToken;
		
		/// <summary>
		/// Both fields must match, so the same user with a new access token is not the same.
		/// </summary>
		public bool SameUser(ref VKToken token) {
			return UserId == token.UserId && AccessToken == token.AccessToken;
		}
	}
	
	public class VKManager : GlobalSingletonWithBehaviour<VKManager, VKManager.Helper> {
		[Serializable]
		public class ErrorEvent : UnityEvent<VKError> {}
		[Serializable]
		public class TokenEvent : UnityEvent<VKToken> {}
		
		#region Variables
		
		[NonSerialized]
		ErrorEvent _userDeniedAccess;
		[NonSerialized]
		TokenEvent _receivedNewToken, _tokenHasExpired;
		AndroidJavaClass _plugin;

		#endregion
		
		#region Public properties
		
		public ErrorEvent userDeniedAccess {
			// Lazy creation lets listeners be added before any SDK event arrives.
			get { return _userDeniedAccess ?? (_userDeniedAccess = new ErrorEvent()); }
		}
		
		public TokenEvent receivedNewToken {
			get { return _receivedNewToken ?? (_receivedNewToken = new TokenEvent()); }
		}
		
		public TokenEvent tokenHasExpired {
			get { return _tokenHasExpired ?? (_tokenHasExpired = new TokenEvent()); }
		}
		
		public bool isLoggedIn {
			get { return _plugin.CallStatic<bool>("isLoggedIn"); }
		}
		
		#endregion
		
		#region Public methods
		
		public void Initialize(int appId) {
			// The version is sent as null.
			_plugin.CallStatic("initialize", appId, null);
		}
		
		public void Initialize(int appId, string version) {
			_plugin.CallStatic("initialize", appId, version);
		}
		
		public void Authorize(params string[] scope) {
			// Same as the overload below with revoke set to false.
			Authorize(false, scope);
		}
		
		public void Authorize(bool revoke, params string[] scope) {
			_plugin.CallStatic("authorize", revoke, scope);
		}
		
		public void Deauthorize() {
			_plugin.CallStatic("deauthorize");
		}
		
		public bool WakeUpSession() {
			return _plugin.CallStatic<bool>("wakeUpSession");
		}
		
		public bool GetCurrentToken(out VKToken token) {
			// Converts the Java token into the out value. It returns false with a default token
			// when there is no token or either field is empty.
			using (var obj = PlatformUtilities.OrNull(_plugin.CallStatic<AndroidJavaObject>("getCurrentToken")))
				return BuildVKToken(obj, out token);
		}
		
		public bool HasPermissions(params string[] permissions) {
			// The cast to object keeps the string array as one Java argument. Without it, C# would
			// spread the strings as separate params arguments.
			return _plugin.CallStatic<bool>("hasPermissions", (object)permissions);
		}
		
		public void Request(Action<VKRequestResult> callback, string method, params string[] parameters) {
			Request(null, callback, method, parameters);
		}
		
		void Request(object batch, Action<VKRequestResult> callback, string method, params string[] parameters) {
			// Integer division drops an unpaired trailing element, e.g. {"count","10","offset"}
			// gives one pair, count=10.
			var parameterCount = (parameters != null ? parameters.Length : 0) / 2;
			object apiRequest = null;
			if (parameterCount > 0) {
				apiRequest = NativeDictionary.Create(parameterCount);
				for (var i = 0; i < parameterCount; i++) {
					// Null keys or values are sent as empty strings.
					NativeDictionary.AddString(apiRequest, parameters[2 * i] ?? string.Empty, parameters[2 * i + 1] ?? string.Empty);
				}
			}
			
			// With no parameters, null is sent. The native dictionary is freed only after the
			// request call has returned.
			UnityPluginManager.StoreCallback(_plugin.CallStatic<string>("request", method, apiRequest), callback);
			if (apiRequest != null)
				NativeDictionary.Free(apiRequest);
		}
		
		#endregion // ...Public methods...
		
		protected override void DoAwake() {
			// The null check keeps a repeated awake from creating a second class handle.
			if (_plugin == null)
				_plugin = new AndroidJavaClass("com.belsafen.tech.vk.VKManager");
		}
		
		protected override void DoDestroy() {
			if (_plugin != null) {
				_plugin.Dispose();
				_plugin = null;
			}
		}

		protected override string ResolveHelperName() {
			return "PPVKManager";
		}

		#region Mapping methods

		static bool BuildVKToken(AndroidJavaObject obj, out VKToken token) {
			// Every failure path resets token to default before returning false, so a caller never
			// gets a half-filled token.
			if (obj == null) {
				token = new VKToken();
				return false;
			}
			
			token.UserId = obj.Get<string>("userId");
			if (string.IsNullOrEmpty(token.UserId)) {
				token = new VKToken();
				return false;
			}
			
			token.AccessToken = obj.Get<string>("accessToken");
			if (string.IsNullOrEmpty(token.AccessToken)) {
				token = new VKToken();
				return false;
			}
			
			return true;
		}
		
		static bool BuildVKError(AndroidJavaObject obj, out VKError error) {
			if (obj == null) {
				error = new VKError();
				return false;
			}
			
			// The Java int is cast to the enum as is.
			error.Code = (VKErrorCode)obj.Get<int>("errorCode");
			error.Message = obj.Get<string>("errorMessage");
			error.Reason = obj.Get<string>("errorReason");
			return true;
		}
		#endregion
		
		#region Method callbacks
		
		public class Helper : GlobalSingletonHelper<VKManager, Helper> {
			
			/// <summary>
			/// Fills result from JSON text. A null reader leaves result unchanged.
			/// </summary>
			static void ReadResponse(TextReader r, ref VKRequestResult result) {
				if (r == null)
					return;
				JValue j;
				try {
					j = JValue.ReadJson(new JsonReader(r));
				} catch {
					result.ErrorCode = VKErrorCode.ResponseParseError;
					result.Error = "Failed parsing response json";
					return;
				}
				
				var executeErrors = j.Array("execute_errors");
				// Only the first execute error is used. A code of zero or below becomes Unknown,
				// e.g. 0 becomes Unknown and 5 stays 5.
				if (executeErrors != null && executeErrors.Count > 0) {
					var executeError = executeErrors[0].Object();
					result.ErrorCode = (VKErrorCode)executeError.Int("error_code");
					if ((int)result.ErrorCode <= 0)
						result.ErrorCode = VKErrorCode.Unknown;
					result.Error = executeError.String("error_msg").IfEmpty("Unknown error");
					return;
				}
				
				// Reached only when there are no execute errors. A native error set before this
				// call stays alongside the response.
				result.Response = j.Value("response");
			}
			
			#region Native callbacks
			
			#region Methods
			
			void _PPVKSdk_Request_Callback_A(string notificationId) {
				var result = new VKRequestResult();
				// The native error fields are set first, and parsing the data can then overwrite
				// them with a parse or execute error.
				using (var data = _singleton._plugin.CallStatic<AndroidJavaObject>("requestResult", notificationId)) {
					VKError err;
					if (BuildVKError(PlatformUtilities.OrNull(data.Get<AndroidJavaObject>("error")), out err)) {
						result.ErrorCode = err.Code;
						result.Error = err.Message;
					}
					
					var stringResult = data.Get<string>("data");
					if (stringResult != null) {
						using (var reader = new StringReader(stringResult))
							ReadResponse(reader, ref result);
					}
				}
				// The callback is extracted after the Java result is disposed and is called
				// whether or not an error occurred.
				var callback = UnityPluginManager.ExtractCallback<Action<VKRequestResult>>(notificationId);
				if (callback != null)
                    callback(result);
			}
			
			#endregion // Methods
			
			#region Event Handling
			
			void _PPVK_OnSdkUserDeniedAccess_A(string notificationId) {
				VKError error;
				using (var data = UnityPluginManager.Android.RecoverData(notificationId))
					BuildVKError(data, out error);
				if (_singleton._userDeniedAccess != null)
					_singleton._userDeniedAccess.Invoke(error);
			}
			
			void _PPVK_OnSdkReceivedNewToken_A(string notificationId) {
				VKToken token;
				using (var data = UnityPluginManager.Android.RecoverData(notificationId))
					BuildVKToken(data, out token);
				if (_singleton._receivedNewToken != null)
					_singleton._receivedNewToken.Invoke(token);
			}
			
			void _PPVK_OnSdkTokenHasExpired_A(string notificationId) {
				VKToken token;
				using (var data = UnityPluginManager.Android.RecoverData(notificationId))
					BuildVKToken(data, out token);
				// This goes through the property, which creates the event when it is missing, so
				// the check always passes and Invoke runs even with no listeners.
				if (_singleton.tokenHasExpired != null)
					_singleton.tokenHasExpired.Invoke(token);
			}
			
			#endregion // Event handling
			
			#endregion
		}
		#endregion
	}
}
