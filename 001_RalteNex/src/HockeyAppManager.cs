/*
 * Holds crash-reporting settings for a global singleton component. Configure copies the app id,
 * authenticator type, secret and server URL into protected fields, which sit next to the fixed
 * constants and upload flags. The component reports a fixed game-object name.
 */
using UnityEngine;

public class HockeyAppManager : GlobalSingletonBehaviour<HockeyAppManager> {
	protected const string HOCKEYAPP_BASEURL = "https://rink.hockeyapp.net/";
	protected const string HOCKEYAPP_CRASHESPATH = "api/2/apps/[APPID]/crashes/upload";
	protected const string LOG_FILE_DIR = "/logs/";
	protected const int MAX_CHARS = 199800;
	
	#region Variables
	
	protected string appID;
	protected HockeyAppAuthenticatorType authenticatorType;
	protected string secret;
	protected string serverURL;
	
	protected bool autoUpload;
	protected bool updateManager;
	/// <summary>
	/// Exception logging starts enabled, while the other two flags start false.
	/// </summary>
	protected bool exceptionLogging = true;

	#endregion
	
	#region Public methods
	
	public void Configure(string appId, HockeyAppAuthenticatorType authenticatorType, string secret, string serverUrl) {
		this.appID = appId;
		this.authenticatorType = authenticatorType;
		this.secret = secret;
		this.serverURL = serverUrl;
	}
	
	#endregion

	protected override string ResolveGameObjectName() {
		return "HockeyAppUnityIOS";
	}
}
